/*
 * Extends the finished-tournament popup with a live countdown to the current tournament's end.
 * Enabling subscribes to tournament info updates and starts a one-second repeating timer, and
 * disabling unsubscribes and stops it.
 */
using CytaVan.Common.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentExpiredView : PopupTournamentFinishedView
    {
        [SerializeField]
        private Text liveCountdown;

        [NonSerialized]
        public GameOnManager gameOnManager;

        protected override void OnEnable()
        {
            base.OnEnable();
            GameOnManager.TournamentInfo info = null;
            if (gameOnManager != null)
            {
                // The subscription must be paired with the unsubscribe in OnDisable, or repeated
                // enables would add duplicate handlers.
                gameOnManager.OnTournamentInfoUpdated += OnTournamentInfoUpdated;

                info = gameOnManager.currentTournamentInfo;
            }
            // Called directly with the current info, or null, so the countdown starts at once
            // instead of waiting for the next update event.
            OnTournamentInfoUpdated(info);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (gameOnManager != null)
            {
                gameOnManager.OnTournamentInfoUpdated -= OnTournamentInfoUpdated;
            }
            if (IsInvoking("GameModeActiveTimer"))
            {
                CancelInvoke("GameModeActiveTimer");
            }
        }

        /// <summary>
        /// Runs once a second. It writes the time left until dateEnd using the local clock and
        /// stops itself once that moment has passed. It does nothing without a manager or current
        /// info.
        /// </summary>
        void GameModeActiveTimer()
        {
            if (gameOnManager != null && gameOnManager.currentTournamentInfo != null)
            {
                GameOnManager.TournamentInfo info = gameOnManager.currentTournamentInfo;

                DateTime n = DateTime.Now;

                if (n < info.dateEnd)
                {
                    liveCountdown.text = bl_UtilityHelper.GetTimeFormatD(info.dateEnd - n);
                }
                else
                {
                    CancelInvoke("GameModeActiveTimer");
                }
            }
        }

        /// <summary>
        /// The info argument is ignored. The timer reads gameOnManager on each tick, and it is
        /// restarted so only one repeating invoke runs, with the first tick immediately.
        /// </summary>
        void OnTournamentInfoUpdated(GameOnManager.TournamentInfo info)
        {
            if (IsInvoking("GameModeActiveTimer"))
            {
                CancelInvoke("GameModeActiveTimer");
            }

            InvokeRepeating("GameModeActiveTimer", 0, 1);
        }
    }
}
