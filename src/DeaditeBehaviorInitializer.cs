/*
 * Sets up a Deadite unit. On the master client it borrows a behavior tree from the TreesController
 * pool, parents the tree under the unit, and lets the base class wire the data holder and Deadite
 * settings. Other clients only ease the transform toward the synced position and rotation. On the
 * master, Awake starts two timers: the agent is switched off after 0.1 s, and from 0.2 s
 * GroundUpDelay polls the animator every 0.1 s until it reaches Locomotion. While it waits, one
 * spawn item is placed at the agent's feet. Once Locomotion is reached, the agent is turned back
 * on and a tree is taken and bound again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvmeTra.Behavior;

using EvmeTra.Game;

using CytaVan.Common.Utils.Singleton;
using Photon;
using EvmeTra.App;

public class DeaditeBehaviorInitializer : UnitBehaviorInitializer
{
    /// <summary>
    /// Random animation variants picked in Start. spawnType also indexes SpawnTypeItems, so its
    /// range has to match the length of that array.
    /// </summary>
    int spawnType, meleeType;

    /// <summary>
    /// One prefab per spawn variant, indexed by spawnType (0–2). A null entry means no item is
    /// spawned for that variant.
    /// </summary>
    public GameObject[] SpawnTypeItems = new GameObject[3];
    /// <summary>
    /// Prevents repeated polls from instantiating more than one item for a single climb-out.
    /// </summary>
    private bool spawnItemNow = false;
    private AnimatorStateInfo animatorStateInfo;

    protected override void Awake()
    {
        if (PhotonNetwork.isMasterClient)
        {
            StartCoroutine(GroundUpDelay(0.2f));
            StartCoroutine(DisableAgent(0.1f));
        }
        else
        {
            // Moves a fraction Time.deltaTime*7 of the remaining gap toward the synced values. At
            // 60 fps that is about 0.117 of the gap, and in Awake it is applied only once.
            transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime * 7);
            transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime * 7);
        }
    }

    void Start()
    {
        if (Animator != null && Animator.Anim != null)
        {
            DontDestroyMonoSingleton<AppController>.Instance.AddDeadites(Animator.Anim.transform);

            // AlwaysAnimate lets the spawn animation advance off-screen, which GroundUpDelay
            // relies on to reach Locomotion. Culling is switched to CullCompletely once that
            // happens.
            Animator.Anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            // The integer Random.Range excludes its upper bound, so spawnType falls in 0–2 and
            // meleeType in 0–3.
            spawnType = Random.Range(0, 3);
            meleeType = Random.Range(0, 4);
            Animator.Anim.SetInteger("MeleeType", meleeType);
            Animator.Anim.SetInteger("SpawnType", spawnType);
            Animator.IsDeadite = true;
        }
    }

    public override void SetDataHolder()
    {
        if (PhotonNetwork.isMasterClient)
        {
            // A tree is only taken from the pool when none is held, but the base wiring below runs
            // on every call.
            if (_behaviorTree == null)
            {
                if (AISync != null)
                {
                    // BossAsh gets its dedicated boss tree; every other type, and a missing
                    // AISync, gets a generic Deadite tree.
                    if (AISync.DeaditeType == DeaditeType.BossAsh)
                    {
                        _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetBossBehaviorTree(DeaditeType.BossAsh);
                    }
                    else
                    {
                        _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetDeaditeBehaviorTree();
                    }
                }
                else
                {
                    _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetDeaditeBehaviorTree();
                }

                if (_behaviorTree != null)
                {
                    // Parenting makes the tree follow the unit. Its local position is then set to
                    // the unit's own local position value.
                    _behaviorTree.gameObject.transform.parent = gameObject.transform;
                    _behaviorTree.gameObject.transform.localPosition = gameObject.transform.localPosition;
                    _behaviorTree.gameObject.SetActive(true);
                    gameObject.SetActive(true);
                }
            }

            base.SetDataHolder();
            base.SetDeaditeSettings();
        }
        
    }

    IEnumerator DisableAgent(float sec)
    {
        yield return new WaitForSeconds(sec);
        if (Agent != null)
        {
            Agent.enabled = false;
        }
    }

    IEnumerator GroundUpDelay(float sec)
    {
        yield return new WaitForSeconds(sec);
        // Stops polling when there is no animator to check.
        if (Animator == null || Animator.Anim == null) yield break;

        animatorStateInfo = Animator.Anim.GetCurrentAnimatorStateInfo(0);
        if (!animatorStateInfo.IsName("Locomotion"))
        {
            // Schedules the next check 0.1 s later as a new coroutine, and this one then ends.
            StartCoroutine(GroundUpDelay(0.1f));
            if (!spawnItemNow && SpawnTypeItems[spawnType] != null)
            {
                var spawnItem = Instantiate(SpawnTypeItems[spawnType]);
                // Subtracting baseOffset drops the item from the agent's pivot down to ground
                // level.
                spawnItem.transform.position = Agent.transform.position - Vector3.up * Agent.baseOffset;
                spawnItemNow = true;
            }
        }
        else
        {
            spawnItemNow = false;
            Agent.enabled = true;

            // Returns the current tree to the pool before taking another one. A boss tree is not
            // released and is simply fetched again.
            if (_behaviorTree != null && (AISync == null || AISync.DeaditeType != DeaditeType.BossAsh))
            {
                DontDestroyMonoSingleton<TreesController>.Instance.ReleaseBehaviorTree(_behaviorTree);
            }
            if (AISync != null)
            {
                if (AISync.DeaditeType == DeaditeType.BossAsh)
                {
                    _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetBossBehaviorTree(DeaditeType.BossAsh);
                }
                else
                {
                    _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetDeaditeBehaviorTree();
                }
            }
            else
            {
                _behaviorTree = DontDestroyMonoSingleton<TreesController>.Instance.GetDeaditeBehaviorTree();
            }
            Animator.Anim.cullingMode = AnimatorCullingMode.CullCompletely;

            // When the pool is empty the unit stays without a bound tree, and SetDataHolder is not
            // called.
            if (_behaviorTree == null) yield break;    //all behavior trees are used

            _behaviorTree.gameObject.transform.parent = gameObject.transform;
            _behaviorTree.gameObject.transform.localPosition = gameObject.transform.localPosition;
            // Because _behaviorTree is now set, SetDataHolder skips acquisition and reruns only
            // the base wiring.
            SetDataHolder();
            gameObject.SetActive(true);

        }
    }

    void OnDisable()
    {
        Debug.Log(gameObject.name + "disable");
    }
}
