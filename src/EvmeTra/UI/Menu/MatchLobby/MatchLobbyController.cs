/*
 * Drives the squad lobby screen, where a host fills three invite slots from friend and
 * recent-player lists before starting a match. Enabling the controller subscribes to the PlayFab
 * login events and requests the friends list. Each loaded list rebuilds the friend items and
 * restarts a once-per-second poll that refreshes online status one player at a time. Invitation
 * updates flow through UpdateSockets, which fills each slot's name and killsign from the HUD for
 * the local player, or from the matching list item for anyone else, and clears slots whose player
 * can't be found. Starting, or accepting an invitation, may first leave the current Photon room
 * and set a waiting flag, and OnJoinedLobby then finishes the start or join.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils;
using Singleton = CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using UnityEngine;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Popups;
using EvmeTra.UI.Common;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace EvmeTra.UI.Menu.MatchLobby
{
    /// <summary>
    /// Friend items live under friendsScrollRect's content. Items for players who aren't accepted
    /// friends are created there and then reparented under recentScrollRect's content.
    /// </summary>
    public class MatchLobbyController : UIController<MatchLobbyView>
    {
        //Friend item
        [SerializeField]
        private TabsController tabsController;
        [SerializeField]
        private FriendItem friendItemPrefab;
        /// <summary>
        /// Items for accepted friends, one per PlayFab id. OnFriendsListLoaded rebuilds them and
        /// CheckFriends polls them in order.
        /// </summary>
        private List<FriendItem> friendItems = new List<FriendItem>();
        [SerializeField]
        private ScrollRect friendsScrollRect;
        [SerializeField]
        private ScrollRect recentScrollRect;
        [SerializeField]
        private GameObject friendsEmptyListHint;
        [SerializeField]
        private GameObject recentEmptyListHint;
        [SerializeField]
        private GameObject friendsList;
        [SerializeField]
        private GameObject recentList;

        [SerializeField]
        private SquadMemberItem inviterItem;
        [SerializeField]
        private SquadMemberItem socket1Item;
        [SerializeField]
        private SquadMemberItem socket2Item;
        [SerializeField]
        private SquadMemberItem socket3Item;

        [SerializeField]
        private GameObject sidebar;

        /// <summary>
        /// Room parameters used at start: StartCustom and OnStartBtn read matchId, ownGame and
        /// gameMode, and an accepted invitation stores its room in roomName.
        /// </summary>
        [NonSerialized]
        public RoomSettings CurrentRoomSettings = new RoomSettings();

        public class RoomSettings
        {
            public int matchId;
            public string roomName = string.Empty;
            public bool ownGame;
            /// <summary>
            /// Defaults to FFA, so a host who never changes it sees the deathmatch labels in
            /// UpdateGameMode.
            /// </summary>
            public GameMode gameMode = GameMode.FFA;
        }

        /// <summary>
        /// Set when the host must leave a room before starting; OnJoinedLobby then calls
        /// StartCustom once the lobby is rejoined.
        /// </summary>
        private bool waitingJoinLobbyMaster;
        /// <summary>
        /// Set when accepting an invitation requires leaving the current room; OnJoinedLobby then
        /// calls Join.
        /// </summary>
        private bool waitingJoinLobby;

        /// <summary>
        /// Reset to zero by UpdateView. When it is positive and the host starts with no other
        /// players in the room, a friends-match start failure is tracked.
        /// </summary>
        public int invitationAttempts;

        /// <summary>
        /// True once a start has been sent; while set, OnAcceptInvitationResult ignores invitations
        /// until UpdateView clears it.
        /// </summary>
        private bool started;

        /// <summary>
        /// Passed to InvokeRepeating, IsInvoking and CancelInvoke, so it must match the
        /// CheckFriends method name exactly.
        /// </summary>
        private string invokeMethodName = "CheckFriends";

        /// <summary>
        /// PlayFab id of the squad host: the local id when there is no invitation, otherwise the
        /// invitation's inviter. Comparing it with currentPlayFabId is how the methods here decide
        /// whether this client is the host.
        /// </summary>
        private string inviter = string.Empty;

        public int InvitationAttempts
        {
            set { invitationAttempts = value; }
        }

        public string Inviter
        {
            get { return inviter; }
        }

        public bool Started
        {
            get { return started; }
        }

        /// <summary>
        /// Latches the mode labels once a mode has been resolved, so UpdateGameMode stops rewriting
        /// them. Cleared by UpdateView and after joining a new room.
        /// </summary>
        private bool gameModeTextUpdated;

        /// <summary>
        /// Round-robin cursors for the status poll: an index into friendItems, an index into
        /// notFriendItems, and the invitation stage 0 to 3 (inviter, socket1, socket2, socket3).
        /// </summary>
        private int checkOnlineItemId;
        private int checkOnlineRecentPlayerItemId;
        private int checkSocketItemId;
        /// <summary>
        /// Items for players who aren't accepted friends, such as recent players or invitation
        /// members; they are shown in the Recent tab.
        /// </summary>
        private List<FriendItem> notFriendItems = new List<FriendItem>();
        public List<FriendItem> FriendItems
        {
            get { return friendItems; }
        }
        private string currentPlayFabId = string.Empty;
        /// <summary>
        /// Found on the root transform when enabled; the network actions here are skipped while it
        /// is null.
        /// </summary>
        private MainSceneConnection mainSceneConnection;

        /// <summary>
        /// Hides the sidebar by taking it out of layout and scaling it to zero rather than
        /// deactivating it, so the object stays active but takes no space.
        /// </summary>
        private void ShowSidebar(bool show)
        {
            sidebar.GetComponent<LayoutElement>().ignoreLayout = !show;
            sidebar.transform.localScale = show ? Vector3.one : Vector3.zero;
        }

        /// <summary>
        /// Acts only outside tournament mode and before a start has been sent. It stores the room
        /// name and refreshes the view for the new invitation. The client then joins directly, or
        /// first leaves its current room and lets OnJoinedLobby finish the join.
        /// </summary>
        private void OnAcceptInvitationResult(PlayFabLogin.PlayerInvitation _invitation)
        {
            if (_invitation != null && mainSceneConnection != null)
            {
                PlayerSettingsData playerSettingsData = PlayFabManager.Instance.PlayerSettings;
                if (!Started && !playerSettingsData.Tournament.TournamentMode)
                {
                    CurrentRoomSettings.roomName = _invitation.room;

                    UpdateView();

                    if (PhotonNetwork.inRoom)
                    {
                        // Set before LeaveRoom so that OnJoinedLobby calls Join and OnBackBtn
                        // doesn't issue a second leave.
                        waitingJoinLobby = true;
                        PhotonNetwork.LeaveRoom(true);
                    }
                    else
                    {
                        Join();
                    }
                }
            }
        }

        /// <summary>
        /// Cached slot data; socketInfo entries 0, 1 and 2 pair with socket1Item, socket2Item and
        /// socket3Item.
        /// </summary>
        private SquadMemberItemInfo inviterInfo = new SquadMemberItemInfo();
        private SquadMemberItemInfo[] socketInfo = 
        { 
            new SquadMemberItemInfo(),
            new SquadMemberItemInfo(),
            new SquadMemberItemInfo()
        };

        /// <summary>
        /// Rebuilds the lobby for the current invitation. The client is host when there is no
        /// invitation or the inviter is the local id; the host gets the sidebar and Start button, a
        /// guest gets the waiting button. The host's own slot is filled from the HUD's player info.
        /// A guest gets a blank, inactive inviter slot that UpdateSockets fills from the lists.
        /// Relies on currentPlayFabId already being set.
        /// </summary>
        private void UpdateView()
        {
            invitationAttempts = 0;
            PlayFabLogin.PlayerInvitation invitation = PlayFabManager.Instance.PlayFabLogin.Invitation;
            inviter = invitation == null ? currentPlayFabId : invitation.inviter;

            bool isMaster = invitation == null || invitation.inviter == currentPlayFabId;
            ShowSidebar(isMaster);

            View.btnStart.SetActive(isMaster);
            View.btnWaiting.SetActive(!isMaster);
            started = false;

            inviterInfo = new SquadMemberItemInfo();
            if (isMaster)
            {
                //inviter
                inviterInfo.PlayFabId = currentPlayFabId;
                MenuHud.PlayerInfo playerInfo = View.MenuHUDController.View.PlayerInfo;
                inviterInfo.Name = playerInfo.playerName.text;
                inviterInfo.IsActive = true;
                inviterInfo.showKickOutButton = false;
                // The profile picture is used only while the HUD shows its Facebook mask;
                // otherwise it stays null.
                inviterInfo.FBProfilePicture = playerInfo.fbMask.activeSelf ? playerInfo.fbImage.sprite : null;
                inviterInfo.Killsign = playerInfo.killsignImage.sprite;
                inviterInfo.KillsignColor = playerInfo.killsignImage.color;
                inviterItem.UpdateView(inviterInfo);
            }
            else
            {
                inviterInfo.PlayFabId = invitation.inviter;
                inviterInfo.Name = string.Empty;
                inviterInfo.IsActive = false;
                inviterInfo.showKickOutButton = false;
                inviterInfo.FBProfilePicture = null;
                inviterInfo.KillsignColor = Color.white;
                inviterInfo.Killsign = null;
                inviterItem.UpdateView(inviterInfo);
            }

            // Cleared so that UpdateSockets reads the mode again for this invitation.
            gameModeTextUpdated = false;
            UpdateSockets(invitation);

            // A rebuilt view cancels any auto-close still pending from an earlier host departure.
            StopCoroutine("CloseAfterMasterLeft");
        }


        protected override void _OnEnable()
        {
            base._OnEnable();
            // Removed again in _OnDisable.
            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnStartClickEvent += OnStartBtn;
            mainSceneConnection = transform.root.GetComponent<MainSceneConnection>();

            PlayFabLogin PlayFabLogin = PlayFabManager.Instance.PlayFabLogin;
            // Handlers are attached before GetFriendsList is called, so the load result reaches
            // OnFriendsListLoaded.
            PlayFabLogin.OnAcceptInvitationResult += OnAcceptInvitationResult;
            // BEGIN: matchlobby
            PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;
            PlayFabLogin.GetFriendsList();
            // END: matchlobby
            PlayFabManager.OnInvitationUpdated += OnInvitationUpdated;

            // Must be set before UpdateView, which picks host or guest by comparing against this
            // id. Without loaded user info it keeps its previous value.
            if (PlayFabLogin.LoggedInUserInfo != null)
            {
                currentPlayFabId = PlayFabLogin.LoggedInUserInfo.PlayFabId;
            }

            UpdateView();

            if (View.HomeController != null)
            {
                View.HomeController.gameObject.SetActive(false);
            }

            if (View.BackgroundCanvas != null)
            {
                View.BackgroundCanvas.OnBtnCommonShowClickEvent.Invoke();
            }

            tabsController.ToggleFirst();

            FillRecentPlayerItems();

            // A normalized position of 1 scrolls the list to its top; empty lists are skipped.
            if (friendsScrollRect.content.childCount > 0)
            {
                friendsScrollRect.verticalNormalizedPosition = 1;
            }

            if (recentScrollRect.content.childCount > 0)
            {
                recentScrollRect.verticalNormalizedPosition = 1;
            }

            // Shows the empty hints now; OnFriendsListLoaded repeats this a frame later when items
            // change.
            CheckScrollRects();
        }

        /// <summary>
        /// Creates a Recent-tab item for each recent player that doesn't have one yet. If the
        /// player is also an accepted friend, the new item copies that friend's Facebook flag and
        /// avatar URL; otherwise it gets only id and name. Existing items are left unchanged, so
        /// repeated calls add no duplicates. Returns with no changes when the player settings or
        /// their recent list are null.
        /// </summary>
        private void FillRecentPlayerItems()
        {
            PlayerSettingsData playerSettingsData = PlayFabManager.Instance.PlayerSettings;
            if (playerSettingsData == null || playerSettingsData.Progress.RecentPlayers == null)
            {
                return;
            }

            friendsList.SetActive(true);

            foreach (var recentPlayer in playerSettingsData.Progress.RecentPlayers)
            {
                PlayFabLogin.PlayFabFriendInfo friendInfo = new PlayFabLogin.PlayFabFriendInfo();
                friendInfo.PlayFabId = recentPlayer.PlayFabId;
                friendInfo.Name = recentPlayer.Name;

                FriendItem notFriend = notFriendItems.Find(x => x.Id == friendInfo.PlayFabId);
                FriendItem friend = friendItems.Find(x => x.Id == friendInfo.PlayFabId);
                if (friend == null)
                {
                    if (notFriend == null)
                    {
                        // Instantiated under the friends content, then reparented to the recent
                        // content with worldPositionStays false, so it lays out as a child of the
                        // Recent list.
                        notFriend = Instantiate(friendItemPrefab, friendsScrollRect.content, false);
                        notFriendItems.Add(notFriend);
                        notFriend.transform.SetParent(recentScrollRect.content, false);
                        notFriend.UpdateView(friendInfo, this);
                    }
                }
                else
                {
                    friendInfo.isFBFriend = friend.IsFBFriend;
                    friendInfo.AvatarUrl = friend.AvatarUrl;
                    if (notFriend == null)
                    {
                        notFriend = Instantiate(friendItemPrefab, friendsScrollRect.content, false);
                        notFriendItems.Add(notFriend);
                        notFriend.transform.SetParent(recentScrollRect.content, false);
                        notFriend.UpdateView(friendInfo, this);
                    }
                }
            }
        }

        /// <summary>
        /// Each list shows either its items or its empty hint, decided by the child count of its
        /// scroll content.
        /// </summary>
        private void CheckScrollRects()
        {
            friendsEmptyListHint.SetActive(friendsScrollRect.content.childCount == 0);
            friendsList.SetActive(friendsScrollRect.content.childCount != 0);

            recentEmptyListHint.SetActive(recentScrollRect.content.childCount == 0);
            recentList.SetActive(recentScrollRect.content.childCount != 0);
        }

        /// <summary>
        /// Waits one frame so that items passed to Destroy in the same frame are gone before child
        /// counts are read.
        /// </summary>
        private IEnumerator CheckScrollRectsC()
        {
            yield return null;
            CheckScrollRects();
        }

        /// <summary>
        /// Looks up playFabId in items. When found, it marks that item active, passing whether the
        /// player is only invited, and copies its nickname, picture and killsign into info. info
        /// counts as active only if the copied name is non-empty. Returns false and leaves info
        /// untouched when nothing matches, so callers can try the next list.
        /// </summary>
        private bool UpdateSocketWithItems(string playFabId, bool invited, ref SquadMemberItemInfo info, ref List<FriendItem> items)
        {
            FriendItem item = items.Find(x => x.Id == playFabId);
            if (item != null)
            {
                item.ActiveStateChanged(true, invited);
                info.Name = item.Nickname;
                info.FBProfilePicture = item.FBProfilePicture;
                info.Killsign = item.KillsignSprite;
                info.KillsignColor = item.KillsignColor;
                info.IsActive = !string.IsNullOrEmpty(info.Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves one invite slot. A slot is active when its socket state is "accepted" or
        /// "invited", but the host's own id in a socket is ignored. The local player's data comes
        /// from the HUD; anyone else is looked up in friendItems, then notFriendItems, and the slot
        /// turns inactive if neither list has them. For example, socket {state "invited", id X},
        /// where X is only a recent player, is filled from notFriendItems.
        /// </summary>
        private void UpdateSocket(PlayFabLogin.PlayerInvitation.PlayerSocket socket, int infoID, SquadMemberItem item)
        {
            SquadMemberItemInfo info = socketInfo[infoID];

            info.IsActive = socket != null && (socket.state == "accepted" || socket.state == "invited");
            if (inviter == currentPlayFabId && socket != null && currentPlayFabId == socket.playFabId)
            {
                info.IsActive = false;
            }
            // Only the host gets kick buttons on the guest slots.
            info.showKickOutButton = inviter == currentPlayFabId;
            if (info.IsActive)
            {
                if (currentPlayFabId == socket.playFabId)
                {
                    // HUD values are read again only when the slot switches to the local player or
                    // has no name yet.
                    if (info.PlayFabId != socket.playFabId || info.Name == string.Empty)
                    {
                        MenuHud.PlayerInfo playerInfo = View.MenuHUDController.View.PlayerInfo;
                        info.Name = playerInfo.playerName.text;
                        info.FBProfilePicture = playerInfo.fbMask.activeSelf ? playerInfo.fbImage.sprite : null;
                        info.Killsign = playerInfo.killsignImage.sprite;
                        info.KillsignColor = playerInfo.killsignImage.color;
                    }
                }
                else if (UpdateSocketWithItems(socket.playFabId, socket.state == "invited", ref info, ref friendItems) == false)
                    if (UpdateSocketWithItems(socket.playFabId, socket.state == "invited", ref info, ref notFriendItems) == false)
                        info.IsActive = false;
                info.PlayFabId = socket.playFabId;
            }

            // When a slot goes inactive after holding a player, that player's list item is marked
            // inactive and the slot's id is cleared, so the next update starts empty.
            if (info.IsActive == false && string.IsNullOrEmpty(info.PlayFabId) == false)
            {
                FriendItem listItem = friendItems.Find(x => x.Id == info.PlayFabId);
                if (listItem != null)
                    listItem.ActiveStateChanged(false, false);
                else
                {
                    listItem = notFriendItems.Find(x => x.Id == info.PlayFabId);
                    if (listItem != null)
                        listItem.ActiveStateChanged(false, false);
                }
                info.PlayFabId = string.Empty;
            }
            item.UpdateView(info);
            // The status flag is true for an empty slot or one whose player is only invited, and
            // false for an accepted one.
            item.UpdateStatus(socket == null || socket.state == "invited");

            socketInfo[infoID] = info;
        }

        /// <summary>
        /// Sets the two mode labels, at most once per latch. The host uses its own room settings; a
        /// guest reads the room's "GameMode" custom property. FFA and TDM show the ranked label and
        /// ED the non-ranked one. Anything else, such as a guest not yet in a room with that
        /// property, shows the waiting and pending labels without latching, so a later call tries
        /// again.
        /// </summary>
        private void UpdateGameMode()
        {
            if (gameModeTextUpdated)
            {
                return;
            }

            string gameMode = string.Empty;
            if (inviter == currentPlayFabId)
            {
                gameModeTextUpdated = true;
                gameMode = CurrentRoomSettings.gameMode.ToString();
            }
            else if (PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties.ContainsKey("GameMode"))
            {
                gameMode = (string)PhotonNetwork.room.CustomProperties["GameMode"];
                gameModeTextUpdated = true;
            }

            if (gameMode == "FFA")
            {
                string globalModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("btn_ranked_match");
                View.globalModeText.text = globalModeLocale;

                string gameModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("mode_title_deathmatch");
                View.gameModeText.text = gameModeLocale;
            }
            else if (gameMode == "TDM")
            {
                string globalModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("btn_ranked_match");
                View.globalModeText.text = globalModeLocale;
                string gameModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("mode_title_team_deathmatch");
                View.gameModeText.text = gameModeLocale;
            }
            else if (gameMode == "ED")
            {
                string globalModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("btn_non-ranked_match");
                View.globalModeText.text = globalModeLocale;
                string gameModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("hud_title_survival");
                View.gameModeText.text = gameModeLocale;
            }
            else
            {
                string globalModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("title_waiting");
                View.globalModeText.text = globalModeLocale;
                string gameModeLocale = Singleton.MonoSingleton<Localization>.Instance.GetValueByKey("title_pending");
                View.gameModeText.text = gameModeLocale;
            }
        }

        /// <summary>
        /// Applies an invitation to all slots, ignoring invitations from anyone but the current
        /// inviter until UpdateView adopts them. With an invitation, a guest resolves the inviter
        /// slot again from the lists, then all three sockets update. Without one, a guest whose
        /// host slot was active treats this as the host leaving and starts the 10-second close, and
        /// all slots are cleared.
        /// </summary>
        private void UpdateSockets(PlayFabLogin.PlayerInvitation invitation)
        {
            if (invitation != null && invitation.inviter != inviter)
                return;
            UpdateGameMode();
            if (invitation != null)
            {
                if (inviter != currentPlayFabId)
                {
                    if (inviterItem.IsActive == false)
                        StopCoroutine("CloseAfterMasterLeft");
                    if (UpdateSocketWithItems(invitation.inviter, false, ref inviterInfo, ref friendItems) == false)
                        if (UpdateSocketWithItems(invitation.inviter, false, ref inviterInfo, ref notFriendItems) == false)
                            inviterInfo.IsActive = false;

                    // An inviter whose name couldn't be resolved is shown inactive even if a list
                    // item matched.
                    if (inviterInfo.Name == string.Empty)
                    {
                        inviterInfo.IsActive = false;
                    }

                    inviterInfo.showKickOutButton = false;
                    inviterInfo.PlayFabId = invitation.inviter;
                    inviterItem.UpdateView(inviterInfo);

                }
                UpdateSocket(invitation.socket1, 0, socket1Item);
                UpdateSocket(invitation.socket2, 1, socket2Item);
                UpdateSocket(invitation.socket3, 2, socket3Item);
            }
            else
            {
                if (inviter != currentPlayFabId && inviterItem.IsActive)
                {
                    inviterItem.IsActive = false;
                    // Stopped before starting so that only one countdown runs; stopping by name
                    // affects only coroutines started by name, so both calls use the string.
                    StopCoroutine("CloseAfterMasterLeft");
                    StartCoroutine("CloseAfterMasterLeft");
                }
                UpdateSocket(null, 0, socket1Item);
                UpdateSocket(null, 1, socket2Item);
                UpdateSocket(null, 2, socket3Item);
            }
        }

        /// <summary>
        /// Closes the lobby and shows the match-canceled popup ten seconds after starting, unless
        /// UpdateView or UpdateSockets stops it first.
        /// </summary>
        private IEnumerator CloseAfterMasterLeft()
        {
            yield return new WaitForSeconds(10);
            OnBackBtn();
            ShowLeftMatchPopup();
        }

        /// <summary>
        /// Does nothing if no canceled-match popup is registered.
        /// </summary>
        private void ShowLeftMatchPopup()
        {
            PopupMatchCanceledView popupMatchCanceledView = PopupManager.Instance.GetRegisteredPopup<PopupMatchCanceledView>();
            if (popupMatchCanceledView != null)
            {
                popupMatchCanceledView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Closes the lobby with the canceled popup when there is no invitation room, or when
        /// Photon's current room list doesn't contain it.
        /// </summary>
        public void CheckRoom()
        {
            PlayFabLogin.PlayerInvitation invitation = PlayFabManager.Instance.PlayFabLogin.Invitation;
            if (invitation != null && !string.IsNullOrEmpty(invitation.room))
            {
                List<RoomInfo> roomList = new List<RoomInfo>(PhotonNetwork.GetRoomList());
                RoomInfo roomInfo = roomList.Find(x => x.Name == invitation.room);
                if (roomInfo == null)
                {
                    OnBackBtn();
                    ShowLeftMatchPopup();
                }
            }
            else
            {
                OnBackBtn();
                ShowLeftMatchPopup();
            }
        }

        private void OnInvitationUpdated(PlayFabLogin.PlayerInvitation invitation)
        {
            UpdateSockets(invitation);
        }

        /// <summary>
        /// Syncs friendItems with the loaded list. Friends tagged outgoing, incoming, blocked or
        /// blocker get no new item, and items whose friend is gone or now blocked are destroyed.
        /// Recent-player items are destroyed when blocked and otherwise refreshed with the friend's
        /// info. Entries are set to null inside the loops and removed afterwards, so indices stay
        /// valid while iterating.
        /// </summary>
        private void OnFriendsListLoaded(List<PlayFabLogin.PlayFabFriendInfo> friends)
        {
            foreach (PlayFabLogin.PlayFabFriendInfo friend in friends)
            {
                FriendItem item = friendItems.Find(x => x.Id == friend.PlayFabId);
                if (item == null && !friend.Tags.Contains("outgoing") && !friend.Tags.Contains("incoming")
                && !friend.Tags.Contains("blocked") && !friend.Tags.Contains("blocker"))
                {
                    item = Instantiate(friendItemPrefab, friendsScrollRect.content, false);
                    friendItems.Add(item);
                    item.UpdateView(friend, this);
                }
            }
            for (int i = 0; i < friendItems.Count; ++i)
            {
                FriendItem friend = friendItems[i];
                PlayFabLogin.PlayFabFriendInfo friendInfo = friends.Find(x => x.PlayFabId == friend.Id);
                if (friendInfo == null || (friendInfo != null && (friendInfo.Tags.Contains("blocked") || friendInfo.Tags.Contains("blocker"))) )
                {
                    // Equals(null) uses Unity's null check, so an item whose object is already
                    // destroyed is not destroyed again.
                    if (!friend.Equals( null) )
                        Destroy(friend.gameObject);
                    friendItems[i] = null;
                }
            }

            for (int i = 0; i < notFriendItems.Count; ++i)
            {
                FriendItem nf = notFriendItems[i];
                PlayFabLogin.PlayFabFriendInfo friendInfo = friends.Find(x => x.PlayFabId == nf.Id);
                if (friendInfo != null)
                {
                    if (friendInfo.Tags.Contains("blocked") || friendInfo.Tags.Contains("blocker"))
                    {
                        if (!nf.Equals(null))
                            Destroy(nf.gameObject);
                        notFriendItems[i] = null;
                    }
                    else if (!nf.Equals(null))
                    {
                        nf.UpdateView(friendInfo, this, true);
                    }

                }
            }

            notFriendItems.RemoveAll(x => x == null);
            friendItems.RemoveAll(x => x == null);

            // Cancelled first so that repeated loads leave only one CheckFriends poll, which runs
            // at once and then every second.
            if (IsInvoking(invokeMethodName))
            {
                CancelInvoke(invokeMethodName);
            }
            InvokeRepeating(invokeMethodName, 0, 1f);
            StartCoroutine(CheckScrollRectsC());
            // Names may resolve now that list items exist, so the slots are refreshed.
            UpdateSockets(PlayFabManager.Instance.PlayFabLogin.Invitation);
        }

        /// <summary>
        /// Requests an online-status update for one invitation member and returns 1 if
        /// TryUpdateOnlineStatus accepted it, else 0. A member found in neither list, other than
        /// the local player, first gets a new Recent-tab item built from the id alone.
        /// </summary>
        private int CheckInvitationItem(string playFabId, int maxRequests)
        {
            int requestsCounter = 0;
            FriendItem item = friendItems.Find(x => x.Id == playFabId);
            if (item != null)
            {
                if (requestsCounter < maxRequests && item.TryUpdateOnlineStatus())
                {
                    requestsCounter++;
                }
            }
            else
            {
                item = notFriendItems.Find(x => x.Id == playFabId);
                if (item == null && currentPlayFabId != playFabId)
                {
                    item = Instantiate(friendItemPrefab, friendsScrollRect.content, false);
                    notFriendItems.Add(item);
                    item.UpdateView(new PlayFabLogin.PlayFabFriendInfo(playFabId), this);
                    item.transform.SetParent(recentScrollRect.content, false);
                }
                if (item != null && requestsCounter < maxRequests && item.TryUpdateOnlineStatus())
                {
                    requestsCounter++;
                }
            }
            return requestsCounter;
        }

        /// <summary>
        /// Runs only for a guest with an invitation, stepping through inviter, socket1, socket2 and
        /// socket3 across calls with checkSocketItemId as the cursor. A stage is left once it runs,
        /// even if its request wasn't accepted, and empty sockets cost nothing, so one call can
        /// pass several stages. For example, with maxRequests 1 and the inviter's request accepted,
        /// the cursor moves to 1 and the remaining stages wait for the next tick.
        /// </summary>
        private int CheckInvitationItems(int maxRequests)
        {
            int requestsCounter = 0;
            if (inviter != currentPlayFabId)
            {
                PlayFabLogin.PlayerInvitation invitation = PlayFabManager.Instance.PlayFabLogin.Invitation;
                if (invitation != null)
                {
                    if (requestsCounter < maxRequests && checkSocketItemId == 0)
                    {
                        requestsCounter += CheckInvitationItem(invitation.inviter, maxRequests);
                        checkSocketItemId++;
                    }
                    if (requestsCounter < maxRequests && checkSocketItemId == 1)
                    {
                        if (invitation.socket1 != null)
                        {
                            requestsCounter += CheckInvitationItem(invitation.socket1.playFabId, maxRequests);
                        }
                        checkSocketItemId++;
                    }
                    if (requestsCounter < maxRequests && checkSocketItemId == 2)
                    {
                        if (invitation.socket2 != null)
                        {
                            requestsCounter += CheckInvitationItem(invitation.socket2.playFabId, maxRequests);
                        }

                        checkSocketItemId++;
                    }
                    if (requestsCounter < maxRequests && checkSocketItemId == 3)
                    {
                        if (invitation.socket3 != null)
                        {
                            requestsCounter += CheckInvitationItem(invitation.socket3.playFabId, maxRequests);
                        }

                        // The last stage wraps the cursor back to the inviter.
                        checkSocketItemId = 0;
                    }
                }
            }
            
            return requestsCounter;
        }

        /// <summary>
        /// Compared against the tab object's name, so the Recent branch in CheckFriends depends on
        /// that object being named "Recent".
        /// </summary>
        private string CurrentTabName
        {
            get { return tabsController.CurrentTab != null ? tabsController.CurrentTab.name : string.Empty; }
        }

        /// <summary>
        /// Runs every second while enabled and allows one accepted status request per tick. The
        /// invitation check runs first, but its count isn't added here. On the Recent tab, an
        /// accepted recent-player request ends the tick; otherwise the friend at checkOnlineItemId
        /// is tried. The cursor advances only on an accepted request, so a refused item is retried
        /// next tick. With three friends and the cursor at 2, an accepted request moves it to 3,
        /// which wraps to 0.
        /// </summary>
        private void CheckFriends()
        {
            int maxRequests = 1;
            int requestsCounter = 0;
            CheckInvitationItems(maxRequests);

            if (CurrentTabName == "Recent")
            {
                requestsCounter = CheckRecentPlayer();
                if (requestsCounter >= maxRequests)
                {
                    return;
                }
            }
            
            // The list may have shrunk since the last tick, so an out-of-range cursor restarts at
            // 0.
            if (checkOnlineItemId >= friendItems.Count)
            {
                checkOnlineItemId = 0;
            }

            for (int i = 0; i < friendItems.Count; i++)
            {
                FriendItem item = friendItems[i];
                if (requestsCounter < maxRequests && checkOnlineItemId == i)
                {
                    if (item.TryUpdateOnlineStatus())
                    {
                        checkOnlineItemId++;
                        if (checkOnlineItemId == friendItems.Count)
                        {
                            checkOnlineItemId = 0;
                        }
                        requestsCounter++;
                    }
                }

                if (requestsCounter == maxRequests)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The same round-robin as the friend pass, run over notFriendItems with a limit of one
        /// accepted request; returns 0 or 1.
        /// </summary>
        private int CheckRecentPlayer()
        {
            int requestsCounter = 0;
            if (checkOnlineRecentPlayerItemId >= notFriendItems.Count)
            {
                checkOnlineRecentPlayerItemId = 0;
            }

            for (int i = 0; i < notFriendItems.Count; i++)
            {
                FriendItem item = notFriendItems[i];
                if (requestsCounter < 1 && checkOnlineRecentPlayerItemId == i)
                {
                    if (item.TryUpdateOnlineStatus())
                    {
                        checkOnlineRecentPlayerItemId++;
                        if (checkOnlineRecentPlayerItemId == notFriendItems.Count)
                        {
                            checkOnlineRecentPlayerItemId = 0;
                        }
                        requestsCounter++;
                    }
                }
            }
            return requestsCounter;
        }

        /// <summary>
        /// Undoes _OnEnable's subscriptions and screen changes. The PlayFab login handlers are
        /// removed only while PlayFabManager.IsAlive; the static OnInvitationUpdated handler is
        /// always removed. Also resets the pending invitation and stops the status poll.
        /// </summary>
        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnStartClickEvent -= OnStartBtn;
            if (PlayFabManager.IsAlive)
            {
                PlayFabLogin PlayFabLogin = PlayFabManager.Instance.PlayFabLogin;
                PlayFabLogin.OnAcceptInvitationResult -= OnAcceptInvitationResult;
                // BEGIN: matchlobby
                PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
                // END: matchlobby
            }
            PlayFabManager.OnInvitationUpdated -= OnInvitationUpdated;

            if (View.HomeController != null)
            {
                View.HomeController.gameObject.SetActive(true);
            }

            if (View.BackgroundCanvas != null)
            {
                View.BackgroundCanvas.OnHomeShowClick();
            }

            if (mainSceneConnection != null)
            {
                mainSceneConnection.ResetInvitation();
            }

            if (IsInvoking(invokeMethodName))
            {
                CancelInvoke(invokeMethodName);
            }
        }

        /// <summary>
        /// Lets outside code drop a pending host start, so a later OnJoinedLobby won't call
        /// StartCustom.
        /// </summary>
        public void ResetWaitingJoinLobbyMaster()
        {
            waitingJoinLobbyMaster = false;
        }

        /// <summary>
        /// Finishes whichever action made this client leave the room: the host's start or a guest's
        /// join. With neither flag set, the lobby closes with the canceled popup.
        /// gameModeTextUpdated is cleared after a join so that the new room's mode is read.
        /// </summary>
        public void OnJoinedLobby()
        {
            if (!waitingJoinLobbyMaster && !waitingJoinLobby)
            {
                OnBackBtn();
                ShowLeftMatchPopup();
            }

            if (waitingJoinLobbyMaster)
            {
                waitingJoinLobbyMaster = false;
                StartCustom();
            }

            if (waitingJoinLobby)
            {
                waitingJoinLobby = false;
                Join();
                gameModeTextUpdated = false;
            }
        }

        /// <summary>
        /// Handled like the host leaving: restarts the 10-second close countdown.
        /// </summary>
        public void OnJoinLobbyFailed()
        {
            StopCoroutine("CloseAfterMasterLeft");
            StartCoroutine("CloseAfterMasterLeft");
        }

        private void Join()
        {
            if (mainSceneConnection != null)
            {
                mainSceneConnection.MatchLobbyJoin();
            }
        }

        /// <summary>
        /// Any active slot makes this a squad start. If a slot is still waiting and the not-ready
        /// popup isn't showing, the popup opens with OnStartBtn as its callback and the start stops
        /// there. The room master then sets RoomClosed to false, marks other players
        /// JoinedFromLobby, tracks analytics and hands off to the scene connection. A client that
        /// is not in a room or not master uses StartCustom instead.
        /// </summary>
        private void OnStartBtn()
        {
            bool sockedBusy = false;
            for (int i = 0; i < socketInfo.Length; i++)
            {
                SquadMemberItemInfo info = socketInfo[i];
                if (info.IsActive)
                {
                    sockedBusy = true;
                }
            }

            if (sockedBusy)
            {
                if (socket1Item.IsWaiting || socket2Item.IsWaiting || socket3Item.IsWaiting)
                {
                    PopupGuestsNotReadyView popupGuestsNotReadyView = PopupManager.Instance.GetRegisteredPopup<PopupGuestsNotReadyView>();
                    if (popupGuestsNotReadyView != null)
                    {
                        if (!popupGuestsNotReadyView.gameObject.activeSelf)
                        {
                            popupGuestsNotReadyView.Show(OnStartBtn);
                            return;
                        }
                    }
                }

                if (mainSceneConnection != null)
                {
                    if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
                    {
                        started = true;
                        Hashtable newCustomProperties = new Hashtable();
                        newCustomProperties.Add("RoomClosed", false);
                        PhotonNetwork.room.SetCustomProperties(newCustomProperties, null, false);

                        for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++)
                        {
                            Hashtable playerProperties = new Hashtable();
                            playerProperties.Add("JoinedFromLobby", true);
                            PhotonNetwork.otherPlayers[i].SetCustomProperties(playerProperties, null, false);
                        }

                        // Tracked only when invites were sent in this lobby but nobody else is in
                        // the room.
                        if(invitationAttempts > 0 && PhotonNetwork.otherPlayers.Length == 0)
                        {
                            AnalyticsManager.Instance.TrackFriendsMatchStartFailure();
                        }

                        if (friendItems.Count > 0)
                        {
                            // TrackFriendsOffline fires when the host has friends but none of them
                            // is online.
                            FriendItem item = friendItems.Find(x => x.IsOnline);
                            if (item == null)
                            {
                                AnalyticsManager.Instance.TrackFriendsOffline();
                            }
                        }

                        mainSceneConnection.ShowLoading(CurrentRoomSettings.matchId);
                        mainSceneConnection.OnCreatedRoom();
                    }
                    else
                    {
                        StartCustom();
                    }
                }
            }
            else if (!waitingJoinLobbyMaster)
            {
                // With no active slot the host starts alone. This is reached only when no
                // host-start leave is pending, so repeated presses don't leave again; after
                // leaving, OnJoinedLobby calls StartCustom.
                if (PhotonNetwork.inRoom)
                {
                    waitingJoinLobbyMaster = true;
                    PhotonNetwork.LeaveRoom(true);
                }
                else
                {
                    StartCustom();
                }
            }
        }

        /// <summary>
        /// Sets started, then hands the room settings to MainSceneConnection.CheckRoom; nothing
        /// happens without a scene connection.
        /// </summary>
        private void StartCustom()
        {
            if (mainSceneConnection != null)
            {
                started = true;
                mainSceneConnection.CheckRoom(CurrentRoomSettings.matchId, CurrentRoomSettings.ownGame, CurrentRoomSettings.gameMode, false);
            }
        }

        /// <summary>
        /// Leaves the Photon room unless a waiting flag shows a leave for a rejoin is already under
        /// way, then deactivates the lobby.
        /// </summary>
        private void OnBackBtn()
        {
            if (!waitingJoinLobbyMaster && !waitingJoinLobby && PhotonNetwork.inRoom)
            {
                PhotonNetwork.LeaveRoom(true);
            }
            gameObject.SetActive(false);
        }
    }
}
