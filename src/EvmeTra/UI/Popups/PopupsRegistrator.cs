/*
 * On Awake, searches this object's children, inactive ones included, and registers with
 * PopupManager each PopupView whose own GameObject is inactive; active popups are skipped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Popups
{
    public class PopupsRegistrator : MonoBehaviour
    {
        private void Awake()
        {
            var popups = gameObject.GetComponentsInChildren<PopupView>(true);

            foreach (var item in popups)
            {
                if (!item.gameObject.activeSelf)
                {
                    PopupManager.Instance.RegisterPopup(item);
                }
            }
        }
    }
}
