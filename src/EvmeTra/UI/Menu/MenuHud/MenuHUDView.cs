/*
 * Holds the menu HUD's scene references and renders the player header: name, level, experience
 * bar, currencies, killsign or profile picture, and the replay buttons. On enable it refreshes
 * everything and subscribes to profile-picture loads, currency changes and rewarded-video
 * completion so the header stays current; on disable it unsubscribes. SwitchContainer switches
 * between the default and a custom header layout. The public OnBtn methods forward UI clicks to
 * Action fields that the controller fills. Player data comes from the PlayFab manager singleton's
 * settings and login info.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.Leagues;
using EvmeTra.UI.Menu.Leaderboards;
using EvmeTra.UI.Menu.MatchLobby;
using EvmeTra.UI.Menu.OwnGame;
using EvmeTra.UI.Menu.PlayerProfile;
using EvmeTra.UI.Menu.ReplayKit;
using EvmeTra.UI.Menu.Shop;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Popups;
using CytaVan.Common.Utils.Singleton;
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils;
using Singleton = CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.UI.Menu.Shop;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using CytaVan.Core.Facebook;
using CytaVan.Core;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Options;
using EvmeTra.UI.ReplayKit;
using EvmeTra.UI.Menu.Sidebar;
using EvmeTra.Game.Player;

namespace EvmeTra.UI.Menu.MenuHud
{
    /// <summary>
    /// An inspector grouping of a label with its available and unavailable objects.
    /// </summary>
    [System.Serializable]
    public class DataItemInfo
    {
        public Text Text;
        public GameObject Available;
        public GameObject Unavailable;
    }

    /// <summary>
    /// Inspector references for the header. Each currency appears in both the main HUD and the
    /// store HUD.
    /// </summary>
    [System.Serializable]
    public class PlayerInfo
    {
        public Text playerName;
        public Image killsignImage;
        public Image fbImage;
        public GameObject fbMask;

        [Header("Progress")]
        public Text playerXPLevel;
        public Scrollbar playerProgress;

        [Header("Currency")]
        public Text goldsText;
        public Text creditsText;

        [Header("Store HUD")]
        public Text goldsStoreText;
        public Text creditsStoreText;

        [Header("Tournament")]
        public Text tournamentPlayerName;
        public GameObject tournamentInfo;
        public GameObject careerInfo;

        /// <summary>
        /// Both currency properties are write-only and update the main and store labels together,
        /// so the two copies always show the same value.
        /// </summary>
        public string GoldsText
        {
            set
            {
                goldsText.text = value;
                goldsStoreText.text = value;
            }
        }

        public string CreditsText
        {
            set
            {
                creditsText.text = value;
                creditsStoreText.text = value;
            }
        }
    }

    public class MenuHUDView : UIView
    {
        public Action OnBtnBackClickEvent;
        public Action OnBtnLeaderboardClickEvent;
        public Action OnBtnPlayerInfoClickEvent;
        public Action OnBtnStoreClickEvent;
        public Action OnBtnShopClickEvent;
        public Action OnBtnMenuClickEvent;
        public Action OnBtnAddGoldClickEvent;
        public Action OnBtnAddCreditsClickEvent;
        public Action OnBtnStoreCurrencyClickEvent;
        public Action OnBtnRecordClickEvent;
        public Action OnBtnOptionsClickEvent;

        #region Unity Inspector
        [Header("Settings Info")]
        public GameObject SettingsInfo;
        public Text SystemTag;
        public Text CurrentVersion;

        [SerializeField]
        private PlayerInfo _playerInfo;

        [Header("Containers")]
        public GameObject ContainerDefault;
        public GameObject ContainerCustom;
        public GameObject ContainerCustomCurrency01;
        public GameObject ContainerCustomCurrency02;
        public GameObject ContainerCustomPlusButton;
        public GameObject ContainerCustomScoreButton;
        public GameObject ContainerCustomSubCatSlash;
        public Text ContainerCustomSubCatName;
        public Text ContainerCustomCurCatName;
        public GameObject LeaderboardsButton;
        public GameObject SettingsButton;

        [SpaceAttribute(10f)]
        [SerializeField]
        private NotificationPanel notificationPanel;

        [SerializeField]
        private ReplayKitInfo[] btnReplayKitRecord;

        [SerializeField]
        private ReplayKitInfo[] btnReplayKitBroadcast;

        [SerializeField]
        private HomeController _homeController;

        [SerializeField]
        private EquipmentLoadoutController _loadoutController;

        [SerializeField]
        private PlayerProfileController _playerProfileController;

        [SerializeField]
        private ShopController _shopController;

        [SerializeField]
        private StoreMainPageController _storeMainPageController;

        [SerializeField]
        private OwnGame.OwnGameController _ownGameController;

        [SerializeField]
        private Leagues.LeaguesController _leaguesController;

        [SerializeField]
        private FriendsController _friendsController;

        [SerializeField]
        private MatchLobbyController _matchLobbyController;

        [SerializeField]
        private LeaderboardsController _leaderboardsController;

        [SerializeField]
        private SidebarMenuController _sidebarMenuController;

        [SerializeField]
        private PopupNotEnoughCurrencyController _popupNotEnoughCurrencyController;

        [SerializeField]
        private ReplayKitController replayKitController;

        [SerializeField]
        private Customization customization;

        [SerializeField]
        private Customization customizationOnLevel;

        [SerializeField]
        private OptionsController optionsController;

        [SerializeField]
        private LeaderboardsTournament.LeaderboardsTournamentController leaderboardsTournamentController;

        [SerializeField]
        private Leaderboards.LeaderboardsController leaderboardsSurvivalController;
        #endregion

        public NotificationPanel NotificationPanel { get { return notificationPanel; } }

        public ReplayKitInfo[] BtnReplayKitRecord { get { return btnReplayKitRecord; } }

        public ReplayKitInfo[] BtnReplayKitBroadcast { get { return btnReplayKitBroadcast; } }

        public HomeController HomeController { get { return _homeController; } }

        public EquipmentLoadoutController LoadoutController { get { return _loadoutController; } }

        public PlayerProfileController PlayerProfileController { get { return _playerProfileController; } }

        public ShopController ShopController { get { return _shopController; } }

        public StoreMainPageController StoreMainPageController { get { return _storeMainPageController; } }

        public OwnGame.OwnGameController OwnGameController { get { return _ownGameController; } }

        public Leagues.LeaguesController LeaguesController { get { return _leaguesController; } }

        public FriendsController FriendsController { get { return _friendsController; } }

        public MatchLobbyController MatchLobbyController { get { return _matchLobbyController; } }

        public LeaderboardsController LeaderboardsController { get { return _leaderboardsController; } }

        public SidebarMenuController SidebarMenuController { get { return _sidebarMenuController; } }

        public PopupNotEnoughCurrencyController PopupNotEnoughCurrencyController { get { return _popupNotEnoughCurrencyController; } }

        public ReplayKitController ReplayKitController { get { return replayKitController; } }

        public Customization Customization { get { return customization; } }

        public Customization CustomizationOnLevel { get { return customizationOnLevel; } }

        /// <summary>
        /// Gets the player settings.
        /// </summary>
        private PlayerSettingsData PlayerSettings
        {
            get { return Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings; }
        }

        public OptionsController OptionsController { get { return optionsController; } }

        public LeaderboardsTournament.LeaderboardsTournamentController LeaderboardsTournamentController { get { return leaderboardsTournamentController; } }

        public Leaderboards.LeaderboardsController LeaderboardsSurvivalController { get { return leaderboardsSurvivalController; } }

        public PlayerInfo PlayerInfo { get { return _playerInfo; } }

        /// <summary>
        /// Set by the controller after the first black-market preload so that the preload is not
        /// repeated.
        /// </summary>
        public bool FirstPreload;

        /// <summary>
        /// Results for any URL other than the current avatar URL are dropped, so an outdated load
        /// cannot replace the current picture. An empty avatar URL drops every result.
        /// </summary>
        private void OnFBProfilePictureLoaded(string url, Sprite pic)
        {
            if (this.gameObject == null ||
                string.IsNullOrEmpty(Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL) ||
                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL != url)
            {
                return;
            }

            // Exactly one of the killsign and the picture mask is shown. A null picture falls back
            // to the killsign.
            _playerInfo.killsignImage.gameObject.SetActive(pic == null);
            _playerInfo.fbMask.gameObject.SetActive(pic != null);

            if (pic != null)
            {
                _playerInfo.fbImage.sprite = pic;
            }
        }

        /// <summary>
        /// Uses the cached profile picture when there is one. Otherwise it shows the killsign and
        /// starts a load, whose result arrives later through OnFBProfilePictureLoaded.
        /// </summary>
        private void CheckFBProfilePicture()
        {
            UnityEngine.Sprite image = Singleton.DontDestroyMonoSingleton<FacebookController>.Instance.GetMyProfilePicture();
            _playerInfo.killsignImage.gameObject.SetActive(image == null);
            _playerInfo.fbMask.gameObject.SetActive(image != null);

            if (image != null)
            {
                if (image != null)
                {
                    _playerInfo.fbImage.sprite = image;
                }
            }
            else
            {
                Singleton.DontDestroyMonoSingleton<FacebookController>.Instance.LoadFacebookProfilePicture(Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL, true, false);
            }
        }

        /// <summary>
        /// The picture handler is subscribed before UpdatePlayerInfo, so the result of a load that
        /// UpdatePlayerInfo starts is not missed.
        /// </summary>
        private void OnEnable()
        {
            FacebookController.OnProfilePictureLoaded += this.OnFBProfilePictureLoaded;
            UpdatePlayerInfo();

            if(Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore != null)
            {
                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnVirtualCurrencyChanged += this.OnVirtualCurrencyChanged;
            }

            // A finished rewarded video triggers a full header refresh, which covers any currency
            // it granted.
            Singleton.DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent += this.UpdatePlayerInfo;
        }

        private void OnDisable()
        {
            FacebookController.OnProfilePictureLoaded -= this.OnFBProfilePictureLoaded;

            // Unsubscribes only while the singletons are alive and skips them otherwise.
            if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.IsAlive && Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore != null)
            {
                Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnVirtualCurrencyChanged -= this.OnVirtualCurrencyChanged;
            }

            if (Singleton.DontDestroyMonoSingleton<AdsManager>.IsAlive)
            {
                Singleton.DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent -= this.UpdatePlayerInfo;
            }
        }

        /// <summary>
        /// The custom-only elements, including LeaderboardsButton, are changed only when custom is
        /// true, so they keep their last state in the default layout. The settings button and
        /// settings info are applied in both layouts.
        /// </summary>
        public void SwitchContainer(bool custom, string catName = "", string subCatName = "", bool customWithCurrencies = false, bool showStoreButton = false, bool showLeaderboardsButton = false, bool showSettingsButton = true, bool showSettingInfo = false)
        {
            ContainerDefault.SetActive(!custom);
            ContainerCustom.SetActive(custom);
            if (custom)
            {
                ContainerCustomCurrency01.SetActive(customWithCurrencies);
                ContainerCustomCurrency02.SetActive(customWithCurrencies);
                // The plus and store buttons share one slot. For example, customWithCurrencies
                // true with showStoreButton false shows both currencies and the plus button and
                // hides the store button. With customWithCurrencies false, neither is shown.
                ContainerCustomPlusButton.SetActive(customWithCurrencies && !showStoreButton);
                ContainerCustomScoreButton.SetActive(customWithCurrencies && showStoreButton);
                ContainerCustomCurCatName.GetComponent<LocalizationTextUI>().LocalizationKey = catName;
                // An empty sub-category hides the slash separator, while its localisation key is
                // still assigned.
                ContainerCustomSubCatSlash.SetActive(subCatName != string.Empty);
                ContainerCustomSubCatName.GetComponent<LocalizationTextUI>().LocalizationKey = subCatName;
                LeaderboardsButton.SetActive(showLeaderboardsButton);
            }
            SettingsButton.SetActive(showSettingsButton);
            SettingsInfo.SetActive(showSettingInfo);
        }

        /// <summary>
        /// Only the credits and golds keys are handled. Any other currency name changes nothing.
        /// </summary>
        private void OnVirtualCurrencyChanged(string currency)
        {
            PlayerSettingsData _data = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (_data != null)
            {
                if (currency == PlayerCurrencyType.Credits)
                {
                    _playerInfo.CreditsText = _data.Currency[PlayerCurrencyType.Credits].ToString();
                }
                else if (currency == PlayerCurrencyType.Golds)
                {
                    _playerInfo.GoldsText = _data.Currency[PlayerCurrencyType.Golds].ToString();
                }
            }
        }

        /// <summary>
        /// Updates the progress scroll value.
        /// The trick is to enable this, update the scroll value and
        /// disable after a second frame (this will allow the animations to play well).
        /// </summary>
        /// <returns>The progress scroll value.</returns>
        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value)
        {
            scroll.enabled = true;
            scroll.size = value;

            yield return null;
            scroll.enabled = false;
        }

        /// <summary>
        /// Writes the display name to both the career and tournament labels. Labels left unassigned
        /// are skipped, and nothing changes before login.
        /// </summary>
        private void UpdatePlayerName()
        {
            UserAccountInfo _playfabData = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo;
            if (_playfabData != null)
            {
                if(_playerInfo.playerName != null)
                {
                    _playerInfo.playerName.text = _playfabData.TitleInfo.DisplayName;
                }

                if (_playerInfo.tournamentPlayerName != null)
                {
                    _playerInfo.tournamentPlayerName.text = _playfabData.TitleInfo.DisplayName;
                }
            }
        }

        /// <summary>
        /// Picture and name refresh even when settings are missing or the object is inactive. The
        /// level, progress, currencies, killsign and mode panels need both settings and an active
        /// hierarchy, since the progress update starts a coroutine.
        /// </summary>
        public void UpdatePlayerInfo()
        {
            CheckFBProfilePicture();
            UpdatePlayerName();

            var _data = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (_data == null || !this.gameObject.activeInHierarchy) { return; }

            List<long> levelsScoreRange = new List<long>();
            var level = _data.Progress.CurrentLevel;
            // The level is padded to two digits, so level 5 shows as "05".
            _playerInfo.playerXPLevel.text = level.ToString("D2");
            if (Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetScoresToLevelUp(new int[]{ level, level + 1}, ref levelsScoreRange))
            {
                var playerExperience = _data.Progress.Experience;
                // Progress is the fraction of the way from this level's threshold to the next one.
                // For example, with thresholds 1000 and 2000 and experience 1500, it gives
                // (1500-1000)/(2000-1000) = 0.5. Clamp01 keeps it within 0 and 1.
                var percentageReached = Mathf.Clamp01((float)(playerExperience - levelsScoreRange[0]) / (levelsScoreRange[1] - levelsScoreRange[0]));
                StartCoroutine(UpdateProgressScrollValue(_playerInfo.playerProgress, percentageReached));
            }

            // A missing currency key is added to the shared settings dictionary with 0, so later
            // reads elsewhere find it as well.
            if (!_data.Currency.ContainsKey(PlayerCurrencyType.Golds))
            {
                Debug.LogWarning("MenuHUDView.UpdatePlayerInfo() add Golds key");
                _data.Currency.Add(PlayerCurrencyType.Golds, 0);
            }
            _playerInfo.GoldsText = _data.Currency[PlayerCurrencyType.Golds].ToString();

            if (!_data.Currency.ContainsKey(PlayerCurrencyType.Credits))
            {
                Debug.LogWarning("MenuHUDView.UpdatePlayerInfo() add Credits key");
                _data.Currency.Add(PlayerCurrencyType.Credits, 0);
            }
            _playerInfo.CreditsText = _data.Currency[PlayerCurrencyType.Credits].ToString();

            // The killsign sprite is loaded from Resources by name. If it is not found, the
            // previous sprite and colour stay, and the colour is applied only when a sprite was
            // found.
            if (!string.IsNullOrEmpty(_data.Progress.KillSign))
            {
                Sprite spriteKillSign = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + _data.Progress.KillSign);
                if (spriteKillSign != null)
                {
                    _playerInfo.killsignImage.sprite = spriteKillSign;

                    if (!string.IsNullOrEmpty(_data.Progress.KillSignColor))
                    {
                        _playerInfo.killsignImage.color = bl_ColorHelper.HexToColor(_data.Progress.KillSignColor);
                    }
                }
            }
            // The tournament and career panels are always in opposite states.
            _playerInfo.tournamentInfo.SetActive(_data.Tournament.TournamentMode);
            _playerInfo.careerInfo.SetActive(!_data.Tournament.TournamentMode);
        }

        /// <summary>
        /// A lighter refresh of only the name and the two currency labels. It assumes both currency
        /// keys already exist, which UpdatePlayerInfo ensures.
        /// </summary>
        public void UpdateCurrencyInfo()
        {
            UpdatePlayerName();

            var _data = Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (_data == null) { return; }

            _playerInfo.GoldsText = _data.Currency[PlayerCurrencyType.Golds].ToString();
            _playerInfo.CreditsText = _data.Currency[PlayerCurrencyType.Credits].ToString();
        }

        public void UpdateBtnRecord()
        {
            // All record and broadcast buttons are hidden when the replay API is unavailable,
            // recording is turned off, or auto recording is on.
            if (!Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.APIAvailable || Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsTurnOffRecord ||
                Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsAutoRecord)
            {
                foreach (ReplayKitInfo _btnRec in BtnReplayKitRecord)
                {
                    _btnRec.gameObject.SetActive(false);
                }
                foreach (ReplayKitInfo _btnRec in BtnReplayKitBroadcast)
                {
                    _btnRec.gameObject.SetActive(false);
                }
                return;
            }

            // Only one button set is visible, chosen by the broadcast setting, and its on and off
            // icons mirror whether recording or broadcasting is running.
            foreach (ReplayKitInfo _btnRec in BtnReplayKitRecord)
            {
                _btnRec.gameObject.SetActive(!Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast);
                _btnRec.IconOFF.SetActive(!Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording);
                _btnRec.IconON.SetActive(Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording);
            }
            foreach (ReplayKitInfo _btnRec in BtnReplayKitBroadcast)
            {
                _btnRec.gameObject.SetActive(Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast);
                _btnRec.IconOFF.SetActive(!Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting);
                _btnRec.IconON.SetActive(Singleton.DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting);
            }
        }

        /// <summary>
        /// Each click forwarder invokes its Action only when the controller has assigned one, so a
        /// click before _OnEnable does nothing.
        /// </summary>
        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent.Invoke();
            }
        }

        public void OnBtnLeaderboardClick()
        {
            if (OnBtnLeaderboardClickEvent != null)
            {
                OnBtnLeaderboardClickEvent.Invoke();
            }
        }

        public void OnBtnPlayerInfoClick()
        {
            if (OnBtnPlayerInfoClickEvent != null)
            {
                OnBtnPlayerInfoClickEvent.Invoke();
            }
        }

        public void OnBtnStoreClick()
        {
            if (OnBtnStoreClickEvent != null)
            {
                OnBtnStoreClickEvent.Invoke();
            }
        }

        public void OnBtnShopClick()
        {
            if (OnBtnShopClickEvent != null)
            {
                OnBtnShopClickEvent.Invoke();
            }
        }

        public void OnBtnMenuClick()
        {
            if (OnBtnMenuClickEvent != null)
            {
                OnBtnMenuClickEvent.Invoke();
            }
        }

        public void OnBtnAddGoldClick()
        {
            if (OnBtnAddGoldClickEvent != null)
            {
                OnBtnAddGoldClickEvent.Invoke();
            }
        }

        public void OnBtnAddCreditsClick()
        {
            if (OnBtnAddCreditsClickEvent != null)
            {
                OnBtnAddCreditsClickEvent.Invoke();
            }
        }

        public void OnBtnStoreCurrencyClick()
        {
            if (OnBtnStoreCurrencyClickEvent != null)
            {
                OnBtnStoreCurrencyClickEvent.Invoke();
            }
        }

        public void OnBtnRecordClick()
        {
            if (OnBtnRecordClickEvent != null)
            {
                OnBtnRecordClickEvent.Invoke();
            }
        }

        public void OnBtnOptionsClick()
        {
            if (OnBtnOptionsClickEvent != null)
            {
                OnBtnOptionsClickEvent.Invoke();
            }
        }
    }
}
