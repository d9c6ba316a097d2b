/*
 * Drives a leaderboard screen with a global tab and a friends tab, both filled from PlayFab
 * leaderboard queries. Enabling shows a loading state and asks for the friends list. Its callback
 * starts a chain of requests whose results all come back through OnLeaderboardListLoaded: the
 * global top 25, then the player's own global entry if it is not in that list, then the friends
 * top 25 and the player's friend entry, the friend steps only when friends exist. When the chain
 * ends, the tabs appear and a repeating timer asks item rows, one per tick, to fetch extra player
 * data. Disabling destroys all rows and stops the timer and the subscriptions.
 */
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.Leaderboards;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Core.Facebook;
using PlayFab.ClientModels;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Menu.Leaderboards
{
    public class LeaderboardsController : UIController<LeaderboardsView>
    {
        /// <summary>
        /// Page to reactivate on Back; it is cleared after use, so a later Back falls through to
        /// the home view.
        /// </summary>
        public GameObject PreviousPage { get; set; }
        [SerializeField] private LeaderboardItem leaderboardItemPrefab;
        [SerializeField] private Transform content;
        [SerializeField] private Transform contentFriends;
        /// <summary>
        /// When set, the lobby button gets the ranked-match label instead of the training-dependent
        /// label chosen in _OnEnable.
        /// </summary>
        [SerializeField] private bool rankedMatch = false;
        /// <summary>
        /// Stat value of the 25th entry (index 24), passed to each row as the cutoff, with a
        /// separate value for friends. Both are reset to 0 on every enable and stay 0 when fewer
        /// than 25 entries come back.
        /// </summary>
        private int score100 = 0;
        private int score100Friends = 0;
        private bool isGlobalTab = false;
        private bool isFriendsTab = false;
        /// <summary>
        /// Friend count from the latest friends-list callback; a value above 0 is what makes the
        /// chain go on to the friend leaderboard.
        /// </summary>
        private int friendsCount = 0;

        /// <summary>
        /// Method name shared by InvokeRepeating, IsInvoking and CancelInvoke for the CheckPlayers
        /// timer.
        /// </summary>
        private string invokeCheckPlayersName = "CheckPlayers";

        /// <summary>
        /// True only when both the Facebook SDK session and the PlayFab-side Facebook login are
        /// active; it decides which empty-friends panel is shown.
        /// </summary>
        private bool IsLoggedInFacebook
        {
            get
            {
                return FacebookController.Instance.IsLoggedIn()
                && PlayFabManager.Instance.PlayFabLogin.FacebookLoggedIn;
            }
        }


        /// <summary>
        /// Row snapshots read by CheckPlayers; they start empty so a timer tick before any load
        /// finds nothing.
        /// </summary>
        private LeaderboardItem[] leaderboardItems = new LeaderboardItem[0];
        private LeaderboardItem[] leaderboardItemsFriends = new LeaderboardItem[0];

        protected override void _OnEnable()
        {
            base._OnEnable();

            // Each opening starts on the global tab, with both lists hidden behind the loading
            // indicator.
            isGlobalTab = true;
            isFriendsTab = false;
            ResetButtons();
            
            score100 = 0;
            score100Friends = 0;

            // Handlers are added here and removed in _OnDisable, so they do not pile up over
            // repeated openings.
            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnBattleClickEvent += OnBattleBtn;
            View.OnBtnDeaditeBattleClickEvent += OnDeaditeBattleBtn;
            View.OnBtnGlobalTabClickEvent += OnGlobalTabBtn;
            View.OnBtnFriendsTabClickEvent += OnFriendsTabClickBtn;
            View.OnBtnFacebookConnectClickEvent += OnFacebookConnectBtn;


            // These three service events feed the load chain; they stay subscribed only while the
            // screen is enabled.
            PlayFabManager.Instance.PlayFabGameService.OnLeaderboardListLoaded += OnLeaderboardListLoaded;
            PlayFabManager.Instance.PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;
            PlayFabManager.Instance.PlayFabLogin.OnLinkSuccess += OnLinkSuccess;

            View.UpdateView();

            if(rankedMatch)
            {
                View.LobbyButtonLocTextUI.LocalizationKey = "btn_ranked_match";
            }
            else
            {
                PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
                // Players who have not finished training see a start label; a null settings object
                // is treated like finished training.
                if (playerSettings != null && !playerSettings.Progress.TrainingCompleted)
                {
                    View.LobbyButtonLocTextUI.LocalizationKey = "btn_start";
                }
                else
                {
                    View.LobbyButtonLocTextUI.LocalizationKey = "btn_match_lobby";
                }
            }
            View.HomeController.gameObject.SetActive(false);
            View.BackgroundCanvas.OnBtnCommonShowClickEvent();
            // Entry point of the load chain: the friends-list callback decides which leaderboard
            // to request first.
            PlayFabManager.Instance.PlayFabLogin.GetFriendsList(null, string.Empty, false);
        }

        /// <summary>
        /// Handles both the first friends load and the reload after a Facebook link. If global rows
        /// already exist (content has children), only the friend rows are rebuilt, and only when
        /// their count no longer matches the friend count. With no global rows, or with a matching
        /// count, the global top 25 is requested. Example: after a link, content holds 25 rows,
        /// contentFriends holds 0 and friendsCount becomes 3, so only the friend leaderboard is
        /// fetched.
        /// </summary>
        private void OnFriendsListLoaded(List<PlayFabLogin.PlayFabFriendInfo> friends)
        {
            friendsCount = friends.Count;

            if (content.childCount > 0 && contentFriends.childCount != friendsCount)
            {
                if (contentFriends.childCount != friendsCount && friendsCount > 0)
                {
                    // Hide the tabs and stop the timer before the old friend rows are destroyed,
                    // so CheckPlayers stops touching them while they are rebuilt.
                    ResetButtons();
                    // stop invoke repeating
                    if (IsInvoking(invokeCheckPlayersName))
                    {
                        CancelInvoke(invokeCheckPlayersName);
                    }
                    DestroyContentChildren(contentFriends);
                    PlayFabManager.Instance.PlayFabGameService.GetFriendLeaderboard(View.StatName, 0, 25, false, null);
                }
                else if (friendsCount == 0)
                {
                    // No friends: show the empty panel or the Facebook-connect panel without
                    // requesting anything; the loading indicator is left as it is.
                    SelectFriendsTabState(true);
                }
            }
            else
            {
                // Start the chain with the global top list, from start position 0 with 25 entries.
                PlayFabManager.Instance.PlayFabGameService.GetLeaderboard(View.StatName, 0, 25, false);
            }
        }

        /// <summary>
        /// Puts the screen into its loading state: spinner on, every tab and friends panel off.
        /// Completion in OnLeaderboardListLoaded turns the tabs back on.
        /// </summary>
        private void ResetButtons()
        {
            View.Loading.SetActive(true);
            View.GlobalTab.SetActive(false);
            View.FriendsTab.SetActive(false);
            View.FriendsEmpty.SetActive(false);
            View.FriendsFacebookConnect.SetActive(false);
            View.FriendsInvite.SetActive(false);
        }

        /// <summary>
        /// With an empty friends list, Facebook-linked players see the no-friends panel and others
        /// see the connect panel. The list itself shows only when it has rows. A non-empty call
        /// leaves the empty and connect panels unchanged.
        /// </summary>
        private void SelectFriendsTabState(bool isFriendsListEmpty)
        {
            if (isFriendsListEmpty)
            {
                View.FriendsEmpty.SetActive(IsLoggedInFacebook);
                View.FriendsFacebookConnect.SetActive(!IsLoggedInFacebook);
            }
            View.FriendsList.SetActive(!isFriendsListEmpty);
        }

        /// <summary>
        /// Timer callback, run every 2 seconds once loading completes. It scans the global snapshot
        /// and then the friend snapshot, and lets at most one Waiting row report a started request
        /// per tick. RequestData marks a row Loading whenever it tries, so that row is not picked
        /// again. A row that declines (the player's own row, or one without an id) stays Waiting,
        /// and the scan moves on.
        /// </summary>
        private void CheckPlayers()
        {
            int count = 0;
            var all = new List<LeaderboardItem>();

            all.AddRange(leaderboardItems);
            all.AddRange(leaderboardItemsFriends);

            for (int i = 0; i < all.Count; i++)
            {
                LeaderboardItem item = all[i];
                if (item.CurrentStatus == LeaderboardItem.Status.Waiting && count < 1)
                {
                    if (item.RequestData())
                    {
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Single callback for every leaderboard request in the chain; aroundPlayer and isFriends
        /// tell which request answered. Results for any other statistic are ignored. Top-list
        /// results become rows under the matching content transform, while around-player results
        /// fill only the fixed "me" row. The end of the method picks the next request or finishes
        /// loading.
        /// </summary>
        private void OnLeaderboardListLoaded(string statName, List<PlayerLeaderboardEntry> list, bool aroundPlayer, bool isFriends)
        {
            if (gameObject == null || statName != View.StatName)
                return;
            string playFabId = string.Empty;
            if (PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo != null)
            {
                playFabId = PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo.PlayFabId;
            }

            // Nothing is listed when the list is empty, or when a friends top list holds only the
            // player. Rows are then skipped and showMe stays true, so the player's entry is
            // fetched through the around-player query.
            bool skipRows = list.Count == 0 || !aroundPlayer && isFriends && list.Count == 1 && list[0].PlayFabId == playFabId;

            // The 25th entry sets the cutoff score. For example, a list of 25 whose last StatValue
            // is 1340 makes cutoffScore 1340 for this result and later results of the same kind.
            if (!aroundPlayer && list.Count >= 25)
            {
                if (isFriends)
                {
                    score100Friends = list[24].StatValue;
                }
                else
                {
                    score100 = list[24].StatValue;
                }
            }

            int cutoffScore = isFriends ? score100Friends : score100;
            Transform listContent = isFriends ? contentFriends : content;
            LeaderboardItem me = isFriends ? View.leaderboardItemMeFriends : View.leaderboardItemMe;

            // Stays true unless the player appears in the top list; in that case the "me" row is
            // filled from that entry and no around-player query is needed.
            bool showMe = true;
            if (!aroundPlayer && !skipRows)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    PlayerLeaderboardEntry itemInfo = list[i];
                    LeaderboardItem row = Instantiate(leaderboardItemPrefab, listContent, false);
                    row.IsMe = playFabId == itemInfo.PlayFabId;
                    row.SetData(
                        itemInfo.Position,
                        itemInfo.PlayFabId,
                        itemInfo.DisplayName,
                        itemInfo.StatValue,
                        itemInfo.Profile.AvatarUrl,
                        cutoffScore);

                    if (row.IsMe)
                    {
                        showMe = false;
                        me.SetData(
                            itemInfo.Position,
                            itemInfo.PlayFabId,
                            itemInfo.DisplayName,
                            itemInfo.StatValue,
                            itemInfo.Profile.AvatarUrl,
                            cutoffScore);
                    }
                }
            }

            if (aroundPlayer)
            {
                // A player with a zero score gets position -1 instead of the rank the query
                // returned, before the "me" row is filled.
                if (list[0].StatValue == 0)
                {
                    list[0].Position = -1;
                }
                me.SetData(
                        list[0].Position,
                        list[0].PlayFabId,
                        list[0].DisplayName,
                        list[0].StatValue,
                        list[0].Profile.AvatarUrl,
                        cutoffScore);
            }
            // Snapshot used by CheckPlayers; taken again after every load so new rows are
            // included, while the tabs are still hidden.
            if (isFriends)
            {
                leaderboardItemsFriends = listContent.GetComponentsInChildren<LeaderboardItem>(true);
            }
            else
            {
                leaderboardItems = listContent.GetComponentsInChildren<LeaderboardItem>(true);
            }

            // Next step of the chain. A global top list without the player leads to the global
            // around-player query. Any other global result leads to the friends top list if
            // friends exist. A friends top list without the player leads to the friends
            // around-player query. Anything else ends loading.
            bool completed = false;
            if (!aroundPlayer)
            {
                if (showMe)
                {
                    if (isFriends)
                    {
                        PlayFabManager.Instance.PlayFabGameService.GetFriendLeaderboardAroundPlayer(View.StatName, playFabId, 1, false);
                    }
                    else
                    {
                        PlayFabManager.Instance.PlayFabGameService.GetLeaderboardAroundPlayer(View.StatName, playFabId, 1, false);
                    }
                }
                else if (!isFriends && friendsCount > 0)
                {
                    PlayFabManager.Instance.PlayFabGameService.GetFriendLeaderboard(View.StatName, 0, 25, false, null);
                }
                else
                {
                    completed = true;
                }
            }
            else if (!isFriends && friendsCount > 0)
            {
                PlayFabManager.Instance.PlayFabGameService.GetFriendLeaderboard(View.StatName, 0, 25, false, null);
            }
            else
            {
                completed = true;
            }
            if (completed)
            {
                // The timer may still be running from an earlier completion, so it is cancelled
                // before being restarted below.
                if (IsInvoking(invokeCheckPlayersName))
                {
                    CancelInvoke(invokeCheckPlayersName);
                }
                View.Loading.SetActive(false);

                View.GlobalTab.SetActive(true);
                View.FriendsTab.SetActive(true);

                // Show only the tab the player last chose; tab clicks made during loading were
                // only recorded.
                View.GlobalTab.SetActive(isGlobalTab);
                View.FriendsTab.SetActive(isFriendsTab);

                SelectFriendsTabState(contentFriends.childCount == 0);

                // InvokeRepeating
                InvokeRepeating(invokeCheckPlayersName, 0.0f, 2.0f);
            }
        }

        /// <summary>
        /// Calls Unsubscribe on every row under the transform, inactive rows included, and then
        /// destroys it. Unity's Destroy takes effect at the end of the frame, so childCount still
        /// counts these rows until then.
        /// </summary>
        private void DestroyContentChildren(Transform content)
        {
            LeaderboardItem[] items = content.GetComponentsInChildren<LeaderboardItem>(true);
            foreach (LeaderboardItem item in items)
            {
                item.Unsubscribe();
                Destroy(item.gameObject);
            }
        }

        /// <summary>
        /// Reverses _OnEnable. Clearing both lists means the next opening starts with empty
        /// content, which sends OnFriendsListLoaded down the global-load path.
        /// </summary>
        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnDeaditeBattleClickEvent -= OnDeaditeBattleBtn;
            View.OnBtnBattleClickEvent -= OnBattleBtn;
            View.OnBtnGlobalTabClickEvent -= OnGlobalTabBtn;
            View.OnBtnFriendsTabClickEvent -= OnFriendsTabClickBtn;
            View.OnBtnFacebookConnectClickEvent -= OnFacebookConnectBtn;

            View.BackgroundCanvas.OnHomeShowClick();
            DestroyContentChildren(content);
            DestroyContentChildren(contentFriends);
            if (IsInvoking(invokeCheckPlayersName))
            {
                CancelInvoke(invokeCheckPlayersName);
            }
            // The service events are unsubscribed only while the manager singleton is alive.
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
            {
                PlayFabManager.Instance.PlayFabGameService.OnLeaderboardListLoaded -= OnLeaderboardListLoaded;
                PlayFabManager.Instance.PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
                PlayFabManager.Instance.PlayFabLogin.OnLinkSuccess -= OnLinkSuccess;
            }

            View.leaderboardItemMe.GetComponent<LeaderboardItem>().Unsubscribe();
            View.leaderboardItemMeFriends.GetComponent<LeaderboardItem>().Unsubscribe();
        }

        /// <summary>
        /// Returns to the stored previous page once; otherwise shows the home view that _OnEnable
        /// hid.
        /// </summary>
        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            if (PreviousPage != null)
            {
                PreviousPage.SetActive(true);
                PreviousPage = null;
            }
            else
            {
                View.HomeController.View.gameObject.SetActive(true);
            }
        }

        private void OnBattleBtn()
        {
            // Both battle buttons hand off to the MainSceneConnection found on the root transform.
            MainSceneConnection mainScene = transform.root.GetComponent<MainSceneConnection>();
            mainScene.BattleNow();
        }

        private void OnDeaditeBattleBtn()
        {
            MainSceneConnection mainScene = transform.root.GetComponent<MainSceneConnection>();
            mainScene.OwnGame(4, GameMode.ED);
        }

        /// <summary>
        /// Tab choices are always recorded, but they are applied now only if loading is over;
        /// otherwise they take effect at completion in OnLeaderboardListLoaded.
        /// </summary>
        private void OnGlobalTabBtn()
        {
            isGlobalTab = true;
            isFriendsTab = false;
            if (!View.Loading.activeSelf)
            {
                View.GlobalTab.SetActive(true);
                View.FriendsTab.SetActive(false);
            }
        }

        private void OnFriendsTabClickBtn()
        {
            isGlobalTab = false;
            isFriendsTab = true;
            if (!View.Loading.activeSelf)
            {
                View.GlobalTab.SetActive(false);
                View.FriendsTab.SetActive(true);
            }
        }

        /// <summary>
        /// Only writes a log line; a Facebook link reaches this screen through OnLinkSuccess.
        /// </summary>
        private void OnFacebookConnectBtn()
        {
            Debug.Log("LeaderboardsController.LoginFacebook()");
        }

        /// <summary>
        /// After a Facebook link, shows loading and reloads the friends list. When global rows
        /// already exist, OnFriendsListLoaded then rebuilds only the friend rows.
        /// </summary>
        private void OnLinkSuccess(string platform)
        {
            if (platform == "Facebook")
            {
                ResetButtons();
                PlayFabManager.Instance.PlayFabLogin.GetFriendsList(null, string.Empty, false);
            }
        }
    }
}
