/*
 * Popup view for a lost connection that forwards the reconnect button press to
 * OnBtnReconnectClickEvent subscribers and closes by deactivating itself.
 */
using CytaVan.Common.UI;
using UnityEngine.UI;
using System;

namespace EvmeTra.UI.Menu.Popups.LostConnection
{
    public class PopupLostConnectionView : PopupView
    {
        public Text Title;

        public Action OnBtnReconnectClickEvent;
        public void OnBtnReconnect()
        {
            // With no subscriber, the press is ignored.
            if (OnBtnReconnectClickEvent != null)
            {
                OnBtnReconnectClickEvent();
            }
        }

        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

    }
}
