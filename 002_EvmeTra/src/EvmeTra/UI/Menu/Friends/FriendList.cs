using System.Collections.Generic;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Friends
{
    /// <summary>
    /// The player's friends, one FriendItem each, rebuilt from every friend list PlayFab loads.
    /// It follows the loads while hidden too, because recent teams and search ask it who is a
    /// friend; the recent-team items are kept here as well, so both tabs share them.
    /// </summary>
    public class FriendList : MonoBehaviour
    {
        [SerializeField]
        private FriendItem friendItemPrefab;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private GameObject list;
        [SerializeField]
        private GameObject emptyListHint;

        private readonly List<FriendItem> friendItems = new List<FriendItem>();
        private readonly List<FriendItem> recentPlayerItems = new List<FriendItem>();
        private bool subscribed;

        public List<FriendItem> FriendItems { get { return friendItems; } }

        public List<FriendItem> RecentPlayerItems { get { return recentPlayerItems; } }

        private void Awake()
        {
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;
            subscribed = true;
        }

        private void OnEnable()
        {
            SwitchHint();
        }

        private void OnDestroy()
        {
            if (subscribed && DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
            }
        }

        private void OnFriendsListLoaded(List<PlayFabLogin.PlayFabFriendInfo> friends)
        {
            if (friends == null)
            {
                return;
            }
            // Items of players no longer in the list go; the others are refreshed in place.
            for (int i = friendItems.Count - 1; i >= 0; i--)
            {
                var item = friendItems[i];
                if (item == null || !friends.Exists(f => f.PlayFabId == item.Id))
                {
                    if (item != null)
                    {
                        Destroy(item.gameObject);
                    }
                    friendItems.RemoveAt(i);
                }
            }
            foreach (var friend in friends)
            {
                var item = friendItems.Find(x => x.Id == friend.PlayFabId);
                if (item == null)
                {
                    item = Instantiate(friendItemPrefab, scrollRect.content, false);
                    friendItems.Add(item);
                }
                item.UpdateView(friend);
            }
            SwitchHint();
        }

        private void SwitchHint()
        {
            emptyListHint.SetActive(friendItems.Count == 0);
            list.SetActive(friendItems.Count != 0);
        }
    }
}
