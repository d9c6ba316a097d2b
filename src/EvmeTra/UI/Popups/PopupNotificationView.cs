/*
 * Shows a stack of friend notifications, including match invitations, and fades it out on close.
 * Show adds one NotificationItem per friend under content and plays a sound when there are any. An
 * invitation is dropped while the match region popup is open or when an item from the same inviter
 * is already listed. With an invitation but no list, Show fetches the inviter's account and calls
 * itself again with that one friend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.Menu.MatchLobby;

namespace  EvmeTra.UI.Popups
{
    [RequireComponent(typeof(Animator))]
    public class PopupNotificationView : MonoBehaviour {

        [SerializeField]
	    private Transform content;
        [SerializeField]
        private NotificationItem notificationItemPrefab;

        private AudioSource audioSource = null;

        public int NotificationCount { get { return content.childCount; } }

        /// <summary>
        /// Set while a fade-out requested by OnClose is running; OnFadeOutEnded hides the popup
        /// only then, and Show clears it to cancel the fade.
        /// </summary>
        private bool fadeOut = false;
        private Animator animator;

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public void OnClose()
        {
            fadeOut = true;
            animator.SetTrigger("FadeOut");
        }

        /// <summary>
        /// Hides the popup only when a fade-out was requested; otherwise this callback does
        /// nothing.
        /// </summary>
        public void OnFadeOutEnded()
        {
            if (fadeOut)
            {
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                }
                fadeOut = false;
            }
        }

        public void Show(List<PlayFabLogin.PlayFabFriendInfo> list, PlayFabLogin.PlayerInvitation invitation, MatchLobbyController matchLobby)
        {
            if (content == null)
            {
                return;
            }

            if (invitation != null)
            {
                var regionPopup = PopupManager.Instance.GetRegisteredPopup<PopupMatchRegionView>();
                if (regionPopup != null && regionPopup.gameObject.activeSelf)
                {
                    return;
                }

                var notifs = content.GetComponentsInChildren<NotificationItem>();
                for (int i = 0; i < notifs.Length; i++)
                {
                    if (notifs[i].Inviter == invitation.inviter)
                    {
                        return;
                    }
                }
            }

            if (list == null && invitation != null)
            {
                if (!String.IsNullOrEmpty(invitation.inviter))
                {
                    // The repeated call reads the login's current invitation rather than the one
                    // passed here, and is skipped if the lobby is missing or has started.
                    PlayFabManager.Instance.PlayFabLogin.GetAnotherAccountInfo("", invitation.inviter, (PlayFabLogin.PlayFabFriendInfo info) => {

                        if (info != null && matchLobby != null && !matchLobby.Started)
                        {
                            Show(new List<PlayFabLogin.PlayFabFriendInfo>() { info }, PlayFabManager.Instance.PlayFabLogin.Invitation, matchLobby);
                        }

                    });
                }

                return;
            }
            else if (list == null)
            {
                return;
            }

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (fadeOut)
            {
                fadeOut = false;
                // Rebind returns the animator to its default state, so a pending fade-out does not
                // hide the new notifications.
                animator.Rebind();
            }

            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            if (audioSource != null && audioSource.clip != null && list.Count > 0)
            {
                audioSource.Play();
            }

            // Items are appended, so earlier notifications stay in the list.
            for (int i = 0; i < list.Count; i++)
            {
                NotificationItem item = Instantiate<NotificationItem>(notificationItemPrefab, content, false);
                item.UpdateView(this, list[i], invitation, matchLobby);
            }
        }

        
    }
}
