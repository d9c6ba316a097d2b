using CytaVan.Core;
using EvmeTra.UI.Menu.ChangingRegion;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>The main scene's multiplayer screens, with what their inspector sets: the friends
    /// screen (its tabs: the friends list, recent teammates, the search) and the friend row
    /// prefab with each button inside the state that shows it; the region list.</summary>
    public static class MultiplayerScreens
    {
        public static void Build(GameObject root, GameObject hud)
        {
            var row = Prefab<FriendItem>("Prefabs/UI/Friends/FriendItem", FriendRow);
            var friends = Inspector.Child(hud, "Friends", false, typeof(FriendsView), typeof(FriendsController));
            var tabs = Inspector.Child(friends, "Tabs", true, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
            var list = Inspector.Child(friends, "FriendsList", true);
            var controller = friends.GetComponent<FriendsController>();
            Inspector.Set(controller, "list", Inspector.Child(list, "list", true));
            Inspector.Set(controller, "scrollRect", Inspector.Child(list.transform.Find("list").gameObject, "scrollRect", true, typeof(ScrollRect)).GetComponent<ScrollRect>());
            Inspector.Set(controller, "emptyListHint", Inspector.Child(list, "emptyListHint", false));
            Inspector.Set(controller, "friendItemPrefab", row);
            Tab(tabs, "TabFriends", list, true);
            var recent = Inspector.Child(friends, "RecentTeams", false, typeof(RecentTeams));
            Inspector.Set(recent.GetComponent<RecentTeams>(), "friendItemPrefab", row);
            Tab(tabs, "TabRecent", recent, false);
            var search = Inspector.Child(friends, "SearchFriend", false, typeof(SearchFriend));
            Inspector.Set(search.GetComponent<SearchFriend>(), "friendItemPrefab", row);
            Tab(tabs, "TabSearch", search, false);

            Regions(root.transform.Find("Popups/PopupChangeRegionView").gameObject);
        }

        /// <summary>The region list: a row for each region, which a tap selects, and the change
        /// button.</summary>
        private static void Regions(GameObject popup)
        {
            var view = popup.GetComponent<PopupChangeRegionView>();
            Inspector.Set(view, "changeButton", Inspector.Child(popup, "ChangeButton", true, typeof(Button)).GetComponent<Button>());
            var main = Inspector.Child(popup, "main", true);
            Inspector.Set(view, "main", main);
            var content = Inspector.Child(main, "content", true);
            Inspector.Set(view, "content", content.transform);
            foreach (CloudRegionCode code in System.Enum.GetValues(typeof(CloudRegionCode)))
            {
                if (code == CloudRegionCode.none) continue;
                var item = Inspector.Child(content, "ItemRegion_" + code, true, typeof(ToggleButton), typeof(Button), typeof(ItemRegion));
                Inspector.Set(item.GetComponent<ItemRegion>(), "region", code);
                item.GetComponent<Button>().onClick.AddListener(item.GetComponent<ToggleButton>().Toggle);
            }
        }

        /// <summary>A friend row: its buttons inside the states that show them, the league name
        /// with its localized text.</summary>
        private static GameObject FriendRow()
        {
            var row = new GameObject("FriendItem", typeof(FriendItem));
            foreach (var state in new[] { "Add:AddFriendButton", "Delete:RemoveFriendButton", "Block:BlockFriendButton", "Request:AcceptFriendButton", "BlackList:UnblockFriendButton", "inMatchStatus:JoinMatchButton" })
            {
                var parts = state.Split(':');
                Inspector.Set(row.GetComponent<FriendItem>(), parts[0], StateWith(row, parts[0], parts[1], true));
            }
            Inspector.Set(row.GetComponent<FriendItem>(), "leagueName", Inspector.Child(row, "leagueName", true, typeof(Text), typeof(LocalizationTextUI)).GetComponent<Text>());
            return row;
        }

        /// <summary>The prefab at the path (an asset, as a scene's inspector names it), built once.</summary>
        private static T Prefab<T>(string path, System.Func<GameObject> build) where T : Component
        {
            Resources.RegisterPrefab(path, build);
            return Resources.Load<T>(path);
        }

        /// <summary>A tab: its toggle in the group shows its panel while on.</summary>
        private static void Tab(ToggleGroup group, string name, GameObject panel, bool on)
        {
            var toggle = Inspector.Child(group.gameObject, name, true, typeof(Toggle)).GetComponent<Toggle>();
            toggle.isOn = on;
            toggle.group = group;
            toggle.onValueChanged.AddListener(panel.SetActive);
        }

        /// <summary>A state object holding the named control.</summary>
        private static GameObject StateWith(GameObject owner, string state, string control, bool active)
        {
            var go = Inspector.Child(owner, state, active);
            Inspector.Child(go, control, true);
            return go;
        }
    }
}
