/*
 * Runs the main menu scene: it signs the player in through PlayFab, connects to Photon, finds or
 * creates a match room and shows the menu popups. Awake sets up Photon and voice. Start registers
 * the PlayFab event handlers and then either asks for account data or logs in. PlayFab callbacks
 * lead through the privacy and name popups to ConnectPhoton, and Photon callbacks (OnJoinedLobby,
 * OnCreatedRoom, OnJoinedRoom) lead on to matchmaking in JoinOrCreateRoom and to loading the
 * level. Loading overlays record the time they were shown and are hidden no earlier than 2.5
 * seconds after that; hiding them starts CheckPopups, which shows the next popup and hands itself
 * to that popup as a callback. Static fields such as nextMatchId, IsDisconnected and
 * showGameModeLoading keep their values when the scene is reloaded.
 */
using CytaVan;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using Singleton = CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.InAppPurchases;
using CytaVan.Plugins.Analytics;
using CytaVan.Plugins.PromoIAP;
using CytaVan.UI.Menu.Shop;
using EvmeTra.App;
using EvmeTra.Game.Player;
using EvmeTra.UI.Common;
using EvmeTra.UI.Game.SplashScreen;
using EvmeTra.UI.Menu.MatchLobby;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Popups;
using EvmeTra.UI.Menu.Popups.DailyBonus;
using EvmeTra.UI.Menu.Popups.LostConnection;
using EvmeTra.UI.Menu.Popups.PlayerName;
using EvmeTra.UI.Popups;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
#pragma warning disable 108

public class MainSceneConnection : Photon.PunBehaviour
{
    public bool ShowPhotonStatus = false; 
    public bool ShowPhotonStatistics = false;
    
    [Header("Photon")]
    private string AppVersion = "1.7";
    /// <summary>
    /// Format string: {0} takes the match id in CheckRoom, and room names add "_" and a random
    /// number to it. Filling {0} with an empty string gives the shared prefix that JoinOrCreateRoom
    /// looks for in any room name.
    /// </summary>
    [SerializeField] private string RoomNamePrefix = "LovattoRoom {0}";
    public float UpdateServerListEach = 2;
    /// <summary>
    /// Set in CheckRoom when a join or create starts, and cleared in OnCreatedRoom and on
    /// connection failure. While it is true, CheckConnection(bool) skips its reconnect and lobby
    /// checks.
    /// </summary>
    public bool RoomIsCheking = false;
    /// <summary>
    /// Stored by CheckRoom and read again by JoinOrCreateRoom and CreateRoom for the room filter
    /// and the room properties, so it must be set before those run.
    /// </summary>
    private GameMode currentGameMode = GameMode.FFA;
    /// <summary>
    /// Static, so the rate prompt from ShowRateUsPopup appears at most once per application run,
    /// even across scene reloads.
    /// </summary>
    private static bool isShowRateUsPopup;

    [Header("Tutoril UI")]
    public CutScene_TutorUI RootTutorUI;

    [Header("Room Options")]
    public int[] RoomTime;
    /// <summary>
    /// Index into RoomTime. It starts at 0, so SetRoundTime and CreateRoom use the first entry
    /// unless it is changed.
    /// </summary>
    private int r_Time;
    
    [Header("Refrences")]
    public GameObject careerGO;
    public GameObject tournamentGO;
    public GameObject LoadingPrefab;
    public GameObject LoadingMatchPrefab;
    public GameObject LoadingGameModeStartPrefab;
    public GameObject LoadingGameModeEndPrefab;
    public MenuHUDController _menuHUDController;
    public PlayerNamePopupController _namePopupController;
    public ProtectionRegulationPopupController _protectionRegulationPopupController;
    public PlayerSettingsStorage _playerSettingsStorage;
    public PopupNotificationView popupNotification;
    public GameObject RoomNameTmp;
    /// <summary>
    /// Time.time when an overlay was last shown by ShowLoading(int) or ShowGameModeLoading.
    /// HideLoading and WaitLoading use it to make every overlay stay up for at least 2.5 seconds.
    /// </summary>
    float loadingTimeStarted;
    /// <summary>
    /// True while the HideLoading coroutine runs. Together with loaderIsWaiting it blocks a second
    /// hide or wait coroutine from starting, and calls made during that time do nothing.
    /// </summary>
    bool loaderIsHiding;
    bool loaderIsWaiting;
    /// <summary>
    /// Stops RegPlayFabEvents from subscribing twice. OnDisable clears it after unsubscribing.
    /// </summary>
    bool playfabEvents;
    /// <summary>
    /// Whether the last CheckRoom request asked for a room of the player's own chosen mode. It is
    /// kept so that a retry through nextMatchId uses the same choice.
    /// </summary>
    bool ownGamePressed;

    /// <summary>
    /// One-based position in m_scenes of the match being joined or created. CreateRoom and
    /// ShowLoading subtract 1 to index the list.
    /// </summary>
    public static int currentMatchId = 0;
    /// <summary>
    /// A value above 0 means a room must be looked for again once the lobby is reached.
    /// OnJoinedRoom sets it after leaving a room that has no properties, and OnJoinedLobby and the
    /// delayed CheckConnection act on it.
    /// </summary>
    public static int nextMatchId = 0;

    /// <summary>
    /// Set to true by ShowGameModeLoading(true). The next Start then shows the end variant of that
    /// overlay, and calling with false clears the flag again.
    /// </summary>
    public static bool showGameModeLoading;
    /// <summary>
    /// Read once by CheckPopups, which clears it and shows the players-not-found popup.
    /// </summary>
    public static bool playersNotFound;

    /// <summary>
    /// Read once: CheckPopups clears it when it opens the training-completed popup.
    /// </summary>
    public static bool showTrainingPopup;

    /// <summary>
    /// When this is true at Start, the lost-connection popup opens instead of a loading overlay.
    /// reconnection clears it.
    /// </summary>
    public static bool IsDisconnected;
    public static DisconnectCause LastDisconnectCause;

    /// <summary>
    /// True while Start waits for account and store data. During that time ConnectPhoton and
    /// OnJoinedLobby do not reveal the menu, and OnPlayFabDataLoaded shows it once the data
    /// arrives.
    /// </summary>
    bool waitData = false;
    /// <summary>
    /// Guards BattleNow while a tournament match entry request is outstanding. Both callbacks of
    /// gameOnManager.EnterMatch clear it.
    /// </summary>
    public bool enterMatch = false;
    /// <summary>
    /// True while a tournament skin is being claimed. It makes CheckPopups return at once until
    /// OnGetTournamentSkin or the failure callback clears it.
    /// </summary>
    bool isRunningOnGetTournamentSkin = false;

    /// <summary>
    /// Raised at the end of OnJoinedLobby, after the menu or a pending room search has been
    /// handled.
    /// </summary>
    public System.Action OnJoinedLobbyEvent;

    private GameOnManager gameOnManager;
	
#region Levels Manager
#region Photon
    [Header("Levels Manager")]
	public List<AllScenes> m_scenes = new List<AllScenes>();
	public int roomsNumber = -1;//to refresh room list

	[Serializable]
	public class AllScenes
	{
		public string m_name;
		public string m_SceneName;
		public Sprite m_Preview;
	}

	/// <summary>
	/// Overwrites the RoomTime entry at r_Time. It returns false and changes nothing when the array
	/// has no slot at that index, for example when it is empty.
	/// </summary>
	public bool SetRoundTime(int seconds)
	{
		if (RoomTime.Length > r_Time)
		{
			RoomTime[r_Time] = seconds;
			return true;
		}

		return false;
	}
#endregion

    /// <summary>
    /// Awake runs before Start, so Photon is set up before any login. Photon is forced online and
    /// voice is left under manual control. A player name that is already set means the player came
    /// back from a match: the menu HUD is shown and the connection is checked after 0.1 s.
    /// Otherwise the HUD stays hidden until the privacy and name flow finishes.
    /// </summary>
    void Awake()
    {
        var photonSettings = PhotonNetwork.PhotonServerSettings;
        photonSettings.AppID = "YOUR_PHOTON_APP_ID";
        gameOnManager = GetComponent<GameOnManager>();
        
        // Lets other clients follow the master client's PhotonNetwork.LoadLevel call made in
        // OnCreatedRoom.
        PhotonNetwork.automaticallySyncScene = true;
        PhotonNetwork.SendMonoMessageTargetType = typeof(Photon.PunBehaviour);

        // Leaves offline mode with a disconnect before clearing the flag, so the next connect
        // starts from a disconnected state.
        if (PhotonNetwork.offlineMode) PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = false;

        PhotonVoiceSettings.Instance.AutoConnect = false;
        PhotonVoiceSettings.Instance.AutoDisconnect = false;
        PhotonVoiceSettings.Instance.AutoTransmit = false;
        PhotonVoiceSettings.Instance.VoiceDetection = true;
        PhotonVoiceSettings.Instance.PlayDelayMs = 400;
        PhotonVoiceSettings.Instance.DebugInfo = false;

        if (!string.IsNullOrEmpty(PhotonNetwork.playerName.Trim()))
        {
            _menuHUDController.gameObject.SetActive(true);
            _namePopupController.gameObject.SetActive(false);
            StartCoroutine(CheckConnection(0.1f));
        }
        else
        {
            _menuHUDController.gameObject.SetActive(false);
        }
    }

#region MonoBehaviour

    /// <summary>
    /// An empty player name means the account is not yet known. If the client is already
    /// authenticated, it asks for account info and store data and sets waitData; otherwise it logs
    /// in. A known name only marks the player settings for an update.
    /// </summary>
    void Start()
    {
        waitData = false;

        RegPlayFabEvents();

        if (string.IsNullOrEmpty(PhotonNetwork.playerName.Trim()))
        {
            if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.IsClientAuthenticated())
            {
                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.GetAccountInfo();
                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetData();
                waitData = true;
            }
            else
            {
                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.LogIn();
            }
        }
        else
        {
            if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings != null)
                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.updateNeeded = true;
        }

        // Order of precedence: the lost-connection popup first, then the end of the game-mode
        // overlay, then the generic loading overlay.
        if (IsDisconnected)
            ShowPopupLostConnection();
        else if (showGameModeLoading)
            ShowGameModeLoading(false);
        else
            ShowLoading(0);
    }

    void ShowPopupLostConnection()
    {
        PopupLostConnectionView ui = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupLostConnectionView>();
        if (ui != null && !ui.gameObject.activeInHierarchy)
            ui.gameObject.SetActive(true);
    }

    /// <summary>
    /// Waits before checking, then resumes a pending room search. This happens only when
    /// CheckConnection reports that the client is usable (in a room, in the lobby, or a room check
    /// is already running).
    /// </summary>
    IEnumerator CheckConnection(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (CheckConnection(RoomIsCheking))
        {
            if (nextMatchId > 0)
                CheckRoom(nextMatchId, ownGamePressed, currentGameMode, false);
        }

        
    }

    /// <summary>
    /// Refreshes the virtual currency balance, then gives the reward dictionary to the level-up
    /// popup and opens it.
    /// </summary>
    void OnLevelUpReward(Dictionary<string, int> vc)
    {

        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetUserVirtualCurrency(null);

        PopupNewExperienceLevelView ui = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNewExperienceLevelView>();
        if (ui != null)
        {
            ui.vc = vc;
            ui.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Waits two seconds before opening the new-league popup.
    /// </summary>
    IEnumerator ShowPopupNewLeague()
    {
        yield return new WaitForSeconds(2);

        PopupNewLeagueView popup = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNewLeagueView>();
        if (popup != null)
        {
            popup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Player level before the last match; -1 means there is nothing to compare. CheckPopups
    /// compares it with the current level and sets it back to -1.
    /// </summary>
    public static int oldLevelNumber = -1;

    /// <summary>
    /// Checks in a fixed order and stops at the first popup that applies: players not found, what's
    /// new, an open game-mode popup, tournament info, the tournament skin reward, training
    /// completed, level up or new league. After those come notifications, promotional purchases,
    /// server time and the daily bonus or promo banner. Each popup it opens receives CheckPopups as
    /// its callback, so closing the popup continues the chain.
    /// </summary>
    void CheckPopups()
    {
        if (gameObject == null)//sometimes photon room network or whatever causes this to be unassigned in CheckPopups()
            return;
        else if (isRunningOnGetTournamentSkin || LoadingPrefab.gameObject.activeSelf)
            return;
        else if (playersNotFound)
        {
            playersNotFound = false;
            PopupPlayersNotFoundView popup = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupPlayersNotFoundView>();
            if (popup != null)
            {
                popup.gameObject.SetActive(true);
                return;
            }
        }

        PopupWhatIsNew aPopupWhatIsNew = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupWhatIsNew>();
        if (aPopupWhatIsNew != null)
        {
            if (aPopupWhatIsNew.IsNeedShow)
            {
                aPopupWhatIsNew.Show(CheckPopups);
                return;
            }
        }
        PopupGameModeView popupGameMode = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGameModeView>();
        if (popupGameMode != null && popupGameMode.gameObject.activeSelf)
        {
            popupGameMode.OnCheckPopups = CheckPopups;
            return;
        }
        PopupTournamentInfoView popupTournamentInfo = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentInfoView>();
        if (popupTournamentInfo != null)
        {
            if (popupTournamentInfo.IsNeedShow)
            {
                popupTournamentInfo.OnCheckPopups = CheckPopups;
                popupTournamentInfo.gameObject.SetActive(true);
                return;
            }
        }

        if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
        {
            PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSetting != null)
            {
                // int.MaxValue is the fallback when catalog data is missing, so the skin reward
                // can only be reached once the catalog sets a real number of wins.
                int WinsForSkin = int.MaxValue;

                CatalogItem itemCatalog = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog("TournamentRewardsPrizesSkins");
                if (itemCatalog != null)
                {
                    if (!string.IsNullOrEmpty(itemCatalog.CustomData))
                    {
                        PackTournamentRewardsPrizesSkinsInitSettings tournamentRewardsPrizesSkinsInitSettings = JsonConvert.DeserializeObject<PackTournamentRewardsPrizesSkinsInitSettings>(itemCatalog.CustomData);
                        if (tournamentRewardsPrizesSkinsInitSettings != null)
                        {
                            WinsForSkin = tournamentRewardsPrizesSkinsInitSettings.Wins;
                        }
                    }
                }

                // The flag makes any CheckPopups call made during the request return at once. The
                // chain continues from OnGetTournamentSkin.
                if (playerSetting.Tournament.TournamentMode && playerSetting.Tournament.winsForSkins >= WinsForSkin)
                {
                    isRunningOnGetTournamentSkin = true;

                    Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetTournamentSkin(
                        OnGetTournamentSkin, () =>
                        {
                            isRunningOnGetTournamentSkin = false;
                        });
                }
                else
                {
                    PopupTrainingCompletedView popup = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTrainingCompletedView>();
                    // A training popup that is already open already holds the callback, so nothing
                    // more is done here.
                    if (popup != null && popup.gameObject.activeSelf)
                        return;
                    if (!playerSetting.Tournament.TournamentMode && showTrainingPopup && popup != null && !playerSetting.Progress.TrainingCompleted)
                    {
                        showTrainingPopup = false;
                        popup.OnCheckPopups = CheckPopups;
                        popup.gameObject.SetActive(true);
                    }
                    else
                    {
                        bool isNewLeague = false;

                        // The league counts as new when LeagueWasOpened has an entry for it whose
                        // value is false. A league with no entry is not treated as new.
                        LeagueData league = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetLeague(-1);
                        if (league != null && playerSetting.Progress.LeagueWasOpened.ContainsKey(league.Name))
                            isNewLeague = !playerSetting.Progress.LeagueWasOpened[league.Name];

                        // Runs when the level went up during the match. Example: oldLevelNumber 4
                        // and current level 7 give NewExperienceLevelCounter = 7 - 4 - 1 = 2 extra
                        // levels beyond the first.
                        if (oldLevelNumber >= 0 && oldLevelNumber < playerSetting.Progress.CurrentLevel)
                        {
                            // True only when this level jump crossed requiredLevel, that is old <
                            // required <= current. With required level 5: old 4 and current 7 give
                            // true, while old 5 gives false.
                            bool showPopupTournament = oldLevelNumber < GameOnManager.requiredLevel && !(GameOnManager.requiredLevel > playerSetting.Progress.CurrentLevel);
                            if (showPopupTournament)
                            {
                                PopupTournamentUnlockedView popup2 = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentUnlockedView>();
                                if (popup2 != null)
                                {
                                    popup2.OnCheckPopups = CheckPopups;
                                }
                            }

                            PopupNewExperienceLevelView popup3 = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNewExperienceLevelView>();
                            if (popup3 != null)
                            {
                                popup3.canShowPopupTournamentUnlocked = showPopupTournament;
                                popup3.NewExperienceLevelCounter = playerSetting.Progress.CurrentLevel - oldLevelNumber - 1;
                                popup3.LevelUpReward = () => {

                                    Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LevelUpReward(OnLevelUpReward);
                                };
                                popup3.ShowNewLeaguePopup = isNewLeague;

                            }
                            // Reset so the level-up branch runs only once for each match result.
                            oldLevelNumber = -1;

                            // Asks for the reward at once. OnLevelUpReward then opens the level
                            // popup, and the popup's LevelUpReward action can make the same
                            // request again.
                            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LevelUpReward(OnLevelUpReward);

                            Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPlayerLevel(playerSetting.Progress.CurrentLevel);
                        }
                        else if (isNewLeague)
                        {
                            PopupNewExperienceLevelView popup3 = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNewExperienceLevelView>();
                            if (popup3 != null)
                            {
                                // If the level popup will already show the league
                                // (ShowNewLeaguePopup), the separate delayed popup is skipped so
                                // it does not appear twice.
                                if (!popup3.ShowNewLeaguePopup)
                                    StartCoroutine(ShowPopupNewLeague());
                            }
                            else
                            {
                                StartCoroutine(ShowPopupNewLeague());
                            }
                        }
                        else
                        {
                            // Only the stored value 2 triggers the notification permission
                            // request; the default 0 and any other value skip it.
                            int allowNotificationsFlag = PlayerPrefs.GetInt("AllowNotificationsFlag", 0);
                            if (allowNotificationsFlag == 2)
                            {
                                Singleton.DontDestroyMonoSingleton<PushManager>.Instance.AllowNotifications();
                            }

                           // The handlers are attached before ContinuePromotionalPurchases runs,
                           // and the pending spinner stays up until one of them fires. On success,
                           // the reward popup gets the chain callback. On failure, the chain
                           // continues directly.
                           if(Singleton.DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.IsPromotionalPurchase)
                            {
                                Singleton.DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.OnSuccessPurchase += delegate (string productId)
                                {
                                    PopupYourRewardView popupYourReward = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
                                    if (popupYourReward != null)
                                    {
                                        popupYourReward.OnCheckPopups = CheckPopups;
                                    }
                                    Singleton.DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowReward(productId);
                                    ShowPending(false);
                                };

                                Singleton.DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.OnFailPurchase += delegate (string productId)
                                {
                                    ShowPending(false);
                                    CheckPopups();
                                };

                                ShowPending(true);
                                Singleton.DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.ContinuePromotionalPurchases();
                            }
                            else if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime.Year == 1)
                            {
                                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(delegate
                                {
                                    CheckPopups();
                                });
                            }
                            else
                            {
                                PopupDailyBonusView popupDailyBonus = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupDailyBonusView>();
                                if (popupDailyBonus != null)
                                {
                                    // Initialize decides whether the bonus popup activates. If it
                                    // did, the chain continues through it; if not, the promo
                                    // banner is tried instead.
                                    popupDailyBonus.GetComponent<PopupDailyBonusController>().Initialize();
                                    if (popupDailyBonus.gameObject.activeSelf)
                                        popupDailyBonus.OnCheckPopups = CheckPopups;
                                    else
                                        ShowPromoBanner();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the wins counter back to zero and saves the Tournament user data before showing the
    /// reward. An empty skinId means nothing was granted, so the chain continues right away.
    /// GetCombinedInfo(null) reloads the player's store data after a grant.
    /// </summary>
    void OnGetTournamentSkin(string skinId)
    {
        isRunningOnGetTournamentSkin = false;

        PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        playerSetting.Tournament.winsForSkins = 0;
        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Tournament", JsonConvert.SerializeObject(playerSetting.Tournament), false);
        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.SendUserData(delegate
        {
            if (!string.IsNullOrEmpty(skinId))
            {
                PopupYourRewardView popupYourReward = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
                if (popupYourReward != null)
                {
                    popupYourReward.OnCheckPopups = CheckPopups;
                    popupYourReward.ActivateTournamentSkinTitle();
                }

                Singleton.DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowReward(skinId);

                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo(null);
            }
            else
            {
                CheckPopups();
            }
        });
    }

    /// <summary>
    /// The banner shows only when the name popup is hidden and no other popup is on top.
    /// </summary>
    void ShowPromoBanner()
    {
        if (_namePopupController.View.gameObject.activeSelf == false && Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetUpper() == null)
        {
            Singleton.DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowMainSceneBanner();
        }
    }

    /// <summary>
    /// Shows either the career panel or the tournament panel depending on mode, shows the HUD, and
    /// then hides the loader. Hiding the loader leads on to CheckPopups.
    /// </summary>
    void ShowUI()
    {
        PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (playerSetting != null)
        {
            careerGO.SetActive(!playerSetting.Tournament.TournamentMode);
            tournamentGO.SetActive(playerSetting.Tournament.TournamentMode);
        }

        _menuHUDController.gameObject.SetActive(true);
        _menuHUDController.View.HomeController.UpdateRegionText();
        HideLoading();
    }

    /// <summary>
    /// A matchId above 0 shows the match overlay with that map's preview; for example, 2 uses
    /// m_scenes[1]. A matchId of 0 shows the generic overlay. In both cases the start time is
    /// recorded for the 2.5 s minimum.
    /// </summary>
    public void ShowLoading(int matchId = 0)
    {
        if (matchId > 0)
        {
            EvmeTra.UI.Common.LoadingMatch ui;
            ui = LoadingMatchPrefab.GetComponent<EvmeTra.UI.Common.LoadingMatch>();
            ui.ShowLoading(m_scenes[matchId - 1].m_Preview);
        }
        else
        {
            LoadingPrefab.SetActive(true);
        }
        loadingTimeStarted = Time.time;
    }

    /// <summary>
    /// Stores the start flag in the static field. Calling with true before a match lets the next
    /// Start show the end overlay, and the false call made there clears the flag.
    /// </summary>
    public void ShowGameModeLoading(bool start)
    {
        EvmeTra.UI.Common.LoadingGameMode ui = null;

        showGameModeLoading = start;

        if (start)
            ui = LoadingGameModeStartPrefab.GetComponent<EvmeTra.UI.Common.LoadingGameMode>();
        else
            ui = LoadingGameModeEndPrefab.GetComponent<EvmeTra.UI.Common.LoadingGameMode>();

        ui.ShowLoading();

        loadingTimeStarted = Time.time;
    }

    /// <summary>
    /// Unlike ShowLoading(int), this does not update loadingTimeStarted. The minimum display time
    /// is still measured from the last recorded start.
    /// </summary>
    public void ShowLoading(bool state, bool isMain = true)
    {
        LoadingPrefab.SetActive(state);

        if(state)
        {
            EvmeTra.UI.Common.Loading ui = LoadingPrefab.GetComponent<EvmeTra.UI.Common.Loading>();
            ui.ShowLoading(isMain);
        }
    }

    public void ShowPending(bool state)
    {
        PopupPending popup = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupPending>();
        if (popup != null)
        {
            popup.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Returns an empty string while PlayFab or its login info is not available. Otherwise it
    /// copies the PlayFab display name into the Photon player name and returns it; a new user gets
    /// an empty result.
    /// </summary>
    string UpdatePlayerName()
    {
        if (!Singleton.DontDestroyMonoSingleton<PlayFabManager>.IsAlive || Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin == null || Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo == null)
            return String.Empty;

        return PhotonNetwork.playerName = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo.TitleInfo.DisplayName;
    }

    /// <summary>
    /// A player without a display name counts as new. If the stored privacy flag is 0, the
    /// protection popup opens first; otherwise GDPREnd runs at once. The tutor UI is told whether a
    /// name already exists.
    /// </summary>
    void OnUserInfoLoaded()
    {
        string PlayerName = UpdatePlayerName();

        int GDPRIsRead = PlayerPrefs.GetInt("DAndDGDPRIsRead", 0);
        bool newUser = string.IsNullOrEmpty(PlayerName);

        if (GDPRIsRead == 0)
        {
            ShowProtectionRegulationPopup(newUser);
        }
        else
        {
            GDPREnd(newUser);
        }

        if (RootTutorUI != null)
        {
            RootTutorUI.StartTutorCharacterUI(!string.IsNullOrEmpty(PlayerName));
        }
    }

    /// <summary>
    /// Hides the loader so the popup can be seen. The popup later calls GDPREnd through the
    /// OnGDPREnd subscription made in OnEnable.
    /// </summary>
    void ShowProtectionRegulationPopup(bool newUser)
    {
        _protectionRegulationPopupController.View.newUser = newUser;
        _protectionRegulationPopupController.gameObject.SetActive(true);
        HideLoading();
    }

    /// <summary>
    /// A new user is shown the name popup and the loader is hidden. An existing user goes straight
    /// on to the Photon connection.
    /// </summary>
    public void GDPREnd(bool newUser)
    {
        _namePopupController.gameObject.SetActive(newUser);

        if (newUser == true)
        {
            HideLoading();
        }
        else
        {
            ConnectPhoton();
        }

    }

    /// <summary>
    /// Reloading account info after linking fires OnUserInfoLoaded again, which runs the name and
    /// connect flow once more.
    /// </summary>
    void OnLinkSuccess(string platform)
    {
        ShowLoading(0);
        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.GetAccountInfo();
    }

    void OnUnlinkSuccess(string platform)
    {
        ShowLoading(0);
        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.GetAccountInfo();
    }

    /// <summary>
    /// Called from Start, OnEnable, ConnectPhoton and reconnection. The playfabEvents flag makes
    /// only the first of these calls subscribe.
    /// </summary>
    void RegPlayFabEvents()
    {
        if (!playfabEvents)
        {
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.OnFriendInvitationReceivedEvent += OnFriendInvitationReceived;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.OnInvitationReceivedEvent += OnInvitationReceived;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptInvitationResult += OnAcceptInvitationResult;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnUserInfoLoaded += OnUserInfoLoaded;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnReadyConnectToPhoton += OnReadyConnectToPhoton;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnPlayFabError += OnPlayFabError;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnLinkSuccess += OnLinkSuccess;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnUnlinkSuccess += OnUnlinkSuccess;
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnLoginFail += OnLoginFail;
            playfabEvents = true;
        }
    }

    void OnEnable()
    {
        RegPlayFabEvents();

        _playerSettingsStorage.OnDataLoaded += OnPlayFabDataLoaded;
        _protectionRegulationPopupController.View.OnGDPREnd += GDPREnd;
    }

	/// <summary>
	/// Unsubscribes only while PlayFabManager still exists, but clears the flag in every case so
	/// the next OnEnable subscribes again. All loading overlays are turned off.
	/// </summary>
	void OnDisable()
	{
	    if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
	    {
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.OnFriendInvitationReceivedEvent -= OnFriendInvitationReceived;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.OnInvitationReceivedEvent -= OnInvitationReceived;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptInvitationResult -= OnAcceptInvitationResult;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnUserInfoLoaded -= OnUserInfoLoaded;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnReadyConnectToPhoton -= OnReadyConnectToPhoton;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnPlayFabError -= OnPlayFabError;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnLinkSuccess -= OnLinkSuccess;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnUnlinkSuccess -= OnUnlinkSuccess;
	        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnLoginFail -= OnLoginFail;
	    }
	    playfabEvents = false;

	    _playerSettingsStorage.OnDataLoaded -= OnPlayFabDataLoaded;
        _protectionRegulationPopupController.View.OnGDPREnd -= GDPREnd;

        LoadingPrefab.SetActive(false);
        LoadingMatchPrefab.SetActive(false);
        LoadingGameModeStartPrefab.SetActive(false);
        LoadingGameModeEndPrefab.SetActive(false);
    }

    /// <summary>
    /// On resume with a known name, the connection is rechecked and the match lobby refreshes its
    /// room. On pause, Photon is disconnected.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus && !string.IsNullOrEmpty(PhotonNetwork.playerName.Trim()))
        {
            CheckConnection(false);
            CheckMatchLobbyRoom();
        }  
        else if (pauseStatus && PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
    }

    void CheckMatchLobbyRoom()
    {
        MatchLobbyController matchLobby = _menuHUDController.View.MatchLobbyController;
        if (matchLobby != null && matchLobby.gameObject.activeSelf)
            matchLobby.CheckRoom();
    }

    /// <summary>
    /// Connects only when not connected, or when the peer has only just been created. An empty
    /// display name falls back to the PlayFab user name. Custom authentication passes the user name
    /// and token. The version string is the application version plus "_Universal", and Photon keeps
    /// clients with different version strings apart.
    /// </summary>
    void OnReadyConnectToPhoton(string userName, string authToken)
    {
        if (!PhotonNetwork.connected || PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated)
        {
            string PlayerName = UpdatePlayerName();
            if (string.IsNullOrEmpty(PlayerName))
                PhotonNetwork.playerName = userName;

            PhotonNetwork.AuthValues = new AuthenticationValues();
            PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Custom;
            PhotonNetwork.AuthValues.AddAuthParameter("username", userName);    // expected by webhook
            PhotonNetwork.AuthValues.AddAuthParameter("token", authToken);

            AppVersion = Application.version;
            string _deviceKey = string.Empty;
            PhotonNetwork.ConnectUsingSettings(AppVersion + "_Universal" + _deviceKey);
            _menuHUDController.View.HomeController.UpdateRegionText();
        }
    }

    /// <summary>
    /// The cause is set back to its default before the lost-connection popup opens, so the popup
    /// does not show the cause of an earlier failure.
    /// </summary>
    void OnPlayFabError(string msg)
    {
        LastDisconnectCause = default(DisconnectCause);
        ShowPopupLostConnection();
    }

    void OnLoginFail(string msg)
    {
        LastDisconnectCause = default(DisconnectCause);
        ShowPopupLostConnection();
	}
	#endregion

    #region Events

    /// <summary>
    /// Does nothing while a connect is already in progress. If already connected, it shows the menu
    /// unless data is still awaited. Otherwise it shows the loader and asks PlayFab for a Photon
    /// token, and the connect itself happens in OnReadyConnectToPhoton.
    /// </summary>
    public void ConnectPhoton()
    {
        if (PhotonNetwork.connecting)
            return;

        if (PhotonNetwork.connected)
        {
            if (!waitData)
                ShowUI();

            return;
        }

        ShowLoading(0);
        RegPlayFabEvents();

        Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.ConnectToPhoton();
    }

    public void Reconnection(float seconds = 1)
    {
        StartCoroutine(reconnection(seconds));
    }

    /// <summary>
    /// Clears IsDisconnected before waiting. An authenticated client reconnects to Photon;
    /// otherwise a fresh login starts behind the loader, with waitData cleared.
    /// </summary>
    IEnumerator reconnection(float seconds)
    {
        IsDisconnected = false;
        yield return new WaitForSeconds(seconds);

        if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.IsClientAuthenticated())
        {
            ConnectPhoton();
        }
        else
        {
            waitData = false;
            RegPlayFabEvents();
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.LogIn();
            ShowLoading(0);
        }
    }

    /// <summary>
    /// Picks a random map, skipping entries named "TEST". Random.Range(1, Count + 1) gives
    /// 1..Count. roomType is 0 or 1, and players with fewer than 3 wins always get 0. In tournament
    /// mode, timing popups and entry through gameOnManager come before CheckRoom. With tournament
    /// mode on but no current tournament info, the method does nothing.
    /// </summary>
    public void BattleNow()
    {
        if (enterMatch == true)
            return;

        int matchId;
        do
        {
            matchId = Random.Range(1, m_scenes.Count + 1);
        } while (m_scenes[matchId - 1].m_name == "TEST");

        int roomType = Random.Range(0, 2);
        if (roomType != 0 && Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics("NumOfWins") < 3)
            roomType = 0;

        // roomType 0 maps to the GameMode value 1, and roomType 1 maps to the value 0.
        GameMode mode = (GameMode)(roomType == 0 ? 1 : 0);

        PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (gameOnManager != null && playerSetting != null && playerSetting.Tournament.TournamentMode)
        {
            if (gameOnManager.currentTournamentInfo != null)
            {
                DateTime currentDateTime = DateTime.Now;
                int minutes = 8;
                // Order of checks: the tournament has ended, then it ends within 8 minutes, then
                // the controls info popup that a preference can turn off. Each popup gets this
                // object so it can continue the flow, and the method returns.
                if (currentDateTime >= gameOnManager.currentTournamentInfo.dateEnd)
                {
                    PopupTournamentFinishedView popupTournamentFinished = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentFinishedView>();
                    if (popupTournamentFinished != null)
                    {
                        popupTournamentFinished.photonConnection = this;
                        popupTournamentFinished.gameObject.SetActive(true);
                        return;
                    }
                }
                else if (currentDateTime >= gameOnManager.currentTournamentInfo.dateEnd - TimeSpan.FromMinutes(minutes))
                {
                    PopupTournamentExpiredView popupTournamentExpired = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentExpiredView>();
                    if (popupTournamentExpired != null)
                    {
                        popupTournamentExpired.photonConnection = this;
                        popupTournamentExpired.gameOnManager = this.gameOnManager;
                        popupTournamentExpired.gameObject.SetActive(true);
                        return;
                    }
                }
                else
                {
                    bool showTournamentInfo = PlayerPrefs.GetInt("showTournamentControlsInfo", 1) > 0;
                    if (showTournamentInfo)
                    {
                        PopupTournamentControlsView popupTournamentInfo = Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentControlsView>();
                        if (popupTournamentInfo != null)
                        {
                            popupTournamentInfo.photonConnection = this;
                            popupTournamentInfo.gameObject.SetActive(true);
                            return;
                        }
                    }
                }

                // The tournament's metadata may replace the randomly chosen mode before the match
                // is entered.
                mode = CheckGameModeForTournament(gameOnManager, mode);

                enterMatch = true;
                gameOnManager.EnterMatch(
                    () => {
                        enterMatch = false;
                        CheckRoom(matchId, false, mode);
                    },
                    () => {
                        enterMatch = false;
                        Debug.LogWarning("BattleNow() cannot enter the match.");
                    });
            }
        }
        else
        {
            CheckRoom(matchId, false, mode);
        }
    }

    /// <summary>
    /// Picks the GameMode whose name exactly equals metadata.gameMode. The mode passed in is kept
    /// when the metadata is missing, empty or matches no name.
    /// </summary>
    private GameMode CheckGameModeForTournament(GameOnManager gameOnManager, GameMode mode)
    {
        GameOnManager.TournamentMetadata _tournamentMetadata = gameOnManager.currentTournamentInfo.metadata;
        if (_tournamentMetadata != null)
        {
            if (!string.IsNullOrEmpty(_tournamentMetadata.gameMode))
            {
                GameMode[] gameModes = (GameMode[])Enum.GetValues(typeof(GameMode));
                for (int i = 0; i < gameModes.Length; i++)
                {
                    if (gameModes[i].ToString() == _tournamentMetadata.gameMode)
                    {
                        mode = gameModes[i];
                        break;
                    }
                }
            }
        }

        return mode;
    }

    public void OwnGame(int matchId, GameMode mode)
    {
        CheckRoom(matchId, true, mode);
    }

    /// <summary>
    /// Ignored while the lobby has started, in tournament mode, or before training is complete.
    /// When the lobby screen is open, the notification is shown only if the signed-in player is
    /// that lobby's inviter.
    /// </summary>
    void OnInvitationReceived()
    {
        MatchLobbyController matchLobby = _menuHUDController.View.MatchLobbyController;

        PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (matchLobby != null && matchLobby.Started == false && playerSetting != null && !playerSetting.Tournament.TournamentMode && playerSetting.Progress.TrainingCompleted)
        {
            if (matchLobby.gameObject.activeSelf && Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo != null && Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.Invitation != null)
            {
                string PlayFabId = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo.PlayFabId;
                if (PlayFabId != matchLobby.Inviter)
                    return;
            }

            if (popupNotification != null)
                popupNotification.Show(null, Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.Invitation, matchLobby);
        }
    }

    void OnFriendInvitationReceived(List<PlayFabLogin.PlayFabFriendInfo> list)
    {
        MatchLobbyController matchLobby = _menuHUDController.View.MatchLobbyController;

        PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (playerSetting != null && matchLobby != null && matchLobby.Started == false && playerSetting.Tournament.TournamentMode == false)
        {
            if (popupNotification != null)
                popupNotification.Show(list, null, matchLobby);
        }
    }

    /// <summary>
    /// Opens the lobby with the invitation's room name and joins that room. This is done only when
    /// the lobby is closed, has not started, and the player is not in tournament mode.
    /// </summary>
    void OnAcceptInvitationResult(PlayFabLogin.PlayerInvitation _invitation)
    {
        if (_invitation != null)
        {
            MatchLobbyController matchLobby = _menuHUDController.View.MatchLobbyController;
            PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (matchLobby != null && !matchLobby.Started && !matchLobby.gameObject.activeSelf && playerSetting.Tournament.TournamentMode == false)
            {
                matchLobby.CurrentRoomSettings.	roomName = _invitation.room;
                _menuHUDController.HandleBack(true);
                matchLobby.gameObject.SetActive(true);
                MatchLobbyJoin();
            }
        }
    }

    /// <summary>
    /// Reuses the stored match id and mode. JoinOrCreateRoom looks for the room by the lobby's
    /// roomName.
    /// </summary>
    public void MatchLobbyJoin()
    {
        CheckRoom(currentMatchId, true, currentGameMode, joinMatchLobby:true);
    }

    /// <summary>
    /// Needs a client that is connected, ready and in the lobby. Otherwise it leaves any room and
    /// starts a connection check, returning without recording the request. On success it records
    /// the match, its mode and the ownGame choice, and searches for a room.
    /// </summary>
    public void CheckRoom(int matchId, bool ownGame, GameMode mode, bool joinMatchLobby = false)
    {
        if (RootTutorUI != null)
        {
            RootTutorUI.CompleteTutorCharacterUI();
        }

        if (!PhotonNetwork.connectedAndReady || !PhotonNetwork.insideLobby)
        {
            if (PhotonNetwork.inRoom)
                PhotonNetwork.LeaveRoom(true);

            CheckConnection(false);
            return;
        }

        RoomIsCheking = true;

        currentMatchId = matchId;
        ownGamePressed = ownGame;
        currentGameMode = mode;
        // For example, matchId 3 places 3 into the {0} of RoomNamePrefix.
        string _hostName = string.Format(RoomNamePrefix, matchId);
        StartCoroutine(JoinOrCreateRoom(0, _hostName, ownGame, joinMatchLobby));
    }

    /// <summary>
    /// Finds the signed-in player's place in the invitation: the inviter or one of three sockets.
    /// It then resets that place, or applies a null invitation when the player has no place. It
    /// returns false without calling onReset when there is no login, no invitation or no user info.
    /// </summary>
    public bool ResetInvitation(Action onReset = null, bool applyLast = false)
    {
        PlayFabLogin playFab = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin;
        if (playFab == null)
            return false;

        PlayFabLogin.PlayerInvitation invitation = playFab.Invitation;
        if (invitation != null && playFab.LoggedInUserInfo != null)
        {
            string PlayFabId = playFab.LoggedInUserInfo.PlayFabId;
            if (invitation.inviter == PlayFabId)
            {
                return playFab.ResetInvitation(true,false,false,false, onReset, applyLast);
            }
            else if (invitation.socket1 != null && invitation.socket1.playFabId == PlayFabId)
            {
                return playFab.ResetInvitation(false, true, false, false, onReset, applyLast, true);
            }
            else if (invitation.socket2 != null && invitation.socket2.playFabId == PlayFabId)
            {
                return playFab.ResetInvitation(false, false, true, false, onReset, applyLast, true);
            }
            else if (invitation.socket3 != null && invitation.socket3.playFabId == PlayFabId)
            {
                return playFab.ResetInvitation(false, false, false, true, onReset, applyLast, true);
            }
            else
                return playFab.ApplyInvitation(null, onReset);
        }

        return false;
    }

    /// <summary>
    /// Returns the one-based position of the map whose m_SceneName equals the room's LevelName. It
    /// returns 1 when the property is missing or no map matches.
    /// </summary>
    public int GetMatchId(RoomInfo info)
    {
        int matchId = 1;
        object levelName;
        if (info.CustomProperties.TryGetValue("LevelName", out levelName))
        {
            for (int j = 0; j < m_scenes.Count; ++j)
            {
                if (m_scenes[j].m_SceneName == (string)levelName)
                {
                    matchId = j + 1;
                    break;
                }
            }
        }

        return matchId;
    }

    /// <summary>
    /// Runs as a coroutine so it can wait out delay. It needs the lobby on the master server and
    /// otherwise goes back to the connection check. Lobby join requests join by name. Lobby
    /// creation is handled next. In every other case it joins the first suitable room in level
    /// order or creates a new one.
    /// </summary>
    IEnumerator JoinOrCreateRoom(float delay, string hostName, bool ownGame, bool joinMatchLobby)
    {
        Singleton.DontDestroyMonoSingleton<PromoIapManager>.Instance.StopAllCoroutines();

        yield return new WaitForSeconds(delay);

        if (!PhotonNetwork.connectedAndReady || !PhotonNetwork.insideLobby || PhotonNetwork.Server != ServerConnection.MasterServer)
        {
            CheckConnection(false);
            yield break;
        }
        bool joined = false;
        int playerLevel = 0;

        PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (playerSetting != null)
        {
            playerLevel = playerSetting.Progress.CurrentLevel;
        }

        RoomInfo[] roomList = PhotonNetwork.GetRoomList();
        List<RoomInfo> newRoomList = new List<RoomInfo>(roomList);
        newRoomList.Sort((RoomInfo x, RoomInfo y) =>
        {
            int xMasterLevel = 0;
            object xValue;
            if (x.CustomProperties.TryGetValue("MasterLevel", out xValue))
            {
                xMasterLevel = (int)xValue;
            }
            int yMasterLevel = 0;
            object yValue;
            if (y.CustomProperties.TryGetValue("MasterLevel", out yValue))
            {
                yMasterLevel = (int)yValue;
            }

            // Orders rooms by how close their MasterLevel is to the player's level. With player
            // level 10, rooms at 12 and 7 are 2 and 3 away, so the room at 12 comes first. A
            // missing MasterLevel counts as 0.
            int result = Math.Abs(Math.Abs(xMasterLevel) - playerLevel) - Math.Abs(Math.Abs(yMasterLevel) - playerLevel);

            return result;
        });

        MatchLobbyController matchLobby = _menuHUDController.View.MatchLobbyController;
        if (matchLobby != null)
        {
            if (joinMatchLobby == true)
            {
                RoomInfo roomInfo = newRoomList.Find((x) => { return x.Name == matchLobby.CurrentRoomSettings.roomName; });
                // Joins only a room that still has space. Otherwise the lobby is told the join
                // failed, and the method ends at the warning below.
                if (roomInfo != null && roomInfo.PlayerCount < roomInfo.MaxPlayers)
                {
                    PhotonNetwork.JoinRoom(roomInfo.Name);
                    yield break;
                }
                else
                {
                    matchLobby.OnJoinLobbyFailed();
                }
            }
            else
            {
                // A non-tournament player who has finished training and has no lobby open creates
                // a closed lobby room. CreateRoom with matchLobby true skips the match overlay.
                // The pending popup shows only if the create request was accepted.
                if (matchLobby.Started == false && matchLobby.gameObject.activeSelf == false && playerSetting != null && playerSetting.Tournament.TournamentMode == false && playerSetting.Progress.TrainingCompleted)
                {
                    matchLobby.CurrentRoomSettings.gameMode = currentGameMode;
                    matchLobby.CurrentRoomSettings.matchId = currentMatchId;
                    matchLobby.CurrentRoomSettings.ownGame = ownGame;
                    matchLobby.CurrentRoomSettings.roomName = hostName + "_" + Random.Range(1, Int32.MaxValue);

                    ShowPending(CreateRoom(hostName, matchLobby.CurrentRoomSettings.roomName, true));

                    Action callback = () =>
                    {
                        // Closes every open popup so the lobby screen ends up on top. The pending
                        // popup is hidden here only if the room is already joined; otherwise
                        // OnCreatedRoom hides it.
                        while (Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.IsShowing)
                        {
                            Singleton.DontDestroyMonoSingleton<PopupManager>.Instance.CloseCurrentPopup();
                        }
                        _menuHUDController.HandleBack(true);
                        matchLobby.gameObject.SetActive(true);
                        if (PhotonNetwork.inRoom)
                            ShowPending(false);
                    };

                    // ResetInvitation returns true when it will call the callback itself. When it
                    // returns false, the callback is called here.
                    if(!ResetInvitation(callback))
                        callback();

                    ownGame = ownGamePressed = false;

                    yield break;
                }
            }
        }

        if (joinMatchLobby == true)
        {
            Debug.LogWarning("JoinOrCreateRoom() cannot join matchLobby");
            yield break;
        }

        //  Search room
        for (int i = 0; i < newRoomList.Count; i++)
        {
            RoomInfo info = newRoomList[i];

            // An own game matches only rooms built from this match's prefix. Any other game
            // matches every room with the shared prefix.
            string roomName = ownGame ? hostName : string.Format(RoomNamePrefix, string.Empty);

            bool online = true;
            object customPropertyValue;
            if (info.CustomProperties.TryGetValue("RoomClosed", out customPropertyValue))
            {
                // Rooms marked RoomClosed, such as lobby rooms and training rooms, are skipped.
                online = !((bool)customPropertyValue);
            }

            if (online && info.CustomProperties.TryGetValue("Tournament", out customPropertyValue))
            {
                // A room tagged with a tournament flag must match the player's mode. Without
                // player settings, such rooms are skipped.
                if(playerSetting != null)
                    online = ((bool)customPropertyValue == playerSetting.Tournament.TournamentMode);
                else
                    online = false;
            }

            if (online && info.CustomProperties.TryGetValue("GameMode", out customPropertyValue))
            {
                // An own game needs the same mode. A random game skips ED rooms.
                if (ownGame == true)
                    online = ((string)customPropertyValue == currentGameMode.ToString());
                else if((string)customPropertyValue == GameMode.ED.ToString())
                    online = false;
            }

            if(online && playerSetting != null && !playerSetting.Tournament.TournamentMode)
                online = playerSetting.Progress.TrainingCompleted || Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics("NumOfWins") > 0;

            if (online && info.PlayerCount < info.MaxPlayers && info.Name.Contains(roomName))
            {
                int matchId = GetMatchId(info);
                joined = true;

                ShowLoading(matchId);
                // The join waits until the loader's minimum time has passed, and by then this
                // coroutine has finished. That is why a failed JoinRoom creates the room inside
                // the callback, because the joined check below has already run.
                WaitLoading(delegate
                {
                    if (!PhotonNetwork.JoinRoom(info.Name))
                    {
                        joined = false;
                        CreateRoom(hostName);
                    }
                });
                break;
            }
        }

        if (joined == false) CreateRoom(hostName);

        ownGame = ownGamePressed = false;
    }

    /// <summary>
    /// Creates a room using the level name for the Room
    /// </summary>
    /// <param name="hostName">Room name prefix</param>
    public bool CreateRoom(string hostName, string roomName = "", bool matchLobby = false)
    {
        // Lobby rooms show no overlay. Otherwise the match overlay appears unless the generic
        // overlay is already visible.
        if (!matchLobby && !LoadingPrefab.activeSelf)
            ShowLoading(currentMatchId);

        ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable();
        // ED rooms last a fixed 3600 s; other modes take RoomTime[r_Time].
        roomProperties["TimeRoom"] = (currentGameMode != GameMode.ED ? RoomTime[r_Time] : 3600); //match length
        roomProperties["GameMode"] = currentGameMode.ToString();
        // currentMatchId must be between 1 and m_scenes.Count, because it is used to index the
        // list.
        roomProperties["LevelName"] = m_scenes[currentMatchId - 1].m_SceneName;
        roomProperties["CustomSceneName"] = m_scenes[currentMatchId - 1].m_name;
        roomProperties["FirstBlood"] = 0;
        bool roomClosed = matchLobby;
        int roomMasterLevel = 0;
        PlayerSettingsData playerSetting = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
        if (playerSetting != null)
        {
            // For a non-tournament player with no wins, training status overrides the lobby flag.
            // Unfinished training closes the room. Finished training opens it, even a lobby room.
            if (playerSetting.Tournament.TournamentMode == false && Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics("NumOfWins") <= 0)
                roomClosed = !playerSetting.Progress.TrainingCompleted;

            roomMasterLevel = playerSetting.Progress.CurrentLevel;
            roomProperties["Tournament"] = playerSetting.Tournament.TournamentMode;
        }
        else
            roomProperties["Tournament"] = false;
        roomProperties["RoomClosed"] = roomClosed;
        roomProperties["MasterLevel"] = roomMasterLevel;
        roomProperties["Waiting"] = true;
        roomProperties["MatchLobby"] = matchLobby;

        // These keys are published to the lobby so that JoinOrCreateRoom and GetMatchId can read
        // them from the room list.
        string[] customPropsForLobby = new string[] { "TimeRoom", "GameMode", "LevelName", "CustomSceneName", "FirstBlood", "RoomClosed", "MasterLevel", "Tournament", "Waiting", "MatchLobby" };
        // Rooms hold 8 players, or 4 in ED mode.
        byte maxPLayer = 8;
        if (currentGameMode == GameMode.ED) maxPLayer = 4;

        // Without an explicit name, a random suffix from 1 to Int32.MaxValue - 1 is appended after
        // "_".
        if (string.IsNullOrEmpty(roomName))
            roomName = hostName + "_" + Random.Range(1, Int32.MaxValue);

        bool created = PhotonNetwork.CreateRoom(
            roomName,
            new RoomOptions()
            {
                MaxPlayers = maxPLayer,
                IsVisible = true,
                IsOpen = true,
                CustomRoomProperties = roomProperties,
                CleanupCacheOnLeave = true,
                CustomRoomPropertiesForLobby = customPropsForLobby
            },
            null);

        // Returns false when Photon does not accept the request; the caller decides what to show.
        if (!created)
        {
            Debug.Log("CreateRoom() cannot create");
        }

        return created;
    }

    /// <summary>
    /// Old Room controller
    /// </summary>
    public void LoadOldRoom()
    {
        //We have to let the network system know that we want to be in charge since this a Scene loading
        bl_UtilityHelper.LoadLevel("MainScene_MFPS");
    }

    /// <summary>
    /// Tutor option controller
    /// </summary>
    public void LoadTutor()
    {
        // Shows the match overlay for the first map. After the minimum time, it disconnects and
        // loads the tutor scene.
        ShowLoading(1);
        WaitLoading(delegate
        {
            if (PhotonNetwork.connected)
                PhotonNetwork.Disconnect();

            bl_UtilityHelper.LoadLevel(SplashController.TutorSceneName);
        });
    }

    /// <summary>
    /// Copies the tournament flag into the input settings and refreshes the promo placements. It
    /// then clears waitData and shows the menu if the lobby was joined while data was still awaited
    /// and no room search is pending.
    /// </summary>
    void OnPlayFabDataLoaded(PlayerSettingsData playerSetting)
    {
        if (playerSetting != null)
            Singleton.DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.IsTournament = playerSetting.Tournament.TournamentMode;

        Singleton.DontDestroyMonoSingleton<PromoIapManager>.Instance.PlacementsManager.OnUpdatePlayFabData();

        waitData = false;

        if (PhotonNetwork.insideLobby)
        {
            if (nextMatchId <= 0)
            {
                ShowUI();
            }
        }
    }

    /// <summary>
    /// If GameOn starts, the overlay is left in place. Otherwise the overlay stays for whatever
    /// remains of 2.5 s. Shown at 10.0 and hidden at 11.0, it waits 1.5 s; hidden at 13.0, the
    /// clamp gives 0.
    /// </summary>
    public void HideLoading()
    {
        if (gameOnManager != null)
        {
            if (gameOnManager.StartGameOn())
                return;
        }

        if (
            LoadingPrefab.activeSelf ||
            LoadingMatchPrefab.activeSelf ||
            LoadingGameModeStartPrefab.activeSelf ||
            LoadingGameModeEndPrefab.activeSelf
            )
        {
            if (!loaderIsHiding && !loaderIsWaiting)
            {
                float delay = 2.5f;
                float loadDelay = Time.time - loadingTimeStarted;
                StartCoroutine(HideLoading(Mathf.Clamp(delay - loadDelay, 0f, delay)));
            }
        }
    }

    /// <summary>
    /// Runs the callback once the overlay has been visible for 2.5 s. If no overlay is active, or a
    /// hide or wait is already running, the callback is not called.
    /// </summary>
    public void WaitLoading(Action callback = null)
    {
        if (
            LoadingPrefab.activeSelf ||
            LoadingMatchPrefab.activeSelf ||
            LoadingGameModeStartPrefab.activeSelf ||
            LoadingGameModeEndPrefab.activeSelf
            )
        {
            if (!loaderIsHiding && !loaderIsWaiting)
            {
                float delay = 2.5f;
                float loadDelay = Time.time - loadingTimeStarted;
                StartCoroutine(WaitLoading(Mathf.Clamp(delay - loadDelay, 0f, delay), callback));
            }
        }
    }

    /// <summary>
    /// Turns off all overlays before CheckPopups, because CheckPopups returns while LoadingPrefab
    /// is active. It then offers the rate prompt.
    /// </summary>
    IEnumerator HideLoading(float time)
    {
        loaderIsHiding = true;
        yield return new WaitForSeconds(time);
        LoadingPrefab.SetActive(false);
        LoadingMatchPrefab.SetActive(false);
        LoadingGameModeEndPrefab.SetActive(false);
        LoadingGameModeStartPrefab.SetActive(false);
        loaderIsHiding = false;
        _menuHUDController.View.UpdatePlayerInfo();
        CheckPopups();
        ShowRateUsPopup();
    }

    /// <summary>
    /// Shown once per run when the launch count is a multiple of 3 and the player has at least 5
    /// wins. For example, launch 6 with 5 wins shows it; launch 7 does not.
    /// </summary>
    public void ShowRateUsPopup()
    {
        int launchCount = Singleton.DontDestroyMonoSingleton<AnalyticsManager>.Instance.LaunchCount;
        int winsCount = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics("NumOfWins");
        if (!isShowRateUsPopup && launchCount % 3 == 0 && winsCount >= 5)
        {
            isShowRateUsPopup = true;
            PlatformUtil.ShowRateUsPopUp();
        }
    }

    IEnumerator WaitLoading(float time, Action callback)
    {
        loaderIsWaiting = true;
        yield return new WaitForSeconds(time);
        loaderIsWaiting = false;
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Returns true while a room check is running, while in a room, or while connected inside the
    /// lobby. Otherwise it starts a connect or a lobby join and returns false; the matching Photon
    /// callback continues the flow.
    /// </summary>
    public bool CheckConnection(bool roomIsCheking)
    {
        if (!roomIsCheking)
        {
            if (PhotonNetwork.room == null)
            {
                if (!PhotonNetwork.connected)
                {
                    ConnectPhoton();
                    return false;
                }

                if (!PhotonNetwork.insideLobby)
                {
                    PhotonNetwork.JoinLobby();
                    ShowLoading(0);
                    return false;
                }
            }
        }

        return true;
    }

    #endregion

    #region Photon Override  
    /// <summary>
    /// Refreshes an open lobby and hides the pending popup. Once player settings are loaded, it
    /// either retries the pending room search or shows the menu, unless data is still awaited.
    /// </summary>
    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();

        MatchLobbyController matchLobby = _menuHUDController.View.MatchLobbyController;
        if (matchLobby != null && matchLobby.Started == false && matchLobby.gameObject.activeSelf)
            matchLobby.OnJoinedLobby();

        ShowPending(false);

        if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings != null)
        {
            if (nextMatchId > 0)
            {
                CheckRoom(nextMatchId, ownGamePressed, currentGameMode);
            }
            else if (!waitData)
            {
                ShowUI();
            }
        }

        if (OnJoinedLobbyEvent != null)
        {
            OnJoinedLobbyEvent();
        }
    }

    public override void OnLeftLobby()
    {
        base.OnLeftLobby();
    }
    
    public override void OnReceivedRoomListUpdate()
    {
        base.OnReceivedRoomListUpdate();

        // Keeps roomsNumber equal to the size of the latest room list.
        int _numrooms = PhotonNetwork.GetRoomList().Length;
        if (_numrooms != roomsNumber)
        {
            roomsNumber = _numrooms;
        }
    }

    private void SetPlayerLastRoomName()
    {
        // Reports the current room name to PlayFab, when both a room and a login exist.
        if (PhotonNetwork.room != null && Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin != null)
            Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.SetPlayerLastRoomName(PhotonNetwork.room.Name);
    }

	public override void OnCreatedRoom()
	{
		base.OnCreatedRoom();
        MatchLobbyController matchLobby = _menuHUDController.View.MatchLobbyController;

        // Lobby rooms stay in the menu, so only the pending popup is hidden.
        if (matchLobby != null && matchLobby.Started == false && matchLobby.gameObject.activeSelf)
        {
            ShowPending(false);
            return;
        }

        // After the minimum loader time, the master loads the room's level, and other clients
        // follow through scene sync. If the room is gone by then, the lobby's waiting state is
        // reset and the loader is hidden.
        WaitLoading(delegate
        {
            RoomIsCheking = false;
            if (PhotonNetwork.room != null)
            {
                string level = (string)PhotonNetwork.room.CustomProperties["LevelName"];

                if (!string.IsNullOrEmpty(level))
                    PhotonNetwork.LoadLevel(level);
            }
            else
            {
                if (matchLobby != null)
                {
                    matchLobby.ResetWaitingJoinLobbyMaster();
                }

                HideLoading();
            }
        });
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        SetPlayerLastRoomName();
        nextMatchId = 0;

        // A room with no custom properties was not made by CreateRoom. The client remembers the
        // match and leaves, and OnJoinedLobby then searches again using nextMatchId.
        if (PhotonNetwork.isMasterClient)
        {
            if (PhotonNetwork.room.CustomProperties.Count == 0)
            {
                nextMatchId = currentMatchId;
                PhotonNetwork.LeaveRoom(true);
            }
        }
    }

    /// <summary>
    /// Records the cause and clears the room check so that CheckConnection works again. It then
    /// shows the lost-connection popup and lets the lobby recheck its room.
    /// </summary>
    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        base.OnFailedToConnectToPhoton(cause);

        LastDisconnectCause = cause;
        RoomIsCheking = false;
        ShowPopupLostConnection();
        CheckMatchLobbyRoom();
    }

    /// <summary>
    /// Same handling as a failed first connect, for a connection that drops later.
    /// </summary>
    public override void OnConnectionFail(DisconnectCause cause)
    {
        base.OnConnectionFail(cause);

        LastDisconnectCause = cause;
        ShowPopupLostConnection();
        CheckMatchLobbyRoom();
        RoomIsCheking = false;
    }

    #endregion
#endregion
}
