using System.Collections.Generic;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.Game.Player;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Popups.LostConnection;
using EvmeTra.UI.Menu.Popups.PlayerName;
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
            foreach (var type in typeof(PopupView).Assembly.GetTypes().Where(t => typeof(PopupView).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var popup = Inspector.Child(popups, type.Name, false, type);
                if (type == typeof(ProtectionRegulationPopupView))
                    Inspector.Set(popup.GetComponent(type), "btnContinueEnable", StateWith(popup, "btnContinueEnable", "Continue"));
                else if (type == typeof(PopupLostConnectionView))
                    Inspector.Child(popup, "BtnReconnect", true, typeof(Button)).GetComponent<Button>().onClick.AddListener(popup.GetComponent<PopupLostConnectionView>().OnBtnReconnect);
            }

            // The orchestrator comes after the popups, so that its links find them.
            root.AddComponent<GameOnManager>();
            var connection = root.AddComponent<MainSceneConnection>();
            connection.m_scenes.Add(new MainSceneConnection.AllScenes { m_name = "Town", m_SceneName = BattleScene.Map });
            connection.RoomTime = new[] { 300 };
            var hud = Inspector.Child(root, "MenuHUD", false, typeof(MenuHUDController));
            connection._menuHUDController = hud.GetComponent<MenuHUDController>();
            var home = Inspector.Child(hud, "Home", true, typeof(HomeView), typeof(HomeController));
            var preview = Preview();
            Inspector.Set(home.GetComponent<HomeView>(), "_characterMain", preview.transform.Find("CharacterMain").gameObject);
            Inspector.Set(home.GetComponent<HomeView>(), "_characterOnLevel", preview.transform.Find("Character").gameObject);
            var name = Inspector.Child(root, "PlayerNamePopup", false, typeof(PlayerNamePopupView), typeof(PlayerNamePopupController));
            Inspector.Set(name.GetComponent<PlayerNamePopupView>(), "signInButtonEnabledState", StateWith(name, "signInButtonEnabledState", "SignInButton"));
            connection._namePopupController = name.GetComponent<PlayerNamePopupController>();
            connection._playerSettingsStorage = Inspector.Child(root, "PlayerSettingsStorage", true, typeof(PlayerSettingsStorage)).GetComponent<PlayerSettingsStorage>();
            connection.LoadingPrefab = Inspector.Child(root, "Loading", false, typeof(Loading));
            connection.LoadingMatchPrefab = Inspector.Child(root, "LoadingMatch", false, typeof(LoadingMatch));
            connection.LoadingGameModeStartPrefab = Inspector.Child(root, "LoadingGameModeStart", false, typeof(LoadingGameMode));
            connection.LoadingGameModeEndPrefab = Inspector.Child(root, "LoadingGameModeEnd", false, typeof(LoadingGameMode));

            var playFab = new GameObject("PlayFabManager", typeof(PlayFabManager));
            Inspector.Child(playFab, "PlayFabLogin", true, typeof(PlayFabLogin));
            Inspector.Child(playFab, "PlayFabStore", true, typeof(PlayFabStore));
            Inspector.Child(playFab, "PlayFabGameService", true, typeof(PlayFabGameService));
            MultiplayerScreens.Build(root, hud);
        }

        /// <summary>The 3D character preview: the character and the anchors the menu screens move
        /// it to, each with its background.</summary>
        private static GameObject Preview()
        {
            var preview = new GameObject("PreviewCharacter", typeof(PreviewCharacterPositionSwitcher), typeof(Canvas));
            var switcher = preview.GetComponent<PreviewCharacterPositionSwitcher>();
            Inspector.Set(switcher, "character", Inspector.Child(preview, "Character", true).transform);
            var positions = new List<PreviewCharacterPositionSwitcher.PreviewPostion>();
            foreach (var anchor in new[] { "CharacterMain", "CharacterCustomization", "CharacterLoadoutMenu" })
            {
                positions.Add(new PreviewCharacterPositionSwitcher.PreviewPostion
                {
                    transform = (RectTransform)Inspector.Child(preview, anchor, true).transform,
                    bgTransform = (RectTransform)Inspector.Child(preview, anchor + "Background", false).transform
                });
            }
            Inspector.Set(switcher, "positions", positions);
            return preview;
        }

        /// <summary>A state object (hidden until the screen shows it) holding the named control.</summary>
        private static GameObject StateWith(GameObject screen, string state, string control)
        {
            var go = Inspector.Child(screen, state, false);
            Inspector.Child(go, control, true);
            return go;
        }
    }
}
