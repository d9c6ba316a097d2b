/*
 * Draws one stat as a text value and a bar filled relative to maxValue. A plus or minus overlay
 * marks the difference from a comparison value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment.Armor
{
    public class CurrentArmorParameter : MonoBehaviour
    {
        [SerializeField]
        private Text valueText;
        [SerializeField]
        private Image progressImage;
        [SerializeField]
        private Image progressImagePlus;
        [SerializeField]
        private Image progressImageMinus;
        [SerializeField]
        private int maxValue = 50;

        /// <summary>
        /// value drives the text. Example with maxValue 50, value 15 and realValue 12: the base
        /// fill is 0.24 and the plus overlay 0.3. Fills are clamped to the range 0 to 1.
        /// </summary>
        public void UpdateView(float value, float realValue)
        {
            valueText.text = value.ToString();
            if (realValue < value)
            {
                progressImage.fillAmount = Mathf.Clamp(realValue / maxValue, 0, 1);
                progressImagePlus.gameObject.SetActive(true);
                progressImagePlus.fillAmount = Mathf.Clamp(value / maxValue, 0, 1);
                progressImageMinus.gameObject.SetActive(false);
            }
            else if (realValue > value)
            {
                progressImage.fillAmount = Mathf.Clamp(value / maxValue, 0, 1);
                progressImageMinus.gameObject.SetActive(true);
                progressImageMinus.fillAmount = Mathf.Clamp(realValue / maxValue, 0, 1);
                progressImagePlus.gameObject.SetActive(false);
            }
            else
            {
                progressImage.fillAmount = Mathf.Clamp(realValue / maxValue, 0, 1);
                progressImageMinus.gameObject.SetActive(false);
                progressImagePlus.gameObject.SetActive(false);
            }
        }
    }
}
