/*
 * A pooled Unity view for one row of a friends list that fills itself in from friend data and
 * later from PlayFab and Facebook events. Awake subscribes to player-data, online-status and
 * profile-picture events, and each handler ignores events whose id or url does not match this row.
 * A caller first invokes UpdateView or UpdateViewS with a PlayFabFriendInfo. That stores the id
 * and avatar url, runs SwitchByTags to pick the row type and visible buttons, and requests the
 * avatar. Online-status updates reorder the row among its siblings so rows with the online badge
 * come first. Button handlers forward actions to PlayFabLogin and show a pending indicator when
 * the call returns true.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Core.Facebook;
using EvmeTra.UI.Menu.PlayerProfile;
using EvmeTra.UI.Popups;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Friends
{
    /// <summary>
    /// View component of some friend item in the friendsList.
    /// </summary>
    public class FriendItem : MonoBehaviour
    {
        /// <summary>
        /// Row kind chosen by SwitchByTags from the friend's tags; Default covers every case where
        /// none of the outgoing, incoming or blocked tags is present.
        /// </summary>
        public enum Type
        {
            Default,
            Outgoing,
            Incoming,
            Blocked
        }

        [SerializeField]
        private Text nickNameText = null;

        [SerializeField]
        private Text levelText = null;

        [SerializeField]
        private GameObject fbIcon = null;

        [SerializeField]
        private Image killsignIcon = null;

        [SerializeField]
        private Image fbProfilePicture = null;

        [SerializeField]
        private GameObject fbProfilePictureMask = null;

        [Header("Current League")]
        [SerializeField]
        private Image iconImage = null;

        [SerializeField]
        private Text leagueName = null;

        [SerializeField]
        private Text ratingText = null;

        [Header("Statuses")]
        [SerializeField]
        private GameObject onlineStatus = null;

        [SerializeField]
        private GameObject offlineStatus = null;

        [SerializeField]
        private GameObject inLobbyStatus = null;

        [SerializeField]
        private GameObject inMatchStatus = null;

        [SerializeField]
        private GameObject waitingForApproval = null;

        [SerializeField]
        private GameObject inBlackList = null;

        [Header("Container additional states")]
        [SerializeField]
        private GameObject JoinMatch = null;

        [SerializeField]
        private GameObject Outgoing = null;

        [SerializeField]
        private GameObject Request = null;

        [SerializeField]
        private GameObject BlackList = null;

        [SerializeField]
        private GameObject Add = null;

        [SerializeField]
        private GameObject Delete = null;

        [SerializeField]
        private GameObject Block = null;

        /// <summary>
        /// URL of the profile picture.
        /// </summary>
        /// <remarks>This is not a property due to this component is inactive instance (ObjectPool prefab) at most of time.</remarks>
        [NonSerialized]
        public string AvatarUrl;

        /// <summary>
        /// There are tags of the item.
        /// </summary>
        /// <remarks>This is not a property due to this component is inactive instance (ObjectPool prefab) at most of time.</remarks>
        [NonSerialized]
        public List<string> Tags;


        /// <summary>
        /// Empty until UpdateView or UpdateViewS runs; while empty, the event handlers, OnEnable,
        /// TryUpdateOnlineStatus and OnMoreOptionsClick do nothing.
        /// </summary>
        private string PlayFabId = string.Empty;


        private Type currentType;
        public Type CurrentType { get { return currentType; } }


        /// <summary>
        /// Starts as a default instance rather than null, so SwitchByTags can re-apply it before
        /// any status event has arrived.
        /// </summary>
        private PlayFabLogin.UserOnlineStatusInfo userOnlineStatusInfo = new PlayFabLogin.UserOnlineStatusInfo();


        private void Awake()
        {
            // Subscribed in Awake rather than OnEnable, so inactive pooled rows keep receiving
            // updates and filter them by PlayFabId.
            PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded += OnAnotherUserDataLoaded;
            PlayFabManager.Instance.PlayFabLogin.OnUpdateUserOnlineStatus += OnUpdateUserOnlineStatus;
            FacebookController.OnProfilePictureLoaded += OnFBProfilePictureLoaded;
        }

        private void OnDestroy()
        {
            // The PlayFabManager events are only unsubscribed while the manager still exists; the
            // FacebookController event is static and is removed unconditionally.
            if (PlayFabManager.IsAlive)
            {
                PlayFabManager.Instance.PlayFabStore.OnAnotherUserDataLoaded -= OnAnotherUserDataLoaded;
                PlayFabManager.Instance.PlayFabLogin.OnUpdateUserOnlineStatus -= OnUpdateUserOnlineStatus;
            }

            FacebookController.OnProfilePictureLoaded -= OnFBProfilePictureLoaded;
        }

        private void OnEnable()
        {
            // A pooled row being re-enabled asks again for its avatar and cached player info, so
            // data that arrived while it was inactive shows up again.
            if (!string.IsNullOrEmpty(AvatarUrl))
            {
                FacebookController.Instance.LoadFacebookProfilePicture(AvatarUrl, false, true);
            }

            if (!string.IsNullOrEmpty(PlayFabId))
            {
                PlayFabManager.Instance.PlayFabStore.CheckCachePlayerInfo(PlayFabId, true);
            }
        }

        /// <summary>
        /// Only a true result shows the pending indicator on the root's MainSceneConnection; false
        /// leaves it as it is and never hides it.
        /// </summary>
        private void ShowPending(bool state)
        {
            if (state)
            {
                var connection = transform.root.GetComponent<MainSceneConnection>();

                if (connection != null)
                {
                    connection.ShowPending(state);
                }
            }
        }

        public void OnRemoveFriendButtonClick()
        {
            // With the confirm popup registered, the removal runs only after the user confirms;
            // the profile picture is passed only while its mask is visible, otherwise null.
            // Without the popup the removal happens at once.
            var popup = PopupManager.Instance.GetRegisteredPopup<PopupDeleteFriendView>();
            
            if (popup != null)
            {
                popup.Show(nickNameText.text, killsignIcon, fbProfilePictureMask.activeSelf ? fbProfilePicture : null, () =>
                {
                    ShowPending(PlayFabManager.Instance.PlayFabLogin.RemoveFriend(Id, true));
                });
            }
            else
            {
                ShowPending(PlayFabManager.Instance.PlayFabLogin.RemoveFriend(Id, true));
            }
        }

        public void OnBlockFriendButtonClick()
        {
            // Same confirm-then-act flow as removal, but for blocking.
            var popup = PopupManager.Instance.GetRegisteredPopup<PopupBlockPlayerView>();

            if (popup != null)
            {
                popup.Show(nickNameText.text, killsignIcon, fbProfilePictureMask.activeSelf ? fbProfilePicture : null, () =>
                {
                    ShowPending(PlayFabManager.Instance.PlayFabLogin.BlockPlayer(Id, true));
                });
            }
            else
            {
                ShowPending(PlayFabManager.Instance.PlayFabLogin.BlockPlayer(Id, true));
            }
        }

        public void OnUnblockFriendButtonClick()
        {
            ShowPending(PlayFabManager.Instance.PlayFabLogin.UnblockPlayer(Id, true));
        }

        public void OnAcceptFriendButtonClick()
        {
            ShowPending(PlayFabManager.Instance.PlayFabLogin.AcceptFriend(Id, true));
        }

        public void OnAddFriendButtonClick()
        {
            ShowPending(PlayFabManager.Instance.PlayFabLogin.RequestFriend(Id, true));
        }

        /// <summary>
        /// Joining needs a known room name, the in-match badge shown, the room in Photon's current
        /// list, the room not flagged closed, a matching tournament mode and a free slot. Any
        /// failed check shows the alert instead.
        /// </summary>
        public void OnJoinMatchButtonClick()
        {
            var isJoinProcessing = false;

            if (userOnlineStatusInfo != null && !string.IsNullOrEmpty(userOnlineStatusInfo.room) && inMatchStatus.activeSelf)
            {
                var roomList = new List<RoomInfo>(PhotonNetwork.GetRoomList());
                var roomInfo = roomList.Find(x => x.Name == userOnlineStatusInfo.room);

                if (roomInfo != null)
                {
                    var isValid = true;
                    var settings = PlayFabManager.Instance.PlayerSettings;
                    object propertyValue;

                    if (roomInfo.CustomProperties.TryGetValue("RoomClosed", out propertyValue))
                    {
                        // A missing RoomClosed property counts as open.
                        isValid = !(bool)propertyValue;
                    }

                    if (isValid && roomInfo.CustomProperties.TryGetValue("Tournament", out propertyValue))
                    {
                        if (settings != null)
                        {
                            // A tournament room is joinable only when the local player's
                            // tournament mode equals the room's flag; without player settings it
                            // is rejected.
                            isValid = (bool)propertyValue == settings.Tournament.TournamentMode;
                        }
                        else
                        {
                            isValid = false;
                        }
                    }

                    if (isValid && roomInfo.PlayerCount < roomInfo.MaxPlayers)
                    {
                        var connection = transform.root.GetComponent<MainSceneConnection>();

                        if (connection != null)
                        {
                            isJoinProcessing = true;

                            var matchId = connection.GetMatchId(roomInfo);
                            connection.ShowLoading(matchId);

                            // The join is deferred until loading finishes; if JoinRoom returns
                            // false the loading screen is hidden and the same alert is shown.
                            connection.WaitLoading(() =>
                            {
                                if (!PhotonNetwork.JoinRoom(roomInfo.Name))
                                {
                                    connection.HideLoading();

                                    CannotJoinMatch();
                                }
                            });
                        }
                    }
                }
            }
            
            if (!isJoinProcessing)
            {
                CannotJoinMatch();
            }
        }

        private void CannotJoinMatch()
        {
            PlatformUtil.ShowAlert(string.Empty, "Cannot join this match.");
        }

        /// <summary>
        /// Status events arrive for every player, so only the one matching this row's id is
        /// applied.
        /// </summary>
        private void OnUpdateUserOnlineStatus(string playFabId, PlayFabLogin.UserOnlineStatusInfo info)
        {
            if (!string.IsNullOrEmpty(PlayFabId) && playFabId == PlayFabId)
            {
                UpdateOnlineStatus(info);
            }
        }

        private void OnAnotherUserDataLoaded(string playFabId, AnotherPlayerInfo info)
        {
            if (!string.IsNullOrEmpty(PlayFabId) && playFabId == PlayFabId && info != null)
            {
                UpdateView(info);
            }
        }

        /// <summary>
        /// Only sends the request; the answer arrives later through OnUpdateUserOnlineStatus. It
        /// returns false when the row has no id yet.
        /// </summary>
        public bool TryUpdateOnlineStatus()
        {
            if (!string.IsNullOrEmpty(PlayFabId))
            {
                PlayFabManager.Instance.PlayFabLogin.UserOnlineStatus(PlayFabId);

                return true;
            }

            return false;
        }

        /// <summary>
        /// When TryGetLeague returns null, rating, name and color all keep their previous values.
        /// Otherwise the localization key is built from the lowercased league name, for example a
        /// league named Gold gives title_league_gold.
        /// </summary>
        private void UpdateLeague(long rating)
        {
            var league = PlayFabManager.Instance.TryGetLeague(rating);

            if (league != null)
            {
                ratingText.text = rating.ToString();

                if (leagueName != null)
                {
                    leagueName.GetComponent<LocalizationTextUI>().LocalizationKey = $"title_league_{league.Name.ToLower()}";
                }

                iconImage.color = bl_ColorHelper.HexToColor(league.Color);
            }
        }

        public void OnMoreOptionsClick()
        {
            if (!string.IsNullOrEmpty(PlayFabId))
            {
                var popup = PopupManager.Instance.GetRegisteredPopup<PopupPlayerProfileView>();

                if (popup != null)
                {
                    popup.Show(PlayFabId);
                }
            }
        }

        /// <summary>
        /// Fills the row from loaded player data. The level is padded to two digits (5 becomes 05,
        /// 123 stays 123).
        /// </summary>
        private void UpdateView(AnotherPlayerInfo info)
        {
            nickNameText.text = info.Name;
            levelText.text = info.CurrentLevel.ToString("D2");

            if (!string.IsNullOrEmpty(info.KillSign))
            {
                // The kill-sign sprite is looked up by name under Resources; the color is only
                // applied when that sprite is found.
                var killsignSprite = Resources.Load<Sprite>($"Textures/GUI/Images_Killsigns/{info.KillSign}");

                if (killsignSprite != null)
                {
                    killsignIcon.sprite = killsignSprite;

                    if (!string.IsNullOrEmpty(info.KillSignColor))
                    {
                        killsignIcon.color = bl_ColorHelper.HexToColor(info.KillSignColor);
                    }
                }
            }

            UpdateLeague(info.Rating);

            // The avatar is reloaded only when the url has changed, so repeated data loads do not
            // request the same picture again.
            if (!string.IsNullOrEmpty(info.AvatarUrl) && AvatarUrl != info.AvatarUrl)
            {
                AvatarUrl = info.AvatarUrl;
                FacebookController.Instance.LoadFacebookProfilePicture(info.AvatarUrl, false, false);
            }
        }

        /// <summary>
        /// Reads the online badge, which UpdateOnlineStatus hides while the friend is in a lobby or
        /// match, so such friends count as not online here and in sorting.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return onlineStatus.activeSelf;
            }
        }

        public string Id
        {
            get
            {
                return PlayFabId;
            }
        }

        /// <summary>
        /// Run after SwitchByTags, which always hides Add; this shows Add and Block and hides
        /// Delete.
        /// </summary>
        public void EnableAddingFriends()
        {
            Add.SetActive(true);
            Block.SetActive(true);
            Delete.SetActive(false);
        }

        /// <summary>
        /// The room's MatchLobby property picks the lobby badge (true) or the in-match badge
        /// (false). An unknown room, or one without the property, hides both.
        /// </summary>
        private void CheckRoom(string roomName)
        {
            var roomKnown = false;

            if (!string.IsNullOrEmpty(roomName))
            {
                var roomList = new List<RoomInfo>(PhotonNetwork.GetRoomList());
                var roomInfo = roomList.Find(x => x.Name == roomName);

                if (roomInfo != null && roomInfo.CustomProperties.ContainsKey("MatchLobby"))
                {
                    var inLobby = (bool)roomInfo.CustomProperties["MatchLobby"];

                    inLobbyStatus.SetActive(inLobby);
                    inMatchStatus.SetActive(!inLobby);

                    roomKnown = true;
                }
            }

            if (!roomKnown)
            {
                inLobbyStatus.SetActive(false);
                inMatchStatus.SetActive(false);
            }
        }

        /// <summary>
        /// An online row moves up to the first offline row above it, and an offline row moves down
        /// past the last online row below it. For example, with children [A online, B offline, C
        /// online], C moves to index 1, giving [A, C, B]. With [X offline, Y online, Z online, W
        /// offline], X moves to index 2, giving [Y, Z, X, W].
        /// </summary>
        private void CheckOnlinePosition()
        {
            var myIndex = transform.GetSiblingIndex();
            var parent = transform.parent;
            var targetIndex = myIndex;

            if (IsOnline)
            {
                // Scanning downward while overwriting targetIndex leaves the smallest matching
                // index, meaning the topmost offline row above.
                for (var i = myIndex - 1; i >= 0 && i < parent.childCount; --i)
                {
                    var item = parent.GetChild(i).GetComponent<FriendItem>();

                    if (item != null && !item.IsOnline)
                    {
                        targetIndex = i;
                    }
                }
            }
            else
            {
                // Scanning upward while overwriting targetIndex leaves the largest matching index,
                // so the row lands just after the last online row below it.
                for (var i = myIndex + 1; i < parent.childCount; ++i)
                {
                    var item = parent.GetChild(i).GetComponent<FriendItem>();

                    if (item != null && item.IsOnline)
                    {
                        targetIndex = i;
                    }
                }
            }

            if (myIndex != targetIndex)
            {
                transform.SetSiblingIndex(targetIndex);
            }
        }

        private void UpdateOnlineStatus(PlayFabLogin.UserOnlineStatusInfo info)
        {
            // The info is stored even for request and blocked rows, so it can be applied if a
            // later SwitchByTags turns the row back to Default.
            userOnlineStatusInfo = info;

            if (currentType == Type.Outgoing || currentType == Type.Incoming || currentType == Type.Blocked)
            {
                return;
            }

            if (info.isOnline)
            {
                CheckRoom(info.room);
            }
            else
            {
                inLobbyStatus.SetActive(false);
                inMatchStatus.SetActive(false);
            }

            // At most one of the online, lobby and match badges is shown; the offline badge
            // follows only the isOnline flag.
            onlineStatus.SetActive(info.isOnline && !inLobbyStatus.activeSelf && !inMatchStatus.activeSelf);
            offlineStatus.SetActive(!info.isOnline);

            CheckOnlinePosition();
        }

        /// <summary>
        /// The picture event is static and fires for every row, so only a picture whose url equals
        /// this row's AvatarUrl is used. A null sprite shows the kill-sign icon instead of the
        /// picture.
        /// </summary>
        private void OnFBProfilePictureLoaded(string url, Sprite pic)
        {
            if (gameObject == null || string.IsNullOrEmpty(AvatarUrl) || AvatarUrl != url)
            {
                return;
            }

            fbProfilePictureMask.SetActive(pic != null);
            killsignIcon.gameObject.SetActive(pic == null);

            if (pic != null)
            {
                fbProfilePicture.sprite = pic;
            }
        }

        private void OffOnlineStatuses()
        {
            onlineStatus.SetActive(false);
            offlineStatus.SetActive(false);

            inLobbyStatus.SetActive(false);
            inMatchStatus.SetActive(false);
        }

        /// <summary>
        /// The tags are checked in the order outgoing, incoming, blocked, so the first one present
        /// wins. Delete stays visible for Default and Blocked rows unless a notFriend tag is
        /// present. Add is always hidden here, and the stored online status is re-applied at the
        /// end.
        /// </summary>
        public void SwitchByTags(List<string> tags)
        {
            Tags = tags;

            currentType = Type.Default;

            Outgoing.SetActive(false);
            Request.SetActive(false);
            BlackList.SetActive(false);

            if (Tags.Contains("outgoing"))
            {
                currentType = Type.Outgoing;

                Outgoing.SetActive(true);

                // Request and blocked rows show no presence badges; UpdateOnlineStatus also
                // returns early for these types.
                OffOnlineStatuses();
            }
            else if (Tags.Contains("incoming"))
            {
                currentType = Type.Incoming;

                Request.SetActive(true);

                OffOnlineStatuses();
            }
            else if (Tags.Contains("blocked"))
            {
                currentType = Type.Blocked;

                BlackList.SetActive(true);

                OffOnlineStatuses();
            }

            waitingForApproval.SetActive(currentType == Type.Outgoing || currentType == Type.Incoming);
            inBlackList.SetActive(currentType == Type.Blocked);

            Block.SetActive(currentType == Type.Default);
            Delete.SetActive(currentType != Type.Outgoing && currentType != Type.Incoming && !Tags.Contains("notFriend"));
            Add.SetActive(false);

            UpdateOnlineStatus(userOnlineStatusInfo);
        }

        /// <summary>
        /// Unlike UpdateView, this leaves the name, level, Facebook icon and picture visibility
        /// untouched. It only stores the id and avatar url, re-applies tags and requests the
        /// avatar.
        /// </summary>
        public void UpdateViewS(PlayFabLogin.PlayFabFriendInfo info)
        {
            PlayFabId = info.PlayFabId;
            AvatarUrl = info.AvatarUrl;
            SwitchByTags(info.Tags);

            if (!string.IsNullOrEmpty(info.AvatarUrl))
            {
                FacebookController.Instance.LoadFacebookProfilePicture(info.AvatarUrl, false, false);
            }
        }

        /// <summary>
        /// Resets the row to placeholders: the level shows -- and the picture mask is shown only
        /// when an avatar url exists. UpdateLeague(0) changes nothing unless TryGetLeague returns a
        /// league for 0. Real values arrive later through OnAnotherUserDataLoaded.
        /// </summary>
        public void UpdateView(PlayFabLogin.PlayFabFriendInfo info)
        {
            PlayFabId = info.PlayFabId;
            nickNameText.text = info.Name;
            fbIcon.SetActive(info.isFBFriend);
            AvatarUrl = info.AvatarUrl;
            fbProfilePictureMask.SetActive(!string.IsNullOrEmpty(info.AvatarUrl));
            killsignIcon.gameObject.SetActive(string.IsNullOrEmpty(info.AvatarUrl));
            levelText.text = "--";

            UpdateLeague(0);

            SwitchByTags(info.Tags);

            if (!string.IsNullOrEmpty(info.AvatarUrl))
            {
                FacebookController.Instance.LoadFacebookProfilePicture(info.AvatarUrl, false, false);
            }
        }
    }
}
