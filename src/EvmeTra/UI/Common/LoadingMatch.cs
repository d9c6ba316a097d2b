/*
 * Pre-match loading screen with a countdown that waits for players in a Photon room. ShowLoading
 * sets the preview and arms the countdown from remote settings. Update ticks the countdown and
 * ends the wait when it reaches zero, or earlier: in a tournament, the master client ends it once
 * enough players have joined and a minimum wait has passed; other clients end it once the room's
 * "Waiting" property turns false. Hide then either leaves a tournament that lacks players or
 * clears the room flags and fires OnBeforeHide and OnHide. Enable and disable hide the pending
 * popup and hold the screen awake, as Loading does.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Menu.Popups;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Common
{
    public class LoadingMatch : MonoBehaviour
    {
        [SerializeField] private Image preview;
        [SerializeField] private Text countdown;

        public Action OnHide;
        public Action OnBeforeHide;

        /// <summary>
        /// Total countdown length in whole seconds, set in ShowLoading.
        /// </summary>
        private int duration;
        /// <summary>
        /// Seconds remaining. Update only acts while this is positive, and HideLoading zeroes it to
        /// stop the countdown.
        /// </summary>
        private float time;
        /// <summary>
        /// Lets the label refresh, and the "Waiting" property be polled, once each time the
        /// whole-second value changes rather than every frame.
        /// </summary>
        private int lastSeconds;

        /// <summary>
        /// Set by Close so that a pending Hide does not clear room flags or fire the callbacks
        /// after leaving. ShowLoading resets it.
        /// </summary>
        private bool closed;

        private bool isTournament;

        /// <summary>
        /// Minimum seconds a tournament master waits before ending early, replaced from remote
        /// settings in tournaments.
        /// </summary>
        private int duration2 = 30;

        private int tournamentMinPlayers = 2;

        /// <summary>
        /// Starts true so a non-master client does not hide before the room property has been read
        /// once.
        /// </summary>
        private bool waiting = true;

        public void ShowLoading(Sprite sprite)
        {
            if (sprite != null)
                preview.sprite = sprite;

            closed = false;

            gameObject.SetActive(true);

            PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            isTournament = data != null && data.Tournament.TournamentMode;

            bool completeTraining = data != null && data.Progress.TrainingCompleted;

            // Without a countdown label, time is never armed and Update never hides the screen by
            // itself.
            if (countdown != null)
            {
                if (isTournament)
                {
                    duration2 = RemoteSettings.GetInt("LoadingMatchTime2", 30);
                    duration = RemoteSettings.GetInt("TLoadingMatchTime", 90);
                }
                else
                {
                    duration = RemoteSettings.GetInt("LoadingMatchTime", 20);
                    if (!completeTraining)
                    {
                        // Before training is complete, the wait is 2 seconds whatever the remote
                        // value is.
                        duration = 2;
                    }
                }
                time = duration;
            }
        }

        private void HideLoading()
        {
            // Coroutines cannot start on an inactive object, so an inactive screen is left alone.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // time is zeroed before the delay is computed, so the delay is clamp(5 - duration, 0,
            // 5). Duration 20 gives 0 seconds, and duration 2 gives 3. StopAllCoroutines keeps
            // only one Hide pending.
            time = 0;
            StopAllCoroutines();
            StartCoroutine(Hide(Mathf.Clamp(5f - (duration - time), 0f, 5f)));
        }

        /// <summary>
        /// The parameter shadows the time field and is only the initial delay.
        /// </summary>
        private IEnumerator Hide(float time)
        {
            yield return new WaitForSeconds(time);

            if (isTournament)
            {
                yield return new WaitForSeconds(0.1f);
                // After a short extra wait, a tournament that has fewer than two players flags
                // playersNotFound and leaves through Close. Close sets closed, so the rest of Hide
                // is skipped.
                if (!closed && PhotonNetwork.playerList.Length < tournamentMinPlayers)
                {
                    MainSceneConnection.playersNotFound = true;
                    Close();
                }
            }

            if (!closed)
            {

                // Only the master writes room properties. Setting "Waiting" to false is what the
                // other clients poll before they hide their own screens.
                if (PhotonNetwork.isMasterClient && PhotonNetwork.room != null)
                {
                    ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
                    hash.Add("Waiting", false);
                    hash.Add("MatchLobby", false);
                    PhotonNetwork.room.SetCustomProperties(hash);
                }

                if (OnBeforeHide != null)
                    OnBeforeHide();

                // Callers get one second between OnBeforeHide and the deactivation that precedes
                // OnHide.
                yield return new WaitForSeconds(1f);

                gameObject.SetActive(false);

                if (OnHide != null)
                    OnHide();
            }
        }

        /// <summary>
        /// Idempotent through closed. closed is set even when no game manager or room menu is
        /// found, in which case nothing else happens.
        /// </summary>
        public void Close()
        {
            if (closed)
                return;

            closed = true;

            bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
            if (gameManager != null)
            {
                bl_RoomMenu roomMenu = gameManager.GetComponent<bl_RoomMenu>();
                if (roomMenu != null)
                {
                    PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                    // Re-reads the tournament flag from settings instead of using the field. A
                    // tournament exit submits a score of 0 for the current match before leaving
                    // the room.
                    bool isTournament = data != null && data.Tournament.TournamentMode;
                    if (isTournament)
                    {
                        DontDestroyMonoSingleton<GameOnAPI>.Instance.SubmitScore(GameOnManager.currentMatchId, 0);
                    }
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackChurn();

                    roomMenu.LeftOfRoom();
                }
            }
        }

        private void OnEnable()
        {
            if (MainSceneConnection.IsDisconnected)
            {
                gameObject.SetActive(false);
                return;
            }
            PopupPending popupPending = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupPending>();
            if (popupPending != null)
            {
                CanvasGroup canvasGroup = popupPending.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0f;
                }
            }


            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        private void OnDisable()
        {
            PopupPending popupPending = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupPending>();
            if (popupPending != null)
            {
                CanvasGroup canvasGroup = popupPending.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
            }

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }


        private void Update()
        {
            // Nothing happens once time reaches 0, so the countdown stops after hiding or when no
            // countdown label armed it.
            if (time > 0f)
            {
                time -= Time.deltaTime;

                if (time <= 0f)
                {
                    HideLoading();
                }
                else
                {
                    if (isTournament)
                    {
                        if (PhotonNetwork.isMasterClient)
                        {
                            // For example, duration 90 and duration2 30: the master ends the wait
                            // once at least two players are in the room and 30 seconds have
                            // passed, that is, once time is at most 60.
                            if (PhotonNetwork.playerList.Length >= tournamentMinPlayers && (duration - time) >= duration2)
                            {
                                HideLoading();
                            }
                        }
                        else
                        {
                            if (!waiting)
                                HideLoading();
                        }
                    }
                    else
                    {
                        // Outside tournaments, the master waits for the full countdown, and other
                        // clients follow the master's "Waiting" flag.
                        if (!PhotonNetwork.isMasterClient)
                        {
                            if (!waiting)
                                HideLoading();
                        }
                    }
                }

                // Also runs in the frame HideLoading fired, when time is already 0, so the label
                // ends showing zero seconds.
                int seconds = Mathf.FloorToInt(time);
                if (seconds != lastSeconds)
                {
                    lastSeconds = seconds;
                    if (PhotonNetwork.room != null)
                    {
                        waiting = (bool)(PhotonNetwork.room.CustomProperties["Waiting"]);
                    }
                    else
                    {
                        waiting = false;
                    }
                    countdown.text = bl_UtilityHelper.GetTimeFormat(System.TimeSpan.FromSeconds(seconds));
                }
            }
        }
    }
}
