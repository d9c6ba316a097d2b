/*
 * Renders one squad slot in the match lobby from a SquadMemberItemInfo: the nickname, a profile
 * picture or a killsign, and the ready or waiting status. From the same slot the user can open
 * that member's profile or, if they sent the invitation, kick the member out. A successful kick
 * empties the slot locally and freezes UpdateView until PlayFabLogin reports the reset through
 * OnReset, so a refresh that still lists the member cannot bring them back early.
 */
using EvmeTra.UI.Menu.PlayerProfile;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Menu.MatchLobby {
	/// <summary>
	/// Plain data the lobby fills per slot. An empty PlayFabId disables both the profile and the
	/// kick actions on the item.
	/// </summary>
	public class SquadMemberItemInfo {
        public string PlayFabId = string.Empty;
        public bool IsActive;
        public string Name = string.Empty;
		public Color KillsignColor = Color.white;
        public Sprite Killsign;
        public Sprite FBProfilePicture;

        public bool showKickOutButton;
    }

	public class SquadMemberItem : MonoBehaviour {
		[SerializeField]
		private GameObject activeState, inactiveState;

		[SerializeField]
		private Text nickNameText;
		[SerializeField]
        private Image killsignIcon;
        [SerializeField]
        private Image fbProfilePicture;
        [SerializeField]
        private GameObject fbProfilePictureMask;

        [SerializeField]
        private GameObject btnKickOut;

        [SerializeField]
        private GameObject statusWaiting, statusReady;

        /// <summary>
        /// Set after a kick request is accepted and cleared by the OnReset callback. While it is
        /// true, UpdateView returns at once.
        /// </summary>
        private bool waitingForReset = false;

        private string playFabId = string.Empty;

		/// <summary>
		/// The active and inactive child objects always hold opposite states, and the getter reads
		/// only the active one.
		/// </summary>
		public bool IsActive {
			get { return activeState.activeSelf; }
			set {
				activeState.SetActive(value);
				inactiveState.SetActive(!value);
			}
		}

		/// <summary>
		/// The profile picture takes precedence. When FBProfilePicture is set, its mask is shown
		/// and the killsign icon is hidden, even if a killsign sprite was supplied. A null Killsign
		/// keeps whatever sprite and colour the icon already had.
		/// </summary>
		public void UpdateView(SquadMemberItemInfo info) {
            if (waitingForReset) return;

            playFabId = info.PlayFabId;
            IsActive = info.IsActive;
			nickNameText.text = info.Name;
			if (info.Killsign != null) {
				killsignIcon.sprite = info.Killsign;
				killsignIcon.color = info.KillsignColor;
			}

            fbProfilePictureMask.SetActive(info.FBProfilePicture != null);
            killsignIcon.gameObject.SetActive(info.FBProfilePicture == null);

            if (info.FBProfilePicture != null) {
                fbProfilePicture.sprite = info.FBProfilePicture;
            }

            btnKickOut.SetActive(info.showKickOutButton);
        }

        /// <summary>
        /// A slot counts as waiting only when it is occupied and its waiting marker is on. An empty
        /// slot is never waiting.
        /// </summary>
        public bool IsWaiting {
            get { return IsActive && statusWaiting.activeSelf; }
        }
        
        public void UpdateStatus(bool waiting) {
            statusWaiting.SetActive(waiting);
            statusReady.SetActive(!waiting);
        }

        private void OnReset() {
            waitingForReset = false;
        }

        public void OnMoreOptionsClick() {
            if (!string.IsNullOrEmpty(playFabId)) {
                PopupPlayerProfileView popupPlayerProfileView = PopupManager.Instance.GetRegisteredPopup<PopupPlayerProfileView>();
                if (popupPlayerProfileView != null) {
                    popupPlayerProfileView.Show(playFabId);
                    return;
                }
            }
        }

        /// <summary>
        /// A kick goes ahead only when the local user is the inviter and the target is not. The
        /// three sockets are checked in order, and only the first one holding this id is reset. If
        /// ResetInvitation returns false, the slot stays visible and updates stay enabled.
        /// </summary>
        public void OnKickOutButtonClick() {
            if (!string.IsNullOrEmpty(playFabId)) {
                PlayFabLogin.PlayerInvitation invitationLocal = PlayFabManager.Instance.PlayFabLogin.Invitation;

                if (invitationLocal != null && playFabId != invitationLocal.inviter && invitationLocal.inviter == PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo.PlayFabId) {
                    if (invitationLocal.socket1 != null && invitationLocal.socket1.playFabId == playFabId) {
                        if (PlayFabManager.Instance.PlayFabLogin.ResetInvitation(allSockets: false, socket1: true, socket2: false, socket3: false, onReset: OnReset)) {
                            IsActive = false;
                            waitingForReset = true;
                        }
                    }
                    else if (invitationLocal.socket2 != null && invitationLocal.socket2.playFabId == playFabId) {
                        if (PlayFabManager.Instance.PlayFabLogin.ResetInvitation(allSockets: false, socket1: false, socket2: true, socket3: false, onReset: OnReset)) {
                            IsActive = false;
                            waitingForReset = true;
                        }
                    }
                    else if (invitationLocal.socket3 != null && invitationLocal.socket3.playFabId == playFabId) {
                        if (PlayFabManager.Instance.PlayFabLogin.ResetInvitation(allSockets: false, socket1: false, socket2: false, socket3: true, onReset: OnReset)) {
                            IsActive = false;
                            waitingForReset = true;
                        }
                    }
                }
            }
        }
    }
}
