/*
 * A popup that lets the player choose between a tournament mode and the career mode, and shows
 * whether the current tournament is upcoming, live or locked by experience level. OnEnable
 * subscribes to the manager's tournament-info event, fills in the level texts and reads the saved
 * tournament flag, then calls OnTournamentInfoUpdated. That method sets the panels and starts
 * GameModeActiveTimer once per second, and the timer updates the countdowns and swaps panels as
 * the start or end time passes. Picking the other mode goes through SwitchMode, which stores the
 * new tournament data with SetUserData and reloads the active scene once SendUserData calls back.
 * OnDisable unsubscribes, stops the timer and runs OnCheckPopups once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Menu.Home;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using CytaVan.Plugins.PromoIAP;
using UnityEngine.SceneManagement;
using CytaVan.Common;

namespace EvmeTra
{
    namespace UI.Popups
    {
        public class PopupGameModeView : PopupView
        {
            [SerializeField] private HomeController _homeController;
            [SerializeField] private GameObject tournamentActive;
            [SerializeField] private GameObject tournamentInactive;
            [SerializeField] private GameObject tournamentInactiveLive;
            [SerializeField] private GameObject tournamentInactiveUpcoming;
            [SerializeField] private GameObject tournamentRequiredEXPLevel;
            [SerializeField] private Text tournamentRequiredLevel;
            [SerializeField] private Text tournamentCurrentLevel;
            [SerializeField] private Text nextEventInTimeText;
            [SerializeField] private Text currentEventTimeText;
            [SerializeField] private Text currentEventTimeInactiveText;
            [SerializeField] private GameObject logo;

            [NonSerialized] public GameOnManager gameOnManager;
            [NonSerialized] public MainSceneConnection photonConnection;
            public Action OnCheckPopups;

            [NonSerialized] public bool tournamentMode;
            /// <summary>
            /// Only OnTournamentInfoUpdated sets 0 or 1, and only the timer sets 2. It sets 2 when
            /// an event that was upcoming goes live while the level lock still shows. State 2 lets
            /// the tournament button run SwitchMode even when tournamentMode is already true.
            /// </summary>
            private int tournamentState; //0 - Normal, 1 - waiting to Live, 2 - waiting to Normal

            /// <summary>
            /// Countdown timer of the event
            /// </summary>
            private void GameModeActiveTimer()
            {
                // With no manager or no current info, a tick does nothing.
                if (gameOnManager != null && gameOnManager.currentTournamentInfo != null)
                {
                    GameOnManager.TournamentInfo info = gameOnManager.currentTournamentInfo;

                    // Local time is compared directly with the info's dateStart and dateEnd.
                    DateTime timeNow = System.DateTime.Now;
                    if (timeNow < info.dateStart)
                    {
                        // The activeSelf check makes the panel swap happen once, not on every
                        // tick.
                        if (!tournamentInactive.activeSelf)
                        {
                            tournamentInactive.SetActive(true);
                            tournamentActive.SetActive(false);
                            tournamentInactiveUpcoming.SetActive(true);
                            tournamentInactiveLive.SetActive(false);
                        }
                        // Example: with the start at 12:00:00 and the time now 11:58:30, a
                        // 90-second span goes to GetTimeFormatD.
                        nextEventInTimeText.text = bl_UtilityHelper.GetTimeFormatD(info.dateStart - timeNow);
                    }
                    else if (timeNow <= info.dateEnd)
                    {
                        // Panels change only while the inactive panel is still showing, which is
                        // the first tick after the start has passed.
                        if (tournamentInactive.activeSelf)
                        {
                            // If the level is high enough, the active panel is shown. If not, the
                            // inactive panel stays and its label changes from upcoming to live.
                            if (!tournamentRequiredEXPLevel.activeSelf)
                            {
                                tournamentInactive.SetActive(false);
                                tournamentActive.SetActive(true);
                            }
                            else if (tournamentInactiveUpcoming.activeSelf)
                            {
                                tournamentInactiveLive.SetActive(true);
                                tournamentInactiveUpcoming.SetActive(false);

                                if (tournamentState == 1)
                                {
                                    tournamentState = 2;
                                }
                            }
                        }
                        // The live countdown is mirrored into the inactive panel so that both show
                        // the same remaining time.
                        currentEventTimeText.text = bl_UtilityHelper.GetTimeFormatD(info.dateEnd - timeNow);
                        currentEventTimeInactiveText.text = currentEventTimeText.text;
                    }
                    else
                    {
                        // Once dateEnd has passed, the panels are reset as if there were no event.
                        // This call also cancels and restarts this timer.
                        OnTournamentInfoUpdated(null);
                    }
                }
            }

            protected override void OnEnable()
            {
                base.OnEnable();

                GameOnManager.TournamentInfo tournamentInfo = null;

                if (gameOnManager != null)
                {
                    // This handler is removed again in OnDisable.
                    gameOnManager.OnTournamentInfoUpdated += OnTournamentInfoUpdated;
                    tournamentInfo = gameOnManager.currentTournamentInfo;
                }

                // The flag is reset on every enable and becomes true only when the saved settings
                // say tournament mode.
                tournamentMode = false;
                PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
                if (playerSettings != null)
                {
                    // Example: with requiredLevel 10 and CurrentLevel 7, the lock panel shows, and
                    // the texts read "10" and "07" because of the D2 format.
                    tournamentRequiredEXPLevel.SetActive(GameOnManager.requiredLevel > playerSettings.Progress.CurrentLevel);
                    tournamentRequiredLevel.text = (GameOnManager.requiredLevel).ToString("D2");
                    tournamentCurrentLevel.text = (playerSettings.Progress.CurrentLevel).ToString("D2");

                    if (playerSettings.Tournament.TournamentMode)
                    {
                        tournamentMode = true;
                    }
                }

                // This must run after the level lock is set, because OnTournamentInfoUpdated reads
                // tournamentRequiredEXPLevel.activeSelf.
                OnTournamentInfoUpdated(tournamentInfo);
            }

            protected override void OnDisable()
            {
                base.OnDisable();

                if (gameOnManager != null)
                {
                    gameOnManager.OnTournamentInfoUpdated -= OnTournamentInfoUpdated;
                }

                // This stops the countdown that OnTournamentInfoUpdated started.
                CancelGameModeActiveTimer();

                // The callback is cleared after it runs, so a later disable does not fire it again
                // until someone assigns it anew.
                if (OnCheckPopups != null)
                {
                    OnCheckPopups();
                    OnCheckPopups = null;
                }
            }

            private void OnTournamentInfoUpdated(GameOnManager.TournamentInfo info)
            {
                // Cancelling first keeps repeated calls from stacking several repeating invokes of
                // the timer.
                CancelGameModeActiveTimer();

                // Null info counts as not upcoming, so the live label shows and the active panel
                // shows unless the level lock is on.
                bool isUpcomingEvent = info != null && DateTime.Now < info.dateStart;
                bool notEnoughExperience = tournamentRequiredEXPLevel.activeSelf;

                tournamentState = isUpcomingEvent ? 1 : 0;

                // Example: an upcoming event with the level met shows the inactive panel with the
                // upcoming label.
                tournamentInactive.SetActive(isUpcomingEvent || notEnoughExperience);
                tournamentActive.SetActive(!tournamentInactive.activeSelf);
                tournamentInactiveLive.SetActive(!isUpcomingEvent);
                tournamentInactiveUpcoming.SetActive(isUpcomingEvent);

                // The first tick runs at once and then every second; the string must match the
                // timer method's name.
                InvokeRepeating("GameModeActiveTimer", 0.0f, 1.0f);
            }


            /// <summary>
            /// Close only deactivates the object, and OnDisable does the cleanup.
            /// </summary>
            public override void Close()
            {
                if (this.gameObject.activeSelf)
                {
                    this.gameObject.SetActive(false);
                }
            }

            private void CancelGameModeActiveTimer()
            {
                if (IsInvoking("GameModeActiveTimer"))
                {
                    CancelInvoke("GameModeActiveTimer");
                }
            }

            /// <summary>
            /// An empty tournamentId means career mode. A negative dateEnd leaves the stored end
            /// time unchanged.
            /// </summary>
            private void SwitchMode(string tournamentId, double dateEnd, List<int> unlockedUniverses = null)
            {
                PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
                if (playerSettings != null)
                {
                    if(dateEnd >= 0)
                    {
                        playerSettings.Tournament.dateEnd = dateEnd;
                    }
                    
                    // lastTournament is filled only if it is still empty, so it keeps the first
                    // tournament recorded.
                    if (!string.IsNullOrEmpty(playerSettings.Tournament.currentTournament) 
                        && string.IsNullOrEmpty(playerSettings.Tournament.lastTournament))
                    {
                        playerSettings.Tournament.lastTournament = playerSettings.Tournament.currentTournament;
                    }

                    playerSettings.Tournament.currentTournament = tournamentId;

                    if (!string.IsNullOrEmpty(tournamentId))
                    {
                        // If the current loadout is not among the tournament's unlocked universes,
                        // the first unlocked one is picked and saved, and the promo placements are
                        // told to refresh.
                        if (unlockedUniverses != null && unlockedUniverses.Count > 0 && !unlockedUniverses.Contains(playerSettings.CurrentLoadout))
                        {
                            playerSettings.CurrentLoadout = unlockedUniverses[0];
                            PlayFabManager.Instance.SetUserData("CurrentLoadout", playerSettings.CurrentLoadout.ToString(), false);
                            PromoIapManager.Instance.PlacementsManager.OnUpdatePlayFabData();
                        }
                    }
                    else
                    {
                        // The stored end time is in Unix milliseconds, matching how
                        // OnTournamentButtonClick builds it.
                        if (bl_UtilityHelper.GetDateTimeMS(playerSettings.Tournament.dateEnd) <= DateTime.Now) 
                        {
                            GameOnManager.resultsInProcess = true; //little trick to show Results Popup later
                        }
                        // Loadouts are saved only when CheckItemsInLoadouts returns true.
                        if (PlayFabManager.Instance.PlayFabStore.CheckItemsInLoadouts())
                        {
                            PlayFabManager.Instance.SetUserData("Loadouts", Newtonsoft.Json.JsonConvert.SerializeObject(playerSettings.Loadouts), false);
                        }
                    }

                    // Tournament data is saved in both directions, to tournament and to career.
                    PlayFabManager.Instance.SetUserData("Tournament", Newtonsoft.Json.JsonConvert.SerializeObject(playerSettings.Tournament), false);

                    // Both branches end the same way. With a connection, a loading view is shown
                    // and the send waits for WaitLoading.
                    if (photonConnection != null)
                    {
                        photonConnection.ShowGameModeLoading(true);
                        photonConnection.WaitLoading(() =>
                        {
                            PlayFabManager.Instance.SendUserData(
                                 () =>
                                 {
                                     if (_homeController != null)
                                     {
                                         _homeController.CancelGameModeActiveTimer();
                                     }
                                     CancelGameModeActiveTimer();

                                     // Reloading the current scene by its build index rebuilds
                                     // everything for the new mode.
                                     SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                                 }
                            );
                        });
                    }
                    else
                    {
                        PlayFabManager.Instance.SendUserData(
                            () =>
                            {
                                if (_homeController != null)
                                {
                                    _homeController.CancelGameModeActiveTimer();
                                }
                                CancelGameModeActiveTimer();

                                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                            }
                        );
                    }
                }
            }

            public void OnTournamentButtonClick()
            {
                // Already in tournament mode, the button only closes the popup, unless the state
                // is 2.
                if (tournamentMode && tournamentState != 2)
                {
                    Close();
                }
                else
                {
                    string id = string.Empty;
                    // Without tournament info, the empty id sends SwitchMode down the career
                    // branch, and -1 keeps the stored dateEnd.
                    double dateEnd = -1;
                    List<int> unlockedUniverses = null;

                    if (gameOnManager != null && gameOnManager.currentTournamentInfo != null)
                    {
                        id = gameOnManager.currentTournamentInfo.tournamentId;
                        // This is converted to Unix milliseconds, which SwitchMode reads back with
                        // GetDateTimeMS.
                        dateEnd = bl_UtilityHelper.GetUnixTimestampMS(gameOnManager.currentTournamentInfo.dateEnd);
                        GameOnManager.TournamentMetadata metadata = gameOnManager.currentTournamentInfo.metadata;
                        if (metadata != null)
                        {
                            unlockedUniverses = metadata.unlockedUniverses;
                        }
                    }

                    SwitchMode(id, dateEnd, unlockedUniverses);
                }
            }

            public void OnCareerButtonClick()
            {
                // Already in career mode, the button only closes the popup; otherwise an empty id
                // switches to career.
                if (!tournamentMode)
                {
                    Close();
                }
                else
                {
                    SwitchMode(string.Empty, -1, null);
                }
            }
        }
    }
}
