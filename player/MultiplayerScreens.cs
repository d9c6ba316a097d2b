using System.Linq;
using CytaVan.Core;
using EvmeTra.Settings;
using EvmeTra.UI.Common;
using EvmeTra.UI.Common.Settings;
using EvmeTra.UI.Game.GamePlayHUD;
using EvmeTra.UI.Game.Pause;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.ChangingRegion;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.MatchLobby;
using EvmeTra.UI.Menu.OwnGame;
using EvmeTra.UI.Popups;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using FriendRow = EvmeTra.UI.Menu.Friends.FriendItem;
using LobbyRow = EvmeTra.UI.Menu.MatchLobby.FriendItem;

namespace PlayerHost
{
    /// <summary>The main scene's multiplayer screens, with what their inspector sets: the battle
    /// buttons of the home's career and tournament panels, the own-game screen (map list, mode
    /// pages), the match lobby (squad, friends and recent tabs), the friends screen (friends,
    /// recent teammates and search tabs), the invitation toasts, the region list, and the prefabs
    /// of their rows, each button inside the state that shows it; the battle map's voice chat
    /// switches and microphone test.</summary>
    public static class MultiplayerScreens
    {
        public static void Build(GameObject root, GameObject hud)
        {
            var connection = root.GetComponent<MainSceneConnection>();
            var home = hud.transform.Find("Home").GetComponent<HomeView>();
            home.CareerGO = connection.careerGO = BattleNow(home.CareerGO ?? Inspector.Child(home.gameObject, "CareerGO", true), connection);
            home.TournamentGO = connection.tournamentGO = BattleNow(home.TournamentGO ?? Inspector.Child(home.gameObject, "TournamentGO", true), connection);

            OwnGame(hud);
            Lobby(hud);
            Friends(hud);
            var toasts = Inspector.Child(root, "PopupNotification", false, typeof(PopupNotificationView));
            Inspector.Set(toasts.GetComponent<PopupNotificationView>(), "notificationItemPrefab", Prefab<NotificationItem>("Prefabs/UI/Friends/NotificationItem", () =>
            {
                var item = new GameObject("NotificationItem", typeof(NotificationItem));
                States(item, "inMatch:AcceptInvitationIntoTheMatchButton,RejectInvitationIntoTheMatchButton", "inFriends:AcceptInvitationInFriendsButton,RejectInvitationInFriendsButton");
                return item;
            }));
            connection.popupNotification = toasts.GetComponent<PopupNotificationView>();
            Regions(root.transform.Find("Popups/PopupChangeRegionView").gameObject);
        }

        /// <summary>The battle map's voice parts: the HUD's voice chat switches (everyone, the
        /// player's own microphone), and the in-game settings' microphone test with the pause
        /// panel's button that opens the settings.</summary>
        public static void Voice()
        {
            var hud = Engine.FindAll<GamePlayHUDView>().First().gameObject;
            var voice = Inspector.Child(hud, "VoiceChat", true, typeof(VoiceChatSettings)).GetComponent<VoiceChatSettings>();
            Inspector.Set(voice, "btnVoiceChat_All", Switch(voice.gameObject, "BtnVoiceChatAll"));
            Inspector.Set(voice, "btnVoiceChat_You", Switch(voice.gameObject, "BtnVoiceChatYou"));
            var settings = Engine.FindAll<SettingsView>().First();
            BattleScene.Press(Engine.FindAll<PauseView>().First(), "BtnSettings", "Settings");
            var test = Switch(settings.gameObject, "MicTest");
            test.gameObject.AddComponent<AudioSource>().loop = true;
            Inspector.Set(test.gameObject.AddComponent<MicrophonePlayback>(), "toggleButton", test);
        }

        /// <summary>An on/off switch: a toggle button of its own (not in a group) that a tap
        /// turns over.</summary>
        private static ToggleButton Switch(GameObject parent, string name)
        {
            var toggle = Inspector.Child(parent, name, true, typeof(ToggleButton), typeof(Button)).GetComponent<ToggleButton>();
            Inspector.Set(toggle, "allowSwitchOff", true);
            Inspector.Set(toggle, "parentAsToggleGroup", false);
            return toggle;
        }

        /// <summary>A home panel (the one a builder made, or a new one) with its battle button,
        /// which starts a quick match; the connection shows the same panels.</summary>
        private static GameObject BattleNow(GameObject panel, MainSceneConnection connection)
        {
            Inspector.Child(panel, "BtnBattleNow", true, typeof(Button)).GetComponent<Button>().onClick.AddListener(connection.BattleNow);
            return panel;
        }

        /// <summary>The own-game screen: the maps in a scroll list (a tap makes one ready), a page
        /// dot per mode, the mode pages with their animator, and the start button with its label.</summary>
        private static void OwnGame(GameObject hud)
        {
            var screen = Inspector.Child(hud, "OwnGame", false, typeof(OwnGameView), typeof(OwnGameController));
            var view = screen.GetComponent<OwnGameView>();
            var controller = screen.GetComponent<OwnGameController>();
            var scroll = Inspector.Child(screen, "Maps", true, typeof(ScrollRect)).GetComponent<ScrollRect>();
            scroll.content = (RectTransform)Inspector.Child(scroll.gameObject, "Content", true, typeof(HorizontalLayoutGroup)).transform;
            Inspector.Set(view, "scrollRect", scroll);
            Inspector.Set(controller, "Content", scroll.content);
            Inspector.Set(controller, "MapItemPrefab", Prefab<MapItem>("Prefabs/UI/OwnGame/MapItem", () => new GameObject("MapItem", typeof(ToggleButton), typeof(Button), typeof(MapItem))));
            Inspector.Set(controller, "paginatorParent", (RectTransform)Inspector.Child(screen, "Paginator", true, typeof(ToggleGroup)).transform);
            Inspector.Set(controller, "paginatorButton", Prefab<RectTransform>("Prefabs/UI/OwnGame/PaginatorButton", () =>
            {
                var dot = new GameObject("PaginatorButton", typeof(Toggle));
                Inspector.Child(dot, "Active", false, typeof(Animator));
                return dot;
            }));
            Inspector.Set(view, "gameMode", Inspector.Child(screen, "GameMode", true, typeof(OwnGameGameMode)).GetComponent<OwnGameGameMode>());
            foreach (var nav in new[] { "btnPrevios:BtnPrevios", "btnNext:BtnNext" })
            {
                var parts = nav.Split(':');
                var button = Inspector.Child(screen, parts[1] + "Nav", true, typeof(NavButton));
                Inspector.Set(button.GetComponent<NavButton>(), "enabledState", StateWith(button, parts[1] + "On", parts[1], true));
                Inspector.Set(view, parts[0], button.GetComponent<NavButton>());
            }
            var start = Inspector.Child(screen, "BtnStart", true, typeof(Button));
            Inspector.Set(view, "btnStart", start);
            Inspector.Set(view, "lobbyButtonLocTextUI", Inspector.Child(start, "Label", true, typeof(Text), typeof(LocalizationTextUI)).GetComponent<LocalizationTextUI>());
            Inspector.Set(view, "btnUnlock", Inspector.Child(screen, "BtnUnlock", true, typeof(Button)));
            Inspector.Set(view, "RequiredText", Inspector.Child(screen, "RequiredText", true, typeof(Text), typeof(LocalizationTextUI)).GetComponent<Text>());
        }

        /// <summary>The match lobby: the squad (the inviter and three sockets, each with its
        /// kick-out button), the sidebar with the friends and recent-players tabs that invite, the
        /// start and waiting buttons.</summary>
        private static void Lobby(GameObject hud)
        {
            var screen = Inspector.Child(hud, "MatchLobby", false, typeof(MatchLobbyView), typeof(MatchLobbyController));
            var view = screen.GetComponent<MatchLobbyView>();
            var controller = screen.GetComponent<MatchLobbyController>();
            var squad = Inspector.Child(screen, "Squad", true);
            foreach (var member in new[] { "inviterItem:Inviter", "socket1Item:Socket1", "socket2Item:Socket2", "socket3Item:Socket3" })
            {
                var parts = member.Split(':');
                var item = Inspector.Child(squad, parts[1], true, typeof(SquadMemberItem));
                var slot = item.GetComponent<SquadMemberItem>();
                // The member's name, profile and kick-out buttons show in the slot's active state.
                var active = StateWith(item, "activeState", "MoreOptions", true);
                Inspector.Set(slot, "activeState", active);
                Inspector.Set(slot, "nickNameText", Inspector.Child(active, "nickNameText", true, typeof(Text)).GetComponent<Text>());
                Inspector.Set(slot, "btnKickOut", StateWith(active, "btnKickOut", "KickOutButton", true));
                Inspector.Set(controller, parts[0], slot);
            }
            var sidebar = Inspector.Child(screen, "Sidebar", true, typeof(LayoutElement));
            Inspector.Set(controller, "sidebar", sidebar);
            var tabs = Inspector.Child(sidebar, "Tabs", true, typeof(TabsController)).GetComponent<TabsController>();
            foreach (var tab in new[] { "Friends:friends", "Recent:recent" })
            {
                var parts = tab.Split(':');
                var panel = Inspector.Child(tabs.gameObject, parts[0], false);
                var list = Inspector.Child(panel, parts[1] + "List", true);
                Inspector.Set(controller, parts[1] + "List", list);
                Inspector.Set(controller, parts[1] + "ScrollRect", Inspector.Child(list, "ScrollRect", true, typeof(ScrollRect)).GetComponent<ScrollRect>());
                Inspector.Set(controller, parts[1] + "EmptyListHint", Inspector.Child(panel, "EmptyListHint", false));
                Inspector.Child(sidebar, "Btn" + parts[0] + "Tab", true, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => tabs.ToggleTab(panel.transform));
            }
            Inspector.Set(controller, "tabsController", tabs);
            Inspector.Set(controller, "friendItemPrefab", Prefab<LobbyRow>("Prefabs/UI/MatchLobby/FriendItem", () =>
            {
                var item = new GameObject("FriendItem", typeof(LobbyRow));
                States(item, "btnInvite:InviteFriendButton");
                return item;
            }));
            view.btnStart = Inspector.Child(screen, "BtnStart", true, typeof(Button));
            view.btnWaiting = Inspector.Child(screen, "BtnWaiting", false);
        }

        /// <summary>The friends screen: its tabs (the friends list, recent teammates, the search),
        /// each showing rows of the friend row prefab.</summary>
        private static void Friends(GameObject hud)
        {
            var row = Prefab<FriendRow>("Prefabs/UI/Friends/FriendItem", () =>
            {
                var item = new GameObject("FriendItem", typeof(FriendRow));
                States(item, "Add:AddFriendButton", "Delete:RemoveFriendButton", "Block:BlockFriendButton", "Request:AcceptFriendButton", "BlackList:UnblockFriendButton", "inMatchStatus:JoinMatchButton");
                Inspector.Set(item.GetComponent<FriendRow>(), "leagueName", Inspector.Child(item, "leagueName", true, typeof(Text), typeof(LocalizationTextUI)).GetComponent<Text>());
                return item;
            });
            var friends = Inspector.Child(hud, "Friends", false, typeof(FriendsView), typeof(FriendsController));
            var tabs = Inspector.Child(friends, "Tabs", true, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
            var panel = Inspector.Child(friends, "FriendsList", true);
            var list = Inspector.Child(panel, "list", true);
            var controller = friends.GetComponent<FriendsController>();
            Inspector.Set(controller, "list", list);
            Inspector.Set(controller, "scrollRect", Inspector.Child(list, "scrollRect", true, typeof(ScrollRect)).GetComponent<ScrollRect>());
            Inspector.Set(controller, "emptyListHint", Inspector.Child(panel, "emptyListHint", false));
            Inspector.Set(controller, "friendItemPrefab", row);
            Tab(tabs, "TabFriends", panel, true);
            var recent = Inspector.Child(friends, "RecentTeams", false, typeof(RecentTeams));
            Inspector.Set(recent.GetComponent<RecentTeams>(), "friendItemPrefab", row);
            Tab(tabs, "TabRecent", recent, false);
            var search = Inspector.Child(friends, "SearchFriend", false, typeof(SearchFriend));
            Inspector.Set(search.GetComponent<SearchFriend>(), "friendItemPrefab", row);
            Tab(tabs, "TabSearch", search, false);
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
            }
        }

        /// <summary>A tab: its toggle in the group shows its panel while on.</summary>
        private static void Tab(ToggleGroup group, string name, GameObject panel, bool on)
        {
            var toggle = Inspector.Child(group.gameObject, name, true, typeof(Toggle)).GetComponent<Toggle>();
            toggle.isOn = on;
            toggle.group = group;
            toggle.onValueChanged.AddListener(panel.SetActive);
        }

        /// <summary>The row's states ("field:Control,Control"), each set on the row's script and
        /// holding its controls.</summary>
        private static void States(GameObject row, params string[] states)
        {
            var script = row.GetComponents<MonoBehaviour>()[0];
            foreach (var state in states)
            {
                var parts = state.Split(':');
                var go = Inspector.Child(row, parts[0], true);
                foreach (var control in parts[1].Split(',')) Inspector.Child(go, control, true, typeof(Button));
                Inspector.Set(script, parts[0], go);
            }
        }

        /// <summary>A state object holding the named control.</summary>
        private static GameObject StateWith(GameObject owner, string state, string control, bool active)
        {
            var go = Inspector.Child(owner, state, active);
            Inspector.Child(go, control, true, typeof(Button));
            return go;
        }

        /// <summary>The prefab at the path (an asset, as a scene's inspector names it), built once.</summary>
        private static T Prefab<T>(string path, System.Func<GameObject> build) where T : Component
        {
            Resources.RegisterPrefab(path, build);
            return Resources.Load<T>(path);
        }
    }
}
