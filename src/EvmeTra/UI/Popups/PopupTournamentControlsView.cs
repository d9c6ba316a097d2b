/*
 * Informs the player about tournament controls. Acknowledging it stores a preference flag and,
 * when a connection is assigned, starts the battle.
 */
using CytaVan.Common.UI;
using UnityEngine;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentControlsView : PopupView
    {
        [System.NonSerialized]
        public MainSceneConnection photonConnection;

        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        public void OnGotIt()
        {
            // Stores 0 under this key; the key's name suggests the intro is not shown again. The
            // battle starts only if photonConnection was assigned, otherwise the popup just
            // records the flag.
            PlayerPrefs.SetInt("showTournamentControlsInfo", 0);

            if (photonConnection != null)
            {
                photonConnection.BattleNow();
            }
        }
    }
}
