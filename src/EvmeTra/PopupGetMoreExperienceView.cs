/*
 * A popup for getting more experience that sends the player to battle. Awake looks for
 * MainSceneConnection on the root of its own hierarchy, and the battles button calls BattleNow on
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;

namespace EvmeTra
{
    namespace UI.Popups
    {
        public class PopupGetMoreExperienceView : PopupView
        {
            private MainSceneConnection photonConnection;

            private void Awake()
            {
                photonConnection = transform.root.GetComponent<MainSceneConnection>();
            }

            public override void Close()
            {
                if (this.gameObject.activeSelf)
                {
                    this.gameObject.SetActive(false);
                }
            }

            public void OnBattlesButtonClick()
            {
                // If the root has no MainSceneConnection, the button does nothing.
                if (photonConnection != null)
                {
                    photonConnection.BattleNow();
                }
            }
        }
    }
}
