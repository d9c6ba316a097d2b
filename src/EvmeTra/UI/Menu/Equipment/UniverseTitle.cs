/*
 * Sets the title's localization key from the controller's current universe name when enabled, then
 * sets it again one frame later.
 */
using CytaVan.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
    [RequireComponent(typeof(Text))]
    public class UniverseTitle : MonoBehaviour
    {
        [SerializeField]
        private EquipmentCustomizationController customizationController;
        private Text universeTitleText;

        private void OnEnable()
        {
            if(universeTitleText == null)
            {
                universeTitleText = GetComponent<Text>();
            }

            if (customizationController != null)
            {
                // The key is ip_title_ plus the lowercased name, e.g. Foo gives ip_title_foo; a
                // LocalizationTextUI must sit on the same GameObject.
                universeTitleText.GetComponent<LocalizationTextUI>().LocalizationKey = "ip_title_" + customizationController.CurrentUniverseName.ToLower();
                StartCoroutine(UpdateTextWithDelay());
            }
        }

        private IEnumerator UpdateTextWithDelay()
        {
            // Yielding null waits one frame, so the second assignment uses the universe name as it
            // stands at that point.
            yield return null;
            universeTitleText.GetComponent<LocalizationTextUI>().LocalizationKey = "ip_title_" + customizationController.CurrentUniverseName.ToLower();
        }
    }
}
