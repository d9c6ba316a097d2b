/*
 * Counts down to the start of the current tournament and, once it starts, switches the player into
 * tournament mode and reloads the scene. OnEnable subscribes to the tournament manager's updates
 * and applies the current info at once. Each update cancels the one-second timer and restarts it
 * only while the start time is still ahead. When the timer sees that the start has been reached,
 * SwitchMode writes the tournament id and end time into the player settings, may move the loadout
 * to an unlocked universe, stores and sends the data, and reloads the active scene. OnDisable
 * removes the subscription and stops the timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.PromoIAP;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Menu.Home;

namespace EvmeTra.UI.Popups
{
    public class PopupNextTournamentSoonView : PopupView
    {

        [SerializeField]
        private HomeController    _homeController;

        [SerializeField]
        protected GameObject       descriptionSoon;
        [SerializeField]
        protected GameObject       descriptionIn;
        [SerializeField]
        protected Text             countdown;
 
        [NonSerialized]
        public GameOnManager       gameOnManager;
        [NonSerialized]
        public MainSceneConnection photonConnection;

		/// <summary>
		/// Called by name through InvokeRepeating and CancelInvoke, so renaming it means changing
		/// those strings as well.
		/// </summary>
		protected virtual void GameModeActiveTimer()
        {
			if (gameOnManager != null && gameOnManager.currentTournamentInfo != null) 
            {
                var info = gameOnManager.currentTournamentInfo;

				var dateTimeNow = DateTime.Now;

				if (dateTimeNow < info.dateStart) {

					countdown.text = bl_UtilityHelper.GetTimeFormatD(info.dateStart - dateTimeNow);

				} else {
					CancelInvoke ("GameModeActiveTimer");

                    var unlockedUniverses = info.metadata != null ? info.metadata.unlockedUniverses : null;
                    // The end date is passed on as a Unix timestamp in milliseconds.
                    var dateEnd = bl_UtilityHelper.GetUnixTimestampMS(info.dateEnd);
                    SwitchMode (info.tournamentId, dateEnd, unlockedUniverses);
				}
			}
		}

		protected override void OnEnable()
        {
            base.OnEnable();

            GameOnManager.TournamentInfo info = null;

			if (gameOnManager != null) {
				gameOnManager.OnTournamentInfoUpdated += OnTournamentInfoUpdated;
                info = gameOnManager.currentTournamentInfo;
			}

			// This also runs without a manager, with null info, so the soon description is shown.
			OnTournamentInfoUpdated (info);
		}

		protected override void OnDisable()
        {
            base.OnDisable();

            if (gameOnManager != null) {
                gameOnManager.OnTournamentInfoUpdated -= OnTournamentInfoUpdated;
            }

            if (IsInvoking("GameModeActiveTimer"))
            {
                CancelInvoke("GameModeActiveTimer");
            }
		}

		protected virtual void OnTournamentInfoUpdated(GameOnManager.TournamentInfo info) 
		{
            // Cancelling first keeps a single repeating timer when updates arrive more than once.
            if (IsInvoking("GameModeActiveTimer"))
            {
                CancelInvoke("GameModeActiveTimer");
            }

            // True only while the start is still ahead; a tournament that has already started, or
            // no tournament at all, shows descriptionSoon instead.
            bool tournamentIsActive = info != null && DateTime.Now < info.dateStart;
			descriptionIn.SetActive (tournamentIsActive);
			descriptionSoon.SetActive (!tournamentIsActive);
			
			if (tournamentIsActive) {
				InvokeRepeating("GameModeActiveTimer", 0.0f, 1.0f);
			}
		}

        
		private void SwitchMode(string tournamentId, double dateEnd, List<int> unlockedUniverses = null)
		{
			var title =  PlayFabManager.Instance.PlayerSettings;
					
			if (title != null) 
			{
                title.Tournament.currentTournament = tournamentId;
                title.Tournament.dateEnd = dateEnd;


				if (!String.IsNullOrEmpty(tournamentId))
				{
                    // If the current loadout is not among the unlocked universes, the first
                    // unlocked one is selected and saved.
                    if (unlockedUniverses != null && unlockedUniverses.Count > 0  &&
                        !unlockedUniverses.Contains(title.CurrentLoadout)) 
                    {
                        title.CurrentLoadout = unlockedUniverses[0];
                        PlayFabManager.Instance.SetUserData("CurrentLoadout", title.CurrentLoadout.ToString());
                        
                        PromoIapManager.Instance.PlacementsManager.OnUpdatePlayFabData();
                    }
				}
                

				if (String.IsNullOrEmpty(tournamentId))
				{
					// dateEnd was overwritten just above, so this tests the value passed in; an
					// end at or before now sets resultsInProcess.
					DateTime tournamentDateEnd = bl_UtilityHelper.GetDateTimeMS(title.Tournament.dateEnd);

					if (tournamentDateEnd <= DateTime.Now)
					{
						GameOnManager.resultsInProcess = true;
					}

					if (PlayFabManager.Instance.PlayFabStore.CheckItemsInLoadouts()) 
                    {
						PlayFabManager.Instance.SetUserData("Loadouts", JsonConvert.SerializeObject(title.Loadouts));
					}
				}

				PlayFabManager.Instance.SetUserData("Tournament", JsonConvert.SerializeObject(title.Tournament));
				
				// With a connection, the send waits for its loading to finish behind a loading
				// indicator. Both paths cancel the home timer and reload the active scene after
				// the send completes.
				if (photonConnection != null)
				{
					photonConnection.ShowGameModeLoading(true);
					photonConnection.WaitLoading( () =>
					{
						PlayFabManager.Instance.SendUserData (() =>
                        {
                            if (_homeController != null)
                            {
                                _homeController.CancelGameModeActiveTimer ();
                            }

                            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
					    });
					});
					
				}
				else
				{
					PlayFabManager.Instance.SendUserData(() => 
                    {
                        if (_homeController != null)
                        {
                            _homeController.CancelGameModeActiveTimer ();
                        }

                        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                    });
				}
			}
		}
    
       public override void Close()
        {
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }
    }
}
