/*
 * Confirms leaving a lobby: Show stores the action to run, the quit button runs it if set and
 * hides the popup, and Close hides the popup without running it.
 */
using System;
using UnityEngine;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupQuitLobbyView : PopupView
    {
        private Action OnQuitFunc;

        public void Show(Action onQuitFunc)
        {
            OnQuitFunc = onQuitFunc;
            gameObject.SetActive(true);
        }

        public void OnQuitButtonClick()
        {
            if (OnQuitFunc != null)
            {
                OnQuitFunc();
            }

            gameObject.SetActive(false);
        }

        public override void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
