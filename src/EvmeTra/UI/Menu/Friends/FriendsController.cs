using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Friends
{
    /// <summary>
    /// The friends screen, opened from home: the player's friends, one FriendItem each, rebuilt
    /// from every friend list PlayFab loads. Opening it asks PlayFab for the list again, so the
    /// list, recent teams and search show current tags; back returns to home. Recent teams and
    /// search ask it who is a friend, and the recent-team items are kept here too, so both tabs
    /// share them. While the screen is open, the friends' online status is asked for once a
    /// second, one friend at a time in turn, as the match lobby does.
    /// </summary>
    public class FriendsController : UIController<FriendsView>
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
        private int checkOnlineItemId;

        public List<FriendItem> FriendItems { get { return friendItems; } }

        public List<FriendItem> RecentPlayerItems { get { return recentPlayerItems; } }

        protected override void OnCreate()
        {
            base.OnCreate();
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;
            subscribed = true;
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnBtnBackClickEvent += OnBackBtn;
            SwitchHint();
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.GetFriendsList(null, string.Empty, false);
            InvokeRepeating("CheckFriends", 0, 1f);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
            CancelInvoke("CheckFriends");
        }

        private void CheckFriends()
        {
            if (friendItems.Count == 0)
            {
                return;
            }
            checkOnlineItemId %= friendItems.Count;
            friendItems[checkOnlineItemId++].TryUpdateOnlineStatus();
        }

        private void OnDestroy()
        {
            if (subscribed && DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
            }
        }

        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            View.HomeController.gameObject.SetActive(true);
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
