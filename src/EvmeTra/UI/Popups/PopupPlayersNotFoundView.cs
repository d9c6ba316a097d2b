/*
 * Reports to analytics each time the no-opponents popup is shown. Its battle button asks the
 * MainSceneConnection on the root object, if one is present, to start a battle.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;

namespace EvmeTra.UI.Popups
{
    public class PopupPlayersNotFoundView : PopupView
    {

        protected override void OnEnable ()
        {
            base.OnEnable ();

            AnalyticsManager.Instance.TrackTournamentMatchNoOpponents ();
        }

        public override void Close()
        {
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }

        public void OnBtnBattleNowClick()
        {
            // The connection is looked up on the root transform each time the button is clicked.
            var photonConnection = transform.root.GetComponent<MainSceneConnection>();
            if (photonConnection != null)
            {
                photonConnection.BattleNow();
            }
        }
    }
}
