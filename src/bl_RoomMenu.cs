/*
 * Runs the in-room match flow for the local client. It shows the pause/deploy panel with respawn
 * and deploy countdowns, spawns the local player and bots on deploy, rebuilds and sorts the
 * scoreboard lists every physics step, and handles leaving the room with a fade back to the return
 * scene. Photon join and leave callbacks feed a per-match list of recent opponents, which is
 * merged into the PlayFab progress data and saved before the scene changes. A tournament match
 * left with one player is finished after a delay unless someone joins. Incoming voice frames set a
 * peak level that LateUpdate uses to duck the music and sound-effects mixer group while a speaker
 * is playing.
 */
using Facebook.Unity;
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using CytaVan.Common.UI;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using EvmeTra.Game;
using EvmeTra.UI.Game.PopupResults;
using EvmeTra.UI.Common;

/// <summary>
/// All informatinon you can need about the game of the current room
/// </summary>
public class bl_RoomMenu : bl_PhotonHelper
{
    [SerializeField] private AudioMixerGroup musicAndSoundFX;
    /// <summary>
    /// Set once a gamepad is detected, so the gamepad controls popup is opened at most once per
    /// instance.
    /// </summary>
    bool isShowPopupGamepad = false;

    /// <summary>
    /// Must be set again every frame to keep the ducking going, because LateUpdate resets it to
    /// false after using it.
    /// </summary>
    [HideInInspector] public bool SpeakerIsPlaying;
    [HideInInspector] public bool isPlaying;
    /// <summary>
    /// Written by FixedUpdate in TDM: Team_1_Score is the local player's team and Team_2_Score the
    /// other team.
    /// </summary>
    [HideInInspector] public int Team_1_Score;
    [HideInInspector] public int Team_2_Score;


    /// <summary>
    /// Scoreboard lists that FixedUpdate rebuilds each step. m_playerlist is used for FFA and ED,
    /// m_playerlist1 for the local player's team in TDM and m_playerlist2 for the other team; each
    /// is sorted by GetSortPlayerByScore.
    /// </summary>
    private List <PhotonPlayer> m_playerlist = new List<PhotonPlayer>();
    private List <PhotonPlayer> m_playerlist1 = new List<PhotonPlayer>();
    private List <PhotonPlayer> m_playerlist2 = new List<PhotonPlayer>();

    public List<PhotonPlayer> Playerlist { get { return m_playerlist; } set { m_playerlist = value; } }
    public List<PhotonPlayer> Playerlist1 { get { return m_playerlist1; } set { m_playerlist1 = value; } }
    public List<PhotonPlayer> Playerlist2 { get { return m_playerlist2; } set { m_playerlist2 = value; } }

    public bool IsFinish { get { return isFinish; } set { isFinish = value; } }

    /// <summary>
    /// True while the pause/deploy panel is up. Update runs the countdowns and the leave-room
    /// button only while it is set, and Deploy exits early when it is false.
    /// </summary>
    [HideInInspector]
    public bool showMenu = true;
    private bool isFinish = false;
    /// <summary>
    /// Set by OnLeftRoom; once set, Deploy no longer destroys or spawns the local player.
    /// </summary>
    private bool RequestLeft;
    private bl_GameManager GM;
    private bl_Crosshair _crossHair;

    [Header("Global")]
    private string _leftRoomReturnScene = "MainScene";
    public string LeftRoomReturnScene { get { return _leftRoomReturnScene; } set { _leftRoomReturnScene = value; } }

    [Header("Map Camera")]
    public bool RotateCamera = true;
    public float RotSpeed = 5.0f;

    [Header("UI")]
    [SerializeField] private EvmeTra.UI.Game.PopupResults.ResultsController _resultsPanel;
    public EvmeTra.UI.Game.PopupResults.ResultsController ResultsPanel { get { return _resultsPanel; } }
    [SerializeField] private GameObject _playerControls;
    public GameObject PlayerControls { get { return _playerControls; } }
    [SerializeField] private EvmeTra.UI.Game.GamePlayHUD.GamePlayHUDController _gamePlayHud;
    public EvmeTra.UI.Game.GamePlayHUD.GamePlayHUDController GamePlayHUD { get { return _gamePlayHud; } }
    [SerializeField] private EvmeTra.UI.Game.Pause.PauseController _pausePanel;
    public EvmeTra.UI.Game.Pause.PauseController PausePanel { get { return _pausePanel; } }
    [SerializeField] private EvmeTra.UI.Game.SpectatorController _spectator;
    public EvmeTra.UI.Game.SpectatorController Spectator { get { return _spectator; } }
    [SerializeField] private Animator fadeBlack;
    [SerializeField] private LoadingMatch loadingMatch;
    [SerializeField] private float deployAfter = 20.0f;
    [SerializeField] private bool allowSpawnPlayer = true;
    public bool AllowSpawnPlayer { set { allowSpawnPlayer = value; } }
    public bool IsTutor { get { return GM != null ? GM.IsTutor : false; } }
    /// <summary>
    /// Countdowns decremented in Update. They run down to -1 rather than 0, so the shown value
    /// (clamped at 0 and rounded up) reads "0" for about a second before the button switches or
    /// auto-deploy fires.
    /// </summary>
    private float respawnInTimeout;
    private float deployTimeout;
    private float respawnIn;
    public float RespawnIn { set { respawnIn = value; } }
    /// <summary>
    /// Linear volume factor from 0 to 1. LateUpdate eases it toward its target and maps it onto the
    /// mixer's decibel range.
    /// </summary>
    private float musicAndSoundFXVolume = 1f;
    /// <summary>
    /// Largest squared sample of the most recent voice frame, written by OnAudioFrame and cleared
    /// in LateUpdate when no speaker played.
    /// </summary>
    private float audioFrameLevelMax = 0f;
    /// <summary>
    /// Cleared by Stop and restored one second after the pause panel is shown again; it gates the
    /// leave-room button in Update.
    /// </summary>
    bool canUseQuitButton = true;

    // statistics
    bool isTrackEventStartBattle = false;

    // A way to store the details of the match coming in
    public MatchResultsInfo MatchResults = new MatchResultsInfo();

    private bl_RoundTime roundTime;
    public bl_RoundTime RoundTime
    {
        get { return roundTime; }
    }

    /// <summary>
    /// Subscribes to voice audio frames for the whole lifetime of the component; OnDestroy removes
    /// the handler.
    /// </summary>
    void Awake()
    {
        roundTime = GetComponent<bl_RoundTime>();

        UpdateMicrophoneDevice();

        PhotonVoiceNetwork.Client.OnAudioFrameAction += OnAudioFrame;
    }

    void OnDestroy()
    {
        if (PhotonVoiceNetwork.instance != null)
        {
            PhotonVoiceNetwork.Client.OnAudioFrameAction -= OnAudioFrame;
        }
    }

    /// <summary>
    /// Stores the frame's peak power as its largest squared sample, so the sign is ignored: a frame
    /// holding 0.2 and -0.5 gives 0.25. LateUpdate compares this with 0.1, which an absolute sample
    /// above about 0.316 exceeds.
    /// </summary>
    public void OnAudioFrame(int playerId, byte voiceId, float[] frame)
    {
        float peak = 0;
        for (var i = 0; i < frame.Length; i++)
        {
            var sample = frame[i];
            var pow2 = sample * sample;
            if (peak < pow2)
                peak = pow2;
        }
        audioFrameLevelMax = peak;
    }

    /// <summary>
    /// Without a connection nothing is initialised. With a loading screen, bots are spawned just
    /// before it hides, and the pause panel is shown and the round timer marked ready once it has
    /// hidden. Without a loading screen both happen immediately.
    /// </summary>
    void Start()
    {
        if (!isConnected)
        {
            return;
        }

        GM = GetComponent<bl_GameManager>();
        _crossHair = GetComponent<bl_Crosshair>();

        if (loadingMatch != null)
        {
            // Keeps the Update countdowns and the deploy path idle while the loading screen is up.
            showMenu = false;
            loadingMatch.OnBeforeHide = ()=>
            {
                StartCoroutine(SpawnBots());
            };
            loadingMatch.OnHide = () =>
            {
                ShowPausePanel();
                roundTime.Ready = true;
            };
            loadingMatch.ShowLoading(null);
        }
        else
        {
            ShowPausePanel();
            StartCoroutine(SpawnBots());
        }
        // The fade overlay stays hidden until FadeOut turns it on.
        fadeBlack.gameObject.SetActive(false);

        if (IsTutor)
        {
            // Workaround to apply mouse and joystick sensitivity without tutorial scene restart
            _pausePanel.View.SettingsController.View.OnBackBtnClickEvent += OnTutorSettingsBackBtnClick;
        }
        // Do not delete recent users after reconnect to lobby
        CheckRecentPlayers(null);
    }

    private void OnTutorSettingsBackBtnClick()
    {
        _crossHair.ShowAim();
    }

    private List<RecentPlayer> recentPlayers = new List<RecentPlayer>();

    // add all new recent players to list
    public void ApplyRecentPlayers(PlayerSettingsData ps)
    {       
        if (ps.Progress.RecentPlayers == null)
        {
            ps.Progress.RecentPlayers = new List<RecentPlayer>();
        }

        for (int i = 0; i < recentPlayers.Count; i++)
        {
            var rp = recentPlayers[i];
            if (ps.Progress.RecentPlayers.Find(x => x.PlayFabId == rp.PlayFabId) == null)
            {
                ps.Progress.RecentPlayers.Add(rp);
            }           
        }

        const int maxSize = 25;

        if(ps.Progress.RecentPlayers.Count > maxSize)
        {
            ps.Progress.RecentPlayers.RemoveRange(0, ps.Progress.RecentPlayers.Count - maxSize);
        }
    }

    // check player custom property and if exist and need we add new recent player
    private void CheckRecentPlayer(PhotonPlayer p)
    {
        if (p == null)
        {
            return;
        }

        string playFabId = (string)p.CustomProperties["PlayFabId"];

        if (!string.IsNullOrEmpty(playFabId) && recentPlayers.Find(x => x.PlayFabId == playFabId) == null)
        {
            RecentPlayer rp = new RecentPlayer();
            rp.PlayFabId = playFabId;
            rp.Name = p.NickName;
            recentPlayers.Add(rp);
        }
    }

    // try add new recent players if we done match
    private void CheckRecentPlayers(PhotonPlayer player)
    {
        CheckRecentPlayer(player);

        for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++)
        {
            PhotonPlayer p = PhotonNetwork.otherPlayers[i];
            if (p != null)
            {
                if (p.CustomProperties.ContainsKey("PlayFabId"))
                {                    
                    CheckRecentPlayer(p);
                }
            }
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        base.OnPhotonPlayerConnected(player);

        // A join cancels the pending tournament auto-finish. It can be stopped by name because
        // CheckPlayersForTournament started it by name.
        StopCoroutine("FinishMatchWithDelay");

        // for PlayFab
        CheckRecentPlayers(player);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        // because sometimes Photon not disconnect us after AndroidNatveFunctions.FacebookLogout()
        if (!PhotonNetwork.connected)
        {
            return;
        }

        // check for tournament
        CheckPlayersForTournament();

        // for PlayFab
        CheckRecentPlayers(player);
    }

    // if we in tornament mode and we left alone - need finish match
    private void CheckPlayersForTournament()
    {
        // look our info
        PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        // The delayed finish starts only in tournament mode, when no other players remain, the
        // match is not finished, a room exists and its Waiting property is false.
        if (ps != null && ps.Tournament.TournamentMode)
        {
            // if we alone - finish match
            if (PhotonNetwork.otherPlayers.Length == 0 && !IsFinish && PhotonNetwork.room != null)
            {
                // and need to play ...
                bool waiting = (bool)PhotonNetwork.room.CustomProperties["Waiting"];
                if (!waiting)
                {
                    StartCoroutine("FinishMatchWithDelay");
                }
            }
        }
    }

    // because slow internet can make room with one player and then he will get second and ...
    // and room become not alone soon
    // need to wait...
    private IEnumerator FinishMatchWithDelay()
    {
        // If another player joins within these 15 seconds, OnPhotonPlayerConnected stops this
        // coroutine; OnLeftRoom stops it too.
        yield return new WaitForSeconds(15);
        
        if (!IsFinish && roundTime != null)
        {
            roundTime.FinishRoundNow();
        }
    }

    /// <summary>
    /// Does nothing when no player settings are loaded. In tournament mode BotCanSpawn is cleared
    /// first. After a one-frame wait, only the master client spawns bots, and only when none exist
    /// yet. This lets the loading screen, Start and every Deploy call it without duplicating bots.
    /// </summary>
    private IEnumerator SpawnBots()
    {
        // Want to verify Tournament status here to know when to spawn bots
        PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (ps != null)
        {
            if (ps.Tournament.TournamentMode)
            {
                GM.BotCanSpawn = false;
            }

            yield return null;
            if (PhotonNetwork.isMasterClient)
            {
                if (GM.Bots == null || (GM.Bots != null && GM.Bots.Count == 0))
                {
                    GM.SpawnBots();
                }
            }
        }
    }

    /// <summary>
    /// Re-enables the leave-room button one second after the pause panel is shown again following
    /// Stop.
    /// </summary>
    private IEnumerator UseQuitButton()
    {
        yield return new WaitForSeconds(1f);
        canUseQuitButton = true;
    }

    /// <summary>
    /// Resets both countdown labels and timers to their configured values each time the panel
    /// opens, and picks the bottom button. Resume is used while playing; otherwise Respawn if a
    /// respawn delay is set, else Deploy. The room camera is switched on only when the local player
    /// is not in play.
    /// </summary>
    private void ShowPausePanel()
    {
        _pausePanel.View.DeployCountdown = deployAfter.ToString();
        _pausePanel.View.RespawnInCountdown = respawnIn.ToString();

        if (!canUseQuitButton)
        {
            StartCoroutine(UseQuitButton());
        }

        showMenu = true;
        if (!isPlaying)
        {
            GM.m_RoomCamera.gameObject.SetActive(true);
        }
        _resultsPanel.View.SwitchView(false);
        _pausePanel.gameObject.SetActive(true);

        if (isPlaying)
        {
            _pausePanel.View.ToggleResumeButton(EvmeTra.UI.Game.Pause.PauseView.BottomButton.Resume);
        }
        else
        {
            // Help solve error where button goes back to deploy if you pause during RespawnIn
            _pausePanel.View.ToggleResumeButton(respawnIn > 0? EvmeTra.UI.Game.Pause.PauseView.BottomButton.Respawn : EvmeTra.UI.Game.Pause.PauseView.BottomButton.Deploy);
        }
        // Both timers restart here, so reopening the pause panel while dead restarts the respawn
        // wait from respawnIn.
        deployTimeout = deployAfter;
        // Setting the respawn timer to a bad value makes your pause panel reset the deploy button incorrectly
        respawnInTimeout = respawnIn;
    }

    /// <summary>
    /// Some game to finish the match
    /// </summary>
    public void Stop()
    {
        canUseQuitButton = false;
        isPlaying = false;
        _pausePanel.gameObject.SetActive(false);
        _pausePanel.View.SettingsController.gameObject.SetActive(false);
        _resultsPanel.View.SwitchView(true);
    }

    /// <summary>
    /// Ignored once the match is finished. Otherwise it hides the HUD, controls and aim and unlocks
    /// the cursor so the panel can be used.
    /// </summary>
    public void ShowPause()
    {
        if (!isFinish)
        {
            ShowPausePanel();
            _gamePlayHud.gameObject.SetActive(false);
            _playerControls.SetActive(false);
            _crossHair.HideAim();
            bl_UtilityHelper.LockCursor(false);
        }
    }

    /// <summary>
    /// Started from Update. The old player is destroyed, then one frame passes before the UI
    /// switches to gameplay and the new player spawns. showMenu is cleared before that yield, so a
    /// Deploy started on the next frame, while the panel is still active, exits at the first check.
    /// </summary>
    IEnumerator Deploy()
    {
        if (!showMenu)
            yield break;

        if (!isTrackEventStartBattle)
        {
            isTrackEventStartBattle = true;
            // The number sent is the stored NumOfBattles statistic plus one, so the event counts
            // the battle being started.
            AnalyticsManager.Instance.TrackBattleStart(PlayFabManager.Instance.GetStatistics("NumOfBattles") + 1);
            PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (ps != null && ps.Tournament.TournamentMode && PhotonNetwork.isMasterClient)
            {
                AnalyticsManager.Instance.TrackTournamentMatchSuccess();
            }
        }
        AnalyticsManager.Instance.TrackGunDeployed();
        AnalyticsManager.Instance.TrackIPDeployed();

        if (!RequestLeft)
        {
            if (!isPlaying)
            {
                GM.DestroyPlayer(null);
            }
        }

        showMenu = false;
        
        yield return null;

        bl_UtilityHelper.LockCursor(true);
        _resultsPanel.View.SwitchView(true);
        _pausePanel.gameObject.SetActive(false);
        _pausePanel.View.SettingsController.gameObject.SetActive(false);
        _gamePlayHud.gameObject.SetActive(true);
        _playerControls.SetActive(true);
        _crossHair.ShowAim();

        if (!RequestLeft)
        {
            if (!isPlaying)
            {
                Team _myTeam = GetTeamEnum(PhotonNetwork.player);

                //this if is for tutorial mode, because you not select a team and need to set the team.
                if (_myTeam == Team.None)
                {
                    GM.SetPlayerTeam(PhotonNetwork.player);
                    _myTeam = GetTeamEnum(PhotonNetwork.player);
                }

                // The training hint is tried on each fresh spawn outside the tutorial.
                if (!IsTutor && roundTime != null)
                {
                    roundTime.TryToShowTrainingMatchHint();
                }

                // isPlaying is set only after spawning. A deploy while already alive therefore
                // takes the Resume path without a new spawn.
                GM.SpawnPlayer(_myTeam);
                StartCoroutine(SpawnBots());
                isPlaying = true;
            }
        }
    }

    /// <summary>
    /// Deploys when the resume button is released, or when the deploy countdown has run out and
    /// spawning is allowed. Either way the client must be in a room with the pause panel open, and
    /// the player must be alive or past the respawn wait. Outside the tutorial, Pause opens the
    /// panel; in the tutorial, Settings opens the settings page directly. The method then runs the
    /// countdowns, the leave button, the scoreboard, the camera spin, the microphone refresh and
    /// the gamepad popup.
    /// </summary>
    void Update()
    {
        if ((CrossPlatformInputManager.GetButtonUp("resume") || (deployTimeout <= -1 && allowSpawnPlayer)) &&
            PhotonNetwork.inRoom && _pausePanel.gameObject.activeSelf &&
            (isPlaying || (!isPlaying && respawnInTimeout <= -1)))
        {
            //player/spectator deploy
            StartCoroutine(Deploy());
        }
        else if (!IsTutor && CrossPlatformInputManager.GetButtonUp("Pause") && !_pausePanel.gameObject.activeSelf)
        {
            ShowPause();
        }
        else if (IsTutor && CrossPlatformInputManager.GetButtonUp("Settings"))
        {
            _pausePanel.View.SettingsController.SetPreviousPage();
            _pausePanel.View.SettingsController.gameObject.SetActive(true);
            _crossHair.HideAim();
        }

        if (showMenu)
        {
            if (!isPlaying)
            {
                // The respawn wait runs first; the deploy countdown starts only once
                // respawnInTimeout has reached -1. Example with respawnIn 3: the label shows 3, 2,
                // 1, 0, and after about 4 seconds the Deploy button replaces Respawn.
                if (respawnInTimeout > -1)
                {
                    respawnInTimeout -= Time.deltaTime;

                    if (respawnInTimeout <= -1)
                    {
                        // time out for showing the player/spectator deploy button and hide respawn button
                        _pausePanel.View.ToggleResumeButton(EvmeTra.UI.Game.Pause.PauseView.BottomButton.Deploy);
                    }
                    else
                    {
                        string respawnInCountdown = Mathf.CeilToInt(Mathf.Max(respawnInTimeout,0.0f)).ToString();
                        if (_pausePanel.View.RespawnInCountdown != respawnInCountdown)
                        {
                            _pausePanel.View.RespawnInCountdown = respawnInCountdown;
                        }
                    }
                }
                else if (deployTimeout > -1)
                {

                    // The deploy countdown pauses while settings or any popup are open, so the
                    // player is not auto-deployed while using them.
                    if ( !_pausePanel.View.SettingsController.gameObject.activeSelf &&
                        !DontDestroyMonoSingleton<PopupManager>.Instance.IsShowing)
                    {
                        deployTimeout -= Time.deltaTime;
                    }

                    // With deployAfter 20 the label reads 20 down to 0, and auto-deploy fires
                    // after about 21 seconds, once deployTimeout reaches -1. The label is written
                    // only when its text changes.
                    string deployCountdown = Mathf.CeilToInt(Mathf.Max(deployTimeout,0.0f)).ToString();
                    if (_pausePanel.View.DeployCountdown != deployCountdown)
                    {
                        _pausePanel.View.DeployCountdown = deployCountdown;
                    }
                }
            }

            // Reachable only while the menu is shown and quitting is allowed. Leaving during a
            // tournament submits a score of 0 for the current match.
            if (canUseQuitButton && CrossPlatformInputManager.GetButtonUp("leftroom"))
            {
                AnalyticsManager.Instance.TrackChurn();
                LeftOfRoom();
                PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                bool isTournament = ps != null && ps.Tournament.TournamentMode;
                // GameOn Tournament submit first kill for loser player
                if(isTournament)
                {
                    GameOnAPI.Instance.SubmitScore(GameOnManager.currentMatchId, 0, null,null);
                }
            }
        }


        // The scoreboard is shown while the button is held and hidden on release, but only if the
        // list for the current mode has entries. Aim is toggled only during gameplay, not while
        // the menu is open.
        if (CrossPlatformInputManager.GetButtonDown("ScoreBoard"))
        {
            bool hasPlayers = false;
            if (GetGameMode == GameMode.FFA)
            {
                if (m_playerlist.Count > 0)
                {
                    hasPlayers = true;
                }
            }
            else if (GetGameMode == GameMode.TDM)
            {
                if (m_playerlist1.Count > 0 || m_playerlist2.Count > 0)
                {
                    hasPlayers = true;
                }
            }
            else if (GetGameMode == GameMode.ED)
            {
                if (m_playerlist.Count > 0)
                {
                    hasPlayers = true;
                }
            }

            if (hasPlayers)
            {
                _resultsPanel.ShowPopupResults();

                if (!showMenu)
                {
                    _crossHair.HideAim();
                }
            }
        }
        else if (CrossPlatformInputManager.GetButtonUp("ScoreBoard"))
        {
            if (_resultsPanel.View.PopupResults.activeSelf)
            {
                _resultsPanel.HidePopupResults();

                if (!showMenu)
                {
                    _crossHair.ShowAim();
                }
            }
        }

        // Spins this object while the player is not in play, at RotSpeed degrees per second (5 by
        // default).
        if (RotateCamera && !isPlaying)
            transform.Rotate(Vector3.up * Time.deltaTime * RotSpeed);

        // Polled every frame, so a microphone added or removed during the match is picked up.
        UpdateMicrophoneDevice();

        if (!isShowPopupGamepad && CrossPlatformInputManager.IsGamePadConnected)
        {
            isShowPopupGamepad = true;
            PopupGamepadControls popupGamepadControls = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGamepadControls>();
            if (popupGamepadControls != null)
            {
                popupGamepadControls.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Ducks music and sound effects to 0.4 while a speaker is playing and the last voice peak is
    /// above 0.1; otherwise it restores 1. The factor eases toward the target by twice deltaTime
    /// per frame and maps linearly onto -80 to 0 dB, so 0.4 gives -48 dB and 1 gives 0 dB. When no
    /// speaker played this frame, the stored peak is cleared so an old level cannot keep the
    /// ducking on.
    /// </summary>
    private void LateUpdate()
    {
        float targetVolume = 1f;

        if (SpeakerIsPlaying)
        {
            targetVolume = audioFrameLevelMax > 0.1f ? 0.4f : 1f;
        }
        else
        {
            audioFrameLevelMax = 0f;
        }

        if (musicAndSoundFXVolume != targetVolume)
        {
            musicAndSoundFXVolume = Mathf.Lerp(musicAndSoundFXVolume, targetVolume, Time.deltaTime * 2f);
            musicAndSoundFX.audioMixer.SetFloat("musicAndSoundFXVolume", Mathf.Lerp(-80f, 0f, musicAndSoundFXVolume));
        }

        SpeakerIsPlaying = false;
    }

    /// <summary>
    /// Applies only to the Unity microphone source. It selects the first listed device whenever
    /// that differs from the current one, and installs a factory that prefers a recorder's own
    /// device. When no devices remain, both the device and the factory are cleared. The sampling
    /// rate is read once, when the factory is built.
    /// </summary>
    private void UpdateMicrophoneDevice()
    {
        if (PhotonVoiceSettings.Instance.MicrophoneType == PhotonVoiceSettings.MicAudioSourceType.Unity)
        {
            if (Microphone.devices.Length > 0)
            {
                if (PhotonVoiceNetwork.MicrophoneDevice != Microphone.devices[0])
                {
                    Debug.Log("Microphone.devices = " + Microphone.devices.ToStringFull());
                    PhotonVoiceNetwork.MicrophoneDevice = Microphone.devices[0];
                    int freq = (int)PhotonVoiceSettings.Instance.SamplingRate;
                    PhotonVoiceNetwork.AudioSourceFactory = rec => new MicWrapperExt(rec.MicrophoneDevice != null ? rec.MicrophoneDevice : PhotonVoiceNetwork.MicrophoneDevice, freq);
                }
            }
            else if (!string.IsNullOrEmpty(PhotonVoiceNetwork.MicrophoneDevice))
            {
                PhotonVoiceNetwork.MicrophoneDevice = null;
                PhotonVoiceNetwork.AudioSourceFactory = null;
            }
        }
    }

    /// <summary>
    /// Skips all work once the match is finished or outside a room. The lists are rebuilt from
    /// scratch each physics step, bots and departed players included. A list with more entries than
    /// the room allows removes bots: all bots in FFA and ED, or that side's bots in TDM once a side
    /// exceeds half of MaxPlayers.
    /// </summary>
    void FixedUpdate()
    {
        if (isFinish) return;

        if (PhotonNetwork.room == null)
        {
            return;
        }

        if (GetGameMode == GameMode.FFA || GetGameMode == GameMode.ED)
        {
            m_playerlist.Clear();
            m_playerlist = GetPlayerList;
            
            if (m_playerlist.Count > 0 && m_playerlist != null)
            {
                if (m_playerlist.Count > PhotonNetwork.room.MaxPlayers)
                {
                    GM.DestroyBotAsTeam(Team.All);
                }

                m_playerlist.Sort(GetSortPlayerByScore);
            }
        }
        else if (GetGameMode == GameMode.TDM)
        {
            Team myTeam = GetTeamEnum(PhotonNetwork.player);
            
            // Scores are read from the room properties through GetRoomScore.
            Team_1_Score = GetRoomScore(myTeam);
            Team_2_Score = GetRoomScore(myTeam == Team.Delta ? Team.Recon : Team.Delta);

            //the first team is yours
            m_playerlist1.Clear();
            m_playerlist1 = myTeam == Team.Delta ? GetDeltaPlayerList : GetReconPlayerList;
            if (m_playerlist1.Count > 0 && m_playerlist1 != null)
            {
                // Example: with MaxPlayers 10 a side is full at 5, so 6 entries on one side remove
                // that side's bots.
                if (m_playerlist1.Count > (PhotonNetwork.room.MaxPlayers / 2))
                {
                    GM.DestroyBotAsTeam(myTeam == Team.Delta ? Team.Delta : Team.Recon);
                }

                m_playerlist1.Sort(GetSortPlayerByScore);
            }

            m_playerlist2.Clear();
            m_playerlist2 = myTeam == Team.Delta ? GetReconPlayerList : GetDeltaPlayerList;
            if (m_playerlist2.Count > 0 && m_playerlist2 != null)
            {
                if (m_playerlist2.Count > (PhotonNetwork.room.MaxPlayers / 2))
                {
                    GM.DestroyBotAsTeam(myTeam == Team.Delta ? Team.Recon : Team.Delta);
                }

                m_playerlist2.Sort(GetSortPlayerByScore);
            }
        }
    }

    /// <summary>
    /// Leave the current room
    /// </summary>
    public void LeftOfRoom()
    {
        //disable cursor
        bl_UtilityHelper.LockCursor(false);
        EvmeTra.App.TreesController.Instance.DisableAllTrees();
        if (PhotonNetwork.connected && PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom(true);
        }
        else
        {
            //Force Left
            OnLeftRoom();
        }
    }

    /// <summary>
    /// Stops the round timer and bot spawning. In an unfinished match it fades out and returns to
    /// LeftRoomReturnScene. After the match has finished it only removes the local player and hides
    /// all gameplay UI, leaving the results view shown.
    /// </summary>
    public override void OnLeftRoom()
    {
        StopCoroutine("FinishMatchWithDelay");

        RequestLeft = true;
        roundTime.enabled = false;

        GM.RoomCameraActivated = true;
        GM.BotCanSpawn = false;

        if (!isFinish)
        {
            StartCoroutine(FadeOut());
        }
        else
        {
            GM.DestroyPlayer(GM.OurPlayer);
            _pausePanel.gameObject.SetActive(false);
            _resultsPanel.View.SwitchView(true);
            _pausePanel.View.SettingsController.gameObject.SetActive(false);
            _gamePlayHud.gameObject.SetActive(false);
            _playerControls.SetActive(false);
            _crossHair.HideAim();
            _crossHair.CrossRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Get a specific team score
    /// </summary>
    private int GetRoomScore(Team team)
    {
        if (PhotonNetwork.room != null)
        {
            object value;
            var key = (team == Team.Delta || team == Team.Players) ? "Team1Score" : "Team2Score";
            if (PhotonNetwork.room.CustomProperties.TryGetValue(key, out value))
            {
                return (int)value;
            }
        }
        return 0;
    }


    /// <summary>
    /// Get a players list by team
    /// </summary>
    /// <param name="team"></param>
    private List<PhotonPlayer> GetPlayerListByTeam(Team team, bool withBots = true)
    {
        List<PhotonPlayer> list = new List<PhotonPlayer>();
        List<string> used = new List<string>();
        foreach (PhotonPlayer p in PhotonNetwork.playerList)
        {
            if (!p.IsInactive)
            {
                if ((string)p.CustomProperties["Team"] == team.ToString())
                {
                    list.Add(p);
                }
            }
            //search too info of bots in the room
            if (withBots && GM.Bots != null)
            {
                foreach (var b in GM.Bots)
                {
                    if (b != null)
                    {
                        bl_AISync sync = b.GetComponent<bl_AISync>();
                        if (team == sync.Team && !used.Contains(sync.aiName))
                        {
                            list.Add(sync.UpdatePhotonPlayer());
                            used.Add(sync.aiName);
                        }
                    }
                }
            }
        }

        foreach (PhotonPlayer p in GM.PlayersLeft)
        {
            if (((string)p.CustomProperties["Team"]) == team.ToString())
            {
                list.Add(p);
            }
        }
        return list;
    }

    /// <summary>
    /// Get Full Players and Bots list 
    /// </summary>
    public List<PhotonPlayer> GetPlayerList
    {
        // ED lists the Players team; all other modes list Team.All.
        get
        {
            if (GetGameMode == GameMode.ED)
            {
                return GetPlayerListByTeam(Team.Players, true);
            }
            else
            {
                return GetPlayerListByTeam(Team.All, true);
            }
        }
    }

    public List<PhotonPlayer> GetDeltaPlayerList
    {
        get
        {
            return GetPlayerListByTeam(Team.Delta, true);
        }
    }

    public List<PhotonPlayer> GetReconPlayerList
    {
        get
        {
            return GetPlayerListByTeam(Team.Recon, true);
        }
    }

    public int GetPlayerInDeltaCount
    {
        // Each count builds a fresh list, so every read costs a full scan of players and bots.
        get
        {
            return GetDeltaPlayerList.Count;
        }
    }

    public int GetPlayerInReconCount
    {
        get
        {
            return GetReconPlayerList.Count;
        }
    }

    /// <summary>
    /// Orders by kills, highest first. If either player lacks a Kills property, the pair compares
    /// as equal.
    /// </summary>
    static int GetSortPlayerByKills(PhotonPlayer player1, PhotonPlayer player2)
    {
        if (player1.CustomProperties["Kills"] != null && player2.CustomProperties["Kills"] != null)
        {
            return (int)player2.CustomProperties["Kills"] - (int)player1.CustomProperties["Kills"];
        }
        return 0;
    }

    /// <summary>
    /// Comparison for List.Sort. Higher Score comes first, ties are broken by more Kills, then by
    /// fewer Deaths, and missing values count as 0. Example: both scores are 10 and kills are 3 and
    /// 5, giving 5 - 3 = 2, so the second player sorts first.
    /// </summary>
    static int GetSortPlayerByScore(PhotonPlayer player1, PhotonPlayer player2)
    {
        int score1 = player1.CustomProperties["Score"] != null ? (int)player1.CustomProperties["Score"] : 0;
        int score2 = player2.CustomProperties["Score"] != null ? (int)player2.CustomProperties["Score"] : 0;
        int difference = score2 - score1;

        if (difference == 0)
        {
            score1 = player1.CustomProperties["Kills"] != null ? (int)player1.CustomProperties["Kills"] : 0;
            score2 = player2.CustomProperties["Kills"] != null ? (int)player2.CustomProperties["Kills"] : 0;
            difference = (score2 - score1);

            if (difference == 0)
            {
                score1 = player1.CustomProperties["Deaths"] != null ? (int)player1.CustomProperties["Deaths"] : 0;
                score2 = player2.CustomProperties["Deaths"] != null ? (int)player2.CustomProperties["Deaths"] : 0;
                difference = (score1 - score2);
            }
        }
        return difference;
    }

    /// <summary>
    /// Back to
    /// </summary>
    IEnumerator LoadRoomReturnScene()
    {
        yield return new WaitForSeconds(0.05f);
        bl_UtilityHelper.LoadLevel(LeftRoomReturnScene);
    }

    /// <summary>
    /// If the results controller marks a level between the old and current level as just unlocked,
    /// the scene loads only after the user data has been sent. Otherwise it loads immediately.
    /// </summary>
    IEnumerator MarkJustUnlocked(EvmeTra.UI.Game.PopupResults.MatchResultsController matchResultsController, int curLevel)
    {
        yield return new WaitForSeconds(0.05f);

        bool dataUpdating = false;

        if (matchResultsController.MarkJustUnlocked(MatchResults.OldLevel, curLevel))
        {
            dataUpdating = true;
            // We need to wait for any calls to finish that are updating level data
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SendUserData(() =>
            {
                StartCoroutine(LoadRoomReturnScene());
            });
        }
        if (!dataUpdating)
        {
            bl_UtilityHelper.LoadLevel(LeftRoomReturnScene);
        }
    }

    /// <summary>
    /// Clears customization data, plays the fade and waits half a second, then applies settings.
    /// With updateData and an authenticated client, it refreshes the combined store info and goes
    /// through MarkJustUnlocked if the level rose during the match. In every other case recent
    /// players are saved first. Each path then loads LeftRoomReturnScene.
    /// </summary>
    public IEnumerator FadeOut(bool updateData = false, EvmeTra.UI.Game.PopupResults.MatchResultsController matchResultsController = null)
    {
        CustomizationFactory.Clear();
        fadeBlack.gameObject.SetActive(true);
        fadeBlack.SetTrigger("FadeOut");
        yield return new WaitForSeconds(0.5f);
        bl_SettingPropiertis sett = GetComponent<bl_SettingPropiertis>();
        if (sett != null)
        {
            sett.SettingPropiertis();
        }

        if (updateData && DontDestroyMonoSingleton<PlayFabManager>.Instance.IsClientAuthenticated())
        {
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo(
            (success) =>
            {
                // We keep track of whether we marked as just unlocked
                // Determines whether we automatically move to the next level
                bool dataUpdating = false;

                if (matchResultsController != null)
                {
                    PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                    if (ps != null && MatchResults.OldLevel < ps.Progress.CurrentLevel)
                    {
                        dataUpdating = true;
                        StartCoroutine(MarkJustUnlocked(matchResultsController, ps.Progress.CurrentLevel));
                    }
                }
                
                if (!dataUpdating)
                {
                    StartCoroutine(LoadRoomReturnScene());
                }
            });
        }
        else
        {
            // this always called as part of OnLeftRoom!
            // so we need separate method to update recent players
            SetRecentPlayers(() =>
            {
                StartCoroutine(LoadRoomReturnScene());
            });
        }
    }

    // update list of recent players after game
    private void SetRecentPlayers(Action onCompleted)
    {
        PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (ps != null && DontDestroyMonoSingleton<PlayFabManager>.Instance.IsClientAuthenticated())
        {
            ApplyRecentPlayers(ps);
            if (recentPlayers.Count > 0)
            {
                // The whole Progress object is serialised to JSON under the Progress key before it
                // is sent.
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Progress", Newtonsoft.Json.JsonConvert.SerializeObject(ps.Progress));
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SendUserData(onCompleted);
                return;
            }
        }
        if(onCompleted != null)
        {
            onCompleted();
        }
    }

}
