/*
 * Registers a builder for each battle prefab that is loaded by path, each under one of the path
 * constants below. The player, the two bot kinds and the menu's character models all get the same
 * character skeleton from Character, with hand containers made from HandContainers. BuildPlayer
 * and BuildBot then link their components to one another, through public fields or through
 * Inspector.Set by field name. Each weapon name passed to Gun is registered under four path
 * families at once.
 */
using EvmeTra.Game.Player;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>
    /// The prefabs that the battle instantiates by path (PhotonNetwork.Instantiate, the weapon
    /// factory), each built as the prefab holds it: the player with its camera, arms and character
    /// models whose hand containers the guns mount in, and the weapons in hand, as others see them
    /// and in the menu's preview (the menu's character model loads the same ones).
    /// </summary>
    public static class BattlePrefabs
    {
        /// <summary>
        /// These paths are both the keys the builders are registered under and the paths
        /// BattleScene passes to Resources.Load, so renaming one constant moves both ends together.
        /// </summary>
        public const string Player = "Player";
        public const string Bot = "Prefabs/AI/Bot";
        public const string Deadite = "Prefabs/AI/Deadite";
        public const string Lootbox = "Prefabs/UI/Lootbox";
        public const string MiniMap = "Prefabs/UI/MiniMap";
        public const string ComboItem = "Prefabs/UI/ComboItem";
        public const string Rain = "Prefabs/FX/Rain";
        public const string Debris = "Prefabs/FX/BarrelDebris";
        /// <summary>
        /// Names the character model object and is part of the menu model paths, e.g.
        /// Prefabs/Character/Character_Ash/p_Character_Ash_Local.
        /// </summary>
        private const string CharacterName = "Character_Ash";

        /// <summary>
        /// Each entry is "side/container" under the character model. Character splits on the slash
        /// and reuses a side node it has already made, so these four entries give two side nodes
        /// (_R and _L), each holding a breechblock and a magazine container.
        /// </summary>
        private static readonly string[] HandContainers = { "additional_facilities_test_R/breechblock_test_R", "additional_facilities_test_R/magazine_test_R", "additional_facilities_test_L/breechblock_test_L", "additional_facilities_test_L/magazine_test_L" };

        public static void Register()
        {
            Resources.RegisterPrefab(Player, BuildPlayer);
            Resources.RegisterPrefab(Bot, () => BuildBot("Bot"));
            Resources.RegisterPrefab(Deadite, () => BuildBot("Deadite"));
            Resources.RegisterPrefab(Lootbox, BuildLootbox);
            Resources.RegisterPrefab(ComboItem, () => new GameObject("ComboItem", typeof(EvmeTra.UI.Game.Common.ComboItem)));
            Resources.RegisterPrefab(Rain, () => new GameObject("Rain", typeof(ParticleSystem), typeof(ParticleSystemRenderer)));
            Resources.RegisterPrefab(Debris, () => new GameObject("BarrelDebris", typeof(MeshRenderer)));
            Resources.RegisterPrefab(MiniMap, () => new GameObject("MiniMap", typeof(Camera), typeof(bl_MiniMap)));
            // Each pass of the foreach gets its own view variable, so the two closures build
            // p_Character_Ash_Local and p_Character_Ash_Network, not two copies of the last one.
            foreach (var view in new[] { "_Local", "_Network" })
                Resources.RegisterPrefab("Prefabs/Character/" + CharacterName + "/p_" + CharacterName + view, () =>
                {
                    // With no parent, Character returns the model as the root object, and no
                    // container object is made around it.
                    var model = Character(null, null);
                    model.name = "p_" + CharacterName + view;
                    return model.gameObject;
                });
            // Each id and type pair is copied into every prefab Gun registers for that name, so
            // all path families of one weapon agree on its id.
            Gun(15, "AS_Pistols_002", bl_Gun.weaponType.Pistol);
            Gun(1, "AS_Rifle_001", bl_Gun.weaponType.Machinegun);
            Gun(2, "AS_ShotGun_001", bl_Gun.weaponType.Shotgun);
            Gun(4, "AS_Knife_001", bl_Gun.weaponType.Knife);
            Gun(3, "Grenade", bl_Gun.weaponType.Launcher);
            Gun(34, "AVED_Knuckles", bl_Gun.weaponType.Knife);
            Gun(38, "Medikit", bl_Gun.weaponType.Shotgun);
        }

        private static GameObject BuildPlayer()
        {
            var player = new GameObject(Player, typeof(PhotonView), typeof(CharacterController), typeof(bl_PlayerSettings), typeof(bl_PlayerMovement),
                typeof(bl_PlayerDamageManager), typeof(bl_PlayerSync), typeof(bl_PlayerAnimator), typeof(PlayerSettingsStorage), typeof(Slots), typeof(Armor), typeof(Customization), typeof(PhotonVoiceRecorder), typeof(PhotonVoiceSpeaker));
            // Raises the controller's centre one unit above the object's origin, so the capsule
            // stands on the origin at the feet instead of being centred on it.
            player.GetComponent<CharacterController>().center = Vector3.up;
            var storage = player.GetComponent<PlayerSettingsStorage>();
            // Character returns the model itself, so network.parent is the NetworkModel container,
            // and that container is what Customization is given below.
            var network = Character(player.transform, "NetworkModel");
            // Tagged MainCamera so that Unity's Camera.main can find it, and placed 1.6 units up
            // as the eye height.
            var camera = new GameObject("PlayerCamera", typeof(Camera), typeof(AudioListener)) { tag = "MainCamera" };
            camera.transform.SetParent(player.transform, false);
            camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            // The Arms object hangs under the camera, so the first-person model in its LocalModel
            // container turns with the view. The gun manager's animatorContainer is set to that
            // container below.
            var arms = new GameObject("Arms", typeof(bl_GunManager));
            arms.transform.SetParent(camera.transform, false);
            var local = Character(arms.transform, "LocalModel");
            new GameObject("MiniMapMarker", typeof(MiniMapMarker)).transform.SetParent(player.transform, false);
            var trajectory = new GameObject("Trajectory", typeof(LineRenderer), typeof(TrajectoryPath));
            trajectory.transform.SetParent(player.transform, false);

            // All the scripts that need settings are pointed at the one PlayerSettingsStorage on
            // the player (customization, slots, armour and the gun manager), so they all read the
            // same data.
            var customization = player.GetComponent<Customization>();
            Inspector.Set(customization, "networkModelContainer", network.parent);
            Inspector.Set(customization, "localModelContainer", local.parent);
            Inspector.Set(customization, "playerSettingsStorage", storage);
            Inspector.Set(player.GetComponent<Slots>(), "playerSettingsStorage", storage);
            Inspector.Set(player.GetComponent<Armor>(), "playerSettingsStorage", storage);
            var sync = player.GetComponent<bl_PlayerSync>();
            sync.m_PlayerAnimation = player.GetComponent<bl_PlayerAnimator>();
            sync.customization = customization;
            var guns = arms.GetComponent<bl_GunManager>();
            guns.animatorContainer = local.parent;
            Inspector.Set(guns, "trajectoryPath", trajectory.GetComponent<TrajectoryPath>());
            Inspector.Set(guns, "settingsStorage", storage);
            Inspector.Set(guns, "slots", player.GetComponent<Slots>());
            Inspector.Set(guns, "playerSync", sync);
            Inspector.Set(guns, "customization", customization);
            return player;
        }

        /// <summary>An award box: tapping it opens it (its button calls OnLootboxClick).</summary>
        private static GameObject BuildLootbox()
        {
            var box = new GameObject("Lootbox", typeof(Button), typeof(EvmeTra.UI.Game.PopupResults.LootboxView), typeof(EvmeTra.UI.Game.PopupResults.LootboxController), typeof(BattleScene.ClickCalls));
            // ClickCalls only adds the listener in its Awake, so the box's button calls
            // OnLootboxClick on every copy of this prefab, not just on this built object.
            box.GetComponent<BattleScene.ClickCalls>().Set("OnLootboxClick");
            return box;
        }

        /// <summary>A bot: its network sync, its simple attack, health and a body to be hit.</summary>
        private static GameObject BuildBot(string name)
        {
            // This bot has no container object. Its model is parented directly to the bot, so the
            // bot's own transform is handed over as the network model container.
            var bot = new GameObject(name, typeof(PhotonView), typeof(CapsuleCollider), typeof(bl_AISync), typeof(bl_AIHumanoid),
                typeof(bl_PlayerDamageManager), typeof(bl_PlayerAnimator), typeof(Customization));
            bot.GetComponent<CapsuleCollider>().center = Vector3.up;
            var model = Character(null, null);
            model.SetParent(bot.transform, false);
            var sync = bot.GetComponent<bl_AISync>();
            sync.m_PlayerAnimation = bot.GetComponent<bl_PlayerAnimator>();
            sync.customization = bot.GetComponent<Customization>();
            Inspector.Set(sync.customization, "networkModelContainer", bot.transform);
            // The behaviour initializer sits on a child object named Behavior. It and the sync are
            // linked both ways: the initializer gets the sync, and the sync gets the initializer.
            var behavior = new GameObject("Behavior", typeof(UnitBehaviorInitializer)).GetComponent<UnitBehaviorInitializer>();
            behavior.transform.SetParent(bot.transform, false);
            Inspector.Set(behavior, "_aiSync", sync);
            Inspector.Set(behavior, "_animator", sync.m_PlayerAnimation);
            Inspector.Set(behavior, "_agent", bot.GetComponent<UnityEngine.AI.NavMeshAgent>());
            Inspector.Set(sync, "_behaviorInitializer", behavior);
            // Only the prefab built under the name Deadite gets the random voice. The Bot prefab
            // is otherwise built the same way.
            if (name == "Deadite")
            {
                var voice = bot.AddComponent<RandomSoundFxMFController>();
                voice.audioSource = bot.AddComponent<AudioSource>();
                voice.AISync = sync;
                voice.weitTime = 5f;
                // The default clip set and the male clip set are one shared array object, both
                // holding the groan clip.
                voice.AmbienceClipDefault = voice.AmbienceMClips = new[] { new RandomSoundFxMFController.AudioClipItem { audioClip = Resources.Load<AudioClip>("Sounds/Deadite/groan") } };
                voice.AmbienceFClips = new[] { new RandomSoundFxMFController.AudioClipItem { audioClip = Resources.Load<AudioClip>("Sounds/Deadite/scream") } };
                voice.AmbienceMonserClips = new[] { new RandomSoundFxMFController.AudioClipItem { audioClip = Resources.Load<AudioClip>("Sounds/Deadite/roar") } };
            }
            return bot;
        }

        /// <summary>A character model (with its Animator) in a container, holding the hand
        /// containers that weapon models mount in.</summary>
        private static Transform Character(Transform parent, string container)
        {
            // When parent is null, the container name is ignored and the model is returned with no
            // parent at all.
            var model = new GameObject(CharacterName, typeof(Animator)).transform;
            if (parent != null)
            {
                var holder = new GameObject(container).transform;
                holder.SetParent(parent, false);
                model.SetParent(holder, false);
            }
            foreach (var path in HandContainers)
            {
                var names = path.Split('/');
                // Transform.Find looks only at direct children and returns null when none matches,
                // which is what lets ?? create the side node. For example, _R/breechblock_test_R
                // creates _R, and then _R/magazine_test_R finds that same _R.
                var body = model.Find(names[0]) ?? New(names[0], model);
                New(names[1], body);
            }
            return model;
        }

        private static Transform New(string name, Transform parent)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }

        /// <summary>A weapon in hand and its model as other players see it, at the weapon
        /// factory's paths.</summary>
        private static void Gun(int id, string name, bl_Gun.weaponType type)
        {
            // Four prefabs are made per weapon name: the weapon in hand, a bots' copy flagged
            // isAIGun, a network copy that carries only the weapon type, and a menu preview.
            Resources.RegisterPrefab("Prefabs/Weapons/" + name, () =>
            {
                var gun = new GameObject(name, typeof(bl_Gun), typeof(AudioSource)).GetComponent<bl_Gun>();
                gun.GunID = id;
                gun.typeOfGun = type;
                return gun.gameObject;
            });
            Resources.RegisterPrefab("Prefabs/Weapons/AI/" + name, () =>
            {
                var gun = new GameObject(name, typeof(bl_Gun), typeof(AudioSource)).GetComponent<bl_Gun>();
                gun.GunID = id;
                gun.typeOfGun = type;
                gun.isAIGun = true;
                return gun.gameObject;
            });
            Resources.RegisterPrefab("Prefabs/Weapons/Network/" + name, () =>
            {
                // The network copy uses bl_NetworkGun, has no AudioSource and is given no GunID,
                // only typeOfGun.
                var gun = new GameObject(name, typeof(bl_NetworkGun)).GetComponent<bl_NetworkGun>();
                gun.typeOfGun = type;
                return gun.gameObject;
            });
            Resources.RegisterPrefab("Prefabs/Weapons/Preview/" + name, () => new GameObject(name, typeof(EvmeTra.UI.Menu.Equipment.Weapon.GunPreview)));
        }
    }
}
