/*
 * Shows one entry in the notification popup, either a match invitation or a friend request, chosen
 * by whether UpdateView receives an invitation. UpdateView must be called first, because it stores
 * the invitation, lobby and popup that the button handlers, Update and OnNotificationTimeOut all
 * read. Each handler closes the popup when this is its last notification and then removes the
 * item. Match-invitation removals go through MainSceneConnection.ResetInvitation, which may defer
 * destruction to its callback. While a match invitation is shown, Update polls
 * PlayFabLogin.Invitation each frame and times the entry out once it no longer matches.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Menu.MatchLobby;
using EvmeTra.UI.Popups;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Friends {
  public class NotificationItem : MonoBehaviour {
    [SerializeField]
    private GameObject inMatch;
    [SerializeField]
    private GameObject inFriends;
    [Header("In Match"), SerializeField]
    private Text inMatchPlayerNickName;
    [SerializeField]
    private GameObject inMatchPlayerFBIcon;
    [SerializeField]
    private Text regionName;
    [Header("In Friends"), SerializeField]
    private Text inFriendsPlayerNickName;
    [SerializeField]
    private GameObject inFriendsPlayerFBIcon;

    // MatchLobbyController
    private MatchLobbyController matchLobby;
    private PopupNotificationView popupNotification;

    private string FriendPlayFabId = string.Empty;
    private PlayFabLogin.PlayerInvitation invitation;
    /// <summary>
    /// Null for friend-request entries, since only match invitations set invitation.
    /// </summary>
    public string Inviter => invitation != null ? invitation.inviter : null;
    /// <summary>
    /// Set once the entry has timed out, so Update stops calling OnNotificationTimeOut while
    /// destruction may still be waiting on ResetInvitation's callback.
    /// </summary>
    private bool timeOut;

    /// <summary>
    /// Closes the popup only when this is its last (or no) remaining notification, so other entries
    /// stay visible, then runs the action and destroys this entry.
    /// </summary>
    private void HandleButton(Action func) {
      if(popupNotification != null && popupNotification.NotificationCount <= 1) {
        popupNotification.OnClose();
      }
      func();
      Destroy(gameObject);
    }

    public void OnAcceptInvitationIntoTheMatchButtonClick() {
      HandleButton(() => {
        // Does nothing once the lobby has started or when no invitation is held; HandleButton
        // still destroys the entry.
        if(matchLobby != null && !matchLobby.Started && invitation != null) {
          // Clears every open popup before either accepting or showing the region prompt.
          while(PopupManager.Instance.IsShowing) {
            PopupManager.Instance.CloseCurrentPopup();
          }
          var currentRegion = PhotonHandler.BestRegionCodeInPreferences;
          bool permission = true;
          // Enum.Parse throws if the invitation's region string is not a CloudRegionCode name.
          var invitationRegion = (CloudRegionCode)Enum.Parse(typeof(CloudRegionCode), invitation.region);
          // A region mismatch hands the decision to PopupMatchRegionView instead of accepting; if
          // that popup is not registered, nothing is accepted.
          if(invitationRegion != currentRegion) {
            permission = false;
            var matchRegionView = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupMatchRegionView>();
            if(matchRegionView != null) {
              matchRegionView.Show(currentRegion, invitationRegion, matchLobby);
            }
          }
          if(permission) {
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.AcceptInvitation();
          }
        }
      });
    }
    
    public void OnRejectInvitationIntoTheMatchButtonClick() {
      if(popupNotification != null && popupNotification.NotificationCount <= 1) {
        popupNotification.OnClose();
      }
      // When ResetInvitation returns true, destruction waits for its callback; when it returns
      // false, or the root has no connection, the entry is destroyed at once.
      var connection = transform.root.GetComponent<MainSceneConnection>();
      if(connection != null) {
        if(!connection.ResetInvitation(() => {
          // Uses Unity's overloaded null check, because the callback may run after this object has
          // already been destroyed.
          if(gameObject != null && !gameObject.Equals(null)) {
            Destroy(gameObject);
          }
        }, matchLobby != null && matchLobby.gameObject.activeSelf)) {
          Destroy(gameObject);
        }
      } else {
        Destroy(gameObject);
      }
    }

    public void OnAcceptInvitationInFriendsButtonClick() {
      HandleButton(() => {
        // FriendPlayFabId stays empty for match invitations, so the friend buttons only act in
        // friend-request mode.
        if(!string.IsNullOrEmpty(FriendPlayFabId)) {
          DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.AcceptFriend(FriendPlayFabId, true);
        }
      });
    }

    public void OnRejectInvitationInFriendsButtonClick() {
      HandleButton(() => {
        if(!string.IsNullOrEmpty(FriendPlayFabId)) {
          DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.RemoveFriend(FriendPlayFabId, true);
        }
      });
    }

    public void OnNotificationTimeOut() {
      timeOut = true;

      if(popupNotification != null && popupNotification.NotificationCount <= 1) {
        popupNotification.OnClose();
      }
      // inMatch is active exactly when UpdateView received an invitation, so this selects the
      // match branch.
      if(inMatch.activeSelf) {
        var connection = transform.root.GetComponent<MainSceneConnection>();
        if(connection != null) {
          if(!connection.ResetInvitation(() => {
            if(gameObject != null && !gameObject.Equals(null)) {
              Destroy(gameObject);
            }
          }, matchLobby != null && matchLobby.gameObject.activeSelf)) {
            Destroy(gameObject);
          }
        } else {
          Destroy(gameObject);
        }
      } else {
        // A timed-out friend request triggers a friends-list reload before the entry is removed.
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.GetFriendsList(null, string.Empty, false);
        Destroy(gameObject);
      }
    }

    private void Update() {
      // Example: if the stored inviter is "A" and PlayFabLogin now holds an invitation from "B",
      // or A's invitation has all three sockets null, the entry times out.
      if(invitation != null && !timeOut) {
        PlayFabLogin.PlayerInvitation currentInvitation = null;
        if(DontDestroyMonoSingleton<PlayFabManager>.Instance != null && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin != null) {
          currentInvitation = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.Invitation;
        }
        if(currentInvitation == null || currentInvitation.inviter != invitation.inviter ||
            currentInvitation.socket1 == null && currentInvitation.socket2 == null && currentInvitation.socket3 == null) {
          OnNotificationTimeOut();
        }
      }
    }

    public void UpdateView(PopupNotificationView popup, PlayFabLogin.PlayFabFriendInfo inviter, PlayFabLogin.PlayerInvitation _invitation, MatchLobbyController _matchLobby) {
      invitation = _invitation;
      matchLobby = _matchLobby;
      popupNotification = popup;
      // Exactly one of the two layouts is shown; the region label is upper-cased, so "eu" shows as
      // "EU".
      inMatch.SetActive(invitation != null);
      inFriends.SetActive(invitation == null);
      if(invitation != null) {
        inMatchPlayerNickName.text = inviter.Name;
        inMatchPlayerFBIcon.SetActive(inviter.isFBFriend);
        regionName.text = invitation.region.ToUpper();
      } else {
        FriendPlayFabId = inviter.PlayFabId;
        inFriendsPlayerNickName.text = inviter.Name;
        inFriendsPlayerFBIcon.SetActive(inviter.isFBFriend);
      }
    }
  }
}
