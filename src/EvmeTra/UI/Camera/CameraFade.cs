using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Camera
{
    /// <summary>
    /// Fades a full-screen image in, holds it, then fades it out by driving the CanvasGroup alpha.
    /// </summary>
    public class CameraFade : MonoBehaviour
    {
        CanvasGroup fadeUi;                      // UICanvas that stores fade image
        Image fadeImage;
        float _fadeStart = 0f;                   // start time of effect
        float _fadeInTime = 0f;                  // fade in time
        float _fadeWaitTime = 0f;                // fade wait time
        float _fadeOutTime = 0f;                 // fade out time

        bool _fade = false;                      // state - fading or not fading
        float time;

        void Awake()
        {
            fadeUi = transform.GetComponent<CanvasGroup>();
            fadeImage = transform.GetComponent<Image>();
        }
        void OnEnable()
        {
            // Re-enabling never resumes a fade that was running when disabled.
            _fade = false;
        }

       

        void OnDisable()
        {
            _fade = false;
            // Hiding the image on disable keeps a half-faded screen from staying covered.
            fadeImage.enabled = false;
        }

        // fade effect methods

        // start fade effect with fade in, wait and fade out times
        public void StartFade(float fadeInTime, float fadeWaitTime, float fadeOutTime)
        {
            // start time of effect
            _fadeStart = Time.time;
            // Each phase is clamped to at least Epsilon so the lerp divisions below never divide
            // by zero.
            _fadeInTime = Mathf.Clamp(fadeInTime, Mathf.Epsilon, float.PositiveInfinity);
            // Stored as cumulative end times: in 1, wait 2, out 1 gives 1, 3 and 4 seconds.
            _fadeWaitTime = _fadeInTime + Mathf.Clamp(fadeWaitTime, Mathf.Epsilon, float.PositiveInfinity);
            _fadeOutTime = _fadeWaitTime + Mathf.Clamp(fadeOutTime, Mathf.Epsilon, float.PositiveInfinity);
            // fade effect enabled
            fadeImage.enabled = true;
            _fade = true;
        }

        public void StopFade()
        {
            // Stopping leaves the alpha and image as they are at that moment.
            _fade = false;
        }

        // returns alpha of fade for _time
        private float GetFadeAlpha(float _time)
        {
            // if fade is in fade in
            if (_time <= _fadeInTime)
            {
                return Mathf.Lerp(0, 1, _time / _fadeInTime);
            }
            // or if fade is in fade wait
            else if (_time <= _fadeWaitTime)
            {
                return 1.0f;
            }
            // or if fade is in fade out
            else if (_time <= _fadeOutTime)
            {
                // Progress within the fade-out only, so at time 3.5 of 1, 3, 4 the alpha is 0.5.
                return Mathf.Lerp(1, 0, (_time - _fadeWaitTime) / (_fadeOutTime - _fadeWaitTime));
            }

            return 0f;
        }

        // functions of monobehaviour class

        void Update()
        {
            // if process fading
            if (_fade)
            {
                // calculate time
                time = Time.time - _fadeStart;
                // Set alpha
                fadeUi.alpha = GetFadeAlpha(time);
                // if fade is stop, fading is off
                _fade = time <= _fadeOutTime;

                // if fade is stop hide the fade image
                if (!_fade)
                {
                    // Runs once on the frame after the fade-out end, when alpha has already been
                    // set to 0.
                    fadeImage.enabled = false;
                }
            }
        }
    }
}
