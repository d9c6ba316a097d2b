/*
 * Runs the match clock for a Photon room and ends the round when time runs out or a finish is
 * forced. Awake creates an offline room for tutorial scenes. If there is no connection it loads
 * scene 0; otherwise it reads the round length from the room property "TimeRoom". Setting Ready to
 * true calls Refresh, which fixes m_Reference, the network time the round began: the master client
 * publishes it as "StartTimeRoom" and other clients read it back. FixedUpdate counts down from
 * that reference, and Update turns the result into minutes and seconds and may close the room to
 * new players. At the end, FixedUpdate sends analytics, calls SaveStatistics and raises the
 * round-end event, guarded by RoomMenu.IsFinish; SaveStatistics takes a tournament, an ED or a
 * regular branch, each writing PlayFab statistics and user data.
 */
using CytaVan.Common.Utils;
using Singleton = CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.Plugins.Analytics;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Awake fetches bl_GameManager, bl_SettingPropiertis and bl_RoomMenu with GetComponent and uses
/// the manager and menu without null checks, so these components must sit on the same GameObject.
/// </summary>
public class bl_RoundTime : MonoBehaviour
{
    /// <summary>
    /// Seconds since m_Reference, updated only while the countdown is positive; the ED mode
    /// displays this elapsed time instead of the remaining time.
    /// </summary>
    float timeSinceRoundStart;
    [SerializeField] GameObject trainingMatchHint;

    [HideInInspector]
    public int RoundDuration;
    bl_GameManager m_Manager;
    /// <summary>
    /// Stays -1 until Refresh sets it; the time-based end branch in FixedUpdate needs m_Reference
    /// &gt; 0, so without a reference only finishNow can end the round.
    /// </summary>
    float m_Reference = -1;
    /// <summary>
    /// Remaining round time in seconds, written by FixedUpdate and set to 0 when the round ends.
    /// </summary>
    [HideInInspector]
    public float CurrentTime = 0;
    private int m_countdown = 15;
    bl_SettingPropiertis m_propiertis;
    bl_RoomMenu RoomMenu;
    /// <summary>
    /// The room closes once remaining time has dropped by this many seconds from RoundDuration;
    /// Awake lowers it to 20 in tournament mode and to 30 in the ED mode.
    /// </summary>
    [System.NonSerialized]
    public int closeRoomTime = 60;
    /// <summary>
    /// Update redraws only when the seconds value differs from this; UpdateNeeded sets it to 0,
    /// which forces a redraw on the next Update unless the seconds value is then 0.
    /// </summary>
    int lastSeconds = -1;
    /// <summary>
    /// Divisor that splits a second count into minutes and the seconds within the minute.
    /// </summary>
    int normalSecons = 60;
    bl_GameManager GM;
    /// <summary>
    /// Set by CloseRoom on the master or by Refresh's training check; it stops Update from
    /// repeating the close step.
    /// </summary>
    bool roomClosed = false;
    /// <summary>
    /// Raised by Refresh for a new player's room and consumed once by TryToShowTrainingMatchHint.
    /// </summary>
    bool showTrainingMatchHintNeeded = false;
    bool ready = false;
    /// <summary>
    /// Set by FinishRoundNow; it makes FixedUpdate end the round whatever the countdown is, is
    /// passed on as MatchResults.forceFinish and gates OnLeaderboardListLoaded.
    /// </summary>
    bool finishNow = false;

    public float TimeSinceRoundStart { get { return timeSinceRoundStart; } }

    public int Countdown
    {
        get
        {
            return m_countdown;
        }
    }
    /// <summary>
    /// Setting true calls Refresh at once so the countdown has a reference; setting false only
    /// pauses FixedUpdate.
    /// </summary>
    public bool Ready
    {
        set
        {
            ready = value;
            if (ready)
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// The flag is cleared even when trainingMatchHint is null, so the hint is tried at most once
    /// per time Refresh raises the flag.
    /// </summary>
    public void TryToShowTrainingMatchHint()
    {
        if (showTrainingMatchHintNeeded)
        {
            showTrainingMatchHintNeeded = false;
            if (trainingMatchHint != null)
            {
                trainingMatchHint.SetActive(true);
            }
        }
    }

    void Awake()
    {
        m_Manager = GetComponent<bl_GameManager>();
        m_propiertis = GetComponent<bl_SettingPropiertis>();
        RoomMenu = GetComponent<bl_RoomMenu>();
        GM = GetComponent<bl_GameManager>();

        // Tutorial scenes run in Photon offline mode with a local room that carries the same
        // custom properties an online room has, so GetTime and the rest of the code can read them
        // in the same way.
        PhotonNetwork.offlineMode = m_Manager.IsTutor;
        if (PhotonNetwork.offlineMode)
        {
            PhotonNetwork.playerName = "Player 1";
            string levelName = SceneManager.GetActiveScene().name;
            ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
            // GetTime reads this value back as RoundDuration, in seconds, because FixedUpdate
            // subtracts it from elapsed PhotonNetwork.time.
            ht["TimeRoom"] = 216000 * 12;
            ht["GameMode"] = GameMode.FFA.ToString();
            ht["LevelName"] = levelName;
            ht["CustomSceneName"] = levelName;
            ht["FirstBlood"] = 0;
            ht["RoomClosed"] = false;
            ht["MasterLevel"] = 0;
            ht["Tournament"] = false;
            ht["Waiting"] = false;
            ht["MatchLobby"] = false;
            // The ten property names that are exposed to the lobby listing.
            string[] keys = new string[10] { "TimeRoom", "GameMode", "LevelName", "CustomSceneName", "FirstBlood", "RoomClosed", "MasterLevel", "Tournament", "Waiting", "MatchLobby" };
            RoomOptions ro = new RoomOptions() { MaxPlayers = 3, IsVisible = true, IsOpen = true, CustomRoomProperties = ht, CleanupCacheOnLeave = true, CustomRoomPropertiesForLobby = keys };
            PhotonNetwork.CreateRoom(levelName, ro, null);
        }

        // Without a connection there is no room to read, so this returns before GetTime and before
        // the leaderboard subscription.
        if (!PhotonNetwork.connected)
        {
            bl_UtilityHelper.LoadLevel(0);
            return;
        }
        PlayFabManager playFabManager = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance;
        // The tournament check comes first, so a tournament match in the ED mode still gets 20
        // seconds.
        if (playFabManager != null && playFabManager.PlayerSettings != null && playFabManager.PlayerSettings.Tournament.TournamentMode)
        {
            closeRoomTime = 20;
        }
        else if (RoomMenu.GetGameMode == GameMode.ED)
        {
            closeRoomTime = 30;
        }
        // Needs PhotonNetwork.room and an int "TimeRoom" property, since the unboxing cast throws
        // on any other type.
        GetTime();
        // Paired with the unsubscribe in OnDestroy; the handler receives the ED_BestScore
        // leaderboard that SaveStatistics requests.
        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabGameService.OnLeaderboardListLoaded += OnLeaderboardListLoaded;
    }

    private void OnDestroy()
    {
        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabGameService.OnLeaderboardListLoaded -= OnLeaderboardListLoaded;
    }

    void Start()
    {
        // Publishes a zero time display before the first Update runs.
        bl_EventHandler.OnRoundTimeEvent(bl_UtilityHelper.GetTimeFormat(0, 0));
    }

    void GetTime()
    {
        RoundDuration = (int)PhotonNetwork.room.CustomProperties["TimeRoom"];
    }

    public void UpdateNeeded()
    {
        lastSeconds = 0;
    }

    /// <summary>
    /// Converts the remaining time to text. Example: CurrentTime 125.3 rounds up to 126, so seconds
    /// is 126 % 60 = 6 and minutes is floor(126 / 60 % 60) = 2.
    /// </summary>
    void Update()
    {
        float timeInround = Mathf.CeilToInt(CurrentTime);
        int seconds = Mathf.FloorToInt(timeInround % normalSecons);
        // Change detection always uses remaining-time seconds, even in the ED mode where the
        // displayed value is elapsed time.
        if (seconds != lastSeconds)
        {
            lastSeconds = seconds;
            //time to display
            if (RoomMenu != null && RoomMenu.GetGameMode == GameMode.ED)
            {
                // ED shows elapsed time instead. Example: 75 seconds since start gives minutes 1
                // and seconds 15.
                seconds = Mathf.FloorToInt(timeSinceRoundStart % normalSecons);
                int minutes = Mathf.FloorToInt(timeSinceRoundStart / normalSecons % normalSecons);
                string timeFormat = bl_UtilityHelper.GetTimeFormat(minutes, seconds);
                bl_EventHandler.OnRoundTimeEvent(timeFormat);
            }
            else
            {
                int minutes = Mathf.FloorToInt(timeInround / normalSecons % normalSecons);
                string timeFormat = bl_UtilityHelper.GetTimeFormat(minutes, seconds);
                bl_EventHandler.OnRoundTimeEvent(timeFormat);
            }

            if (!roomClosed)
            {
                // Example: RoundDuration 300 and closeRoomTime 60 close the room once remaining
                // time is at most 240. In the ED mode the room also closes when present players
                // plus those who left reach MaxPlayers. CloseRoom acts only on the master, so on
                // other clients this check repeats at each new second.
                if (CurrentTime <= RoundDuration - closeRoomTime ||
                    (RoomMenu.GetGameMode == GameMode.ED &&  PhotonNetwork.playerList.Length + GM.PlayersLeft.Count >= PhotonNetwork.room.MaxPlayers))
                {
                    CloseRoom();
                }
            }
        }
    }

    /// <summary>
    /// Mark the room as closed.
    /// </summary>
    void CloseRoom()
    {
        // Only the master writes room properties; roomClosed stays false on other clients.
        if(PhotonNetwork.isMasterClient)
        {
            roomClosed = true;
            ExitGames.Client.Photon.Hashtable setval = new ExitGames.Client.Photon.Hashtable();
            setval.Add("RoomClosed", true);
            PhotonNetwork.room.SetCustomProperties(setval);
        }
    }

    /// <summary>
    /// Does nothing without PlayerSettings or a "Score" player property. When "Score" exists,
    /// "Deaths" and "Kills" must also be boxed ints or the casts throw. Each branch raises a score
    /// of 0 to 1 before using it.
    /// </summary>
    void SaveStatistics()
    {
        PlayFabManager playFabManager = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance;
        if (playFabManager.PlayerSettings != null)
        {
            PlayerSettingsData playerSettingsData = playFabManager.PlayerSettings;


            if (PhotonNetwork.player.CustomProperties.TryGetValue("Score", out var rScore))
            {
                int score = (int)rScore;
                int deaths = (int)PhotonNetwork.player.CustomProperties["Deaths"];
                int kills = (int)PhotonNetwork.player.CustomProperties["Kills"];
                bool win = false;

                // Tournament mode is checked before game mode, so a tournament match never reaches
                // the ED or regular branches.
                bool isTournament = playerSettingsData.Tournament.TournamentMode;
                if (isTournament)
                {
                    playerSettingsData.Tournament.timeInBattle += (long)Time.timeSinceLevelLoad;
                    if (score == 0)
                    {
                        score = 1;
                    }

                    // Old leaderboard data is cleared before the asynchronous submit, so the
                    // results screen waits for fresh data.
                    RoomMenu.MatchResults.TournamentScore = score;
                    RoomMenu.MatchResults.OnLeaderboardInfoUpdated = null;
                    RoomMenu.MatchResults.LeaderboardInfo = null;
                    RoomMenu.MatchResults.forceFinish = finishNow;

                    // Submits the score, and only after a successful submit fetches the match
                    // leaderboard. Success stores it and notifies OnLeaderboardInfoUpdated; a
                    // failed fetch stores null and notifies with null. The submit itself has no
                    // error callback.
                    Singleton.DontDestroyMonoSingleton<GameOnAPI>.Instance.SubmitScore(GameOnManager.currentMatchId, score, 
                        (response) =>
                        {
                            Singleton.DontDestroyMonoSingleton<GameOnAPI>.Instance.GetLeaderboard(GameOnManager.currentMatchId, 
                                (leaderboard) =>
                                {
                                    RoomMenu.MatchResults.LeaderboardInfo = leaderboard;
                                    RoomMenu.MatchResults.OnLeaderboardInfoUpdated?.Invoke(leaderboard);
                                },
                                (error) =>
                                {
                                    RoomMenu.MatchResults.LeaderboardInfo = null;
                                    RoomMenu.MatchResults.OnLeaderboardInfoUpdated?.Invoke(null);
                                });

                        }, 
                        null);
                    // Best values keep the maximum of old and new; the count statistics below add
                    // this match's numbers to the stored totals.
                    playFabManager.SetStatistics(
                        "TNM_BestScore", 
                        Mathf.Max(score, playFabManager.GetStatistics("TNM_BestScore")));

                    playFabManager.SetStatistics(
                        "TNM_MaxKills",
                        Mathf.Max(kills, playFabManager.GetStatistics("TNM_MaxKills")));


                    playFabManager.SetStatistics(
                        "TNM_NumOfDeaths",
                        playFabManager.GetStatistics("TNM_NumOfDeaths") + deaths);

                    playFabManager.SetStatistics(
                        "TNM_NumOfKills",
                        playFabManager.GetStatistics("TNM_NumOfKills") + kills);

                    playFabManager.SetStatistics(
                        "TNM_NumOfBattles",
                        playFabManager.GetStatistics("TNM_NumOfBattles") + 1);

                    // An FFA win needs the local player first in Playerlist with a score above 1,
                    // or to be the only player. Because 0 was raised to 1, first place with a
                    // score of 1 or less against others counts as a loss.
                    if (RoomMenu.Playerlist.Count > 0 && RoomMenu.GetGameMode == GameMode.FFA)
                    {
                        if (RoomMenu.Playerlist[0].NickName == PhotonNetwork.player.NickName && (score > 1 || RoomMenu.Playerlist.Count == 1))
                        {
                            playFabManager.SetStatistics(
                                "TNM_NumOfWins",
                                playFabManager.GetStatistics("TNM_NumOfWins") + 1);
                            win = true;
                            playerSettingsData.Tournament.winsForSkins++;
                        }
                        else
                        {
                            playFabManager.SetStatistics(
                                "TNM_NumOfLesions",
                            playFabManager.GetStatistics("TNM_NumOfLesions") + 1);
                        }
                    }
                    else if (RoomMenu.GetGameMode == GameMode.TeamDeathMatch)
                    {
                        // Tournament team results use only the two team scores: a tie or Team 1
                        // ahead counts as a win, anything else as a loss.
                        if (RoomMenu.Team_1_Score == RoomMenu.Team_2_Score)
                        {
                            playFabManager.SetStatistics(
                                "TNM_NumOfWins",
                            playFabManager.GetStatistics("TNM_NumOfWins") + 1);
                            win = true;
                        }
                        else if (RoomMenu.Team_1_Score > RoomMenu.Team_2_Score)
                        {
                            playFabManager.SetStatistics(
                                "TNM_NumOfWins",
                            playFabManager.GetStatistics("TNM_NumOfWins") + 1);
                            win = true;
                        }
                        else
                        {
                            playFabManager.SetStatistics(
                                "TNM_NumOfLesions",
                            playFabManager.GetStatistics("TNM_NumOfLesions") + 1);
                        }
                    }

                    Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.TournamentMatchEnded(score, kills, deaths, win);
                    // Stores the updated tournament and progress data as JSON under the
                    // "Tournament" and "Progress" keys.
                    playFabManager.SetUserData("Tournament", JsonConvert.SerializeObject(
                       playerSettingsData.Tournament), false);
                    RoomMenu.ApplyRecentPlayers(playerSettingsData);
                    playFabManager.SetUserData("Progress", JsonConvert.SerializeObject(
                       playerSettingsData.Progress), false);
                }
                else if (RoomMenu.GetGameMode == GameMode.ED)
                {
                    if (score == 0)
                    {
                        score = 1;
                    }
                    RoomMenu.MatchResults.EXP = score;
                    // Stores the wave count from the spawn manager minus one.
                    RoomMenu.MatchResults.KilledWavesDeadites = GM.DeaditeSpawnManager.WavesCount - 1;

                    // Compared before the best score is raised below, so a new record is detected
                    // against the previous best.
                    RoomMenu.MatchResults.NewRecord = score > playFabManager.GetStatistics("ED_BestScore");

                    playFabManager.SetStatistics(
                        "ED_BestScore",
                        Mathf.Max(score, playFabManager.GetStatistics("ED_BestScore")));

                    playerSettingsData.Progress.TimeInBattle += (long)Time.timeSinceLevelLoad;
                    RoomMenu.ApplyRecentPlayers(playerSettingsData);

                    playFabManager.SetUserData("Progress", JsonConvert.SerializeObject(
                        playerSettingsData.Progress), false);

                    playFabManager.SetUserData("Weapons", JsonConvert.SerializeObject(
                        playerSettingsData.Weapons), false);

                    playFabManager.SetUserData("Items", JsonConvert.SerializeObject(
                        playerSettingsData.Items), false);
                    // Requests the top entry of ED_BestScore; OnLeaderboardListLoaded handles the
                    // reply, but only when finishNow is set.
                    Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabGameService.GetLeaderboard(
                        "ED_BestScore", 0, 1, false);
                    Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.EvilDeadMatchEnded(score);
                    Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.LastMatchResult = MatchResultState.None;
                }
                else
                {
                    // The level and experience from before the match go to MatchResults for the
                    // results screen.
                    int oldLevel = playerSettingsData.Progress.CurrentLevel;
                    long oldEXP = playerSettingsData.Progress.Experience;
                    RoomMenu.MatchResults.OldLevel = oldLevel;
                    RoomMenu.MatchResults.OldEXP = oldEXP;

                    if (score == 0)
                    {
                        score = 1;
                    }
                    RoomMenu.MatchResults.EXP = score;

                    // With a boost, score is scaled and the extra is recorded; example score 40
                    // with coefficient 1.5 becomes 60 with BoostEXP 20. Without a boost, score
                    // stays the same and the boosted amount is stored as
                    // BoostExperienceLateActivation.
                    if (m_Manager != null && m_Manager.BoostExperienceActivated)
                    {
                        score = Mathf.RoundToInt(score * m_Manager.BoostExperienceCoef);
                        RoomMenu.MatchResults.BoostEXP = score - RoomMenu.MatchResults.EXP;
                    }
                    else if (m_Manager != null)
                    {
                        RoomMenu.MatchResults.BoostExperienceLateActivation = Mathf.RoundToInt(score * m_Manager.BoostExperienceCoef);
                    }

                    RoomMenu.MatchResults.AdEXP = 0;

                    // Each pass looks up the experience needed for the next level and levels up
                    // while the new total meets it. Example: level 3, 950 experience plus 100
                    // gives 1050, and a level-4 threshold of 1000 moves to level 4 before level 5
                    // is checked. A failed lookup ends the loop.
                    oldEXP += score;
                    List<long> newScores = new List<long>();
                    while (Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetScoresToLevelUp(new int[] { oldLevel + 1 }, ref newScores)
                        && oldEXP >= newScores[0])
                    {
                        oldLevel++;
                        playerSettingsData.Progress.CurrentLevel = oldLevel;
                        newScores.Clear();
                    }

                    // A value of -1 means the level did not change; otherwise the previous level
                    // is passed on.
                    if (RoomMenu.MatchResults.OldLevel == playerSettingsData.Progress.CurrentLevel)
                    {
                        MainSceneConnection.oldLevelNumber = -1;
                    }
                    else
                    {
                        MainSceneConnection.oldLevelNumber = RoomMenu.MatchResults.OldLevel;
                    }

                    playerSettingsData.Progress.Experience = oldEXP;

                    playFabManager.SetStatistics(
                        "BestScore",
                        Mathf.Max(score, playFabManager.GetStatistics("BestScore")));

                    playFabManager.SetStatistics(
                        "MaxKills",
                        Mathf.Max(kills, playFabManager.GetStatistics("MaxKills")));


                    playFabManager.SetStatistics(
                        "NumOfDeaths",
                        playFabManager.GetStatistics("NumOfDeaths") + deaths);

                    playFabManager.SetStatistics(
                        "NumOfKills",
                        playFabManager.GetStatistics("NumOfKills") + kills);

                    playFabManager.SetStatistics(
                        "NumOfBattles",
                        playFabManager.GetStatistics("NumOfBattles") + 1);

                    // Rating points are added only: 15, 10 or 5 for FFA places one to three, and
                    // 15 when Team 1 leads. A team tie sets win but adds neither a win nor rating.
                    RoomMenu.MatchResults.Rating = 0;
                    if (RoomMenu.Playerlist.Count > 0 && RoomMenu.GetGameMode == GameMode.FFA)
                    {
                        if (RoomMenu.Playerlist[0].NickName == PhotonNetwork.player.NickName && (score > 1 || RoomMenu.Playerlist.Count == 1))
                        {
                            RoomMenu.MatchResults.Rating += 15;
                            playFabManager.SetStatistics(
                                "NumOfWins",
                            playFabManager.GetStatistics("NumOfWins") + 1);
                            win = true;
                        }
                        else
                        {
                            if (RoomMenu.Playerlist.Count > 1 && RoomMenu.Playerlist[1].NickName == PhotonNetwork.player.NickName)
                            {
                                RoomMenu.MatchResults.Rating += 10;
                            }
                            else if (RoomMenu.Playerlist.Count > 2 && RoomMenu.Playerlist[2].NickName == PhotonNetwork.player.NickName)
                            {
                                RoomMenu.MatchResults.Rating += 5;
                            }
                            playFabManager.SetStatistics(
                                "NumOfLesions",
                            playFabManager.GetStatistics("NumOfLesions") + 1);
                        }
                    }
                    else if (RoomMenu.GetGameMode == GameMode.TeamDeathMatch)
                    {
                        if (RoomMenu.Team_1_Score == RoomMenu.Team_2_Score)
                        {
                            win = true;
                        }
                        else if (RoomMenu.Team_1_Score > RoomMenu.Team_2_Score)
                        {
                            playFabManager.SetStatistics(
                                "NumOfWins",
                            playFabManager.GetStatistics("NumOfWins") + 1);
                            RoomMenu.MatchResults.Rating += 15;
                            win = true;
                        }
                        else
                        {
                            playFabManager.SetStatistics(
                                "NumOfLesions",
                            playFabManager.GetStatistics("NumOfLesions") + 1);
                        }
                    }

                    // Adds this match's rating to the stored total, e.g. 30 + 10 = 40. A negative
                    // stored total that stays below 0 is clamped to 0, and the match rating shown
                    // is then 0.
                    int score_r = playFabManager.GetStatistics("Rating");
                    score_r += RoomMenu.MatchResults.Rating;
                    if (score_r < 0)
                    {
                        RoomMenu.MatchResults.Rating = 0;
                        score_r = 0;
                    }

                    playerSettingsData.Progress.TimeInBattle += (long)Time.timeSinceLevelLoad;
                    RoomMenu.ApplyRecentPlayers(playerSettingsData);

                    playFabManager.SetUserData("Progress", JsonConvert.SerializeObject(
                        playerSettingsData.Progress), false);

                    playFabManager.SetUserData("Weapons", JsonConvert.SerializeObject(
                        playerSettingsData.Weapons), false);

                    playFabManager.SetUserData("Items", JsonConvert.SerializeObject(
                        playerSettingsData.Items), false);

                    playFabManager.SetStatistics("Rating", score_r);
                    // Of the three branches, only this regular branch calls SendUserData here.
                    playFabManager.SendUserData(null);
                    Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.MatchEnded(score, kills, deaths, win, RoomMenu.MatchResults.Rating);
                    // Analytics read the totals that were just updated above.
                    Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackKills(playFabManager.GetStatistics("NumOfKills"));

                    if (win)
                    { Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackWins(playFabManager.GetStatistics("NumOfWins")); }
                    else
                    { Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackLose(); }

                    Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackBattle(playFabManager.GetStatistics("NumOfBattles"));
                }
            }
        }
    }

    public void FinishRoundNow()
    {
        finishNow = true;
    }

    /// <summary>
    /// Example: RoundDuration 600, reference 1000 and network time 1250 give a countdown of 350 and
    /// 250 seconds elapsed. The end branch reads as (countdown nearly 0 and level loaded over 10
    /// seconds and a reference set) or finishNow. The final else covers a non-positive countdown
    /// without those conditions, and retries Refresh.
    /// </summary>
    void FixedUpdate()
    {
        if (!ready)
        {
            return;
        }
        float countdown = RoundDuration - ((float)PhotonNetwork.time - m_Reference);
        if (countdown > 0 && !finishNow)
        {
            CurrentTime = countdown;
            timeSinceRoundStart = (float)PhotonNetwork.time - m_Reference;
        }
        else if (countdown <= 0.001f && Time.timeSinceLevelLoad > 10 && m_Reference > 0 || finishNow)
        {
            // IsFinish makes the end work run once even though FixedUpdate keeps reaching this
            // branch.
            if (!RoomMenu.IsFinish)
            {
                RoomMenu.IsFinish = true;
                // Bots stop spawning at round end except in the ED mode.
                if (m_Manager != null && RoomMenu.GetGameMode != GameMode.ED)
                {
                    m_Manager.BotCanSpawn = false;
                }

                if (RoomMenu.PausePanel != null && RoomMenu.PausePanel.gameObject.activeSelf)
                {
                    RoomMenu.PausePanel.gameObject.SetActive(false);
                }

                if (RoomMenu.GamePlayHUD != null && !RoomMenu.GamePlayHUD.gameObject.activeSelf)
                {
                    RoomMenu.GamePlayHUD.gameObject.SetActive(true);
                }

                CurrentTime = 0;
                if (RoomMenu.GetGameMode == GameMode.ED)
                {
                    Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.LaunchDeaditeModeCountForPromoIap++;
                }
                // Only the master sends match-type analytics. It counts present and departed
                // players whose "JoinedFromLobby" property is true.
                if (PhotonNetwork.isMasterClient)
                {
                    int friendsPlayers = 0;
                    List<PhotonPlayer> realPlayerList = new List<PhotonPlayer>();
                    realPlayerList.AddRange(PhotonNetwork.playerList);
                    realPlayerList.AddRange(GM.PlayersLeft);

                    foreach (PhotonPlayer player in realPlayerList)
                    {
                        if (player.CustomProperties.ContainsKey("JoinedFromLobby"))
                        {
                            var joinedFromLobby = (bool)player.CustomProperties["JoinedFromLobby"];
                            if (joinedFromLobby)
                            {
                                friendsPlayers++;
                            }
                        }
                    }
                    if (RoomMenu.GetGameMode == GameMode.ED)
                    {
                        // In ED, analytics are sent only when the master is alone in the room: for
                        // two or more lobby friends, otherwise for departed partners, otherwise
                        // for a solo match.
                        if (PhotonNetwork.playerList.Length == 1)
                        {
                            if (friendsPlayers >= 2)
                            {
                                Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackDeaditeFriendsMatchCoope();
                            }
                            else if (GM.PlayersLeft.Count > 0)
                            {
                                Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackDeaditeMatchCoope();
                            }
                            else
                            {
                                Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackDeaditeMatchAlone();
                            }
                        }
                    }
                    else
                    {
                        Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackAllPlayersBattle();

                        if (PhotonNetwork.playerList.Length >= 2)
                        {
                            Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackRealPlayersBattle();
                        }

                        if (friendsPlayers >= 2)
                        {
                            Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackFriendsMatch();
                        }
                    }
                }

                // Runs on every client for its own player, followed by the round-end event.
                SaveStatistics();
                bl_EventHandler.OnRoundEndEvent();
            }
        }
        else
        {
            Refresh();
        }
    }

    /// <summary>
    /// With no room it disconnects and returns. A non-master takes the published start time if
    /// present, and otherwise leaves m_Reference unchanged. Each call on the master restarts the
    /// round from the current network time and republishes it.
    /// </summary>
    private void Refresh()
    {
        if (PhotonNetwork.room == null)
        {
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }
            return;
        }

        if (!PhotonNetwork.isMasterClient && PhotonNetwork.room.CustomProperties.ContainsKey("StartTimeRoom"))
        {
            // The master stores the value as a float, so this cast matches that type.
            m_Reference = (float)PhotonNetwork.room.CustomProperties["StartTimeRoom"];
        }
        else if (PhotonNetwork.isMasterClient)
        {
            m_Reference = (float)PhotonNetwork.time;
            ExitGames.Client.Photon.Hashtable setval = new ExitGames.Client.Photon.Hashtable();
            setval.Add("StartTimeRoom", m_Reference);
            PhotonNetwork.room.SetCustomProperties(setval);

            // A player with no wins, unfinished training and no tournament gets the room closed at
            // once and the training hint queued. "RoomClosed" is written with the current flag
            // either way.
            if (!roomClosed && !PhotonNetwork.offlineMode)
            {
                PlayFabManager playFabManager = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance;

                if (playFabManager != null && playFabManager.GetStatistics("NumOfWins") <= 0 &&
                    playFabManager.PlayerSettings != null &&
                    !playFabManager.PlayerSettings.Progress.TrainingCompleted &&
                    !playFabManager.PlayerSettings.Tournament.TournamentMode)
                {
                    roomClosed = true;
                    showTrainingMatchHintNeeded = true;
                }

                ExitGames.Client.Photon.Hashtable setval2 = new ExitGames.Client.Photon.Hashtable();
                setval2.Add("RoomClosed", roomClosed);
                PhotonNetwork.room.SetCustomProperties(setval2);
            }
        }
    }

    /// <summary>
    /// Uses the first entry as the world best, or 0 for an empty or null list. Because
    /// SaveStatistics sets EXP to at least 1 in the ED branch, an empty list always counts as a new
    /// world record.
    /// </summary>
    private void OnLeaderboardListLoaded(string statName, List<PlayerLeaderboardEntry> leaderboard, bool aroundPlayer, bool isFriends)
    {
        if (statName == "ED_BestScore" && finishNow)
        {
            int topPlayerValue = 0;
            if (leaderboard != null && leaderboard.Count > 0)
            {
                topPlayerValue = leaderboard[0].StatValue;
            }

            RoomMenu.MatchResults.NewWorldRecord = RoomMenu.MatchResults.EXP > topPlayerValue;
            RoomMenu.MatchResults.OnGetBestScoreLeaderboard?.Invoke(topPlayerValue);
        }
    }
}
