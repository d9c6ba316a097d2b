/*
 * Shows and hides a popup that prompts an app update; its button opens the platform's app store
 * page through PlatformUtil.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;

namespace EvmeTra.UI.Popups
{
    public class PopupNewUpdateView : PopupView
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Close()
        {
            gameObject.SetActive(false);
        }

        public void OnUpdateClick()
        {
            PlatformUtil.OpenAppStore();
        }
    }
}
