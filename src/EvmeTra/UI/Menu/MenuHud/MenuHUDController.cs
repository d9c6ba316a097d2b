/*
 * Drives the menu's top bar. While enabled, it hooks the view's button events and the replay
 * manager's recording and broadcasting events to its handlers, and it unhooks the same set when
 * disabled. Navigation buttons first pass through CheckMatchLobby, which may interrupt with a
 * quit-lobby confirmation. They then call HandleBack(true) to unwind open screens before opening
 * their own page. HandleBack closes the first active screen in a fixed priority list and, in some
 * branches, recurses until the home screen is reached. Escape, read in LateUpdate, closes the top
 * popup or steps back one screen.
 */
using System.Collections;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.Equipment.Armor;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.Leagues;
using EvmeTra.UI.Menu.Leaderboards;
using EvmeTra.UI.Menu.MatchLobby;
using EvmeTra.UI.Menu.OwnGame;
using EvmeTra.UI.Menu.PlayerProfile;
using EvmeTra.UI.Menu.ReplayKit;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Popups;
using EvmeTra.UI.ReplayKit;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.MenuHud {
    public class MenuHUDController : UIController<MenuHUDView> {
        protected override void OnStart() {
            base.OnStart();
        }

        /// <summary>
        /// Every += here has a matching -= in _OnDisable. Dropping one would make a handler fire
        /// twice after the object is re-enabled, or keep firing while the object is disabled.
        /// </summary>
        protected override void _OnEnable() {
            base._OnEnable();

            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnLeaderboardClickEvent += OnLeaderboardBtn;
            View.OnBtnPlayerInfoClickEvent += OnPlayerInfoBtn;
            View.OnBtnStoreClickEvent += OnStoreBtn;
            View.OnBtnShopClickEvent += OnShopBtn;
            View.OnBtnMenuClickEvent += OnMenuBtn;
            View.OnBtnAddGoldClickEvent += OnBtnAddGold;
            View.OnBtnAddCreditsClickEvent += OnBtnAddCredits;
            View.OnBtnStoreCurrencyClickEvent += OnStoreCurrencyBtn;
            View.OnBtnOptionsClickEvent += OnBtnOptionsClick;
            View.OnBtnRecordClickEvent += OnBtnRecord;

            // The replay manager is a singleton separate from this object, so these subscriptions
            // must be removed on disable as well.
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartBroadcastingEvent += OnStartBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopBroadcastingEvent += OnStopBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingEvent += OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopRecordingEvent += OnStopRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingErrorEvent += OnStartRecordingError;
            // Syncs the record and broadcast buttons with the manager's current state, because
            // events raised while this object was disabled were not received.
            View.UpdateBtnRecord();

            // The preload runs only once per view, since the FirstPreload flag lives on the view
            // and survives re-enabling.
            OnStorePreload();

            View.CurrentVersion.text = Application.version;

            // The system tag is filled only once a user is logged in; otherwise it keeps its
            // previous text.
            PlayFab.ClientModels.UserAccountInfo userAccountInfo = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo;
            if (userAccountInfo != null) {
                View.SystemTag.text = userAccountInfo.PlayFabId;
            }
        }

        protected override void _OnDisable() {
            base._OnDisable();

            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnLeaderboardClickEvent -= OnLeaderboardBtn;
            View.OnBtnPlayerInfoClickEvent -= OnPlayerInfoBtn;
            View.OnBtnStoreClickEvent -= OnStoreBtn;
            View.OnBtnShopClickEvent -= OnShopBtn;
            View.OnBtnMenuClickEvent -= OnMenuBtn;
            View.OnBtnAddGoldClickEvent -= OnBtnAddGold;
            View.OnBtnAddCreditsClickEvent -= OnBtnAddCredits;
            View.OnBtnStoreCurrencyClickEvent -= OnStoreCurrencyBtn;
            View.OnBtnRecordClickEvent -= OnBtnRecord;
            View.OnBtnOptionsClickEvent -= OnBtnOptionsClick;

            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartBroadcastingEvent -= OnStartBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopBroadcastingEvent -= OnStopBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingEvent -= OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopRecordingEvent -= OnStopRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingErrorEvent -= OnStartRecordingError;
        }

        private void OnStartBroadcasting() {
            foreach (var replayKitButton in View.BtnReplayKitBroadcast) {
                replayKitButton.IconOFF.SetActive(false);
                replayKitButton.IconON.SetActive(true);
            }
        }

        private void OnStopBroadcasting() {
            foreach (var replayKitButton in View.BtnReplayKitBroadcast) {
                replayKitButton.IconOFF.SetActive(true);
                replayKitButton.IconON.SetActive(false);
            }
        }

        private void OnStartRecording() {
            foreach (var replayKitButton in View.BtnReplayKitRecord) {
                replayKitButton.IconOFF.SetActive(false);
                replayKitButton.IconON.SetActive(true);
            }
        }

        private void OnStopRecording() {
            foreach (var replayKitButton in View.BtnReplayKitRecord) {
                replayKitButton.IconOFF.SetActive(true);
                replayKitButton.IconON.SetActive(false);
            }
        }

        /// <summary>
        /// Shows a localised warning identified by its key rather than by literal text.
        /// </summary>
        private void OnStartRecordingError() {
            View.NotificationPanel.ShowWarning("title_warning_replaykit");
        }

        /// <summary>
        /// Deactivating the object also runs _OnDisable, which removes every subscription made
        /// above.
        /// </summary>
        private void OnBackBtn() {
            base.gameObject.SetActive(false);
        }

        /// <summary>
        /// Certain blocking popups (pending, already logged in, new update, lost connection)
        /// swallow Escape, so the user cannot dismiss them that way. With no popup open, Escape
        /// goes back a single screen because home is false.
        /// </summary>
        protected virtual void LateUpdate() {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                PopupView popupView = PopupManager.Instance.GetUpper();

                if (popupView != null) {
                    if (popupView is Popups.PopupPending || popupView is PopupAlreadyLoggedInView || popupView is PopupNewUpdateView || popupView is Popups.LostConnection.PopupLostConnectionView) {
                        return;
                    }

                    popupView.Close();
                }
                else {
                    HandleBack(false);
                }
            }
        }

        /// <summary>
        /// With home false, exactly one screen is closed. With home true, the branches that recurse
        /// keep calling back until a branch stops. The checks run in order, so a screen higher in
        /// the list is closed first when several are active. The store main page, player profile,
        /// survival leaderboards, own game, leagues, friends and match lobby branches do not
        /// recurse. Reaching the home screen returns with nothing to close.
        /// </summary>
        public void HandleBack(bool home, bool leaveRoom = true) {

            // The room is left before any screen closes, and a pending indicator is shown if the
            // root carries a MainSceneConnection.
            if (leaveRoom && PhotonNetwork.inRoom) {
                MainSceneConnection mainSceneConnection = base.transform.root.GetComponent<MainSceneConnection>();

                if (mainSceneConnection != null) {
                    mainSceneConnection.ShowPending(true);
                }

                PhotonNetwork.LeaveRoom(true);
            }

            if (View.SidebarMenuController.gameObject.activeSelf) {
                View.SidebarMenuController.Close();

                // Recursion passes the same leaveRoom value, so the room-leave check is repeated
                // on every level.
                if (home) {
                    HandleBack(home, leaveRoom);
                }
            }
            else if (View.ShopController.gameObject.activeSelf) {
                View.ShopController.PreviousPage = null;
                View.ShopController.View.OnShopBtnBackClick();

                if (home) {
                    HandleBack(home, leaveRoom);
                }
            }
            else if (View.StoreMainPageController.gameObject.activeSelf) {
                View.StoreMainPageController.PreviousPage = null;
                View.StoreMainPageController.View.OnBtnBackClick();
            }
            else if (View.PlayerProfileController.gameObject.activeSelf) {
                // Clearing PreviousPage when heading home stops the profile's own back action from
                // returning to the page it came from.
                if (home) {
                    View.PlayerProfileController.PreviousPage = null;
                }

                View.PlayerProfileController.View.OnBtnBackClick();
            }
            else if (View.LeaderboardsSurvivalController.gameObject.activeSelf) {
                if (home) {
                    View.LeaderboardsSurvivalController.PreviousPage = null;
                }

                View.LeaderboardsSurvivalController.View.OnBtnBackClick();
            }
            else if (View.OwnGameController.gameObject.activeSelf) {
                View.OwnGameController.View.OnBtnBackClick();
            }
            else if (View.LeaguesController.gameObject.activeSelf) {
                View.LeaguesController.View.OnBtnBackClick();
            }
            else if (View.FriendsController.gameObject.activeSelf) {
                View.FriendsController.View.OnBtnBackClick();
            }
            else if (View.MatchLobbyController.gameObject.activeSelf) {
                // Calls the lobby's back handler directly, so going back through the HUD skips the
                // quit confirmation that the lobby view's own back button shows.
                if (View.MatchLobbyController.View.OnBtnBackClickEvent != null) {
                    View.MatchLobbyController.View.OnBtnBackClickEvent();
                }
            }
            else if (View.LeaderboardsController.gameObject.activeSelf) {
                View.LeaderboardsController.View.OnBtnBackClick();

                if (home) {
                    HandleBack(home, leaveRoom);
                }
            }
            else if (View.LoadoutController.gameObject.activeSelf) {
                View.LoadoutController.View.OnEquipmentBtnBackClick();

                if (home) {
                    HandleBack(home, leaveRoom);
                }
            }
            else {
                // The equipment sub-screens are checked only when the loadout screen itself is
                // inactive. They are followed by replay, options and tournament leaderboards.
                EquipmentLoadoutView equipmentLoadoutView = View.LoadoutController.View;

                if (equipmentLoadoutView.CustomizationController.gameObject.activeSelf) {
                    equipmentLoadoutView.CustomizationController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (equipmentLoadoutView.WeaponController.gameObject.activeSelf) {
                    equipmentLoadoutView.WeaponController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (equipmentLoadoutView.MeleeController.gameObject.activeSelf) {
                    equipmentLoadoutView.MeleeController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (equipmentLoadoutView.ArmorController.gameObject.activeSelf) {
                    equipmentLoadoutView.ArmorController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (equipmentLoadoutView.ShoesController.gameObject.activeSelf) {
                    equipmentLoadoutView.ShoesController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (View.ReplayKitController.gameObject.activeSelf) {
                    View.ReplayKitController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (View.OptionsController.gameObject.activeSelf) {
                    View.OptionsController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (View.LeaderboardsTournamentController.gameObject.activeSelf) {
                    View.LeaderboardsTournamentController.View.OnBtnBackClick();

                    if (home) {
                        HandleBack(home, leaveRoom);
                    }
                }
                else if (View.HomeController.gameObject.activeSelf) {
                    return;
                }
                else {
                    Debug.Log("TODO MenuHUDController.HandleBack()");
                }
            }
        }

        /// <summary>
        /// Used by the navigation buttons to unwind every open screen and leave the room before
        /// they open their own page.
        /// </summary>
        public void OnHomeBtn() {
            HandleBack(true);
        }

        /// <summary>
        /// Returns true when the lobby is open and the hidden quit popup was shown instead. The
        /// caller then stops and is passed to the popup to run again after confirmation. On that
        /// second run the popup is active, so the check returns false and the action proceeds.
        /// </summary>
        private bool CheckMatchLobby(System.Action func) {
            if (View.MatchLobbyController.gameObject.activeSelf) {
                PopupQuitLobbyView popupQuitLobbyView = PopupManager.Instance.GetRegisteredPopup<PopupQuitLobbyView>();
                if (popupQuitLobbyView != null && popupQuitLobbyView.gameObject.activeSelf == false) {
                    popupQuitLobbyView.Show(func);
                    return true;
                }
            }
            return false;
        }

        private void OnPlayerInfoBtn() {
            if (CheckMatchLobby(OnPlayerInfoBtn)) return;

            OnHomeBtn();
            View.PlayerProfileController.gameObject.SetActive(true);
        }

        private void OnStoreBtn() {
            if (CheckMatchLobby(OnStoreBtn)) return;

            OnHomeBtn();
            View.StoreMainPageController.gameObject.SetActive(true);
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackShopTap();
        }

        private void OnShopBtn() {
            if (CheckMatchLobby(OnShopBtn)) return;

            OnHomeBtn();
            View.ShopController.gameObject.SetActive(true);
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackShopTap();
        }

        public void OnStorePreload() {
            if (!View.FirstPreload) {
                View.ShopController.View.BlackMarketController.Preload();
                View.FirstPreload = true;
            }
        }

        private void OnLeaderboardBtn() {
            if (CheckMatchLobby(OnLeaderboardBtn)) return;

            // HandleBack ends with the home screen active, so home is hidden here before the
            // leaderboards open. The leagues view is recorded as the leaderboards' previous page.
            OnHomeBtn();
            View.HomeController.gameObject.SetActive(false);
            View.LeaderboardsController.gameObject.SetActive(true);
            View.LeaderboardsController.PreviousPage = View.LeaguesController.View.gameObject;

        }

        private void OnMenuBtn() {
            if (CheckMatchLobby(OnMenuBtn)) return;

            // The sidebar opens over the current screen without unwinding it first.
            View.SidebarMenuController.gameObject.SetActive(true);
        }

        private void OnBtnAddGold() {
            if (CheckMatchLobby(OnBtnAddGold)) return;

            // The currency type must be set before Show, because it selects which currency the
            // popup offers.
            View.PopupNotEnoughCurrencyController.View.CurCurrencyType = CurrencyType.Gold;
            View.PopupNotEnoughCurrencyController.View.Show(100);
        }

        private void OnBtnAddCredits() {
            if (CheckMatchLobby(OnBtnAddCredits)) return;

            View.PopupNotEnoughCurrencyController.View.CurCurrencyType = CurrencyType.Credits;
            View.PopupNotEnoughCurrencyController.View.Show(100);
            
        }

        private void OnStoreCurrencyBtn() {
            if (CheckMatchLobby(OnStoreCurrencyBtn)) return;

            // Refreshes the header first, then unwinds to home and opens the shop on its currency
            // section.
            View.UpdatePlayerInfo();
            OnHomeBtn();
            View.ShopController.gameObject.SetActive(true);
            View.ShopController.View.OnShopBtnCurrencyClick();
        }

        /// <summary>
        /// The broadcast setting picks the mode. In record mode it toggles recording, and stopping
        /// also opens the preview. In broadcast mode it toggles broadcasting. Only the button set
        /// of the active mode is locked.
        /// </summary>
        private void OnBtnRecord() {
            if (!DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast) {
                foreach (var replayKitButton in View.BtnReplayKitRecord) {
                    Button btn = replayKitButton.GetComponent<Button>();
                    // Each button's Button component is disabled for 2 seconds so repeated taps
                    // cannot start and stop the operation back to back.
                    StartCoroutine(blockBtn(btn, 2f));
                }

                if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording) {
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StopRecording();
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.Preview();
                }
                else {
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StartRecording();
                }
            }
            else if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast) {
                foreach (var replayKitButton in View.BtnReplayKitBroadcast) {
                    Button btn = replayKitButton.GetComponent<Button>();
                    StartCoroutine(blockBtn(btn, 2f));
                }

                if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting) {
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StopBroadcasting();
                }
                else {
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StartBroadcasting();
                }
            }
        }

        /// <summary>
        /// Only the Button component is disabled, so the object stays visible while it ignores
        /// clicks.
        /// </summary>
        private IEnumerator blockBtn(Button btn, float time) {
            btn.enabled = false;
            yield return new WaitForSeconds(time);
            btn.enabled = true;
        }

        public void OnBtnOptionsClick() {
            // Options follows the same pattern as the other navigation buttons: a lobby check,
            // then unwind to home, then open the options view.
            if (CheckMatchLobby(OnBtnOptionsClick)) return;

            OnHomeBtn();
            View.OptionsController.View.gameObject.SetActive(true);
        }
    }
}
