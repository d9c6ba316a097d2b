/*
 * Pools behavior trees so that agents borrow an existing tree instead of instantiating a new one
 * each time, and controls when enemies may attack the player. Shared trees and deadite trees sit
 * in two dictionaries keyed by the tree, each paired with a free flag. The Get methods hand out
 * the first free tree or instantiate one from a prefab read from the scene's game manager.
 * ReleaseBehaviorTree and DisableAllTrees deactivate trees, reparent them under this object and
 * mark them free again. Boss trees are kept one per DeaditeType, and an inactive object counts as
 * free. Start runs a coroutine that sets CanAtackPlayer after a delay chosen from the player's win
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using BehaviorDesigner.Runtime;
using EvmeTra.Game;


namespace EvmeTra.App
{
    public class TreesController : DontDestroyMonoSingleton<TreesController>
    {
        /// <summary>
        /// Pool for GetBehaviorTree. The value says whether its key tree is free. The dictionary is
        /// created on the first request, so it is null until then.
        /// </summary>
        [SerializeField]
        private Dictionary<BehaviorTree, TreeAvaible> _behaviorTrees;
        private BehaviorTree _behaviorTreesPrefab;
        public BehaviorTree BehaviorTreesPrefab
        {
            get
            {
                // The prefab is cached on first read. While the game manager yields null, the
                // lookup repeats on every read.
                if (_behaviorTreesPrefab == null)
                {
                    _behaviorTreesPrefab = GameManager.BehaviorTreesPrefab;
                }

                return _behaviorTreesPrefab;
            }
        }

        /// <summary>
        /// Pool for GetDeaditeBehaviorTree, kept separately from the shared pool. It works the same
        /// way: the value is the tree's free flag, and the dictionary is created on the first
        /// request.
        /// </summary>
        [SerializeField]
        private Dictionary<BehaviorTree, TreeAvaible> _behaviorDeaditesTrees;
        private BehaviorTree _behaviorTreesDeaditePrefab;
        public BehaviorTree BehaviorTreesDeaditePrefab
        {
            get
            {
                if (_behaviorTreesDeaditePrefab == null)
                {
                    _behaviorTreesDeaditePrefab = GameManager.BehaviorTreesDeaditePrefab;
                }

                return _behaviorTreesDeaditePrefab;
            }
        }

        [SerializeField]
        private Dictionary<DeaditeType, BehaviorTree> _behaviorTreesBossPrefabs;
        public Dictionary<DeaditeType, BehaviorTree> BehaviorTreesBossPrefabs
        {
            get
            {
                // Built once from the game manager's list. Each type may appear only once, because
                // Add throws on a repeated key. An empty list leaves an empty dictionary that is
                // never rebuilt, so every boss lookup then fails.
                if (_behaviorTreesBossPrefabs == null)
                {
                    List<DeaditeBosses> deaditeBosses = GameManager.BehaviorTreesBossPrefabs;
                    _behaviorTreesBossPrefabs = new Dictionary<DeaditeType, BehaviorTree>();
                    foreach (DeaditeBosses deaditeBoss in deaditeBosses)
                    {
                        _behaviorTreesBossPrefabs.Add(deaditeBoss.Type, deaditeBoss.Tree);
                    }
                }
                return _behaviorTreesBossPrefabs;
            }
        }

        /// <summary>
        /// Holds the current boss tree for each type. A tree whose own object is inactive is free
        /// to hand out again.
        /// </summary>
        [SerializeField]
        private Dictionary<DeaditeType, BehaviorTree> _behaviorBossesTrees;



        private bl_GameManager _gameManager;
        public bl_GameManager GameManager
        {
            get
            {
                if (_gameManager == null)
                {
                    // Takes the first entry the helper returns. If the list is empty, the field
                    // stays null and the search runs again on the next read. The prefab getters
                    // read members through this property, so they need a game manager in the
                    // scene.
                    List<bl_GameManager> _gameManagers = bl_UtilityHelper.GetRootGameObjects<bl_GameManager>();
                    if (_gameManagers.Count > 0)
                    {
                        _gameManager = _gameManagers[0];
                    }
                }

                return _gameManager;
            }

            // Assigning a value directly skips the search entirely.
            set => _gameManager = value;
        }


        private PatrolPath _patrolPath;
        public PatrolPath PatrolPath
        {
            get
            {
                // Looked up once and then cached. While no object is found, the search repeats on
                // each read.
                if (_patrolPath == null)
                {
                    _patrolPath = FindObjectOfType<PatrolPath>();
                }
                return _patrolPath;
            }
        }


        private WallPoint _wallPoint;
        public WallPoint WallPoint
        {
            get
            {
                if (_wallPoint == null)
                {
                    _wallPoint = FindObjectOfType<WallPoint>();
                }
                return _wallPoint;
            }
        }

        /// <summary>
        /// Stays false until the delay started in Start has elapsed. Nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool CanAtackPlayer = false;
        public int PlayerFirstWinTimeDelay = 60;
        public int PlayerAfterWinTimeDelay = 5;


        protected override void OnCreate()
        {
        }

        /// <summary>
        /// A class, not a struct, so the Get, Release and Disable loops can flip isAvaible through
        /// the reference while enumerating the dictionary without changing the dictionary itself.
        /// </summary>
        [System.Serializable]
        class TreeAvaible
        {
            public bool isAvaible = true;
        }

        private void Start()
        {
            // With a NumOfWins statistic of 0, attacks unlock after PlayerFirstWinTimeDelay (60 s
            // by default). With any other value, they unlock after PlayerAfterWinTimeDelay (5 s).
            if (PlayFabManager.Instance.GetStatistics("NumOfWins") == 0)
            {
                StartCoroutine(PlayerAtackDelay(PlayerFirstWinTimeDelay));
            }
            else
            {
                StartCoroutine(PlayerAtackDelay(PlayerAfterWinTimeDelay));
            }
        }


        public BehaviorTree GetBehaviorTree()
        {
            if (_behaviorTrees == null)
            {
                _behaviorTrees = new Dictionary<BehaviorTree, TreeAvaible>();
            }
          
            // Hands out the first free tree in dictionary enumeration order and reactivates both
            // its object and its behavior.
            foreach (var kv in _behaviorTrees)
            {
                if (kv.Value.isAvaible)
                {
                    kv.Value.isAvaible = false;
                    kv.Key.gameObject.SetActive(true);
                    kv.Key.EnableBehavior();
                    return kv.Key;
                }
            }


            // With no free tree, a new copy of the prefab is stored already marked taken. It is
            // returned as instantiated, without the SetActive and EnableBehavior calls that a
            // reused tree gets.
            BehaviorTree tree = Instantiate(BehaviorTreesPrefab);

            // Count is read before Add, so the names run ShareBehaviorTree_0, _1 and so on.
            tree.gameObject.name = "ShareBehaviorTree_" + _behaviorTrees.Count;
            TreeAvaible behaviorTreeState = new TreeAvaible();
            behaviorTreeState.isAvaible = false;
            _behaviorTrees.Add(tree, behaviorTreeState);

            return tree;
        }

        /// <summary>
        /// Mirrors GetBehaviorTree, but uses the deadite pool and the deadite prefab.
        /// </summary>
        public BehaviorTree GetDeaditeBehaviorTree()
        {
            if (_behaviorDeaditesTrees == null)
            {
                _behaviorDeaditesTrees = new Dictionary<BehaviorTree, TreeAvaible>();
            }
            
            foreach (var kv in _behaviorDeaditesTrees)
            {
                if (kv.Value.isAvaible)
                {
                    kv.Value.isAvaible = false;
                    kv.Key.gameObject.SetActive(true);
                    kv.Key.EnableBehavior();
                    return kv.Key;
                }
            }


            BehaviorTree tree = Instantiate(BehaviorTreesDeaditePrefab);

            tree.gameObject.name = "DeaditesBehaviorTree_" + _behaviorDeaditesTrees.Count;

            TreeAvaible behaviorTreeState = new TreeAvaible();
            behaviorTreeState.isAvaible = false;
            _behaviorDeaditesTrees.Add(tree, behaviorTreeState);

            return tree;
        }

        /// <summary>
        /// One tree per boss type is kept, and handed out again while no boss holds it (released
        /// or disabled). A boss that finds it held, or gone with its last boss, gets a new one,
        /// which is kept instead. Returns null when the scene's game manager lists no prefab for
        /// the type.
        /// </summary>
        public BehaviorTree GetBossBehaviorTree(DeaditeType type)
        {
            if (_behaviorBossesTrees == null)
            {
                _behaviorBossesTrees = new Dictionary<DeaditeType, BehaviorTree>();
            }
            BehaviorTree tree = null;
            // activeSelf reads only the tree's own flag. A tree that has its flag set but sits
            // under an inactive parent still counts as held.
            if (_behaviorBossesTrees.TryGetValue(type, out tree) && tree != null && !tree.gameObject.activeSelf)
            {
                tree.EnableBehavior();
                tree.gameObject.SetActive(true);
                return tree;
            }
            BehaviorTree prefab = null;
            if (BehaviorTreesBossPrefabs.TryGetValue(type, out prefab))
            {
                tree = Instantiate(prefab);
                _behaviorBossesTrees[type] = tree;
            }
            else return null;
            return tree;
        }

        public void ReleaseBossBehaviorTree(DeaditeType type)
        {
            // None is ignored without any lookup.
            if (type == DeaditeType.None)
            {
                return;
            }
            BehaviorTree tree = null;
            if ((_behaviorBossesTrees != null)
                && _behaviorBossesTrees.TryGetValue(type, out tree)
                && tree != null)
            {
                tree.DisableBehavior();

                // Released trees are moved under this controller's object, so they no longer sit
                // under the object that used them.
                tree.gameObject.transform.parent = gameObject.transform;
                tree.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Checks the shared pool and the deadite pool, and does not stop at the first match. A
        /// tree found in neither, such as a boss tree, is left untouched.
        /// </summary>
        public void ReleaseBehaviorTree(BehaviorTree behaviorTree)
        {
            if (behaviorTree == null)
            {
                return;
            }
            if (_behaviorTrees != null)
            {
                foreach (var kv in _behaviorTrees)
                {
                    if (kv.Key == behaviorTree)
                    {
                        kv.Value.isAvaible = true;
                        kv.Key.DisableBehavior();

                        kv.Key.gameObject.transform.parent = gameObject.transform;
                        kv.Key.gameObject.SetActive(false);
                    }
                }
            }

            if (_behaviorDeaditesTrees != null)
            {
                foreach (var kv in _behaviorDeaditesTrees)
                {
                    if (kv.Key == behaviorTree)
                    {
                        kv.Value.isAvaible = true;
                        kv.Key.DisableBehavior();

                        kv.Key.gameObject.transform.parent = gameObject.transform;
                        kv.Key.gameObject.SetActive(false);
                    }
                }
            }

        }

        public void DisableAllTrees()
        {
            if (_behaviorTrees != null)
            {
                foreach (var kv in _behaviorTrees)
                {
                    // Unity's == reports destroyed trees as null. Their entries stay in the
                    // dictionary but are marked taken, so the Get methods never hand them out.
                    if (kv.Key == null)
                    {
                        kv.Value.isAvaible = false;
                        continue;
                    }
                    // Every live tree becomes free, including trees that were still held by
                    // agents.
                    kv.Value.isAvaible = true;
                    kv.Key.DisableBehavior();

                    kv.Key.gameObject.transform.parent = gameObject.transform;
                    kv.Key.gameObject.SetActive(false);
                }
            }
            if (_behaviorDeaditesTrees != null)
            {
                foreach (var kv in _behaviorDeaditesTrees)
                {
                    if (kv.Key == null)
                    {
                        kv.Value.isAvaible = false;
                        continue;
                    }
                    kv.Value.isAvaible = true;
                    kv.Key.DisableBehavior();

                    kv.Key.gameObject.transform.parent = gameObject.transform;
                    kv.Key.gameObject.SetActive(false);
                }
            }
            if (_behaviorBossesTrees != null)
            {
                foreach (var kv in _behaviorBossesTrees)
                {
                    // Boss trees have no flag. Deactivating the object alone makes them reusable
                    // in GetBossBehaviorTree.
                    if (kv.Value != null)
                    {
                        kv.Value.DisableBehavior();

                        kv.Value.gameObject.transform.parent = gameObject.transform;
                        kv.Value.gameObject.SetActive(false);
                    }
                }
            }

        }

        private IEnumerator PlayerAtackDelay(float wait = 0)
        {
            // WaitForSeconds counts scaled game time, so a time scale of zero holds the unlock
            // back.
            yield return new WaitForSeconds(wait);
            CanAtackPlayer = true;
        }
    }
}
