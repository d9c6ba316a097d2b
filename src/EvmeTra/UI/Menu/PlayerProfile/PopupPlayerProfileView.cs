/*
 * Shows a popup with another player's profile, looked up by PlayFab id. Show stores the id and
 * activates the popup, and then requests the player's info. Activation runs OnEnable when the
 * popup was inactive, which subscribes the event handlers and shows the loading view. The reply
 * fills in the nickname, online status, league, rank, avatar, friend buttons, progress and
 * statistics, then swaps the loading view for the list. Friend actions call PlayFabLogin and show
 * a pending popup while WaitingForResponse blocks further clicks; a friend-result event or a
 * 15-second timeout clears it. Picture and online-status events are filtered by the stored avatar
 * URL and id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Core;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core.Facebook;
using EvmeTra.UI.Menu.Popups;
using EvmeTra.UI.Popups;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.PlayerProfile
{
    public class PopupPlayerProfileView : PopupView
    {
        /// <summary>
        /// Shown by OnEnable while the profile request is outstanding and hidden once player info
        /// has been applied.
        /// </summary>
        [SerializeField]
        private GameObject loading;
        /// <summary>
        /// Content area, hidden by OnEnable and shown only after a successful profile reply.
        /// </summary>
        [SerializeField]
        private GameObject list;

        /// <summary>
        /// Doubles as the avatar placeholder: Show makes it visible, and it is hidden only when a
        /// Facebook picture for the current AvatarUrl arrives.
        /// </summary>
        [Header("Nickname")]
        public Image CurrentKillsign;
        public Image fbImage;
        public GameObject fbMask;
        public Text Nickname;
        public Text SystemTag;
        public Text Country;

        [Header("EXP")]
        public Text CurTotalProgressText;
        public Text NeededTotalProgressText;
        public Text CurLevelText;
        public Scrollbar progressBar;

        [Header("Current League")]
        [SerializeField]
        private Image iconImage;
        [SerializeField]
        private Text leagueName;
        [SerializeField]
        private Text ratingText;

        public GameObject rankNone;
        public GameObject rank1;
        public GameObject rank2;
        public GameObject rank3;
        public GameObject rank4_100;
        public GameObject rankPercent;

        public Text rank1_100Text;
        public Text rankPercentText;

        [Header("Statuses")]
        [SerializeField]
        private GameObject onlineStatus;
        [SerializeField]
        private GameObject offlineStatus;
        [SerializeField]
        private GameObject inLobbyStatus;
        [SerializeField]
        private GameObject inMatchStatus;
        [SerializeField]
        private GameObject fbIcon;

        [Header("Buttons")]
        [SerializeField]
        private GameObject AddToFriendsButton;
        [SerializeField]
        private GameObject RemoveFromFriendsButton;
        [SerializeField]
        private GameObject BlockFriendButton;
        [SerializeField]
        private GameObject UnblockFriendButton;

        /// <summary>
        /// Backing field for WaitingForResponse; set through the property so the timeout coroutine
        /// starts and stops with it.
        /// </summary>
        private bool waitingForResponse;

        [Space(10)]
        public List<ItemStatistics> stats = new List<ItemStatistics>();

        /// <summary>
        /// URL of the avatar last requested in Show; picture callbacks for any other URL are
        /// ignored.
        /// </summary>
        private string AvatarUrl = string.Empty;
        /// <summary>
        /// Id of the player being shown, empty until Show; used to filter shared events and as the
        /// target of friend actions.
        /// </summary>
        private string PlayFabId = string.Empty;

        /// <summary>
        /// Only deactivates the object, which triggers OnDisable to unsubscribe all handlers and
        /// reset the pending wait.
        /// </summary>
        public override void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Leaves every league field unchanged when no league matches the rating.
        /// </summary>
        private void UpdateLeague(long rating)
        {
            LeagueData league = PlayFabManager.Instance.TryGetLeague(rating);
            if (league != null)
            {
                ratingText.text = rating.ToString();
                Color color = bl_ColorHelper.HexToColor(league.Color);

                if (leagueName != null)
                {
                    // Builds the key from the lowercased league name; a league named "Gold" gives
                    // "title_league_gold_xxx".
                    leagueName.GetComponent<LocalizationTextUI>().LocalizationKey = "title_league_" + league.Name.ToLower() + "_xxx";
                    leagueName.color = color;
                }
                if (iconImage != null)
                {
                    iconImage.color = color;
                }
            }
        }
        /// <summary>
        /// Rank is 1-based. Ranks 1 to 3
        /// get their own badges, 4 to 25 show the number, above 25 a percentage, and 0 or less
        /// shows "none".
        /// </summary>
        public void SetLeaderboardRank(long rank, long score = 1, long score100 = 1)
        {
            rank1.SetActive(rank == 1);
            rank2.SetActive(rank == 2);
            rank3.SetActive(rank == 3);

            // The percentage is score over score100; for example, score 30 and score100 120 give
            // 30 / 120 * 100 = 25, shown as "25 %". A non-positive score100 gives 0 and avoids
            // dividing by zero.
            if (rank > 25)
            {
                rankNone.SetActive(false);
                rank4_100.SetActive(false);
                rankPercent.SetActive(true);

                int percentage = score100 <= 0 ? 0 : Mathf.RoundToInt((float)score / score100 * 100);
                rankPercentText.text = percentage + " %";
            }
            else if (rank > 0)
            {
                rankNone.SetActive(false);
                // For ranks 1 to 3 the number badge stays hidden and only the matching medal
                // shows, although the text is still written.
                rank4_100.SetActive(rank > 3);
                rankPercent.SetActive(false);
                rank1_100Text.text = rank.ToString();
            }
            else
            {
                rankNone.SetActive(true);
                rank4_100.SetActive(false);
                rankPercent.SetActive(false);
            }
        }

        /// <summary>
        /// The picture event is static and fires for every load, so only the picture for this
        /// popup's current AvatarUrl is applied. A null picture hides the mask and keeps the
        /// killsign placeholder visible.
        /// </summary>
        private void OnFBProfilePictureLoaded(string url, Sprite pic)
        {
            if (gameObject == null || String.IsNullOrEmpty(AvatarUrl) || AvatarUrl != url)
            {
                return;
            }
            if (pic != null)
            {
                fbImage.sprite = pic;
            }
            fbMask.SetActive(pic != null);
            CurrentKillsign.gameObject.SetActive(pic == null);
        }

        /// <summary>
        /// Status events arrive for any player; only those for the shown id are applied.
        /// </summary>
        private void OnUpdateUserOnlineStatus(string playFabId, PlayFabLogin.UserOnlineStatusInfo info)
        {
            if (!String.IsNullOrEmpty(PlayFabId) && playFabId == PlayFabId)
            {
                UpdateOnlineStatus(info);
            }
        }

        /// <summary>
        /// True only when a logged-in user exists and its id equals the shown id; this hides all
        /// friend buttons on one's own profile.
        /// </summary>
        private bool IsCurrentPlayer
        {
            get
            {
                PlayFabLogin login = PlayFabManager.Instance.PlayFabLogin;
                if(login != null && login.LoggedInUserInfo != null && login.LoggedInUserInfo.PlayFabId == PlayFabId)
                {
                    return true;
                }
                return false;
            }
        }

        public void Show(string playFabId)
        {
            PlayFabId = playFabId;
            fbMask.SetActive(false);
            CurrentKillsign.gameObject.SetActive(true);
            // Activating before the request makes OnEnable run first when the popup was inactive,
            // so handlers are subscribed and the loading view is showing before any reply.
            gameObject.SetActive(true);

            PlayFabManager.Instance.PlayFabStore.GetPlayerInfo(playFabId, (PlayFabStore.PlayerInfo playerInfo) =>
            {
                // The reply can come after the popup was closed, so a destroyed or inactive popup
                // ignores it.
                if (gameObject == null || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (playerInfo != null && playerInfo.titleInfo != null && playerInfo.progress != null)
                {
                    Nickname.text = playerInfo.titleInfo.DisplayName;
                    SystemTag.text = playFabId;
                    fbIcon.SetActive(PlayFabManager.Instance.PlayFabLogin.IsFacebookFriend(playerInfo.facebookInfo));

                    // A missing status is replaced by a default instance so UpdateOnlineStatus can
                    // read its fields.
                    if (playerInfo.onlineStatus == null)
                    {
                        playerInfo.onlineStatus = new PlayFabLogin.UserOnlineStatusInfo();
                    }
                    UpdateOnlineStatus(playerInfo.onlineStatus);
                    UpdateLeague(playerInfo.rating);
                    // playerInfo.rank is 1-based with 0 for an unranked player, as the own profile
                    // reads it.
                    SetLeaderboardRank(playerInfo.rank, playerInfo.rating, playerInfo.rating100);

                    // Stored before the load request so the picture callback can match this URL.
                    AvatarUrl = playerInfo.titleInfo.AvatarUrl;
                    if (!string.IsNullOrEmpty(AvatarUrl))
                    {
                        // Request load FB avatar url
                        FacebookController.Instance.LoadFacebookProfilePicture(AvatarUrl, false, false);
                    }

                    SwitchButtons(playerInfo.isFriend, playerInfo.friendTags);

                    UpdatePlayerInfo(playerInfo.progress, playerInfo.info);

                    Dictionary<string, int> statisticsDict = new Dictionary<string, int>();
                    if (playerInfo.statistics != null)
                    {
                        for (int i = 0; i < playerInfo.statistics.Count; i++)
                        {
                            PlayFab.ClientModels.StatisticValue value = playerInfo.statistics[i];
                            // Dictionary.Add throws if two statistics share a name.
                            statisticsDict.Add(value.StatisticName, value.Value);
                        }
                    }

                    for (int i = 0; i < stats.Count; i++)
                    {
                        stats[i].InitCustom(statisticsDict, playerInfo.progress.TimeInBattle);
                    }

                    loading.SetActive(false);
                    list.SetActive(true);

                    ScrollRect scrollView = list.GetComponentInChildren<ScrollRect>();
                    if(scrollView != null)
                    {
                        // A normalized position of 1 scrolls the list back to the top for each
                        // newly shown profile.
                        scrollView.verticalNormalizedPosition = 1f;
                    }
                }
                else
                {
                    // On failure only an alert is shown; the loading view stays up and the list
                    // stays hidden.
                    PlatformUtil.ShowAlert(string.Empty, "Player profile is unavailable now.");
                }
            }, false);
        }

        /// <summary>
        /// All four friend-result events share HidePending, so whichever action was started, its
        /// result closes the pending popup.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            FacebookController.OnProfilePictureLoaded += OnFBProfilePictureLoaded;

            PlayFabManager.Instance.PlayFabLogin.OnRemoveFriendResult += HidePending;
            PlayFabManager.Instance.PlayFabLogin.OnBlockFriendResult += HidePending;
            PlayFabManager.Instance.PlayFabLogin.OnAcceptFriendResult += HidePending;
            PlayFabManager.Instance.PlayFabLogin.OnAddFriendResult += HidePending;

            PlayFabManager.Instance.PlayFabLogin.OnUpdateUserOnlineStatus += OnUpdateUserOnlineStatus;

            PlayFabManager.Instance.PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;

            // Resets to the loading state, which Show's reply later reverses.
            loading.SetActive(true);
            list.SetActive(false);
        }

        /// <summary>
        /// Unsubscribes everything OnEnable added. PlayFabLogin handlers are removed only while
        /// PlayFabManager.IsAlive; the static Facebook event is always removed.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            // Coroutines and result handlers end with the popup, so the wait cannot outlive it.
            waitingForResponse = false;

            FacebookController.OnProfilePictureLoaded -= OnFBProfilePictureLoaded;

            if (PlayFabManager.IsAlive)
            {
                PlayFabManager.Instance.PlayFabLogin.OnRemoveFriendResult -= HidePending;
                PlayFabManager.Instance.PlayFabLogin.OnBlockFriendResult -= HidePending;
                PlayFabManager.Instance.PlayFabLogin.OnAcceptFriendResult -= HidePending;
                PlayFabManager.Instance.PlayFabLogin.OnAddFriendResult -= HidePending;

                PlayFabManager.Instance.PlayFabLogin.OnUpdateUserOnlineStatus -= OnUpdateUserOnlineStatus;

                PlayFabManager.Instance.PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
            }
        }

        /// <summary>
        /// Three cases: on one's own profile no button shows. When the tags contain both "blocked"
        /// and "notFriend", only Unblock shows. Otherwise Add and Remove follow isFriend, and Block
        /// needs no blocked or pending tag.
        /// </summary>
        private void SwitchButtons(bool isFriend, List<string> friendTags)
        {
            if (IsCurrentPlayer)
            {
                AddToFriendsButton.SetActive(false);
                RemoveFromFriendsButton.SetActive(false);
                UnblockFriendButton.SetActive(false);
                BlockFriendButton.SetActive(false);
            }
            else if (friendTags != null && friendTags.Contains("blocked") && friendTags.Contains("notFriend"))
            {
                AddToFriendsButton.SetActive(false);
                RemoveFromFriendsButton.SetActive(false);
                UnblockFriendButton.SetActive(true);
                BlockFriendButton.SetActive(false);
            }
            else
            {
                AddToFriendsButton.SetActive(!isFriend);
                RemoveFromFriendsButton.SetActive(isFriend);
                UnblockFriendButton.SetActive(isFriend && friendTags != null && friendTags.Contains("blocked"));

                // && binds tighter than ||, so null tags show Block; for example, a friend tagged
                // "outgoing" gets Remove but no Block.
                bool showButtonBlock = friendTags == null || !friendTags.Contains("blocked") && !friendTags.Contains("outgoing") && !friendTags.Contains("incoming");
                BlockFriendButton.SetActive(showButtonBlock);
            }
        }

        /// <summary>
        /// Scans the reloaded friends list for the shown id; if it is absent, the player is treated
        /// as a non-friend with no tags.
        /// </summary>
        private void OnFriendsListLoaded(List<PlayFabLogin.PlayFabFriendInfo> friends)
        {
            bool isFriend = false;
            List<string> tags = null;
            foreach (PlayFabLogin.PlayFabFriendInfo friend in friends)
            {
                if (friend.PlayFabId == PlayFabId)
                {
                    isFriend = true;
                    tags = friend.Tags;
                    break;
                }
            }

            SwitchButtons(isFriend, tags);
        }

        /// <summary>
        /// Looks the room up in Photon's room list. A room with a "MatchLobby" property shows the
        /// lobby flag when it is true and the match flag when it is false; an empty name, a missing
        /// room or a missing property clears both.
        /// </summary>
        private void CheckRoom(string roomName)
        {
            bool roomFound = false;
            if (!string.IsNullOrEmpty(roomName))
            {
                List<RoomInfo> roomCachedInfoList = new List<RoomInfo>(PhotonNetwork.GetRoomList());
                RoomInfo result = roomCachedInfoList.Find(x => x.Name == roomName);
                if (result != null && result.CustomProperties.ContainsKey("MatchLobby"))
                {
                    bool lobby = ((bool)result.CustomProperties["MatchLobby"]);
                    inLobbyStatus.SetActive(lobby);
                    inMatchStatus.SetActive(!lobby);
                    roomFound = true;
                }
            }
            if (!roomFound)
            {
                inLobbyStatus.SetActive(false);
                inMatchStatus.SetActive(false);
            }
        }

        private void UpdateOnlineStatus(PlayFabLogin.UserOnlineStatusInfo info)
        {
            // Room state is only looked up for online players; when offline, the lobby and match
            // flags are cleared.
            if (info.isOnline)
            {
                CheckRoom(info.room);
            }
            else
            {
                inLobbyStatus.SetActive(false);
                inMatchStatus.SetActive(false);
            }
            // Reads the flags set just above, so an online player shows exactly one of online, in
            // lobby or in match.
            onlineStatus.SetActive(info.isOnline && !inLobbyStatus.activeSelf && !inMatchStatus.activeSelf);
            offlineStatus.SetActive(!info.isOnline);
        }

        /// <summary>
        /// The location reads "FR, Paris" with a city, "FR" without one, and "unknown" when info or
        /// the country code is missing.
        /// </summary>
        private void UpdatePlayerInfo(PlayerSettingsData.PlayerProgress progress, PlayerSettingsData.PlayerInfo info)
        {
            if (info != null && !string.IsNullOrEmpty(info.CountryCode))
            {
                if (string.IsNullOrEmpty(info.City))
                {
                    Country.text = info.CountryCode;
                }
                else
                {
                    Country.text = info.CountryCode + ", " + info.City;
                }
            } else
            {
                Country.text = "unknown";
            }

            if (progress != null)
            {
                if (!String.IsNullOrEmpty(progress.KillSign))
                {
                    // The killsign is loaded from Resources by name; a missing sprite leaves the
                    // current image and colour in place.
                    Sprite icon = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + progress.KillSign);
                    if (icon != null)
                    {
                        CurrentKillsign.sprite = icon;
                        if (!string.IsNullOrEmpty(progress.KillSignColor))
                        {
                            CurrentKillsign.color = bl_ColorHelper.HexToColor(progress.KillSignColor);
                        }
                    }
                }

                int level = progress.CurrentLevel;
                // The next level is capped at 100, so at level 100 both requested levels are 100.
                int nextLevel = Mathf.Min(level + 1, 100);
                CurLevelText.text = level.ToString("D2");

                List<long> requiredScores = new List<long>();
                if (PlayFabManager.Instance.TryGetScoresToLevelUp(new int[] { level, nextLevel }, ref requiredScores))
                {
                    NeededTotalProgressText.text = requiredScores[1].ToString();
                    // The fraction runs from this level's threshold to the next. With thresholds
                    // 1000 and 1500 and 1200 experience, (1200 - 1000) / 500 = 0.4. When the
                    // lookup fails, the needed text and the bar keep their old values.
                    UpdateProgressValue(Mathf.Clamp01((float)(progress.Experience - requiredScores[0]) / (requiredScores[1] - requiredScores[0])));
                }
                CurTotalProgressText.text = progress.Experience.ToString();
            }
        }

        /// <summary>
        /// Enables the scrollbar only for the frame in which its size is set, then disables it
        /// again.
        /// </summary>
        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value)
        {
            scroll.enabled = true;
            scroll.size = value;
            yield return null;
            scroll.enabled = false;
        }

        private void UpdateProgressValue(float value)
        {
            StartCoroutine(UpdateProgressScrollValue(progressBar, value));
        }

        public void OnBtnCopyNicknameClick()
        {
            UniClipboard.SetText(Nickname.text);
        }

        /// <summary>
        /// The arguments are ignored: any friend result, or the timeout, hides the pending popup
        /// and clears the wait.
        /// </summary>
        private void HidePending(string playFabId, bool result)
        {
            PopupPending popup = PopupManager.Instance.GetRegisteredPopup<PopupPending>();
            if (popup != null)
            {
                popup.gameObject.SetActive(false);
            }
            WaitingForResponse = false;
        }

        /// <summary>
        /// A false request result sends nothing, so no pending popup or timeout starts.
        /// </summary>
        private void ShowPending(bool state)
        {
            if (state)
            {
                PopupPending popup = PopupManager.Instance.GetRegisteredPopup<PopupPending>();
                if(popup != null)
                {
                    popup.gameObject.SetActive(state);
                }
                WaitingForResponse = true;
            }
        }

        private bool WaitingForResponse
        {
            get
            {
                return waitingForResponse;
            }
            set
            {
                waitingForResponse = value;
                // Stopping by name works because the coroutine is also started by name. Each time
                // true is set, the 15-second timeout restarts; setting false cancels it.
                StopCoroutine("WaitingForResponseC");
                if (waitingForResponse) {
                    StartCoroutine("WaitingForResponseC");
                }
            }
        }

        /// <summary>
        /// Clicks are ignored while a previous friend request is pending.
        /// </summary>
        public void OnBtnAddToFriendsClick()
        {
            if (!WaitingForResponse)
            {
                ShowPending(PlayFabManager.Instance.PlayFabLogin.RequestFriend(PlayFabId, true));
            }
        }

        public void OnBtnBlockFriendClick()
        {
            if (!WaitingForResponse)
            {
                PopupBlockPlayerView block = PopupManager.Instance.GetRegisteredPopup<PopupBlockPlayerView>();
                if (block != null)
                {
                    // The picture is passed only when the mask is visible, that is, when a
                    // Facebook picture was applied. Blocking runs only after the confirmation
                    // callback.
                    block.Show(Nickname.text, CurrentKillsign, fbMask.activeSelf ? fbImage : null, () =>
                    {
                        ShowPending(PlayFabManager.Instance.PlayFabLogin.BlockPlayer(PlayFabId, true));
                    });
                }
                else
                {
                    // Without a registered confirmation popup, the block request is sent straight
                    // away.
                    ShowPending(PlayFabManager.Instance.PlayFabLogin.BlockPlayer(PlayFabId, true));
                }
            }
        }

        public void OnBtnUnblockFriendClick()
        {
            if (!WaitingForResponse)
            {
                // Unblocking has no confirmation step.
                ShowPending(PlayFabManager.Instance.PlayFabLogin.UnblockPlayer(PlayFabId, true));
            }
        }

        public void OnBtnRemoveFromFriendsClick()
        {
            if (!WaitingForResponse)
            {
                PopupDeleteFriendView deleteFriend = PopupManager.Instance.GetRegisteredPopup<PopupDeleteFriendView>();
                if (deleteFriend != null)
                {
                    // As with blocking, removal waits for the confirmation callback when a
                    // confirmation popup is registered.
                    deleteFriend.Show(Nickname.text, CurrentKillsign, fbMask.activeSelf ? fbImage : null, () =>
                    {
                        ShowPending(PlayFabManager.Instance.PlayFabLogin.RemoveFriend(PlayFabId, true));
                    });
                }
                else
                {
                    ShowPending(PlayFabManager.Instance.PlayFabLogin.RemoveFriend(PlayFabId, true));
                }
            }
        }

        private void ShowAlertUnavailableProfile()
        {
            PlatformUtil.ShowAlert(string.Empty, "Player profile is unavailable now.");
        }

        /// <summary>
        /// Timeout for a friend request: after 15 seconds the pending popup is hidden and new
        /// clicks are accepted again.
        /// </summary>
        private IEnumerator WaitingForResponseC()
        {
            yield return new WaitForSeconds(15);
            HidePending(string.Empty, true);
        }
    }
}
