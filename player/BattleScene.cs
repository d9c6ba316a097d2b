using System;
using System.Reflection;
using CytaVan.Core;
using EvmeTra.Game.Player;
using EvmeTra.PlayerControls;
using EvmeTra.UI.Common.Settings;
using EvmeTra.UI.Game;
using EvmeTra.UI.Game.Common;
using EvmeTra.UI.Game.Common.KillFeed;
using EvmeTra.UI.Game.GamePlayHUD;
using EvmeTra.UI.Game.Pause;
using EvmeTra.UI.Game.PopupResults;
using EvmeTra.UI.Menu.ReplayKit;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>
    /// The battle map (scene 3) and the battle objects it shares with the tutorial: the manager
    /// object that the room scripts find on one another (game manager, round clock, room menu,
    /// property reset, crosshair), the scene's render settings and the spawn points.
    /// </summary>
    public static class BattleScene
    {
        /// <summary>The map that MainSceneConnection's scene list names.</summary>
        public const string Map = "Battle_Town";

        public static void Build()
        {
            BattleAI.Link(Manager(false));
            BattleAI.Waypoints();
            SpawnPoint(Team.All, new Vector3(0f, 0f, -10f), Vector3.forward);
            SpawnPoint(Team.Delta, new Vector3(-10f, 0f, -10f), Vector3.forward);
            SpawnPoint(Team.Recon, new Vector3(10f, 0f, 10f), Vector3.back);
            SpawnPoint(Team.Players, new Vector3(0f, 0f, -10f), Vector3.forward);
            SpawnPoint(Team.Deadites, new Vector3(0f, 0f, 20f), Vector3.back);
        }

        internal static bl_GameManager Manager(bool tutor)
        {
            var manager = new GameObject("GameManager", typeof(bl_GameManager), typeof(bl_RoundTime), typeof(bl_RoomMenu), typeof(bl_SettingPropiertis), typeof(bl_Crosshair));
            var gm = manager.GetComponent<bl_GameManager>();
            gm.IsTutor = tutor;
            gm.Player_Team_1 = gm.Player_Team_2 = Resources.Load<GameObject>(BattlePrefabs.Player);
            gm.Bot_Easy_Team_1 = gm.Bot_Easy_Team_2 = Resources.Load<GameObject>(BattlePrefabs.Bot);
            gm.Bot_Deatite = Resources.Load<GameObject>(BattlePrefabs.Deadite);
            var scene = new GameObject("SceneController", typeof(SceneController)).GetComponent<SceneController>();
            scene.SceneType = SceneType.Battle;
            var birds = new GameObject("Birds", typeof(FlockRoamingArea), typeof(LandingSpotController)).GetComponent<FlockRoamingArea>();
            birds.FlockBehaviour = new[] { Resources.Load<FlockController>("Flock") };
            birds._landingSpotController = birds.GetComponent<LandingSpotController>();
            scene.ToolsBirdFlocksController = new SceneController.BirdFlocksController { BirdController = birds, BirdCountMax = 4 };
            Hud(manager.transform);
            return gm;
        }

        /// <summary>The battle's screens, with the parts their code finds on them: the pause
        /// panel (deploy countdown, settings), the results, the combat HUD (crosshair, health,
        /// armour, ammo, round clock, kill feed) and the touch controls.</summary>
        private static void Hud(Transform manager)
        {
            var canvas = new GameObject("GameUI", typeof(Canvas)).transform;
            var pause = Part<PauseView>(canvas, "Pause", typeof(PauseController), typeof(CanvasGroup));
            Set(pause, "_deployCountdownText", Label(pause, "DeployCountdown", "Deploy in {0}"));
            Set(pause, "_respawnInCountdownText", Label(pause, "RespawnCountdown", "Respawn in {0}"));
            Set(pause, "btnReplayKitRecord", Part<ReplayKitInfo>(pause, "Record", typeof(Button)));
            Set(pause, "btnReplayKitBroadcast", Part<ReplayKitInfo>(pause, "Broadcast", typeof(Button)));
            Set(pause, "deployButton", Press(pause, "Deploy", "resume").gameObject);
            Set(pause, "resumeButton", Press(pause, "Resume", "resume").gameObject);
            Set(pause, "respawnInButton", Part<Button>(pause, "RespawnIn").gameObject);
            Press(pause, "Quit", "leftroom");
            var settings = Part<SettingsView>(pause, "Settings", typeof(SettingsController));
            settings.gameObject.SetActive(false);
            Set(settings, "btnRecord", Part<ReplayKitInfo>(settings, "Record", typeof(Button)));
            Set(settings, "btnBroadcast", Part<ReplayKitInfo>(settings, "Broadcast", typeof(Button)));
            Set(pause, "_inGameSettingsController", settings.GetComponent<SettingsController>());
            Part<ResultsView>(canvas, "Results", typeof(ResultsController), typeof(Animator));

            var hud = Part<GamePlayHUDView>(canvas, "HUD", typeof(GamePlayHUDController));
            Part<CrossHairView>(hud, "CrossHair", typeof(CrossHairController));
            var medKit = Press(hud, "MedKit", "MedKit").gameObject.AddComponent<MedKitButtonController>();
            Set(medKit, "disableState", Hidden(medKit, "Disabled"));
            Slot(medKit, "MedKit");
            Set(Part<HPController>(hud, "HP"), "medKitButtonController", medKit);
            Part<ArmorController>(hud, "Armor");
            Part<AmmoController>(hud, "Ammo");
            Part<Text>(hud, "RoundTime", typeof(CountdownUpdater));
            var feed = Part<KillFeedController>(hud, "KillFeed");
            var rows = new MessageItem[3];
            for (int i = 0; i < rows.Length; i++) rows[i] = Part<MessageItem>(feed, "Line" + i, typeof(CanvasGroup));
            Set(feed, "_messageItems", rows);
            Set(hud, "_killFeedController", feed);

            var controls = new GameObject("PlayerControls").transform;
            controls.SetParent(canvas, false);
            var touch = Part<PlayerControlsController>(controls, "Controls");
            Part<LeftTouchPad>(controls, "MoveJoystick", typeof(EventTrigger));
            Part<TouchControlsKit.TCKTouchpad>(controls, "LookTouchpad", typeof(EventTrigger));
            Set(touch, "_btnFire", Press(touch, "btnFire", "Attack").gameObject);
            var melee = Press(touch, "btnMelee", "AttackMelee");
            Part<EvmeTra.UI.Menu.Equipment.PreviewIcon>(melee, "Icon", typeof(Image));
            Set(touch, "_btnMeleeAttack", melee.gameObject);
            var grenade = Press(touch, "btnGrenade", "AttackGrenade");
            Slot(grenade, "Grenade");
            Set(touch, "_btnGrenade", grenade.gameObject);
            Set(manager.GetComponent<bl_RoomMenu>(), "_playerControls", controls.gameObject);
            Set(manager.GetComponent<bl_RoomMenu>(), "_gamePlayHud", hud.GetComponent<GamePlayHUDController>());
            Set(manager.GetComponent<bl_Crosshair>(), "_crossRoot", hud.GetComponentInChildren<CrossHairController>());
        }

        /// <summary>A touch button: pressing it presses the virtual button (its event trigger's
        /// entries), a tap presses and lets go.</summary>
        internal static Button Press(Component parent, string name, string virtualButton)
        {
            var button = Part<Button>(parent, name, typeof(ButtonHandler), typeof(EventTrigger));
            var handler = button.GetComponent<ButtonHandler>();
            handler.Name = virtualButton;
            var trigger = button.GetComponent<EventTrigger>();
            var down = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            down.callback.AddListener(data => handler.SetDownState());
            var up = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            up.callback.AddListener(data => handler.SetUpState());
            trigger.triggers.Add(down);
            trigger.triggers.Add(up);
            button.onClick.AddListener(() => { handler.SetDownState(); handler.SetUpState(); });
            return button;
        }

        /// <summary>A consumable's count on its button.</summary>
        private static void Slot(Component button, string slot)
        {
            var view = Part<SlotView>(button, slot + "Count");
            Set(view, "slotName", slot);
            Set(view, "labelValue", view.gameObject.AddComponent<Text>());
        }

        private static GameObject Hidden(Component parent, string name)
        {
            var go = Part<Transform>(parent, name).gameObject;
            go.SetActive(false);
            return go;
        }

        /// <summary>A text that shows a localized key (with parameters).</summary>
        internal static Text Label(Component parent, string name, string key)
        {
            var label = Part<Text>(parent, name, typeof(LocalizationTextUI));
            label.text = key;
            return label;
        }

        internal static T Part<T>(Component parent, string name, params Type[] with) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            var part = go.GetComponent<T>() ?? go.AddComponent<T>();
            foreach (var t in with) if (go.GetComponent(t) == null) go.AddComponent(t);
            return part;
        }

        /// <summary>Sets a serialized field by name, as the scene's inspector holds it.</summary>
        internal static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static void SpawnPoint(Team team, Vector3 position, Vector3 facing)
        {
            var point = new GameObject("SpawnPoint_" + team, typeof(bl_SpawnPoint));
            point.transform.position = position;
            point.transform.rotation = Quaternion.LookRotation(facing);
            point.GetComponent<bl_SpawnPoint>().m_Team = team;
            point.GetComponent<bl_SpawnPoint>().SpawnSpace = 0f;
        }
    }
}
