/*
 * Runs the home menu. Enabling it hooks the view's buttons, the character swipe area, player
 * settings, the GameOn tournament and leaderboard events and the friends notification count, then
 * pushes each current value into the view; disabling it unhooks the same handlers. Tournament info
 * decides between the active and inactive game mode buttons and starts a timer, invoked once a
 * second, that swaps the upcoming and live badges and refreshes the countdown labels until the
 * tournament ends. The tournament's prize bundles are matched by title against the GameOn
 * containers from the PlayFab store settings to raise OnUpdateTournamentRewardsItem. OnCreate must
 * resolve the connection and GameOn manager before _OnEnable uses them.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.Plugins.Analytics;
using Photon;
using UnityEngine;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.Menu.Leaderboards;
using EvmeTra.UI.Menu.Popups.DailyBonus;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Popups;

namespace EvmeTra.UI.Menu.Home
{
	public class HomeController : UIController<HomeView>
	{
		/// <summary>
		/// Clicks on the character area open equipment, and on enable its rotation target is set to
		/// the character placed on the level.
		/// </summary>
		[SerializeField] private CharacterSwipeForRotation characterSwipeForRotation;
		/// <summary>
		/// Vector3.zero marks "not captured yet": the first enable records the character's position
		/// and later enables restore it, because disabling parks the character at (0, 0, 100). A
		/// character that really stands at the origin is captured again on every enable.
		/// </summary>
		private Vector3 characterOnLevelPos = Vector3.zero;
		
		private MainSceneConnection photonConnection;
        private GameOnManager gameOnManager;

        /// <summary>
        /// Set by OnLeaderboardInfoUpdated from whether any leaderboard info arrived; the
        /// leaderboard button opens the leaderboard when true and a membership popup when false.
        /// </summary>
        private bool leaderboardsAvailable;

        /// <summary>
        /// Raised with the reward data of the shown prize bundle, only when a GameOn container has
        /// an ItemId equal to that bundle's title; nothing is raised if no container matches.
        /// </summary>
        public Action<TournamentRewardData> OnUpdateTournamentRewardsItem;

        [SerializeField] private Dictionary<string, List<object>> _itemInitSettings;

        public Dictionary<string, List<object>> ItemInitSettings
        {
	        get
	        {
		        // A null or empty cache is refilled from the PlayFab store, so while the store
		        // also yields an empty dictionary every read fetches it again.
		        if (_itemInitSettings == null || _itemInitSettings.Count == 0)
		        {
			        _itemInitSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;
		        }

		        return _itemInitSettings;
	        }
        }

        [SerializeField] private List<ContainerInitSettings> _containers;

        public List<ContainerInitSettings> Containers
        {
	        get
	        {
		        // The list is rebuilt on every read, so each caller gets a fresh list. The
		        // "GameOnContainers" key must be present, since the dictionary indexer throws when
		        // it is missing, and each entry must be a ContainerInitSettings or the cast
		        // throws.
		        _containers = new List<ContainerInitSettings>();
		        if (ItemInitSettings != null)
		        {
			        foreach (var container in ItemInitSettings["GameOnContainers"])
			        {
				        _containers.Add((ContainerInitSettings) container);
			        }
		        }

		        return _containers;
	        }
        }

        /// <summary>
        /// Array copy of the current tournament's prize bundles, indexed by curBundle; it stays
        /// null until info with at least one bundle arrives.
        /// </summary>
        private PrizeBundle[] Bundles;
        private int curBundle;

        /// <summary>
        /// Same bundles as a list, handed on to the rewards popup.
        /// </summary>
        private List<PrizeBundle> PrizeBundles;

        private int CurBundle
        {
	        get { return curBundle; }
	        set
	        {
		        curBundle = value;
		        // Wraps only when stepping past the end: with 3 bundles, index 2 incremented to 3
		        // becomes 0. With no bundles loaded the value is kept as set.
		        if (Bundles != null && curBundle >= Bundles.Length)
		        {
			        curBundle = 0;
		        }
	        }
        }

        /// <summary>
        /// Looked up from PopupManager only while still null, then reused.
        /// </summary>
        private PopupTournamentRewardsView PopupTournamentRewards;

        protected override void OnCreate()
		{
            base.OnCreate();

            // GameOnManager is expected on the same object as the MainSceneConnection at the
            // transform root; both references are used by later handlers and passed to popups.
            photonConnection = transform.root.GetComponent<MainSceneConnection>();
            	
			gameOnManager = photonConnection.GetComponent<GameOnManager>();
			// Starting with no tournament info cancels any timer and shows the inactive game mode
			// button until real info arrives.
			OnTournamentInfoUpdated(null);

			View.OnGameModeBtnClickEvent += OnGameModeBtnClick;
			View.OnGameModeInactiveBtnClickEvent += OnGameModeInactiveBtnClick;
		}

        private void UpdateView(PlayerSettingsData ps)
        {
            // Null settings leave the view unchanged.
            if (ps != null)
            {
                View.UpdateNotificationView(ps);

                // Tournament mode shows the tournament panel and background in place of the career
                // panel.
                bool tournament = ps.Tournament.TournamentMode;

                View.CareerGO.SetActive(!tournament);
                View.TournamentGO.SetActive(tournament);
                View.BackgroundCanvas.SwitchTournamentBG(tournament);

                // The survival mode button becomes clickable once training is completed or the
                // NumOfWins statistic is above zero.
                View.BtnDeaditesMode.interactable = ps.Progress.TrainingCompleted || DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics("NumOfWins") > 0;
            }
        }
        
        protected override void _OnEnable()
		{
            base._OnEnable();

			View.OnEquipmentBtnClickEvent += OnEquipmentBtn;
			View.OnOwnGameBtnClickEvent += OnOwnGameBtn;
			View.OnLeaguesBtnClickEvent += OnLeaguesBtn;

            View.OnRegionBtnClickEvent += OnRegionBtn;

            View.OnEquipmentBtnHideClickEvent += OnEquipmentHideBtn;
			View.OnOwnGameBtnHideClickEvent += OnOwnGameHideBtn;
			View.OnLeaguesBtnHideClickEvent += OnLeaguesHideBtn;

            // Redraws the view whenever player settings finish loading while the home menu is
            // enabled.
            photonConnection._playerSettingsStorage.OnDataLoaded += UpdateView;

            View.OnBtnDailyBonusClickEvent += OnBtnDailyBonusClick;
            View.OnBtnFriendsClickEvent += OnBtnFriendsClick;
            View.OnBtnWhatIsNewClickEvent += OnBtnWhatIsNewClick;

            View.OnTournamentInfoBtnClickEvent += OnTournamentInfoBtnClick;
            View.OnTournamentLeaderboardBtnClickEvent += OnTournamentLeaderboardBtnClick;
            View.OnTournamentRewardsBtnClickEvent += OnTournamentRewardsBtnClick;
            View.OnBtnDeaditesModeClickEvent += OnBtnDeaditesModeClick;

            characterSwipeForRotation.OnCharacterAreaClick += OnCharacterAreaClick;

            GameObject characterMain = View.CharacterMain;
            if (characterMain != null)
            {
                // Activates the character's parent and switches the preview position to
                // "CharacterMain" before the swipe target is assigned.
                characterMain.transform.parent.gameObject.SetActive(true);

                var preview = characterMain.transform.root.GetComponent<PreviewCharacterPositionSwitcher>();
                preview.Switch("CharacterMain");

                characterSwipeForRotation.Character = View.CharacterOnLevel.transform;
            }

            if (gameOnManager != null)
            {
	            gameOnManager.OnTournamentInfoUpdated += OnTournamentInfoUpdated;
	            gameOnManager.OnLeaderboardInfoUpdated += OnLeaderboardInfoUpdated;
	            // Handlers are subscribed first and then called once with the current values, so
	            // changes made while the menu was disabled still reach the view.
	            OnTournamentInfoUpdated(gameOnManager.currentTournamentInfo);
            }
            // Called even without a GameOn manager, so the rank display falls back to zeros and
            // the leaderboard button to the membership popup.
            OnLeaderboardInfoUpdated(gameOnManager != null ? gameOnManager.leaderboardInfo : null);

            if (View.CharacterOnLevel != null)
            {
	            if (characterOnLevelPos == Vector3.zero)
	            {
		            characterOnLevelPos = View.CharacterOnLevel.transform.position;
	            }
	            else
	            {
		            // Moves the character back from where _OnDisable parked it and resets every
		            // jiggle bone below it after the jump.
		            View.CharacterOnLevel.transform.position = characterOnLevelPos;
		            
		            var boneScripts = View.CharacterOnLevel.transform.GetComponentsInChildren<jiggleBone>();
		            foreach (var jiggleBone in boneScripts)
		            {
			            jiggleBone.Reset();
		            }
	            }
            }

            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsNotificationCountChanged += OnFriendsNotificationCountChanged;
            // Pushes the current count once so the badge is correct before any change event.
            OnFriendsNotificationCountChanged(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.FriendsNotificationCount);

            UpdateView(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings);
            UpdateRegionText();
        }

        private void OnRegionBtn()
        {
            PopupChangeRegionView popup = PopupManager.Instance.GetRegisteredPopup<PopupChangeRegionView>();

            if (popup != null)
            {
                popup.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Shows the preferred Photon region code in capitals; it is public so other code can
        /// refresh the label.
        /// </summary>
        public void UpdateRegionText()
        {
            View.regionText.text = PhotonHandler.BestRegionCodeInPreferences.ToString().ToUpper();
        }

		protected override void _OnDisable()
		{
			base._OnDisable();

			View.OnEquipmentBtnClickEvent -= OnEquipmentBtn;
			View.OnOwnGameBtnClickEvent -= OnOwnGameBtn;
			View.OnLeaguesBtnClickEvent -= OnLeaguesBtn;

			// Each unsubscribe here mirrors a subscription in _OnEnable.
			View.OnRegionBtnClickEvent -= OnRegionBtn;

			View.OnEquipmentBtnHideClickEvent -= OnEquipmentHideBtn;
			View.OnOwnGameBtnHideClickEvent -= OnOwnGameHideBtn;
			View.OnLeaguesBtnHideClickEvent -= OnLeaguesHideBtn;

			characterSwipeForRotation.OnCharacterAreaClick -= OnCharacterAreaClick;

            photonConnection._playerSettingsStorage.OnDataLoaded -= UpdateView;

            View.OnBtnDailyBonusClickEvent -= OnBtnDailyBonusClick;
            View.OnBtnFriendsClickEvent -= OnBtnFriendsClick;
            View.OnBtnWhatIsNewClickEvent -= OnBtnWhatIsNewClick;

            View.OnTournamentInfoBtnClickEvent -= OnTournamentInfoBtnClick;
            View.OnTournamentLeaderboardBtnClickEvent -= OnTournamentLeaderboardBtnClick;
            View.OnTournamentRewardsBtnClickEvent -= OnTournamentRewardsBtnClick;
            View.OnBtnDeaditesModeClickEvent -= OnBtnDeaditesModeClick;
            
            if (gameOnManager != null)
            {
	            gameOnManager.OnTournamentInfoUpdated -= OnTournamentInfoUpdated;
	            gameOnManager.OnLeaderboardInfoUpdated -= OnLeaderboardInfoUpdated;
            }

            if (View.CharacterOnLevel != null)
            {
	            // Parks the character off to the side; _OnEnable restores the recorded position.
	            View.CharacterOnLevel.transform.position = new Vector3(0, 0f, 100f);
            }

            // The PlayFab handler is removed only while the manager singleton is alive.
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
            {
	            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsNotificationCountChanged -= OnFriendsNotificationCountChanged;
            }
        }

        private void OnCharacterAreaClick()
		{
			OnEquipmentBtn();
		}

        /// <summary>
        /// New recent players turn the friends badge on whatever the count; otherwise it shows only
        /// for a count above zero.
        /// </summary>
        private void OnFriendsNotificationCountChanged(int count)
        {
	        PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

	        if (ps != null && ps.Progress.HasNewRecentPlayers)
	        {
		        View.friendsNotification.SetActive(true);
	        }
	        else
	        {
		        View.friendsNotification.SetActive(count > 0);
	        }
        }

        private bool CanEnterTournamentByPlayerLevel
        {
	        get
	        {
		        PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
		        // Missing settings count as level 0, so the tournament stays locked unless the
		        // required level is zero or less.
		        int playerLevel = ps != null ? ps.Progress.CurrentLevel : 0;
		        return playerLevel >= GameOnManager.requiredLevel;
	        }
        }

        private void ShowPopupTournamentLocked()
        {
	        PopupTournamentLockedView popup = PopupManager.Instance.GetRegisteredPopup<PopupTournamentLockedView>();
	        
	        if (popup != null)
	        {
		        popup.gameOnManager = gameOnManager;
		        popup.photonConnection = photonConnection;
		        
		        popup.gameObject.SetActive(true);
	        }
        }
        
        /// <summary>
        /// With no GameOn manager the click does nothing. If the tournament panel is shown, the
        /// popup is opened in tournament mode through its career action; if the live badge is
        /// shown, a player with the required level goes to the tournament; otherwise that player
        /// gets the next-tournament popup. Players below the level always get the locked popup.
        /// </summary>
        private void OnGameModeBtnClick()
        {
	        if (gameOnManager != null)
	        {
		        if (View.TournamentGO.activeSelf)
		        {
			        PopupGameModeView popup = PopupManager.Instance.GetRegisteredPopup<PopupGameModeView>();
			        if (popup != null)
			        {
				        popup.tournamentMode = true;
				        popup.gameOnManager = gameOnManager;
				        popup.photonConnection = photonConnection;
				        popup.OnCareerButtonClick();
			        }
		        }
		        else if (View.GameModeBadgeLive.activeSelf)
		        {
			        if (CanEnterTournamentByPlayerLevel)
			        {
				        PopupGameModeView popup = PopupManager.Instance.GetRegisteredPopup<PopupGameModeView>();
				        if (popup != null)
				        {
					        popup.tournamentMode = false;
					        popup.gameOnManager = gameOnManager;
					        popup.photonConnection = photonConnection;
					        popup.OnTournamentButtonClick();
				        }
			        }
			        else
			        {
				        ShowPopupTournamentLocked();
			        }
		        }
		        else
		        {
			        if (CanEnterTournamentByPlayerLevel)
			        {
				        PopupNextTournamentSoonView popupSoon = PopupManager.Instance.GetRegisteredPopup<PopupNextTournamentSoonView>();
				        if (popupSoon != null)
				        {
					        popupSoon.gameOnManager = gameOnManager;
					        popupSoon.photonConnection = photonConnection;
					        popupSoon.gameObject.SetActive(true);
				        }
			        }
			        else
			        {
				        ShowPopupTournamentLocked();
			        }
		        }
	        }
        }

        /// <summary>
        /// Runs once a second through InvokeRepeating. Badges are toggled only when the state
        /// changes; before the start the upcoming label counts down to dateStart, and during the
        /// tournament four labels count down to dateEnd. After the end it calls
        /// OnTournamentInfoUpdated(null), which cancels this timer and shows the inactive button.
        /// Times are compared with local DateTime.Now.
        /// </summary>
        private void GameModeActiveTimer()
        {
	        if (gameOnManager != null && gameOnManager.currentTournamentInfo != null)
	        {
		        var tournamentInfo = gameOnManager.currentTournamentInfo;
		        DateTime currentTime = DateTime.Now;
		        
		        bool isUpcoming = currentTime < tournamentInfo.dateStart;
		        if (isUpcoming)
		        {
			        if (!View.GameModeBadgeUpcoming.activeSelf)
			        {
				        View.GameModeBadgeUpcoming.SetActive(true);
				        View.GameModeBadgeLive.SetActive(false);
			        }

			        View.GameModeActiveUpcomingTime.text = bl_UtilityHelper.GetTimeFormatD(tournamentInfo.dateStart - currentTime);
		        }
		        else if (currentTime <= tournamentInfo.dateEnd)
		        {
			        if (View.GameModeBadgeUpcoming.activeSelf)
			        {
				        View.GameModeBadgeUpcoming.SetActive(false);
				        View.GameModeBadgeLive.SetActive(true);
			        }

			        var timeLeft = bl_UtilityHelper.GetTimeFormatD(tournamentInfo.dateEnd - currentTime);
			        View.BattleNowLiveTime.text = timeLeft;
			        View.PopupPrizesLiveTime.text = timeLeft;
			        View.GameModeActiveLiveTime.text = timeLeft;
			        View.PopupTournamentInfoLiveTime.text = timeLeft;
		        }
		        else
		        {
			        OnTournamentInfoUpdated(null);
		        }
	        }
        }

        private void OnLeaderboardInfoUpdated(GetMatchLeaderboardResponse info)
        {
	        // Any non-null info counts as available, even when it has no current player.
	        leaderboardsAvailable = info != null;
	        if (info != null && info.currentPlayer != null)
	        {
		        int playerScore = info.currentPlayer.score;
		        int nextScore = 0;

		        View.BattleNowPlayerScore.text = playerScore.ToString();

		        // Index 24 is the 25th entry, read only when at least 25 exist. Example: 25th
		        // score 400 and player score 120 with rank 12 gives (12, 120, 400).
		        if (info.leaderboard != null && info.leaderboard.Count >= 25)
		        {
			        nextScore = info.leaderboard[24].score;
		        }

		        // Rank above 25 with no positive 25th score sets both scores to 1. Example: rank
		        // 30 with a 10-entry board gives (30, 1, 1).
		        if (info.currentPlayer.rank > 25 && nextScore <= 0)
		        {
			        nextScore = playerScore = 1;
		        }
		        
		        View.SetTournamentLeaderboardRank(info.currentPlayer.rank, playerScore, nextScore);
	        }
	        else
	        {
		        View.BattleNowPlayerScore.text = "0";
		        // No player data shows rank 0 with both scores at 1.
		        View.SetTournamentLeaderboardRank(0, 1, 1);
	        }
        }

        /// <summary>
        /// Static, so the automatic game mode popup is tried at most once per run for all
        /// instances. The flag is cleared even on a first launch, where the launch count check then
        /// keeps the popup closed.
        /// </summary>
        private static bool showPopupGameMode = true;
        
        private void ShowPopupGameMode()
        {
	        PopupGameModeView popup = PopupManager.Instance.GetRegisteredPopup<PopupGameModeView>();
	        // An already open popup is left as it is.
	        if (popup != null && !popup.gameObject.activeSelf)
	        {
		        popup.gameOnManager = gameOnManager;
		        popup.photonConnection = photonConnection;
		        popup.gameObject.SetActive(true);
	        }
        }

        public void CancelGameModeActiveTimer()
        {
	        // The string must match the timer method's name for the check and cancel to find it.
	        if (IsInvoking("GameModeActiveTimer"))
	        {
		        CancelInvoke("GameModeActiveTimer");
	        }
        }
        
        private void OnTournamentInfoUpdated(GameOnManager.TournamentInfo info)
        {
	        bool isActive = false;
	        
	        // Cancelling first keeps only one repeating timer alive across repeated updates.
	        CancelGameModeActiveTimer();
	        
	        if (info != null)
	        {
		        DateTime currentTime = DateTime.Now;
		        // True both before the start and while live, false once dateEnd has passed.
		        isActive = currentTime <= info.dateEnd;
		        if (isActive) //true if in UpComing and Live
		        {
			        bool isUpcoming = currentTime < info.dateStart;

			        View.GameModeBadgeUpcoming.SetActive(isUpcoming);
			        View.GameModeBadgeLive.SetActive(!isUpcoming);

			        // A zero delay fills the countdown at once instead of a second later.
			        InvokeRepeating("GameModeActiveTimer", 0f, 1f);

			        if (showPopupGameMode)
			        {
				        showPopupGameMode = false;

				        if (AnalyticsManager.Instance.LaunchCount > 1)
				        {
					        ShowPopupGameMode();
				        }
			        }
		        }
		        
		        // Title and bundles are applied even when the tournament has already ended.
		        View.TournamentName.text = info.title;

		        PrizeBundles = info.prizeBundles;
		        if (PopupTournamentRewards == null)
		        {
			        PopupTournamentRewards = PopupManager.Instance.GetRegisteredPopup<PopupTournamentRewardsView>();
		        }

		        if (PopupTournamentRewards != null)
		        {
			        PopupTournamentRewards.PrizeBundles = this.PrizeBundles;
		        }

		        // Only the first bundle is announced here; ShowNextTournamentItem moves on from
		        // the current index.
		        if (info.prizeBundles != null && info.prizeBundles.Count != 0)
		        {
			        Bundles = new PrizeBundle[info.prizeBundles.Count];
			        Bundles = info.prizeBundles.ToArray();
			        var bundle = Bundles[0];

			        foreach (var container in Containers)
			        {
				        if (container.ItemId == bundle.title)
				        {
					        TournamentRewardData tourRewardData = new TournamentRewardData();
					        tourRewardData.itemID = container.ItemId;
					        tourRewardData.ItemSpriteName = container.PreviewIcon;
					        tourRewardData.itemName = container.DisplayName;
					        tourRewardData.rankFrom = bundle.rankFrom;
					        tourRewardData.rankTo = bundle.rankTo;

					        if (OnUpdateTournamentRewardsItem != null)
					        {
						        OnUpdateTournamentRewardsItem(tourRewardData);
					        }

					        break;
				        }
			        }
		        }
	        }
	        else
	        {
		        isActive = false;
	        }

	        // Exactly one of the two game mode buttons is shown, following isActive.
	        View.GameModeActiveButton.SetActive(isActive);
	        View.GameModeInactiveButton.SetActive(!isActive);
        }

        /// <summary>
        /// Does nothing before any bundles arrive. It increments before reading, so the wrap in
        /// CurBundle keeps the index valid: with 3 bundles it goes 0, 1, 2, 0, and with one bundle
        /// it stays on 0. The event fires only when a container matches the bundle's title.
        /// </summary>
        public void ShowNextTournamentItem()
        {
	        if(Bundles == null)
		        return;
	        
	        CurBundle++;

	        var bundle = Bundles[CurBundle];

	        foreach (var container in Containers)
	        {
		        if (container.ItemId == bundle.title)
		        {
			        TournamentRewardData tourRewardData = new TournamentRewardData();
			        tourRewardData.itemID = container.ItemId;
			        tourRewardData.ItemSpriteName = container.PreviewIcon;
			        tourRewardData.itemName = container.DisplayName;
			        tourRewardData.rankFrom = bundle.rankFrom;
			        tourRewardData.rankTo = bundle.rankTo;

			        if (OnUpdateTournamentRewardsItem != null)
			        {
				        OnUpdateTournamentRewardsItem(tourRewardData);
			        }
			        break;
		        }
	        }
	        
        }

        private void OnTournamentInfoBtnClick()
        {
	        PopupTournamentInfoView popupInfo = PopupManager.Instance.GetRegisteredPopup<PopupTournamentInfoView>();
	        if (popupInfo != null)
	        {
		        popupInfo.gameObject.SetActive(true);
	        }
        }

        private void OnTournamentLeaderboardBtnClick()
        {
	        if (leaderboardsAvailable)
	        {
		        View.LeaderboardsTournamentController.View.gameObject.SetActive(true);
	        }
	        else
	        {
		        PopupTournamentBecomeMember popupInfo = PopupManager.Instance.GetRegisteredPopup<PopupTournamentBecomeMember>();
		        if (popupInfo != null)
		        {
			        popupInfo.gameObject.SetActive(true);
		        }
	        }
        }
        
        /// <summary>
        /// The popup opens only when it is not already active in the hierarchy; the lookup is
        /// cached after the first success.
        /// </summary>
        private void OnTournamentRewardsBtnClick()
        {
	        if (PopupTournamentRewards == null)
	        {
		        PopupTournamentRewards = PopupManager.Instance.GetRegisteredPopup<PopupTournamentRewardsView>();
	        }

	        if (PopupTournamentRewards != null && !PopupTournamentRewards.gameObject.activeInHierarchy)
	        {
		        PopupTournamentRewards.gameObject.SetActive(true);
	        }
        }

        /// <summary>
        /// Chooses the next-tournament popup for players at the required level and the locked popup
        /// for the rest.
        /// </summary>
        private void OnGameModeInactiveBtnClick()
        {
	        if (CanEnterTournamentByPlayerLevel)
	        {
		        PopupNextTournamentSoonView popup = PopupManager.Instance.GetRegisteredPopup<PopupNextTournamentSoonView>();
		        if (popup != null)
		        {
			        popup.gameObject.SetActive(true);
		        }
	        }
	        else
	        {
		        PopupTournamentLockedView popup = PopupManager.Instance.GetRegisteredPopup<PopupTournamentLockedView>();
		        if (popup != null)
		        {
			        popup.gameObject.SetActive(true);
		        }
	        }
        }

        private void OnBtnDailyBonusClick()
        {
	        PopupDailyBonusView popup = PopupManager.Instance.GetRegisteredPopup<PopupDailyBonusView>();
	        if (popup != null)
	        {
		        popup.gameObject.SetActive(true);
		        // The popup is activated before its view is refreshed.
		        popup.OnUpdateView();
	        }
        }

        /// <summary>
        /// Navigation works by deactivating the home object and then activating the target
        /// controller.
        /// </summary>
        private void OnBtnFriendsClick()
        {
	        gameObject.SetActive(false);
	        View.FriendsController.gameObject.SetActive(true);
        }

        private void OnBtnWhatIsNewClick()
        {
	        EvmeTra.UI.Menu.Popups.PopupWhatIsNew popup = PopupManager.Instance.GetRegisteredPopup<EvmeTra.UI.Menu.Popups.PopupWhatIsNew>();
	        if (popup != null)
	        {
		        popup.Show(null);
	        }
        }

        private void OnBtnDeaditesModeClick()
        {
	        View.LeaderboardsSurvivalController.View.gameObject.SetActive(true);
        }

        private void OnEquipmentBtn()
		{
            gameObject.SetActive(false);

            // The loadout controller is updated before it becomes visible.
            View.EquipmentLoadoutController.UpdateCurrentLoadoutValue(-1, string.Empty, false);
			View.EquipmentLoadoutController.gameObject.SetActive(true);

			// Analytics records the tap only while the customize notification badge is visible.
			if(View.notification.activeSelf)
				DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalCustomize();
		}

        private void OnOwnGameBtn()
		{
			gameObject.SetActive(false);
			View.OwnGameController.gameObject.SetActive(true);
		}

        private void OnLeaguesBtn()
        {
	        gameObject.SetActive(false);
	        View.LeaguesController.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hide buttons only deactivate their target and do not reactivate this menu.
        /// </summary>
        private void OnEquipmentHideBtn()
        {
	        View.EquipmentLoadoutController.gameObject.SetActive(false);
        }

        private void OnOwnGameHideBtn()
        {
	        View.OwnGameController.gameObject.SetActive(false);
        }

        private void OnLeaguesHideBtn()
        {
	        View.LeaguesController.gameObject.SetActive(false);
        }
    }
}
