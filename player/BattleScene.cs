/*
 * Builds a battle map's scene entirely in code. Build first calls Manager, which creates the game
 * manager object, the scene controller, the bird flock and every HUD screen. Build then adds the
 * AI links, the waypoints, the spawn points, the minimap and the map's surroundings on top of
 * that. Hud fills each screen through the helpers Part, Label, Hidden and Press, which create
 * named child objects and store them in fields by name, either with Inspector.Set or with
 * reflection. ClipEvent and ClickCalls call a named method through SendMessage, either when an
 * object shows or after a trigger, or on a button click.
 */
using System;
using CytaVan.Core;
using EvmeTra.Game;
using EvmeTra.Game.Player;
using EvmeTra.PlayerControls;
using EvmeTra.UI.Common.Settings;
using EvmeTra.UI.Game;
using EvmeTra.UI.Game.Common;
using EvmeTra.UI.Game.Common.KillFeed;
using EvmeTra.UI.Game.GamePlayHUD;
using EvmeTra.UI.Game.Pause;
using EvmeTra.UI.Game.PopupResults;
using EvmeTra.UI.Menu.Leagues;
using EvmeTra.UI.Menu.ReplayKit;
using EvmeTra.UI.Options;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>
    /// The battle maps (scenes 3 to 6, built alike) and the battle objects they share with the
    /// tutorial: the manager object that the room scripts find on one another (game manager, round
    /// clock, room menu, property reset, crosshair), the scene's render settings and the spawn points.
    /// </summary>
    public static class BattleScene
    {
        /// <summary>The maps of MainSceneConnection's scene list, by number from 1 (the survival
        /// board asks for the fourth), each the scene "Battle_" and its name.</summary>
        public static readonly string[] Maps = { "Town", "Port", "Farm", "Woods" };

        /// <summary>The first map.</summary>
        public const string Map = "Battle_Town";

        public static void Build()
        {
            // Manager has to run first. It creates the SceneController that Environment later
            // finds with FindObjectOfType, and without that object Environment would dereference
            // null.
            var gm = Manager(false);
            gm.DeaditeSpawnManager = gm.gameObject.AddComponent<DeaditeSpawnManager>();
            // Link runs after Manager. It overwrites the bot links Manager set from BattlePrefabs
            // with the Prefabs/AI/Bot_Easy_Team_* and Bot_Deatite prefabs, and it adds the
            // behaviour-tree prefabs. Calling them the other way round would leave Manager's bots
            // in place.
            BattleAI.Link(gm);
            BattleAI.Waypoints();
            // Four shared spawn points lie 60 units apart along x (at 0, 60, 120 and 180), all at
            // z = -10 and all facing +z.
            for (int i = 0; i < 4; i++) SpawnPoint(Team.All, new Vector3(i * 60f, 0f, -10f), Vector3.forward);
            // The team spawn points face each other: Delta and Players stand at z = -15 looking
            // toward +z, and Recon and Deadites stand at z = 15 looking toward -z.
            SpawnPoint(Team.Delta, new Vector3(0f, 0f, -15f), Vector3.forward);
            SpawnPoint(Team.Recon, new Vector3(0f, 0f, 15f), Vector3.back);
            SpawnPoint(Team.Players, new Vector3(0f, 0f, -15f), Vector3.forward);
            SpawnPoint(Team.Deadites, new Vector3(0f, 0f, 15f), Vector3.back);
            new GameObject("MiniMapScene", typeof(MiniMapScene)).GetComponent<MiniMapScene>().MiniMapPrefab = Resources.Load<GameObject>(BattlePrefabs.MiniMap);
            Environment(UnityEngine.Object.FindObjectOfType<SceneController>());
            // The free debug cameras, switched off until a developer switches one on.
            foreach (var debug in new[] { typeof(FreeTestCameraController), typeof(bl_SpectatorCamera) })
                new GameObject(debug.Name, typeof(Camera), debug).SetActive(false);
        }

        /// <summary>The map's surroundings: a house (battle maps cast no shadows on it) and a
        /// barricade used only in survival, the weather with its rain, sky and sun, music,
        /// ambience and random sounds, a barrel that breaks, a picture frame and a waving flag.</summary>
        private static void Environment(SceneController scene)
        {
            new GameObject("House", typeof(MeshRenderer), typeof(BuildingsController)).transform.position = new Vector3(20f, 0f, 0f);
            // The barricade is listed only in GameMode_ED, the object list the scene controller
            // holds for that mode.
            scene.ToolsSceneGameObjectsController = new SceneController.SceneGameObjectController { GameMode_ED = new[] { new GameObject("SurvivalBarricade", typeof(MeshRenderer)) } };

            var weather = new GameObject("Weather", typeof(WeatherController)).GetComponent<WeatherController>();
            weather.RainPrefab = Resources.Load<GameObject>(BattlePrefabs.Rain);
            weather.Sky = new GameObject("Sky", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            weather.DirectionLight = new GameObject("Sun", typeof(Light)).GetComponent<Light>();
            weather.DirectionLight.type = LightType.Directional;
            // A straight line from (0,0) to (1,1), so evaluating the curve returns its input; for
            // example, 0.5 gives 0.5.
            weather.CountParticleControlLine = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            weather.targetColorFog = Color.gray;
            weather.targetDensityFog = 0.04f;
            weather.targetColorSun = new Color(0.6f, 0.6f, 0.7f);
            weather.targetIntensitySun = 0.5f;

            // The music source loops the battle clip. Its MusicController is given that source,
            // and, under GameMode_ED, the survival clip, both set by field name.
            var music = new GameObject("Music", typeof(AudioSource), typeof(MusicController)).GetComponent<AudioSource>();
            music.clip = Resources.Load<AudioClip>("Sounds/Music/battle");
            music.loop = true;
            Inspector.Set(music.GetComponent<MusicController>(), "audioSource", music);
            Inspector.Set(music.GetComponent<MusicController>(), "GameMode_ED", Resources.Load<AudioClip>("Sounds/Music/survival"));
            var ambience = new GameObject("Ambience", typeof(AmbienceController)).GetComponent<AmbienceController>();
            // Members of an object initializer are evaluated in the order written, so Part creates
            // the Speaker child before transform.Find looks it up for ambienceDistanceRoot.
            // Writing the two in the other order would leave the root null.
            ambience._ambienceDistance = new AmbienceController.AmbienceDistance { weitTime = 4f, audioSource = Part<AudioSource>(ambience, "Speaker"), ambienceDistanceRoot = ambience.transform.Find("Speaker") };
            ambience._ambienceDistance.ambienceClip = new[] { new AmbienceController.AudioClipItem { audioClip = Resources.Load<AudioClip>("Sounds/Ambience/wind") }, new AmbienceController.AudioClipItem { audioClip = Resources.Load<AudioClip>("Sounds/Ambience/crows") } };
            var sounds = new GameObject("RandomSounds", typeof(AudioSource), typeof(RandomSoundFxController)).GetComponent<RandomSoundFxController>();
            sounds.audioSource = sounds.GetComponent<AudioSource>();
            sounds.weitTime = 3f;
            sounds.ambienceClip = new[] { new RandomSoundFxController.AudioClipItem { audioClip = Resources.Load<AudioClip>("Sounds/Fx/dog") } };

            // The barrel has 60 health and is given the debris prefab as its DestroyPrefab.
            var barrel = new GameObject("Barrel", typeof(CapsuleCollider), typeof(DestructibleProps)).GetComponent<DestructibleProps>();
            barrel.transform.position = new Vector3(0f, 0f, -5f);
            barrel.GetComponent<CapsuleCollider>().center = Vector3.up;
            barrel.health = 60f;
            barrel.DestroyPrefab = Resources.Load<GameObject>(BattlePrefabs.Debris);

            // The two zones sit 6 units to either side of the Players spawn point at (0, 0, -15).
            Zone<DeathTrigger>("DeathZone", new Vector3(6f, 0f, -15f));
            Zone<DragMovements>("Quicksand", new Vector3(-6f, 0f, -15f));

            var frame = new GameObject("PictureFrame", typeof(PictureFrameSetup)).GetComponent<PictureFrameSetup>();
            // Each picture is a child object with a MeshRenderer, and the frame holds the three of
            // them as GameObjects.
            frame.Pictures = new[] { Part<MeshRenderer>(frame, "Landscape").gameObject, Part<MeshRenderer>(frame, "Portrait").gameObject, Part<MeshRenderer>(frame, "Map").gameObject };
            new GameObject("Flag", typeof(MeshRenderer), typeof(ScrollingUVs_Layers));
        }

        /// <summary>A trigger zone (2 m across) on the ground.</summary>
        private static void Zone<T>(string name, Vector3 position) where T : Component
        {
            // The box is 2 units on each side and centred one unit up, so it spans y = 0 to 2
            // above the given ground position. As a trigger it reports overlaps without blocking
            // movement.
            var zone = new GameObject(name, typeof(BoxCollider), typeof(T));
            zone.transform.position = position;
            zone.GetComponent<BoxCollider>().isTrigger = true;
            zone.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
            zone.GetComponent<BoxCollider>().center = Vector3.up;
        }

        /// <summary>
        /// The tutor flag goes straight to IsTutor, and the method is internal, so it can also be
        /// called outside Build.
        /// </summary>
        internal static bl_GameManager Manager(bool tutor)
        {
            var manager = new GameObject("GameManager", typeof(bl_GameManager), typeof(bl_RoundTime), typeof(bl_RoomMenu), typeof(bl_SettingPropiertis), typeof(bl_Crosshair));
            var gm = manager.GetComponent<bl_GameManager>();
            gm.IsTutor = tutor;
            // Both team player links point at the single Player prefab, and both easy-bot links
            // point at the single Bot prefab.
            gm.Player_Team_1 = gm.Player_Team_2 = Resources.Load<GameObject>(BattlePrefabs.Player);
            gm.Bot_Easy_Team_1 = gm.Bot_Easy_Team_2 = Resources.Load<GameObject>(BattlePrefabs.Bot);
            gm.Bot_Deatite = Resources.Load<GameObject>(BattlePrefabs.Deadite);
            var scene = new GameObject("SceneController", typeof(SceneController)).GetComponent<SceneController>();
            scene.SceneType = SceneType.Battle;
            var birds = new GameObject("Birds", typeof(FlockRoamingArea), typeof(LandingSpotController)).GetComponent<FlockRoamingArea>();
            // The flock prefab is the one registered under the path Flock, and the scene
            // controller caps the number of birds at 4.
            birds.FlockBehaviour = new[] { Resources.Load<FlockController>("Flock") };
            birds._landingSpotController = birds.GetComponent<LandingSpotController>();
            scene.ToolsBirdFlocksController = new SceneController.BirdFlocksController { BirdController = birds, BirdCountMax = 4 };
            // Hud only reads components from the manager. The GameUI canvas it creates is a root
            // object, not a child of the manager.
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
            // Label writes the key itself as the text; each of these countdown keys has one {0}
            // parameter.
            Inspector.Set(pause, "_deployCountdownText", Label(pause, "DeployCountdown", "Deploy in {0}"));
            Inspector.Set(pause, "_respawnInCountdownText", Label(pause, "RespawnCountdown", "Respawn in {0}"));
            Inspector.Set(pause, "btnReplayKitRecord", Part<ReplayKitInfo>(pause, "Record", typeof(Button)));
            Inspector.Set(pause, "btnReplayKitBroadcast", Part<ReplayKitInfo>(pause, "Broadcast", typeof(Button)));
            // Deploy and Resume both press the same virtual button, resume. Quit presses leftroom
            // and is not stored in any field.
            Inspector.Set(pause, "deployButton", Press(pause, "Deploy", "resume").gameObject);
            Inspector.Set(pause, "resumeButton", Press(pause, "Resume", "resume").gameObject);
            Inspector.Set(pause, "respawnInButton", Part<Button>(pause, "RespawnIn").gameObject);
            Press(pause, "Quit", "leftroom");
            var loadout = Part<EvmeTra.UI.Game.Pause.Loadouts.EquipmentLoadoutView>(pause, "Loadout");
            // The universes wake ahead of the loadout, so their items know their loadouts when
            // the loadout's first view (a frame on, as theirs) asks for its universe's name.
            var universes = EquipmentScreens.Universes(loadout.gameObject, typeof(EvmeTra.UI.Game.Pause.Loadouts.EquipmentUniverseView), typeof(EvmeTra.UI.Game.Pause.Loadouts.EquipmentUniverseController), "multiUniverses");
            // The loadout controller is added here, on the loadout object. That same component is
            // later fetched with GetComponent for the pause view and for the preview link.
            Inspector.Set(universes.GetComponent<EvmeTra.UI.Game.Pause.Loadouts.EquipmentUniverseView>(), "_loadOutController", loadout.gameObject.AddComponent<EvmeTra.UI.Game.Pause.Loadouts.EquipmentLoadoutController>());
            Inspector.Set(pause, "equipmentLoadoutController", loadout.GetComponent<EvmeTra.UI.Game.Pause.Loadouts.EquipmentLoadoutController>());
            loadout.GetComponent<Animator>().AddClipEvent("Switch", "UpdateTiles"); // a chosen universe's loadout shows when its clip turns
            var preview = Part<Customization>(loadout, "Preview");
            Inspector.Set(preview, "isPreview", true);
            Inspector.Set(preview, "networkModelContainer", preview.transform);
            Inspector.Set(loadout.GetComponent<EvmeTra.UI.Game.Pause.Loadouts.EquipmentLoadoutController>(), "previewCustomization", preview);
            // The tile at index i is given (Type)i, so this array must list the tiles in the same
            // order as the tile Type enum. Each name is also the public field on
            // EquipmentLoadoutView that reflection fills at the end of each pass.
            var tiles = new[] { "primaryWeaponTile", "meleeTile", "chestGearTile", "legGearTile" };
            for (int i = 0; i < tiles.Length; i++)
            {
                var tile = Part<EvmeTra.UI.Menu.Equipment.EquipmentLoadoutTile>(loadout, tiles[i]);
                Inspector.Set(tile, "type", (EvmeTra.UI.Menu.Equipment.EquipmentLoadoutTile.Type)i);
                // Each status is a hidden object with Level and Countdown texts, stored in the
                // tile's field of the same name.
                foreach (var status in new[] { "defaultStatus", "readyStatus", "upgradingStatus", "trialStatus" })
                {
                    var shown = Hidden(tile, status);
                    Inspector.Set(tile, status, new EvmeTra.UI.Menu.Equipment.EquipmentLoadoutTile.EquipmentLoadoutTileStatus { statusObject = shown, upgradeLevelText = Part<Text>(shown.transform, "Level"), countdownText = Part<Text>(shown.transform, "Countdown") });
                }
                // GetField finds only public fields by their exact name. A name with no such field
                // gives null, and SetValue on null throws NullReferenceException.
                typeof(EvmeTra.UI.Game.Pause.Loadouts.EquipmentLoadoutView).GetField(tiles[i]).SetValue(loadout, tile);
            }
            loadout.characterTile = Part<EvmeTra.UI.Game.Pause.Loadouts.EquipmentLoadoutCharacterTile>(loadout, "Character");
            Inspector.Set(loadout.characterTile, "characterName", Label(loadout.characterTile, "Name", string.Empty));
            Inspector.Set(loadout.characterTile, "universeTitle", Label(loadout.characterTile, "Universe", string.Empty));
            var settings = Part<SettingsView>(pause, "Settings", typeof(SettingsController));
            // The in-match settings start hidden, and their controls page is added under them by
            // Controls.
            settings.gameObject.SetActive(false);
            Inspector.Set(settings, "btnRecord", Part<ReplayKitInfo>(settings, "Record", typeof(Button)));
            Inspector.Set(settings, "btnBroadcast", Part<ReplayKitInfo>(settings, "Broadcast", typeof(Button)));
            Inspector.Set(pause, "_inGameSettingsController", settings.GetComponent<SettingsController>());
            Controls(settings);
            Results(canvas);
            var spectator = Part<SpectatorView>(canvas, "Spectator", typeof(SpectatorController));
            spectator.Panels = Part<RectTransform>(spectator, "Panels");
            // The spectator panels start hidden. The respawn timer lives under Panels/Respawn, and
            // the room menu is given the spectator controller.
            spectator.Panels.gameObject.SetActive(false);
            spectator.KillerName = Part<Text>(spectator.Panels, "KillerName");
            spectator.LeagueName = Label(spectator.Panels, "LeagueName", string.Empty);
            spectator.WeaponLevel = Part<Text>(Part<Transform>(spectator.Panels, "Weapon"), "Level");
            var respawn = Part<Transform>(spectator.Panels, "Respawn");
            Inspector.Set(spectator.GetComponent<SpectatorController>(), "timer", Part<GameplayTimer>(respawn, "Timer"));
            Inspector.Set(manager.GetComponent<bl_RoomMenu>(), "_spectator", spectator.GetComponent<SpectatorController>());

            var hud = Part<GamePlayHUDView>(canvas, "HUD", typeof(GamePlayHUDController));
            // Each of the three timers is a hidden object with its own GameplayTimer, stored in
            // the HUD controller's field of the same name.
            foreach (var timer in new[] { "grenadeTimer", "energyTimer", "energyCooldownTimer" })
                Inspector.Set(hud.GetComponent<GamePlayHUDController>(), timer, Hidden(hud, timer).AddComponent<GameplayTimer>());
            Part<CrossHairView>(hud, "CrossHair", typeof(CrossHairController));
            // The med kit button presses the virtual MedKit button. Its disabled state and its
            // healing timer start hidden, its count comes from Slot, and the HP controller is
            // linked to it.
            var medKit = Press(hud, "MedKit", "MedKit").gameObject.AddComponent<MedKitButtonController>();
            Inspector.Set(medKit, "disableState", Hidden(medKit, "Disabled"));
            Inspector.Set(medKit, "activeStateTimer", Hidden(medKit, "Healing").AddComponent<GameplayTimer>());
            Slot(medKit, "MedKit");
            Inspector.Set(Part<HPController>(hud, "HP"), "medKitButtonController", medKit);
            Part<ArmorController>(hud, "Armor");
            Part<AmmoController>(hud, "Ammo");
            Part<Text>(hud, "RoundTime", typeof(CountdownUpdater));
            var ping = Part<PingView>(hud, "Ping");
            // The ping view's image list holds just the one Icon.
            Inspector.Set(ping, "PingImages", new System.Collections.Generic.List<Image> { Part<Image>(ping, "Icon") });
            Press(hud, "ScoreBoard", "ScoreBoard");
            Press(hud, "Pause", "Pause");
            var combos = Part<CombosView>(hud, "Combos", typeof(CombosController));
            Inspector.Set(combos, "stackPanel", Part<RectTransform>(combos, "Stack"));
            // The plain combo item and the new-wave combo item both use the same ComboItem prefab.
            Inspector.Set(combos.GetComponent<CombosController>(), "ComboItemPrefab", Resources.Load<ComboItem>(BattlePrefabs.ComboItem));
            Inspector.Set(combos.GetComponent<CombosController>(), "ComboNewWaveItemPrefab", Resources.Load<ComboItem>(BattlePrefabs.ComboItem));
            Inspector.Set(hud, "_combosController", combos.GetComponent<CombosController>());
            var feed = Part<KillFeedController>(hud, "KillFeed");
            // Creates three kill-feed rows, Line0 to Line2. Each row has a CanvasGroup and three
            // hidden layouts (kill, other and suicide), and the row's message structs point into
            // those layouts.
            var rows = new MessageItem[3];
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i] = Part<MessageItem>(feed, "Line" + i, typeof(CanvasGroup));
                var kill = Hidden(row, "Kill");
                Inspector.Set(row, "_killMessage", new MessageItem.KillMessage { parent = kill, killer = Part<Text>(kill.transform, "Killer"), weapon = Part<Image>(kill.transform, "Weapon"), victim = Part<Text>(kill.transform, "Victim") });
                var other = Hidden(row, "Other");
                Inspector.Set(row, "_otherMessage", new MessageItem.OtherMessage { parent = other, message = Part<Text>(other.transform, "Message") });
                var suicide = Hidden(row, "Suicide");
                Inspector.Set(row, "_suicideMessage", new MessageItem.SuicideMessage { parent = suicide, killer = Part<Text>(suicide.transform, "Killer"), message = Part<Text>(suicide.transform, "Message") });
            }
            Inspector.Set(feed, "_messageItems", rows);
            Inspector.Set(hud, "_killFeedController", feed);

            var indicator = Part<bl_DamageIndicator>(hud, "DamageIndicator");
            // The Arrow child is handed over as the item template and then hidden. Find gets it by
            // name, because it is the indicator's only child.
            Inspector.Set(indicator, "itemPrefab", Part<RectTransform>(indicator, "Arrow", typeof(Image)));
            indicator.transform.Find("Arrow").gameObject.SetActive(false);
            var fx = Part<FullscreenFX>(canvas, "FullscreenFX");
            // Each effect is a hidden object with an Image and a HideAfter, stored in the
            // FullscreenFX public field of the same name. As with the tiles, GetField needs that
            // exact field to exist.
            foreach (var effect in new[] { "WhiteFlash", "Damage", "Toxic", "Healing", "Kill" })
            {
                var go = Hidden(fx, effect);
                go.AddComponent<Image>();
                go.AddComponent<HideAfter>();
                typeof(FullscreenFX).GetField(effect).SetValue(fx, go);
            }

            var hint = Part<Text>(hud, "TrainingHint");
            hint.text = "Training match: win it against the bots";
            // The training hint starts hidden, and the round clock is given the hint object.
            hint.gameObject.SetActive(false);
            Inspector.Set(manager.GetComponent<bl_RoundTime>(), "trainingMatchHint", hint.gameObject);

            var controls = new GameObject("PlayerControls").transform;
            controls.SetParent(canvas, false);
            var touch = Part<PlayerControlsController>(controls, "Controls");
            Part<LeftTouchPad>(controls, "MoveJoystick", typeof(EventTrigger));
            Part<TouchControlsKit.TCKTouchpad>(controls, "LookTouchpad", typeof(EventTrigger));
            Inspector.Set(touch, "_btnFire", Press(touch, "btnFire", "Attack").gameObject);
            var melee = Press(touch, "btnMelee", "AttackMelee");
            // The melee button carries a PreviewIcon on its Icon child; the grenade button below
            // shows a count through Slot.
            Part<EvmeTra.UI.Menu.Equipment.PreviewIcon>(melee, "Icon", typeof(Image));
            Inspector.Set(touch, "_btnMeleeAttack", melee.gameObject);
            var grenade = Press(touch, "btnGrenade", "AttackGrenade");
            Slot(grenade, "Grenade");
            Inspector.Set(touch, "_btnGrenade", grenade.gameObject);
            var switcher = controls.gameObject.AddComponent<LocalPlayerUISwitcher>();
            // The switcher's controller list holds only the look touchpad, not the move joystick.
            Inspector.Set(switcher, "controllers", new System.Collections.Generic.List<TouchControlsKit.ControllerBase> { controls.Find("LookTouchpad").GetComponent<TouchControlsKit.TCKTouchpad>() });
            Inspector.Set(manager.GetComponent<bl_RoomMenu>(), "_playerControls", controls.gameObject);
            Inspector.Set(manager.GetComponent<bl_RoomMenu>(), "_gamePlayHud", hud.GetComponent<GamePlayHUDController>());
            Inspector.Set(manager.GetComponent<bl_Crosshair>(), "_crossRoot", hud.GetComponentInChildren<CrossHairController>());
        }

        /// <summary>The in-match settings' controls page (the options' one): the sensitivity
        /// sliders and the on/off rows, whose auto-aim and auto-attack arrows switch them through
        /// the settings. It has no options page to hide, and the settings' back closes it.</summary>
        private static void Controls(SettingsView settings)
        {
            var controls = Part<OptionsControlsView>(settings, "OptionsControls", typeof(OptionsControlsController));
            // Both sensitivity sliders start at 1 and report changes to the controls view's
            // OnChangeSensitivityX and OnChangeSensitivityY.
            Inspector.Set(controls, "sensitiveXSlider", MenuScreens.Slider(controls.gameObject, "SensitivityX", 1f, controls.OnChangeSensitivityX));
            Inspector.Set(controls, "sensitiveYSlider", MenuScreens.Slider(controls.gameObject, "SensitivityY", 1f, controls.OnChangeSensitivityY));
            // Turning the auto-aim or auto-attack row on or off calls the settings view's On or
            // Off method. The inverted-Y row calls the controls view directly.
            Inspector.Set(controls, "autoAim", MenuScreens.OnOff(controls.gameObject, "AutoAimRow", on => { if (on) settings.AutoAim_On(); else settings.AutoAim_Off(); }));
            Inspector.Set(controls, "autoAttack", MenuScreens.OnOff(controls.gameObject, "AutoAttackRow", on => { if (on) settings.AutoAttack_On(); else settings.AutoAttack_Off(); }));
            Inspector.Set(controls, "invAxisY", MenuScreens.OnOff(controls.gameObject, "InvAxisYRow", controls.OnInvAxisYSwitch));
            Inspector.Set(controls, "gamepadBtnPreview", Part<Button>(controls, "BtnGamepadPreview"));
            // This is a component on an object already destroyed. Unity's overloaded equality
            // makes it compare equal to null, so the page behaves as if no options main controller
            // were set.
            Inspector.Set(controls, "optionsMainController", BattleAI.None<OptionsMainController>());
            // The back button exists but stays hidden, since the settings' own back closes this
            // page.
            Hidden(controls, "BtnBack");
            Inspector.Set(settings, "optionsControlsController", controls.GetComponent<OptionsControlsController>());
        }

        /// <summary>The results: the live scoreboard, and the end-of-match pages (scoreboard,
        /// experience, rewards; tournament and survival pages) with their page dots and buttons.
        /// The end page's intro animation calls OnStartAnimationFinished when it has played.</summary>
        private static void Results(Transform canvas)
        {
            var results = Part<ResultsView>(canvas, "Results", typeof(ResultsController), typeof(Animator));
            // The live scoreboard is built with matchResults false and starts hidden.
            results.PopupResults = Scoreboard(results, "PopupResults", false).gameObject;
            results.PopupResults.SetActive(false);
            var match = Part<MatchResultsView>(results, "MatchResults", typeof(MatchResultsController), typeof(Animator), typeof(ClipEvent));
            match.gameObject.SetActive(false);
            // Part created the object active, so ClipEvent's OnEnable has already run with no
            // method set and done nothing. After Set, every later showing of MatchResults calls
            // OnStartAnimationFinished one second later.
            match.GetComponent<ClipEvent>().Set(1f, "OnStartAnimationFinished");
            results.MatchResults = match.gameObject;
            // The end-of-match scoreboard page gets an Animator added here, then the slide-out
            // events.
            match.ScoreboardAnimator = Scoreboard(match, "Scoreboard", true).gameObject.AddComponent<Animator>();
            Slides(match.ScoreboardAnimator);
            match.ExperienceAnimator = Page<MatchResultsExperienceView, MatchResultsExperienceController>(match, "Experience");
            var experience = match.ExperienceAnimator.GetComponent<MatchResultsExperienceView>();
            experience.LeagueName = Label(experience, "League", string.Empty);
            experience.LeaguePosRatingText = Part<Text>(Part<Transform>(experience, "RatingUp"), "Value");
            experience.LeagueNegRatingText = Part<Text>(Part<Transform>(experience, "RatingDown"), "Value");
            // The new level and league panels redraw the page when their clip has played.
            experience.NewLevelAnimator = Part<LeagueInfoUpdater>(experience, "NewLevel");
            experience.NewLevelAnimator.GetComponent<Animator>().AddClipEvent("Upgrade", "OnUpdate");
            experience.NewLeagueAnimator = Part<LeagueInfoUpdater>(experience, "NewLeague");
            experience.NewLeagueAnimator.GetComponent<Animator>().AddClipEvent("Upgrade", "OnUpdate");
            experience.NewLeagueAnimator.GetComponent<Animator>().AddClipEvent("Downgrade", "OnUpdate");
            match.RewardsAnimator = Page<MatchResultsRewardsView, MatchResultsRewardsController>(match, "Rewards");
            var rewards = match.RewardsAnimator.GetComponent<MatchResultsRewardsView>();
            // The rewards hints are keys with one {0} parameter for the extra amount.
            rewards.AdButtonHint = Label(rewards, "AdHint", "Watch an ad: {0} more");
            rewards.PremiumButtonHint = Label(rewards, "PremiumHint", "Unlock {0} more");
            Inspector.Set(rewards.GetComponent<MatchResultsRewardsController>(), "lootboxPrefab", Resources.Load<LootboxController>(BattlePrefabs.Lootbox));
            match.TournamentAnimator = Page<MatchResultsTournamentView, MatchResultsTournamentController>(match, "Tournament");
            match.EvilDeadAnimator = Page<MatchResultEvilDeadView, MatchResultEvilDeadController>(match, "EvilDead");
            // The page dot is a hidden template under its own object, with an Animator on a
            // Current child. The dots group under Pages, which has a ToggleGroup.
            match.PaginatorParent = Part<RectTransform>(match, "Pages", typeof(ToggleGroup));
            match.PaginatorPage = Part<RectTransform>(match, "PageDot", typeof(Toggle));
            match.PaginatorPage.gameObject.SetActive(false);
            Part<Animator>(match.PaginatorPage, "Current");
            match.BigTitleText = Label(match, "Title", string.Empty);
            // Each name is both the child object's name and the public field on MatchResultsView
            // that reflection fills, so the spelling must match the field exactly.
            foreach (var nav in new[] { "PreviosNavButton", "NextNavButton" })
            {
                var button = Part<EvmeTra.UI.Common.NavButton>(match, nav);
                Inspector.Set(button, "enabledState", Part<Transform>(button, "On").gameObject);
                Inspector.Set(button, "disabledState", Part<Transform>(button, "Off").gameObject);
                typeof(MatchResultsView).GetField(nav).SetValue(match, button);
            }
            var controller = match.GetComponent<MatchResultsController>();
            match.QuitButton = Part<Button>(match, "Quit").gameObject;
            match.QuitButton.GetComponent<Button>().onClick.AddListener(match.OnBtnQuitClick);
            // GreenQuit calls OnBtnNextMatchClick rather than a quit method. Share is wired to the
            // controller, while the other buttons are wired to the view.
            match.GreenQuitButton = Part<Button>(match, "GreenQuit").gameObject;
            match.GreenQuitButton.GetComponent<Button>().onClick.AddListener(match.OnBtnNextMatchClick);
            match.NextButton = Part<Button>(match, "Next").gameObject;
            match.NextButton.GetComponent<Button>().onClick.AddListener(match.OnBtnNextClick);
            match.PrevButton = Part<Button>(match, "Prev").gameObject;
            match.PrevButton.GetComponent<Button>().onClick.AddListener(match.OnBtnPreviosClick);
            match.ShareButton = Part<Button>(match, "Share").gameObject;
            match.ShareButton.GetComponent<Button>().onClick.AddListener(controller.OnBtnShareClick);
        }

        /// <summary>A scoreboard: a row template for each team's list (copied per player).</summary>
        private static PopupResultsView Scoreboard(Component parent, string name, bool matchResults)
        {
            // The matchResults flag tells this scoreboard's controller whether it is the
            // end-of-match copy or the live one. DM, TDM and ED are the per-mode result parts.
            var board = Part<PopupResultsView>(parent, name, typeof(PopupResultsController));
            Inspector.Set(board.GetComponent<PopupResultsController>(), "MatchResults", matchResults);
            Inspector.Set(board, "_deathMatchResults", Part<DeathMatchResults>(board, "DM"));
            Inspector.Set(board, "_teamDeathMatchResults", Part<TeamDeathMatchResults>(board, "TDM"));
            Inspector.Set(board, "_evilDeadMatchResults", Part<EvilDeadMatchResults>(board, "ED"));
            // Each row template sits under its own list container: Players, Blue, Red and
            // Survivors.
            board.itemView = Part<PopupResultsItemView>(Part<Transform>(board, "Players"), "Row");
            board.blueItemView = Part<PopupResultsItemView>(Part<Transform>(board, "Blue"), "Row");
            board.redItemView = Part<PopupResultsItemView>(Part<Transform>(board, "Red"), "Row");
            board.itemViewEvilDead = Part<PopupResultsItemView>(Part<Transform>(board, "Survivors"), "Row");
            return board;
        }

        private static Animator Page<TView, TController>(Component parent, string name) where TView : Component where TController : Component
        {
            // A page is an Animator object that also carries its view and controller. It starts
            // hidden and gets the slide-out events.
            var page = Part<Animator>(parent, name, typeof(TView), typeof(TController));
            page.gameObject.SetActive(false);
            Slides(page);
            return page;
        }

        /// <summary>A results page slides out (its clip's event hides it).</summary>
        private static void Slides(Animator page)
        {
            // Adds one ClipEvent per trigger. When the Animator's LeftOut or RightOut trigger is
            // set, OnFadeOut is sent 0.3 seconds later, and the two ClipEvents poll their triggers
            // independently.
            foreach (var slide in new[] { "LeftOut", "RightOut" })
                page.gameObject.AddComponent<ClipEvent>().Set(0.3f, "OnFadeOut", slide);
        }

        /// <summary>A touch button: pressing it presses the virtual button (its event trigger's
        /// entries), a tap presses and lets go.</summary>
        internal static Button Press(Component parent, string name, string virtualButton)
        {
            // The ButtonHandler's Name picks the virtual button. The event trigger's pointer-down
            // entry presses it, and the pointer-up entry releases it.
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
            // The enter, exit and drag entries are added with no listeners.
            foreach (var type in new[] { EventTriggerType.PointerEnter, EventTriggerType.PointerExit, EventTriggerType.Drag })
                trigger.triggers.Add(new EventTrigger.Entry { eventID = type });
            // A click presses and releases the virtual button in a single call.
            button.onClick.AddListener(() => { handler.SetDownState(); handler.SetUpState(); });
            return button;
        }

        /// <summary>A consumable's count on its button.</summary>
        private static void Slot(Component button, string slot)
        {
            // The count view is a child named after the slot plus Count, e.g. MedKitCount, with
            // slotName set to MedKit and a Text for the value.
            var view = Part<SlotView>(button, slot + "Count");
            Inspector.Set(view, "slotName", slot);
            Inspector.Set(view, "labelValue", view.gameObject.AddComponent<Text>());
        }

        private static GameObject Hidden(Component parent, string name)
        {
            // Creates a plain child object and hides it. The caller gets back the GameObject, not
            // a component.
            var go = Part<Transform>(parent, name).gameObject;
            go.SetActive(false);
            return go;
        }

        /// <summary>A text that shows a localized key (with parameters).</summary>
        internal static Text Label(Component parent, string name, string key)
        {
            // The key is written as the text itself, and LocalizationTextUI sits on the same
            // object.
            var label = Part<Text>(parent, name, typeof(LocalizationTextUI));
            label.text = key;
            return label;
        }

        /// <summary>
        /// Makes a child named name under parent. T is looked up before it is added, so T =
        /// Transform returns the transform every object already has. Each extra type is added only
        /// if it is missing, so a type already on the object is not added a second time.
        /// </summary>
        internal static T Part<T>(Component parent, string name, params Type[] with) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            var part = go.GetComponent<T>() ?? go.AddComponent<T>();
            foreach (var t in with) if (go.GetComponent(t) == null) go.AddComponent(t);
            return part;
        }

        /// <summary>An animation clip's event: when the object shows, the clip plays for its
        /// length and then calls the method on the object's scripts.</summary>
        internal sealed class ClipEvent : MonoBehaviour
        {
            /// <summary>
            /// _length is the delay in seconds before the call, _method is the message to send, and
            /// a null _trigger means the call happens when the object is enabled.
            /// </summary>
            private float _length;
            private string _method;
            private string _trigger;

            /// <summary>The clip plays when the object shows, or when its Animator gets the
            /// trigger.</summary>
            public void Set(float length, string method, string trigger = null) { _length = length; _method = method; _trigger = trigger; }

            /// <summary>
            /// Without a trigger, each enable schedules Fire after _length seconds. With a trigger,
            /// enabling does nothing and Update waits for the trigger instead.
            /// </summary>
            private void OnEnable() { if (_method != null && _trigger == null) Invoke("Fire", _length); }

            /// <summary>
            /// Polls every frame. Once the trigger parameter reads as set, ResetTrigger clears it,
            /// so each setting of the trigger schedules only one Fire. With no Animator, nothing
            /// happens.
            /// </summary>
            private void Update()
            {
                var animator = GetComponent<Animator>();
                if (_trigger == null || animator == null || !animator.GetBool(_trigger)) return;
                animator.ResetTrigger(_trigger);
                Invoke("Fire", _length);
            }

            /// <summary>
            /// SendMessage calls the method on every MonoBehaviour of this object. With the default
            /// options, it logs an error if none of them has the method.
            /// </summary>
            private void Fire() { SendMessage(_method); }
        }

        /// <summary>A button's click listener as the scene or prefab saves it (kept by a copy):
        /// it calls the named method on the object's scripts.</summary>
        internal sealed class ClickCalls : MonoBehaviour
        {
            /// <summary>
            /// Serialized, so copies made with Instantiate keep the method name.
            /// </summary>
            [SerializeField] private string _method;

            public void Set(string method) { _method = method; }

            /// <summary>
            /// Listeners added with AddListener are not saved, so each copy adds its own in Awake.
            /// This needs a Button on the same object, and the lambda reads _method at click time.
            /// </summary>
            private void Awake() { GetComponent<Button>().onClick.AddListener(() => SendMessage(_method)); }
        }

        internal static void SpawnPoint(Team team, Vector3 position, Vector3 facing)
        {
            // Names the object after its team, e.g. SpawnPoint_Delta, and turns it to look along
            // facing. SpawnSpace is set to 0.
            var point = new GameObject("SpawnPoint_" + team, typeof(bl_SpawnPoint));
            point.transform.position = position;
            point.transform.rotation = Quaternion.LookRotation(facing);
            point.GetComponent<bl_SpawnPoint>().m_Team = team;
            point.GetComponent<bl_SpawnPoint>().SpawnSpace = 0f;
        }
    }
}
