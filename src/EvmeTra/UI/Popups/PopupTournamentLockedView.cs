/*
 * Tells the player the tournament needs a higher level and shows the required level beside the
 * player's own level. Three description panels show before the start, while live, or with no
 * upcoming tournament, chosen from the current tournament's dates. A one-second timer counts down
 * to the start or the end, switches to the live panel when the start passes, and closes the popup
 * after the end.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentLockedView : PopupNextTournamentSoonView
    {
        [SerializeField]
        private GameObject descriptionLive;

        [SerializeField]
        private Text liveCountdown;

        [SerializeField]
        private Text tournamentRequiredLevel;

        [SerializeField]
        private Text tournamentCurrentLevel;

        protected override void OnEnable()
        {
            base.OnEnable();

            PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
            // With no settings loaded, the current level is shown as 0.
            int curlvl = settings != null ? settings.Progress.CurrentLevel : 0;

            tournamentCurrentLevel.text = curlvl.ToString();
            tournamentRequiredLevel.text = GameOnManager.requiredLevel.ToString();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Before dateStart it updates the start countdown. On the first tick after the start it
        /// only swaps the panels to live, and later ticks fill liveCountdown. Once dateEnd passes,
        /// it closes the popup. It does nothing without a manager or current info.
        /// </summary>
        protected override void GameModeActiveTimer()
        {
            if (gameOnManager != null && gameOnManager.currentTournamentInfo != null)
            {
                GameOnManager.TournamentInfo info = gameOnManager.currentTournamentInfo;

                DateTime n = DateTime.Now;
                if (n < info.dateStart)
                {
                    countdown.text = bl_UtilityHelper.GetTimeFormatD(info.dateStart - n);
                }
                else if (n < info.dateEnd)
                {
                    if(descriptionLive.activeSelf)
                    {
                        liveCountdown.text = bl_UtilityHelper.GetTimeFormatD(info.dateEnd - n);
                    }
                    else
                    {
                        descriptionLive.SetActive(true);
                        descriptionIn.SetActive(false);
                        descriptionSoon.SetActive(false);
                    }
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Restarts the timer only in the before-start or live states. A null info, or a tournament
        /// that has ended, shows the soon panel with no timer.
        /// </summary>
        protected override void OnTournamentInfoUpdated(GameOnManager.TournamentInfo info)
        {
            if (IsInvoking("GameModeActiveTimer"))
            {
                CancelInvoke("GameModeActiveTimer");
            }

            if (info != null && DateTime.Now < info.dateStart)
            {
                descriptionLive.SetActive(false);
                descriptionIn.SetActive(true);
                descriptionSoon.SetActive(false);
            }
            else if (info != null && DateTime.Now < info.dateEnd)
            {
                descriptionLive.SetActive(true);
                descriptionIn.SetActive(false);
                descriptionSoon.SetActive(false);
            }
            else
            {
                descriptionLive.SetActive(false);
                descriptionIn.SetActive(false);
                descriptionSoon.SetActive(true);
            }

            if (descriptionIn.activeSelf || descriptionLive.activeSelf)
            {
                InvokeRepeating("GameModeActiveTimer", 0, 1);
            }
        }
    }
}
