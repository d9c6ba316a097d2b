/*
 * Runs the player profile screen. Each time it is enabled, it subscribes to the view's buttons,
 * tab changes and GameOn leaderboard updates, hides the home screen, and shows the career or
 * tournament panel according to PlayFab settings. It also fills in the nickname, location,
 * killsign, avatar, rank and experience; _OnDisable removes the same handlers and shows home
 * again. Career rank arrives later through a PlayFab callback, and tournament rank through
 * OnLeaderboardInfoUpdated. SwitchBottomButtons picks the bottom buttons from the current tab and
 * the selected killsign item, and the enable path uses tabsController and gameOnManager cached
 * once in OnCreate.
 */
using System;
using System.Collections.Generic;

using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.Home;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Common;
using PlayFab.ClientModels;
using EvmeTra.UI.Menu.Popups.PlayerName;
using CytaVan.Core.Facebook;
using CytaVan.Core.Amazon.GameOn;

namespace EvmeTra.UI.Menu.PlayerProfile
{
    public class PlayerProfileController : UIController<PlayerProfileView>
    {
        /// <summary>
        /// Page to reopen when Back is pressed; it is cleared after it has been reopened once.
        /// </summary>
        private GameObject previousPage;
        private MainSceneConnection photonConnection;
        private GameOnManager gameOnManager;

        public GameObject PreviousPage
        {
            set { previousPage = value; }
            get { return previousPage; }
        }

        private TabsController tabsController;
        private string currentTabName = string.Empty;

        protected override void OnCreate()
        {
            base.OnCreate();
            tabsController = GetComponentInChildren<TabsController>();
            // Both the connection and GameOnManager are looked up on the root of this object's
            // hierarchy.
            photonConnection = transform.root.GetComponent<MainSceneConnection>();
            gameOnManager = photonConnection.GetComponent<GameOnManager>();
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnCopyNicknameClickEvent += OnCopyNicknameBtn;
            View.OnBtnChangeNicknameClickEvent += OnChangeNicknameBtn;
            tabsController.OnTabToggleEnded += OnTabToggleEnded;

            // The handler is attached before ToggleFirst, so any OnTabToggleEnded raised by it
            // already updates currentTabName.
            tabsController.ToggleFirst();

            View.HomeController.gameObject.SetActive(false);

            View.BackgroundCanvas.OnBtnCommonShowClickEvent();

            // Without loaded settings the career panel is shown.
            bool TournamentMode = false;
            var settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (settings != null)
            {
                TournamentMode = settings.Tournament.TournamentMode;
            }

            View.careerState.SetActive(false == TournamentMode);
            View.tournamentState.SetActive(TournamentMode);

            if (gameOnManager != null)
            {
                gameOnManager.OnLeaderboardInfoUpdated += OnLeaderboardInfoUpdated;
            }

            // Shows rank 0 until the asynchronous request below returns.
            View.SetLeaderboardRank (0);

	        if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo != null)
	        { 
		        var playFabId = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo.PlayFabId;
		        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetPlayerInfo(playFabId, playerInfo =>
		        {
                    if (playerInfo == null)
                    {
                        return;
                    }
                    // The callback can arrive after this object is destroyed; Unity's overloaded
                    // Equals(null) is true for a destroyed object, so the view is not touched
                    // then.
                    if ((base.gameObject == null) || (base.gameObject.Equals(null)))
                    {
                        return;
                    }

                    View.SetLeaderboardRank(playerInfo.rank, playerInfo.rating, playerInfo.rating100);
                }, false);
	        }

            UpdatePlayerInfo();
            UpdateEXP();
        }

        private void OnLeaderboardInfoUpdated(GetMatchLeaderboardResponse info)
        {
            if ((info != null) && (info.currentPlayer != null))
            {
                int score = info.currentPlayer.score;
                int score100 = 0;
                View.tournamentScoreText.text = score.ToString ();
                // score100 is the score at 25th place (index 24), known only when at least 25
                // entries came back.
                if ((info.leaderboard != null) && (info.leaderboard.Count >= 25))
                {
                    score100 = info.leaderboard[24].score;
                }
                // Example: rank 40 with only 10 entries returned leaves score100 at 0, so both
                // values become 1; the score text above still shows the real score.
                if ((info.currentPlayer.rank > 25) && (score100 <= 0))
                {
                    score100 = score = 1;
                }
                View.SetTournamentLeaderboardRank (info.currentPlayer.rank, score, score100);
            }
            else
            {
                // No data, or no entry for this player, shows a score of 0 and rank 0.
                View.tournamentScoreText.text = "0";
                View.SetTournamentLeaderboardRank (0);
            }
        }

        public void UpdatePlayerInfo()
        {
            if (!PlayFabManager.IsAlive)
                return;

            var currentPlayerInfo = PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo;
            if (currentPlayerInfo != null)
            {
                View.Nickname.text = currentPlayerInfo.TitleInfo.DisplayName;
                View.SystemTag.text = currentPlayerInfo.PlayFabId;
            }

            var cachedPlayerSettings = PlayFabManager.Instance.PlayerSettings;
            if (cachedPlayerSettings != null)
            {
                // Shows the country code alone, or the code, a comma and the city; no code at all
                // shows "unknown".
                if (cachedPlayerSettings.Info != null && !string.IsNullOrEmpty (cachedPlayerSettings.Info.CountryCode))
                {
                    if (string.IsNullOrEmpty (cachedPlayerSettings.Info.City))
                    {
                        View.Country.text = cachedPlayerSettings.Info.CountryCode;
                    }
                    else
                    {
                        View.Country.text = cachedPlayerSettings.Info.CountryCode + ", " + cachedPlayerSettings.Info.City;
                    }
                }
                else
                {
                    View.Country.text = "unknown";
                }

                // Same lookup as KillsignView.UpdateCurrent: the sprite is loaded from Resources
                // by name, and the colour is applied only when the sprite exists.
                if (!string.IsNullOrEmpty (cachedPlayerSettings.Progress.KillSign))
	            {
		            Sprite killSignSprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + cachedPlayerSettings.Progress.KillSign);
		            if (killSignSprite != null)
		            {
			            View.CurrentKillsign.sprite = killSignSprite;
			            if (!string.IsNullOrEmpty (cachedPlayerSettings.Progress.KillSignColor))
			            {
                            View.CurrentKillsign.color = bl_ColorHelper.HexToColor(cachedPlayerSettings.Progress.KillSignColor);
			            }
		            }
	            }
            }

	        // When a Facebook picture exists it replaces the killsign image; if the view has no
	        // mask or image assigned, this step is skipped.
	        if (View.fbMask != null && View.fbImage != null)
	        {
		        Sprite fbProfilePicture = DontDestroyMonoSingleton<FacebookController>.Instance.GetMyProfilePicture();
		        View.CurrentKillsign.gameObject.SetActive(fbProfilePicture == null);
				View.fbMask.gameObject.SetActive(fbProfilePicture != null);
		        if (fbProfilePicture != null)
		        {
					View.fbImage.sprite = fbProfilePicture;
		        }
	        }
        }

        private void OnTabToggleEnded(Transform tab)
        {
            currentTabName = tab.name;
            // Passing null means the Killsign tab shows no bottom buttons until an item is
            // selected.
            SwitchBottomButtons (null);
        }

        /// <summary>
        /// Removes exactly the handlers added in _OnEnable, so repeated show and hide cycles do not
        /// subscribe them twice.
        /// </summary>
        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnChangeNicknameClickEvent -= OnChangeNicknameBtn;
            View.OnBtnCopyNicknameClickEvent -= OnCopyNicknameBtn;
            tabsController.OnTabToggleEnded -= OnTabToggleEnded;

            if (gameOnManager != null)
            {
                gameOnManager.OnLeaderboardInfoUpdated -= OnLeaderboardInfoUpdated;
            }

            View.HomeController.gameObject.SetActive(true);

            View.BackgroundCanvas.OnHomeShowClick();
        }

        private void OnBackBtn()
        {
            // The home screen is also activated here, and previousPage is reopened only once
            // before being cleared.
            gameObject.SetActive(false);

            View.HomeController.gameObject.SetActive(true);

            if (previousPage != null)
            {
                previousPage.SetActive(true);
                previousPage = null;
            }
        }

	    public void UpdateEXP()
	    {
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings != null)
            {
                int curLevel = playerSettings.Progress.CurrentLevel;
                // The next level is capped at 100, and "D2" pads to two digits, so level 7 shows
                // as "07" and "08".
                int nextLevel = Mathf.Min(curLevel + 1, 100);

                View.CurLevelText.text = curLevel.ToString("D2");
                View.NextLevelText.text = nextLevel.ToString("D2");

                List<long> levelExperienceList = new List<long>();
                // The list is read as the experience totals for curLevel and nextLevel, in that
                // order; on failure the bar and the needed total keep their old values.
                bool success = PlayFabManager.Instance.TryGetScoresToLevelUp(new int[] { curLevel, nextLevel }, ref levelExperienceList);

                if (success)
                {
                    View.NeededTotalProgressText.text = levelExperienceList[1].ToString(); //Need total LVL UP exp
                    // Example: totals of 1000 and 1500 with 1200 experience give 200/500 = 0.4.
                    float levelProgress = Mathf.Clamp01((playerSettings.Progress.Experience - levelExperienceList[0]) / (float)(levelExperienceList[1] - levelExperienceList[0]));
                    View.UpdateProgressValue(levelProgress);
                }

                View.CurTotalProgressText.text = playerSettings.Progress.Experience.ToString();
            }
        }

        private void HideBottomButtons()
        {
            View.btnFBConnect.SetActive(false);
            View.btnGetNow.SetActive(false);
            View.btnReady.SetActive(false);
            View.btnChoose.SetActive(false);
            View.btnPacks.SetActive(false);
            View.btnCrates.SetActive(false);
        }

        /// <summary>
        /// Every button is hidden first. The Overview tab shows only the Facebook button. On the
        /// Killsign tab with an item, an unowned item with a gold price above 0 shows Get Now with
        /// that price; otherwise Packs shows when the item is in a pack and not owned, else Ready
        /// or Choose by item.Ready. Any other tab, or a null item, leaves all hidden, and tab names
        /// are compared exactly with the tab object names.
        /// </summary>
        public void SwitchBottomButtons (KillsignItem item)
        {
            HideBottomButtons ();
            if (currentTabName == "Overview")
            {
                View.btnFBConnect.SetActive (true);
            }
            else if (currentTabName == "Killsign" && item != null)
            {
                bool hasItemInInventoty = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(item.DataItem.ItemID);

                if (hasItemInInventoty ||
                    !item.DataItem.VirtualCurrencyPrices.ContainsKey (PlayerCurrencyType.Golds) || 
                    item.DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds] == 0)
                {
                    View.btnGetNow.SetActive (false);

                    bool hasPackWiththis = item.DataItem.InPack && !hasItemInInventoty;
                    View.btnPacks.SetActive(hasPackWiththis);
                    if (hasPackWiththis)
                    {
                        View.btnReady.SetActive (false);
                        View.btnChoose.SetActive (false);
                    }
                    else
                    {
                        View.btnReady.SetActive (item.Ready);
                        View.btnChoose.SetActive (!item.Ready);   
                    }
                }
                else
                {
                    View.GetNowPrice.text = item.DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds].ToString ();
                    View.btnGetNow.SetActive (true);
                    View.btnReady.SetActive (false);
                    View.btnChoose.SetActive (false);
                    View.btnPacks.SetActive(false);
                } 
            }
        }

        private void OnCopyNicknameBtn()
        {
            // Copies whatever nickname text UpdatePlayerInfo last displayed.
            UniClipboard.SetText(View.Nickname.text);
        }

        private void OnChangeNicknameBtn()
        {
            // Nothing happens if no ChangePlayerNamePopupView is registered.
            var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<ChangePlayerNamePopupView>();
            if(popup != null)
            {
                popup.gameObject.SetActive(true);
            }
        }
    }
}
