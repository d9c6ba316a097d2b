/*
 * Shows one friend as a list row with a nickname, a killsign or Facebook picture, online, lobby
 * and match indicators, and an invite button. UpdateView with friend info stores the PlayFab id,
 * the lobby controller and the avatar URL. Later PlayFab and Facebook callbacks are matched
 * against that id or URL before they refresh the row. When the online status changes, the row
 * moves among its siblings so that online rows sit above offline ones, and the invite button is
 * shown or hidden again. Events are subscribed in Awake and removed in OnDestroy, and OnEnable
 * resets the invite state and asks again for the picture and the cached player info.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils;
using CytaVan.Core.Facebook;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.PlayerProfile;

namespace EvmeTra.UI.Menu.MatchLobby
{
    public class FriendItem : MonoBehaviour
    {
		[SerializeField]
		private Text nickNameText;

        [SerializeField]
        private GameObject fbIcon;

        [SerializeField]
        private Image killsignIcon;

        [SerializeField]
        private Image fbProfilePicture;

        [SerializeField]
        private GameObject fbProfilePictureMask;

        [HeaderAttribute("Statuses")]
        [SerializeField]
        private GameObject onlineStatus;

        [SerializeField]
        private GameObject offlineStatus;

        [SerializeField]
        private GameObject inLobbyStatus;

        [SerializeField]
        private GameObject inMatchStatus;

        [SpaceAttribute(10)]
        [SerializeField]
        private GameObject btnInvite;

        [SerializeField]
        private GameObject waitingForResponse;

        /// <summary>
        /// Set while an invite is pending. The coroutine clears only this flag after 10 seconds,
        /// and UpdateOnlineStatus keeps it only while the friend stays online.
        /// </summary>
        private bool waiting = false;

        /// <summary>
        /// URL of the current picture, and also the key that matches FacebookController picture
        /// callbacks to this row.
        /// </summary>
        [NonSerialized]
        public string AvatarUrl;

        private MatchLobbyController matchLobbyController;

        /// <summary>
        /// The last active flag passed to ActiveStateChanged, reused when the online status
        /// changes.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Empty until UpdateView(PlayFabFriendInfo, ...) runs. While it is empty, callbacks,
        /// status requests and the profile popup are all ignored.
        /// </summary>
        private string PlayFabId = string.Empty;

        public string Nickname
        {
			get { return nickNameText.text; }
        }

        public Sprite KillsignSprite
        {
            get { return killsignIcon.sprite;}
        }

        public Color KillsignColor
        {
            get { return killsignIcon.color;}
        }

        public Sprite FBProfilePicture
        {
            // Null while the mask is hidden, meaning the row is showing the killsign instead of a
            // photo.
            get { return fbProfilePictureMask.activeSelf ? fbProfilePicture.sprite : null; }
        }

        private void Awake()
        {
            // Subscribing in Awake rather than OnEnable lets a disabled row still receive updates.
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnAnotherUserDataLoaded += OnAnotherUserDataLoaded;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnUpdateUserOnlineStatus += OnUpdateUserOnlineStatus;
            FacebookController.OnProfilePictureLoaded += OnFBProfilePictureLoaded;
        }

        private void OnDestroy()
        {
            // The PlayFab singleton may already be gone at teardown, so it is checked first. The
            // Facebook event is reached through the type itself and needs no check.
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnAnotherUserDataLoaded -= OnAnotherUserDataLoaded;
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnUpdateUserOnlineStatus -= OnUpdateUserOnlineStatus;
            }

            FacebookController.OnProfilePictureLoaded -= OnFBProfilePictureLoaded;
        }

        private void OnEnable()
        {
			// Clears the active and waiting states, so the invite button comes back only if the
			// friend is online.
			ActiveStateChanged(false, false);

            if (!string.IsNullOrEmpty(AvatarUrl))
            {
                FacebookController.Instance.LoadFacebookProfilePicture(AvatarUrl, false, true);
            }

            if (!string.IsNullOrEmpty(PlayFabId))
            {
                PlayFabManager.Instance.PlayFabStore.CheckCachePlayerInfo(PlayFabId, true);
            }
        }

        public void OnInviteFriendButtonClick()
        {
            if (matchLobbyController != null)
            {
                // Counted before InvitePlayer runs, so failed invites are counted as well.
                matchLobbyController.invitationAttempts++;
                
                if (PlayFabManager.Instance.PlayFabLogin.InvitePlayer(Id, matchLobbyController.CurrentRoomSettings.roomName))
                {
                    StartCoroutine(WaitingForResponse());
                }
            }
        }

		/// <summary>
		/// Hides the invite button and shows the waiting indicator. After 10 seconds it resets only
		/// the flag, and the next ActiveStateChanged call decides what is shown.
		/// </summary>
		IEnumerator WaitingForResponse()
        {
            waiting = true;
			btnInvite.SetActive(false);
            waitingForResponse.SetActive(true);
            yield return new WaitForSeconds(10f);
            waiting = false;
        }

        private void OnUpdateUserOnlineStatus(string playFabId, PlayFabLogin.UserOnlineStatusInfo info)
        {
            // Status and data events carry a player id, so each row ignores ids other than its
            // own, and an empty id never matches.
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
        /// Returns false without making a request when the row has no id yet.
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

        private void UpdateView(AnotherPlayerInfo info)
        {
            // The killsign is loaded by name from Resources. If the sprite is missing, the
            // previous icon and colour stay, and the colour is applied only together with a sprite
            // that was found.
            if (!string.IsNullOrEmpty(info.KillSign))
            {
                var sprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + info.KillSign);

                if (sprite != null)
                {
                    killsignIcon.sprite = sprite;

                    if (!string.IsNullOrEmpty(info.KillSignColor))
                    {
                        killsignIcon.color = bl_ColorHelper.HexToColor(info.KillSignColor);
                    }
                }
            }

            // Only a new, non-empty URL calls SetAvatar, so the same picture is not reloaded and
            // an existing avatar is never cleared.
            if (!string.IsNullOrEmpty(info.AvatarUrl) && info.AvatarUrl != AvatarUrl)
            {
                SetAvatar(info.AvatarUrl);
            }

            if (!string.IsNullOrEmpty(info.Name))
            {
				nickNameText.text = info.Name;
            }
        }

        /// <summary>
        /// Read from the offline indicator, so it reflects the last UpdateOnlineStatus call or the
        /// prefab's starting state.
        /// </summary>
        public bool IsOnline
        {
            get { return !offlineStatus.activeSelf; }
        }

        public string Id
        {
            get { return PlayFabId; }
        }

        public void ActiveStateChanged(bool active, bool _waiting)
        {
            this.isActive = active;
            this.waiting = _waiting;
            waitingForResponse.SetActive(_waiting);
            // Example: with active false, the friend online and waiting false, the button is
            // shown; any of active, offline or waiting hides it.
            btnInvite.SetActive(!active && IsOnline && !_waiting);
        }

        /// <summary>
        /// Looks the room up by exact name in Photon's room list. The MatchLobby property chooses
        /// between the lobby and match indicators, and a missing name, room or property hides both.
        /// </summary>
        private void CheckRoom(string roomName)
        {
            bool found = false;

            if (!String.IsNullOrEmpty(roomName))
            {
                List<RoomInfo> allrooms = new List<RoomInfo>(PhotonNetwork.GetRoomList());

                RoomInfo room = allrooms.Find(x => x.Name == roomName);

                if (room != null && room.CustomProperties.ContainsKey("MatchLobby"))
                {
                    bool inLobby = (bool)room.CustomProperties["MatchLobby"];
                    this.inLobbyStatus.SetActive(inLobby);
                    this.inMatchStatus.SetActive(!inLobby);
                    found = true;
                }
            }

            if (!found)
            {
                this.inLobbyStatus.SetActive(false);
                this.inMatchStatus.SetActive(false);
            }
        }

        private void CheckOnlinePosition()
        {
            // Example: a row at index 3 comes online while rows 1 and 2 are offline and row 0 is
            // online. The upward scan ends with target 1, so the row moves above both offline
            // rows. Going offline, a row moves to the highest index of an online row below it.
            // Siblings without a FriendItem are skipped.
            int current = transform.GetSiblingIndex();
            var parent = transform.parent;
            int targetIndex = current;

            if (IsOnline)
            {
                for (int i = current - 1; i >= 0 && i < parent.childCount; i--)
                {
                    var friend = parent.GetChild(i).GetComponent<FriendItem>();

                    if (friend != null && !friend.IsOnline)
                    {
                        targetIndex = i;
                    }
                }
            }
            else
            {
                for (int i = current + 1; i < parent.childCount; i++)
                {
                    var friend = parent.GetChild(i).GetComponent<FriendItem>();

                    if (friend != null && friend.IsOnline)
                    {
                        targetIndex = i;
                    }
                }
            }

            if (current != targetIndex)
            {
                transform.SetSiblingIndex(targetIndex);
            }
        }

        void UpdateOnlineStatus(PlayFabLogin.UserOnlineStatusInfo info)
        {
            // The plain online indicator stays hidden while the lobby or match indicator is
            // showing.
            onlineStatus.SetActive(info.isOnline && !inLobbyStatus.activeSelf && !inMatchStatus.activeSelf);
			offlineStatus.SetActive(!info.isOnline);
            // Repositions first, then calls ActiveStateChanged, which reads the new IsOnline.
            // Going offline also drops a pending wait.
            CheckOnlinePosition();

            if (IsOnline)
            {
                ActiveStateChanged(this.isActive, this.waiting);
            }
            else
            {
                ActiveStateChanged(this.isActive, false);
            }
        }

        public void OnMoreOptionsClick()
        {
            if (string.IsNullOrEmpty(PlayFabId))
            {
                return;
            }

            PopupPlayerProfileView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupPlayerProfileView>();
            if (popup != null)
            {
                popup.Show(PlayFabId);
            }
        }

        private void OnFBProfilePictureLoaded(string url, Sprite pic)
        {
            // Picture callbacks reach every row, so only the row whose AvatarUrl equals url
            // reacts. A null sprite falls back to the killsign.
            if (this.gameObject == null || string.IsNullOrEmpty(AvatarUrl) || AvatarUrl != url)
            {
                return;
            }

            this.fbProfilePictureMask.SetActive(pic != null);
            this.killsignIcon.gameObject.SetActive(pic == null);
            if (pic != null)
            {
                this.fbProfilePicture.sprite = pic;
            }
        }

        void SetAvatar(string url)
        {
            AvatarUrl = url;
            // With an empty URL the killsign shows. With a non-empty URL the mask shows at once,
            // and the sprite arrives later through OnFBProfilePictureLoaded.
            this.fbProfilePictureMask.SetActive(!string.IsNullOrEmpty(url));
            this.killsignIcon.gameObject.SetActive(string.IsNullOrEmpty(url));
            if (!string.IsNullOrEmpty(url))
            {
                FacebookController.Instance.LoadFacebookProfilePicture(url, false, false);
            }
        }

        public bool IsFBFriend { get { return fbIcon.activeSelf; } }
		
		/// <summary>
		/// Must run before invites, status callbacks or the profile popup do anything, because it
		/// sets the id and the controller.
		/// </summary>
		public void UpdateView(PlayFabLogin.PlayFabFriendInfo info, MatchLobbyController _matchLobbyController, bool skipUpdateOnlineStatus = false)
        {
            this.matchLobbyController = _matchLobbyController;
            PlayFabId = info.PlayFabId;
			nickNameText.text = info.Name;
            fbIcon.SetActive(info.isFBFriend);
            SetAvatar(info.AvatarUrl);

            if (!skipUpdateOnlineStatus)
            {
                // A freshly constructed status is applied, so the row shows whatever isOnline that
                // object starts with until a real status arrives for this id.
                UpdateOnlineStatus(new PlayFabLogin.UserOnlineStatusInfo());
            }
        }
    }
}
