/*
 * A popup that keeps the start action handed to Show, runs it when the start button is pressed,
 * and then hides itself; Close hides it without running the action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CytaVan.Common.UI;
using CytaVan.Common.Utils;

namespace EvmeTra
{
    namespace UI.Popups
    {
        public class PopupGuestsNotReadyView : PopupView
        {
            private Action OnStartFunc;

            public void Show(Action onStartFunc)
            {
                // Each Show replaces the earlier action, and the action is not cleared when the
                // popup hides.
                OnStartFunc = onStartFunc;
                this.gameObject.SetActive(true);
            }

            public void OnStartButtonClick()
            {
                if (OnStartFunc != null)
                {
                    OnStartFunc();
                }
                this.gameObject.SetActive(false);
            }

            public override void Close()
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
