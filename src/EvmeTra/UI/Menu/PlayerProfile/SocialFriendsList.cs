/*
 * Fills a scroll list with one SocialFriendItem per friend from the PlayFab login's friends
 * request, and shows up and down arrows while the list can scroll further. Enabling subscribes to
 * the loaded event and requests the list; disabling unsubscribes, stops polling and destroys the
 * items. After each load, CheckFriends runs every two seconds and starts data requests on waiting
 * items, at most one per run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Menu.PlayerProfile
{
    public class SocialFriendsList : MonoBehaviour
    {

        [SerializeField]
        Transform content;

        [SerializeField]
        SocialFriendItem friendItemPrefab;

        [SerializeField]
        GameObject upArrow;

        [SerializeField]
        GameObject downArrow;

        [SerializeField]
        ScrollRect scrollRect;

        private SocialFriendItem[] friendItems = new SocialFriendItem[0];

        /// <summary>
        /// Must match the CheckFriends method name, because InvokeRepeating, IsInvoking and
        /// CancelInvoke look it up by string.
        /// </summary>
        private string invokeMethodName = "CheckFriends";

        IEnumerator SendScrollChanged()
        {
            // Waits one frame before checking the arrows, so the check sees sizes after this
            // frame's updates.
            yield return null;
            OnScrollChanged(scrollRect);
        }

        public void OnScrollChanged(ScrollRect scroll)
        {
            if (upArrow != null && downArrow != null)
            {
                // Content less than 1 unit taller than the viewport cannot scroll, so both arrows
                // are hidden.
                if ((scroll.content.sizeDelta.y - scroll.GetComponent<RectTransform>().rect.height) < 1f)
                {
                    upArrow.SetActive(false);
                    downArrow.SetActive(false);
                }
                else
                {
                    // Normalized position 1 is the top and 0 the bottom: at 0.5 both arrows show,
                    // and at 1.0 only the down arrow shows.
                    upArrow.SetActive(scroll.verticalNormalizedPosition < 0.99f);
                    downArrow.SetActive(scroll.verticalNormalizedPosition > 0.01f);
                }
            }
        }

        private void DestroyContentChildren(Transform content)
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }

        public void Reload()
        {
            OnDisable();
            OnEnable();
        }

        void OnEnable()
        {
            scrollRect.verticalNormalizedPosition = 1f;
            StartCoroutine(SendScrollChanged());
            PlayFabManager.Instance.PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;
            PlayFabManager.Instance.PlayFabLogin.GetFriendsList(null, string.Empty, false);
        }

        void OnDisable()
        {
            if (PlayFabManager.IsAlive) PlayFabManager.Instance.PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
            if (IsInvoking(invokeMethodName)) CancelInvoke(invokeMethodName);
            DestroyContentChildren(content);
        }

        void CheckFriends()
        {
            int count = 0;
            for(int i = 0; i < friendItems.Length; i++)
            {
                SocialFriendItem item = friendItems[i];
                // count caps successful requests at one per run; if RequestData returns false, the
                // loop tries the next waiting item. For waiting items A (false), B (true) and C,
                // only B starts now and C waits for a later run.
                if (item.CurrentStatus == SocialFriendItem.Status.Waiting && count < 1)
                {
                    if (item.RequestData())
                    {
                        count++;
                    }
                }
            }
        }

        void OnFriendsListLoaded(List<PlayFabLogin.PlayFabFriendInfo> friends)
        {
            foreach (var friend in friends)
            {
                var item = Instantiate(friendItemPrefab, content, false);
                item.UpdateView(friend.PlayFabId, friend.Name);
            }
            friendItems = content.GetComponentsInChildren<SocialFriendItem>();
            if (IsInvoking(invokeMethodName)) CancelInvoke(invokeMethodName);
            // Cancelled first so that repeated loads keep a single schedule; the first check runs
            // at once, then every 2 seconds.
            InvokeRepeating(invokeMethodName, 0.0f, 2.0f);
        }
    }
}
