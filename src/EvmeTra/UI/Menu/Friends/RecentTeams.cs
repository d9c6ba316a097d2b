/*
 * Shows the player's recent teammates, reusing the FriendItem instances kept in
 * FriendsController.RecentPlayerItems across enables instead of rebuilding them. On enable it
 * subscribes to PlayFabLogin friend events, fills entries from
 * PlayerSettings.Progress.RecentPlayers and toggles the empty-list hint. Each entry mirrors the
 * friends list: players found in FriendsController.FriendItems take their tags and avatar, while
 * others get empty tags and an add-friend button. A friend result refreshes the one matching
 * entry, and a full friends-list load refreshes all entries one frame later.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Friends {
  public class RecentTeams : MonoBehaviour {
    [SerializeField]
    private FriendItem friendItemPrefab;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private GameObject list;
    [SerializeField]
    private GameObject emptyListHint;
    [SerializeField]
    private FriendsController friendListController;

    public bool ListIsActive
      => list.activeInHierarchy;

    /// <summary>
    /// Returns without touching any items when settings or the recent list are missing; OnEnable
    /// still calls SwitchHint afterwards.
    /// </summary>
    private void FillItems() {
      var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
      if(playerSettings == null || playerSettings.Progress.RecentPlayers == null) {
        return;
      }
      var recentPlayers = playerSettings.Progress.RecentPlayers;
      foreach(var recentPlayer in recentPlayers) {
        var recent = new PlayFabLogin.PlayFabFriendInfo();
        recent.PlayFabId = recentPlayer.PlayFabId;
        recent.Name = recentPlayer.Name;
        // Items are matched by PlayFab id against both the stored recent items and the current
        // friend items.
        var recentPlayerItem = friendListController.RecentPlayerItems.Find(x => x.Id == recent.PlayFabId);
        var friendItem = friendListController.FriendItems.Find(x => x.Id == recent.PlayFabId);
        if(friendItem == null) {
          if(recentPlayerItem == null) {
            recentPlayerItem = Instantiate(friendItemPrefab, scrollRect.content, false);
            friendListController.RecentPlayerItems.Add(recentPlayerItem);
            recentPlayerItem.UpdateView(recent);
          } else {
            // An existing entry for a player who is not a friend is reset to no tags, for example
            // after that player was removed as a friend.
            recentPlayerItem.SwitchByTags(new List<string>());
          }
          recentPlayerItem.EnableAddingFriends();
        } else {
          recent.Tags = friendItem.Tags;
          recent.AvatarUrl = friendItem.AvatarUrl;
          if(recentPlayerItem == null) {
            // A missing entry for a friend is cloned from the friend's own list item, so it starts
            // with the same look.
            recentPlayerItem = Instantiate(friendItem, scrollRect.content, false);
            friendListController.RecentPlayerItems.Add(recentPlayerItem);
          }
          recentPlayerItem.UpdateViewS(recent);
        }
      }
    }

    private void OnEnable() {
      // Every handler added here is removed in OnDisable, so the two lists must stay in step.
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnRemoveFriendResult += OnShowResult;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnBlockFriendResult += OnShowResult;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptFriendResult += OnShowResult;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAddFriendResult += OnShowResult;
      FillItems();
      SwitchHint(true);
    }

    private void SwitchHint(bool resetScrollPos) {
      // The count comes from the shared RecentPlayerItems list, so entries from earlier enables
      // still count even when RecentPlayers was unavailable this time.
      var recentCount = friendListController.RecentPlayerItems.Count;
      emptyListHint.SetActive(recentCount == 0);
      list.SetActive(recentCount != 0);
      if(resetScrollPos && recentCount != 0) {
        // A value of 1.0 is the top of a vertical ScrollRect.
        scrollRect.verticalNormalizedPosition = 1.0f;
      }
    }

    private void OnDisable() {
      // Unsubscribing is skipped when IsAlive reports false, since Instance is needed to reach
      // PlayFabLogin.
      if(DontDestroyMonoSingleton<PlayFabManager>.IsAlive) {
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnRemoveFriendResult -= OnShowResult;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnBlockFriendResult -= OnShowResult;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptFriendResult -= OnShowResult;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAddFriendResult -= OnShowResult;
      }
    }

    /// <summary>
    /// The loaded list itself is ignored; OnShowResult reads FriendsController.FriendItems instead.
    /// </summary>
    private void OnFriendsListLoaded(List<PlayFabLogin.PlayFabFriendInfo> friends) {
      // Info: This is necessary, because scrollRect.content does not have time to detach childs (FriendItem instances).
      StartCoroutine(OnFriendsListLoadedC());
    }

    private IEnumerator OnFriendsListLoadedC() {
      yield return null;
      OnShowResult(null, true);
    }

    /// <summary>
    /// A null or empty id refreshes every entry; a given id refreshes only the first entry with
    /// that id and then stops. Example: after friend "A" is removed, A is no longer in FriendItems,
    /// so A's entry gets empty tags and the add button. The success flag is not read.
    /// </summary>
    private void OnShowResult(string playFabId, bool success) {
      var scrollRectItems = scrollRect.content.GetComponentsInChildren<FriendItem>();
      foreach(var item in scrollRectItems) {
        if(string.IsNullOrEmpty(playFabId)) {
          var inFriends = friendListController.FriendItems.Find(x => x.Id == item.Id);
          if(inFriends == null) {
            item.SwitchByTags(new List<string>());
            item.EnableAddingFriends();
          } else {
            item.SwitchByTags(inFriends.Tags);
          }
        } else if(item.Id == playFabId) {
          var inFriends = friendListController.FriendItems.Find(x => x.Id == playFabId);
          if(inFriends == null) {
            item.SwitchByTags(new List<string>());
            item.EnableAddingFriends();
          } else {
            item.SwitchByTags(inFriends.Tags);
          }
          break;
        }
      }
    }
  }
}
