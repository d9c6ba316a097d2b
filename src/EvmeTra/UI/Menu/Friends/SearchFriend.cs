/*
 * Looks up another player by the text typed into inputField and shows at most one result as a
 * FriendItem under content. OnTextPressed, OnTextChanging and OnTextChanged are input callbacks.
 * The first saves and clears the text; the last either restores it on cancel or sends the trimmed
 * text to PlayFabLogin.GetAnotherAccountInfo. The answer arrives in OnAnotherUserInfoLoaded, which
 * stores foundInfo and rebuilds the result, and later friend events refresh that item only when
 * they concern foundInfo. Hints and list are reset on enable, and result items are destroyed on
 * disable.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Menu.PlayerProfile;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Friends {
  public class SearchFriend : MonoBehaviour {
    [SerializeField]
    private InputField inputField;
    [Header("Hints"), SerializeField]
    private GameObject defaultHint;
    [SerializeField]
    private GameObject rejectHint;
    [Space(10), SerializeField]
    private Transform content;
    [SerializeField]
    private FriendItem friendItemPrefab;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private GameObject list;
    [SerializeField]
    private FriendsController friendListController;
    /// <summary>
    /// Public and NonSerialized, so it is set from code rather than from the Inspector.
    /// </summary>
    [NonSerialized]
    public SocialFriendsList socialFriendsList;

    /// <summary>
    /// Text saved by OnTextPressed, so a cancelled edit can restore it.
    /// </summary>
    private string originalText = string.Empty;
    /// <summary>
    /// The last search result, or null when the lookup found nothing; it is the only player the
    /// event handlers update.
    /// </summary>
    private PlayFabLogin.PlayFabFriendInfo foundInfo;

    private void OnEnable() {
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded += OnFriendsListLoaded;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnRemoveFriendResult += OnShowResult;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnBlockFriendResult += OnShowResult;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptFriendResult += OnShowResult;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAddFriendResult += OnShowResult;
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAnotherUserInfoLoaded += OnAnotherUserInfoLoaded;
      defaultHint.SetActive(true);
      rejectHint.SetActive(false);
      list.SetActive(false);
      inputField.text = string.Empty;
      scrollRect.verticalNormalizedPosition = 1.0f;
    }

    private void OnDisable() {
      if(DontDestroyMonoSingleton<PlayFabManager>.IsAlive) {
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnFriendsListLoaded -= OnFriendsListLoaded;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnRemoveFriendResult -= OnShowResult;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnBlockFriendResult -= OnShowResult;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAcceptFriendResult -= OnShowResult;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAddFriendResult -= OnShowResult;
        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.OnAnotherUserInfoLoaded -= OnAnotherUserInfoLoaded;
      }
      DestroyContentChildren(content);
    }

    private void OnFriendsListLoaded(List<PlayFabLogin.PlayFabFriendInfo> friends) {
      // Reacts only when the searched player appears in the loaded list; a player missing from the
      // list is not refreshed here.
      if(friends != null && foundInfo != null) {
        var found = friends.Find(x => x.PlayFabId == foundInfo.PlayFabId);
        if(found != null) {
          OnShowResult(found.PlayFabId, true);
        }
      }
    }

    private void OnShowResult(string playFabId, bool success) {
      // Example: with foundInfo for "A", a remove result for "A" finds A's item, and since A is
      // gone from FriendItems, the handler clears the tags and shows the add button; results for
      // other ids are ignored.
      if(foundInfo != null && foundInfo.PlayFabId == playFabId) {
        var friendItems = content.GetComponentsInChildren<FriendItem>();
        foreach(var item in friendItems) {
          if(item.Id == playFabId) {
            var friendItem = friendListController.FriendItems.Find(x => x.Id == playFabId);
            if(friendItem == null) {
              foundInfo.Tags = new List<string>();
              item.SwitchByTags(foundInfo.Tags);
              item.EnableAddingFriends();
            } else {
              foundInfo.Tags = friendItem.Tags;
              item.SwitchByTags(foundInfo.Tags);
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so iterating children while destroying them
    /// works, and childCount still includes them until then.
    /// </summary>
    private void DestroyContentChildren(Transform content) {
      foreach(Transform child in content) {
        Destroy(child.gameObject);
      }
    }

    private void OnAnotherUserInfoLoaded(PlayFabLogin.PlayFabFriendInfo info) {
      foundInfo = info;
      // A null result shows the reject hint and hides the list.
      rejectHint.SetActive(foundInfo == null);
      defaultHint.SetActive(false);
      list.SetActive(foundInfo != null);
      DestroyContentChildren(content);
      if(foundInfo != null) {
        var item = friendListController.FriendItems.Find(x => x.Id == info.PlayFabId);
        if(item == null) {
          // Info: GetAnotherAccountInfo.
          item = Instantiate(friendItemPrefab, content, false);
          item.UpdateView(foundInfo);
          item.EnableAddingFriends();
        } else {
          // Info: GetFriendsList.
          foundInfo.Tags = item.Tags;
          // Cloning leaves the original item in the friends list; the copy then takes the found
          // info with the friend's tags.
          item = Instantiate(item, content, false);          
          item.UpdateViewS(foundInfo);
        }
        item.TryUpdateOnlineStatus();
      }
    }

    public void OnTextPressed() {
      originalText = inputField.text;
      inputField.text = string.Empty;
    }

    public void OnTextChanging() {
      rejectHint.SetActive(false);
      // While the user types, the reject hint is hidden and the default hint shows only when no
      // result item exists.
      defaultHint.SetActive(content.childCount == 0);
      list.SetActive(content.childCount > 0);
    }

    public void OnTextChanged() {
      // On cancel, the text saved in OnTextPressed is put back and no search is sent.
      if(inputField.wasCanceled) {
        inputField.text = originalText;
        return;
      }
      // Leading and trailing spaces are trimmed, so " abc " searches for "abc".
      var txt = inputField.text.Trim();
      Debug.Log("inputField.text = " + txt);
      DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.GetAnotherAccountInfo(txt, string.Empty, null);
    }
  }
}
