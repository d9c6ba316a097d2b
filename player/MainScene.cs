using System.Collections.Generic;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using EvmeTra.Game.Player;
using EvmeTra.UI.Common;
using EvmeTra.UI.LeaderboardsTournament;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Popups.LostConnection;
using EvmeTra.UI.Menu.Popups.PlayerName;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>Scene 2, the menu: under the orchestrator's root, the popups (hidden under their
    /// registrator until shown), the menu HUD (its screens come with their links), the first-run
    /// name popup, the loaders and the settings storage; and the back-end manager with its parts.
    /// A control that a screen shows only in one state sits under that state's object.</summary>
    public static class MainScene
    {
        public static void Build()
        {
            var root = new GameObject("MainSceneConnection");
            var popups = Inspector.Child(root, "Popups", true, typeof(PopupsRegistrator));
            // Each concrete popup view gets a hidden child named after its type. The lookups by
            // nameof in Tournament depend on this naming.
            foreach (var type in typeof(PopupView).Assembly.GetTypes().Where(t => typeof(PopupView).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var popup = Inspector.Child(popups, type.Name, false, type);
                if (type == typeof(ProtectionRegulationPopupView))
                    Inspector.Set(popup.GetComponent(type), "btnContinueEnable", StateWith(popup, "btnContinueEnable", "Continue"));
                else if (type == typeof(PopupLostConnectionView))
                    Inspector.Child(popup, "BtnReconnect", true, typeof(Button)).GetComponent<Button>().onClick.AddListener(popup.GetComponent<PopupLostConnectionView>().OnBtnReconnect);
                else if (type == typeof(PopupAlreadyLoggedInView))
                    Inspector.Child(popup, "Message", true, typeof(Text)).GetComponent<Text>().text = "This account is signed in on another device.";
            }

            // The orchestrator comes after the popups, so that its links find them.
            root.AddComponent<GameOnManager>();
            var connection = root.AddComponent<MainSceneConnection>();
            foreach (var map in BattleScene.Maps)
                connection.m_scenes.Add(new MainSceneConnection.AllScenes { m_name = map, m_SceneName = "Battle_" + map });
            // A single room time of 300.
            connection.RoomTime = new[] { 300 };
            var hud = Inspector.Child(root, "MenuHUD", false, typeof(MenuHUDController));
            connection._menuHUDController = hud.GetComponent<MenuHUDController>();
            var home = Inspector.Child(hud, "Home", true, typeof(HomeView), typeof(HomeController));
            var preview = Preview();
            // This path must follow the hierarchy Preview builds: Stage, then Anchors, then
            // CharacterMain.
            Inspector.Set(home.GetComponent<HomeView>(), "_characterMain", preview.transform.Find("Stage/Anchors/CharacterMain").gameObject);
            Tournament(popups, hud, home);
            var name = Inspector.Child(root, "PlayerNamePopup", false, typeof(PlayerNamePopupView), typeof(PlayerNamePopupController));
            Inspector.Set(name.GetComponent<PlayerNamePopupView>(), "signInButtonEnabledState", StateWith(name, "signInButtonEnabledState", "SignInButton"));
            connection._namePopupController = name.GetComponent<PlayerNamePopupController>();
            connection._playerSettingsStorage = Inspector.Child(root, "PlayerSettingsStorage", true, typeof(PlayerSettingsStorage)).GetComponent<PlayerSettingsStorage>();
            connection.LoadingPrefab = Inspector.Child(root, "Loading", false, typeof(Loading));
            connection.LoadingMatchPrefab = Inspector.Child(root, "LoadingMatch", false, typeof(LoadingMatch));
            connection.LoadingGameModeStartPrefab = Inspector.Child(root, "LoadingGameModeStart", false, typeof(LoadingGameMode));
            connection.LoadingGameModeEndPrefab = Inspector.Child(root, "LoadingGameModeEnd", false, typeof(LoadingGameMode));

            // The back-end manager is a root of its own, outside MainSceneConnection.
            var playFab = new GameObject("PlayFabManager", typeof(PlayFabManager));
            Inspector.Child(playFab, "PlayFabLogin", true, typeof(PlayFabLogin));
            Inspector.Child(playFab, "PlayFabStore", true, typeof(PlayFabStore));
            Inspector.Child(playFab, "PlayFabGameService", true, typeof(PlayFabGameService));
            // The screen builders run last, since they take the HUD, home, popups and preview
            // built above.
            ShopScreens.Build(root, hud, home);
            MenuScreens.Build(root, hud, popups, preview);
            SocialScreens.Build(root);
            EquipmentScreens.Build(hud, home, preview, popups);
            MultiplayerScreens.Build(root, hud);
        }

        /// <summary>The 3D character preview: the character and the anchors the menu screens move
        /// it to, each with its background (the anchors' stage and its holder, which the screens
        /// show and hide, sit between them and the root).</summary>
        private static GameObject Preview()
        {
            var preview = new GameObject("PreviewCharacter", typeof(PreviewCharacterPositionSwitcher), typeof(Canvas));
            var switcher = preview.GetComponent<PreviewCharacterPositionSwitcher>();
            Inspector.Set(switcher, "character", Inspector.Child(preview, "Character", true).transform);
            var positions = new List<PreviewCharacterPositionSwitcher.PreviewPostion>();
            var anchors = Inspector.Child(Inspector.Child(preview, "Stage", true), "Anchors", true);
            // The positions list follows this order.
            foreach (var anchor in new[] { "CharacterMain", "CharacterCustomization", "CharacterLoadoutMenu", "CharacterBodyArmor", "CharacterLegsArmor" })
            {
                positions.Add(new PreviewCharacterPositionSwitcher.PreviewPostion
                {
                    transform = (RectTransform)Inspector.Child(anchors, anchor, true).transform,
                    bgTransform = (RectTransform)Inspector.Child(anchors, anchor + "Background", false).transform
                });
            }
            Inspector.Set(switcher, "positions", positions);
            return preview;
        }

        /// <summary>The tournament parts: the mode popup's tournament button in its panel for
        /// players of the required level, the home page's mode buttons and tournament panel (with
        /// its prize preview), the tournament leaderboard screen with its rows, the controls
        /// popup's button, the results popup's two answers, the prize row the rewards popup
        /// copies and its count of the prize skins held.</summary>
        private static void Tournament(GameObject popups, GameObject hud, GameObject home)
        {
            // This finds the popup by the type name used at creation; it fails if that popup type
            // is absent from the assembly.
            var mode = popups.transform.Find(nameof(PopupGameModeView)).GetComponent<PopupGameModeView>();
            Inspector.Set(mode, "tournamentActive", StateWith(mode.gameObject, "tournamentActive", "TournamentButton"));
            var view = home.GetComponent<HomeView>();
            view.GameModeActiveButton = StateWith(home, "GameModeActiveButton", "GameModeBtn");
            view.GameModeInactiveButton = StateWith(home, "GameModeInactiveButton", "GameModeInactiveBtn");
            view.TournamentGO = Inspector.Child(home, "TournamentGO", false);
            foreach (var button in new[] { "TournamentLeaderboardBtn", "TournamentInfoBtn", "TournamentRewardsBtn" })
                Inspector.Child(view.TournamentGO, button, true);
            var preview = Inspector.Child(view.TournamentGO, "TournamentRewardsSwitch", true, typeof(TournamentRewardsSwitch)).GetComponent<TournamentRewardsSwitch>();
            Inspector.Set(preview, "TournamentRewardsTitle", Label(preview.gameObject, "TournamentRewardsTitle"));
            Inspector.Child(preview.gameObject, "NextReward", true, typeof(Button)).GetComponent<Button>().onClick.AddListener(preview.NextItem);

            var board = Inspector.Child(hud, "LeaderboardsTournament", false, typeof(LeaderboardsTournamentView), typeof(LeaderboardsTournamentController));
            var boardView = board.GetComponent<LeaderboardsTournamentView>();
            Inspector.Set(boardView, "leaderboardItemMe", Row(board, "Me"));
            var rows = Inspector.Child(board, "Rows", true);
            // Twenty-five rows, Row1 to Row25, all hidden until filled. Only the "Me" row starts
            // active.
            boardView.LeaderboardItems = Enumerable.Range(1, 25).Select(i => Row(rows, "Row" + i)).ToList();
            view.LeaderboardsTournamentController = board.GetComponent<LeaderboardsTournamentController>();

            var controls = popups.transform.Find(nameof(PopupTournamentControlsView)).GetComponent<PopupTournamentControlsView>();
            Inspector.Child(controls.gameObject, "GotIt", true, typeof(Button)).GetComponent<Button>().onClick.AddListener(controls.OnGotIt);
            var completed = popups.transform.Find(nameof(PopupTournamentCompletedView)).GetComponent<PopupTournamentCompletedView>();
            completed.ClaimButton = StateWith(completed.gameObject, "ClaimButton", "BtnClaim");
            completed.GotItButton = StateWith(completed.gameObject, "GotItButton", "BtnGotIt");
            var rewards = popups.transform.Find(nameof(PopupTournamentRewardsView)).gameObject;
            var prize = Inspector.Child(rewards, "PrizeRow", false, typeof(TournamentRewardItemView), typeof(TournamentRewardItemController));
            Inspector.Set(prize.GetComponent<TournamentRewardItemView>(), "_title", Label(prize, "Title"));
            Inspector.Set(prize.GetComponent<TournamentRewardItemView>(), "_description", Label(prize, "Description"));
            Inspector.Set(rewards.GetComponent<PopupTournamentRewardsView>(), "_rewardItemController", prize.GetComponent<TournamentRewardItemController>());
            var skins = Inspector.Child(rewards, "TournamentSkins", true, typeof(TournamentRewardSkinItemView)).GetComponent<TournamentRewardSkinItemView>();
            Inspector.Set(skins, "itemName", Label(skins.gameObject, "itemName").GetComponent<LocalizationTextUI>());
        }

        /// <summary>A tournament leaderboard row: each rank badge holds its number.</summary>
        private static LeaderboardTournamentItem Row(GameObject parent, string name)
        {
            var row = Inspector.Child(parent, name, name == "Me", typeof(LeaderboardTournamentItem)).GetComponent<LeaderboardTournamentItem>();
            var rank = new LeaderboardTournamentItem.RankInfo();
            // Each public field of RankInfo gets a hidden badge named "Rank" plus the field's
            // name, each holding an active "rank" text. A new field gets its badge without a
            // change here.
            foreach (var field in typeof(LeaderboardTournamentItem.RankInfo).GetFields())
            {
                var badge = Inspector.Child(row.gameObject, "Rank" + field.Name, false);
                field.SetValue(rank, new LeaderboardTournamentItem.RankInfoItem { GameObject = badge, Text = Inspector.Child(badge, "rank", true, typeof(Text)).GetComponent<Text>() });
            }
            Inspector.Set(row, "_RankInfo", rank);
            return row;
        }

        /// <summary>A text whose key the localization turns into its words.</summary>
        private static Text Label(GameObject parent, string name)
        {
            return Inspector.Child(parent, name, true, typeof(Text), typeof(LocalizationTextUI)).GetComponent<Text>();
        }

        /// <summary>A state object (hidden until the screen shows it) holding the named control.</summary>
        private static GameObject StateWith(GameObject screen, string state, string control)
        {
            // The state object is hidden and its control is active, so the control shows exactly
            // when the state does.
            var go = Inspector.Child(screen, state, false);
            Inspector.Child(go, control, true);
            return go;
        }
    }
}
