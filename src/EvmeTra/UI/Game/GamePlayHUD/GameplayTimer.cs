/*
 * Counts a value down in seconds, showing whole seconds and an image fill that empties, or fills
 * when inverse is set. Init starts a run and hides the optional activeState object. On timeout,
 * the timer fires OnTimerTimeout and, after hideDelay, hides itself and shows activeState again.
 * Stop hides it and shows activeState at once, without firing the event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
namespace EvmeTra.UI.Game.GamePlayHUD
{

    public class GameplayTimer : MonoBehaviour
    {
        [SerializeField]
        private int initialValue = 1;
        [SerializeField]
        private Image progressImage;
        [SerializeField]
        private Text currentValueText;
        [SerializeField]
        private GameObject activeState;
        [SerializeField]
        private bool inverse;

        public System.Action OnTimerTimeout;

        float time;
        bool activated;

        float hideDelay = 0.5f;
 
        public void Init(float startTime = -1, GameObject _activeState = null, float _hideDelay = 0.5f)
        {
            gameObject.SetActive(true);
            // Cancels a pending Hide from an earlier run so it cannot hide the restarted timer.
            StopAllCoroutines();
            // A negative startTime, such as the default -1, falls back to initialValue; 0 times
            // out on the next frame.
            time = startTime >= 0 ? startTime : initialValue;
            hideDelay = _hideDelay;
            activated = true;
            if (_activeState != null)
                activeState = _activeState;
            if (activeState != null)
                activeState.SetActive(false);
        }

        public bool Activated { get => activated; }
        public int InitialValue { set => initialValue = value; }
        public float InverseTime { get => initialValue - time; }
        public float CurrentTime { get => time; }

        public void Stop(bool resetTime = false)
        {
            activated = false;
            // Deactivating the GameObject also stops its running coroutines, including Hide.
            gameObject.SetActive(false);
            if (activeState != null)
                activeState.SetActive(true);

            if (resetTime)
                time = 0;
        }

        private void Update()
        {
            if(activated)
            {
                time -= Time.deltaTime;
                if (time > 0)
                {
                    if(currentValueText != null)
                        currentValueText.text = Mathf.FloorToInt(time).ToString("D2");
                    // Example: initialValue 10 and time 7.4 show "07" and a fill of 0.74, or 0.26
                    // when inverse.
                    float t = Mathf.Clamp01(time / initialValue);
                    if (inverse)
                        t = 1.0f - t;
                    progressImage.fillAmount = t;
                }
                else
                {
                    time = 0;
                    activated = false;
                    if (currentValueText != null)
                        currentValueText.text = "00";
                    progressImage.fillAmount = inverse ? 1 : 0;
                    // A hideDelay of PositiveInfinity keeps the finished timer on screen.
                    if (hideDelay != float.PositiveInfinity)
                        StartCoroutine(Hide());
                    // Invoked after Hide is started, so a handler that calls Init cancels the
                    // hide.
                    OnTimerTimeout?.Invoke();
                }

                
            }
        }

        IEnumerator Hide()
        {
            if(hideDelay > 0)
                yield return new WaitForSeconds(hideDelay);
            gameObject.SetActive(false);
            if (activeState != null)
                activeState.SetActive(true);
        }
    }
}
