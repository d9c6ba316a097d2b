/*
 * Offers tournament membership: the later button just closes, while battle now closes and then
 * asks the assigned MainSceneConnection to start a battle.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentBecomeMember : PopupView
    {
        [SerializeField]
        private MainSceneConnection photonConnection;

        public override void Close()
        {
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }

        public void OnBtnLaterClick()
        {
            Close();
        }

        public void OnBtnBattleNowClick()
        {
            Close();
            photonConnection.BattleNow();
        }
    }
}
