using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using EvmeTra.App;
using EvmeTra.Game;
using EvmeTra.Game.Player;
using UnityEngine;
using UnityEngine.AI;

namespace PlayerHost
{
    /// <summary>
    /// The battle's AI as the map and the game manager's inspector hold it: the bot prefabs the
    /// manager instantiates by path (Prefabs/AI/...), a fighter of each team and a deadite, each a
    /// networked character with its sync, health, animator, navigation agent and behaviour-tree
    /// initializer; the weapons a bot holds (the weapon factory's Prefabs/Weapons/AI/...); the
    /// behaviour-tree prefabs that the trees pool copies, each reading its layout from
    /// Resources/BehaviorTrees; the map's patrol path and wall points; and the birds' flock.
    /// </summary>
    public static class BattleAI
    {
        private const string Path = "Prefabs/AI/";

        public static void Register()
        {
            Resources.RegisterPrefab(Path + "Bot_Easy_Team_1", () => Bot("Bot_Easy_Team_1", typeof(UnitBehaviorInitializer)));
            Resources.RegisterPrefab(Path + "Bot_Easy_Team_2", () => Bot("Bot_Easy_Team_2", typeof(UnitBehaviorInitializer)));
            Resources.RegisterPrefab(Path + "Bot_Deatite", () => Bot("Bot_Deatite", typeof(DeaditeBehaviorInitializer)));
            foreach (var tree in new[] { "Bot", "Deadite", "BossAsh" })
            {
                var layout = "BehaviorTrees/" + tree;
                Resources.RegisterPrefab(Path + tree + "BehaviorTree", () =>
                {
                    var go = new GameObject(tree + "BehaviorTree");
                    go.AddComponent<BehaviorTree>().layoutPath = layout;
                    return go;
                });
            }
            Gun(34, "AVED_Knuckles", bl_Gun.weaponType.Knife, 2f, 2);
            Gun(23, "AVED_Boomstick_003", bl_Gun.weaponType.Shotgun, 20f, 15);
            Gun(35, "AVED_Ash_EvilHand_001", bl_Gun.weaponType.Knife, 2.5f, 2);
            Resources.RegisterPrefab("Flock/Bird", Bird);
            Resources.RegisterPrefab("Flock", () =>
            {
                var flock = new GameObject("Flock").AddComponent<FlockController>();
                flock._childPrefab = Resources.Load<FlockChild>("Flock/Bird");
                return flock.gameObject;
            });
        }

        /// <summary>The map's patrol route around the middle and the wall points deadites run
        /// up to.</summary>
        public static void Waypoints()
        {
            var path = new GameObject("PatrolPath", typeof(PatrolPath)).GetComponent<PatrolPath>();
            Inspector.Set(path, "_pathPoints", Points(path, new Vector3(-15f, 0f, 0f), new Vector3(0f, 0f, 15f), new Vector3(15f, 0f, 0f), new Vector3(0f, 0f, -15f)));
            var wall = new GameObject("WallPoint", typeof(WallPoint)).GetComponent<WallPoint>();
            Inspector.Set(wall, "_points", Points(wall, new Vector3(-8f, 0f, 8f), new Vector3(8f, 0f, 8f)));
        }

        private static Transform[] Points(Component holder, params Vector3[] at)
        {
            var points = new Transform[at.Length];
            for (int i = 0; i < at.Length; i++)
            {
                points[i] = Part("Point" + i, holder.transform);
                points[i].position = at[i];
            }
            return points;
        }

        /// <summary>A bird of the flock, with the trigger under it that sends it off now and then.</summary>
        private static GameObject Bird()
        {
            var bird = new GameObject("Bird", typeof(FlockChild));
            var trigger = new GameObject("WaypointTrigger", typeof(FlockWaypointTrigger));
            trigger.transform.SetParent(bird.transform, false);
            trigger.GetComponent<FlockWaypointTrigger>()._flockChild = bird.GetComponent<FlockChild>();
            return bird;
        }

        /// <summary>The game manager's links to the bots and their trees.</summary>
        public static void Link(bl_GameManager gm)
        {
            gm.Bot_Easy_Team_1 = Resources.Load<GameObject>(Path + "Bot_Easy_Team_1");
            gm.Bot_Easy_Team_2 = Resources.Load<GameObject>(Path + "Bot_Easy_Team_2");
            gm.Bot_Deatite = Resources.Load<GameObject>(Path + "Bot_Deatite");
            gm.BehaviorTreesPrefab = Resources.Load<BehaviorTree>(Path + "BotBehaviorTree");
            gm.BehaviorTreesDeaditePrefab = Resources.Load<BehaviorTree>(Path + "DeaditeBehaviorTree");
            gm.BehaviorTreesBossPrefabs = new List<DeaditeBosses>
            {
                new DeaditeBosses { Type = DeaditeType.BossAsh, Tree = Resources.Load<BehaviorTree>(Path + "BossAshBehaviorTree") }
            };
        }

        private static GameObject Bot(string name, System.Type initializer)
        {
            var bot = new GameObject(name, typeof(PhotonView), typeof(CapsuleCollider), typeof(NavMeshAgent), typeof(bl_AISync),
                typeof(bl_PlayerDamageManager), typeof(bl_PlayerMovement), typeof(bl_PlayerAnimator), typeof(Customization), initializer);
            bot.GetComponent<CapsuleCollider>().center = Vector3.up;
            var models = new GameObject("NetworkModel").transform;
            models.SetParent(bot.transform, false);
            var model = new GameObject("Character_Bot", typeof(Animator)).transform;
            model.SetParent(models, false);
            foreach (var hand in new[] { "_R", "_L" })
            {
                var body = Part("additional_facilities_test" + hand, model);
                Part("breechblock_test" + hand, body);
                Part("magazine_test" + hand, body);
            }

            var sync = bot.GetComponent<bl_AISync>();
            var customization = bot.GetComponent<Customization>();
            sync.m_PlayerAnimation = bot.GetComponent<bl_PlayerAnimator>();
            sync.customization = customization;
            Inspector.Set(customization, "networkModelContainer", models);
            var ai = (UnitBehaviorInitializer)bot.GetComponent(initializer);
            Inspector.Set(sync, "_behaviorInitializer", ai);
            ai.AISync = sync;
            ai.Controller = bot.GetComponent<bl_PlayerMovement>();
            ai.Animator = bot.GetComponent<bl_PlayerAnimator>();
            ai.Agent = bot.GetComponent<NavMeshAgent>();
            ai.DamageManager = bot.GetComponent<bl_PlayerDamageManager>();
            // Left empty in the prefab: the tree comes from the trees pool, the patrol path and
            // the wall points from the map.
            ai._behaviorTree = None<BehaviorTree>();
            Inspector.Set(ai, "_patrolPath", None<PatrolPath>());
            Inspector.Set(ai, "_wallPoint", None<WallPoint>());
            return bot;
        }

        /// <summary>A link the prefab leaves empty. The stand-in makes up every empty link of a
        /// prefab and of its copies, so an empty one is held by a component already destroyed,
        /// which compares equal to null as an empty link does.</summary>
        internal static T None<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            var none = go.AddComponent<T>();
            Object.DestroyImmediate(go);
            return none;
        }

        /// <summary>A weapon as a bot holds it, at the weapon factory's path for bots.</summary>
        private static void Gun(int id, string name, bl_Gun.weaponType type, float range, int effectiveRange)
        {
            Resources.RegisterPrefab("Prefabs/Weapons/AI/" + name, () =>
            {
                var gun = new GameObject(name, typeof(bl_Gun), typeof(AudioSource)).GetComponent<bl_Gun>();
                gun.GunID = id;
                gun.typeOfGun = type;
                gun.range = range;
                gun.effectiveRange = effectiveRange;
                return gun.gameObject;
            });
        }

        private static Transform Part(string name, Transform parent)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }
    }
}
