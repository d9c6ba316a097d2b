/*
 * Every updateInverval seconds, parses current and maximum integers from two Text labels. It shows
 * their clamped ratio as an Image fill amount and as a Scrollbar size, using whichever of the two
 * is assigned.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Common
{
    public class FillProgressImage : MonoBehaviour
    {
        [SerializeField] private Image progressImage;
        [SerializeField] private Scrollbar progressScroll;
        [SerializeField] private Text currentValueText;
        [SerializeField] private Text maxValueText;

        [SerializeField] private float updateInverval = 0.1f;

        /// <summary>
        /// Starting at infinity makes the first Update pass the interval check and refresh at once.
        /// </summary>
        private float time = float.PositiveInfinity;

        private void Update()
        {
            time += Time.deltaTime;

            if (time >= updateInverval)
            {
                time = 0;
                UpdateProgress();
            }
        }

        /// <summary>
        /// The scrollbar is enabled only around the size change and disabled again after yielding
        /// one frame.
        /// </summary>
        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value)
        {
            scroll.enabled = true;
            scroll.size = value;
            yield return null;
            scroll.enabled = false;
        }

        private void UpdateProgress()
        {
            // Both labels must hold plain integers; Int32.Parse throws on anything else, such as
            // an empty label.
            int current = Int32.Parse(currentValueText.text);
            int max = Int32.Parse(maxValueText.text);
            // The float cast avoids integer division. For example, 30/120 gives 0.25, and 150/120
            // clamps to 1.
            float progress = Mathf.Clamp01((float)current / max);
            if (progressImage != null)
            {
                progressImage.fillAmount = progress;
            }

            if (progressScroll != null)
            {
                StartCoroutine(UpdateProgressScrollValue(progressScroll, progress));
            }
        }
    }
}
