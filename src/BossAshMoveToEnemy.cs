/*
 * A Behavior Designer action that drives the Ash boss toward its enemy over the NavMesh. OnAwake
 * caches the PlayFab deadite settings, and OnStart uses them to pick this boss's speed for its
 * level, so the two must run in that order. Each OnUpdate tick first checks death, jumping, enemy
 * presence and path state. It then mirrors the agent's velocity to the sync and animator
 * components and picks one movement mode: a drift charge, an off-mesh-link jump, a ranged attack
 * inside gun range, a sprint, or a normal run. Shared flags such as isDrift and isLink carry the
 * current mode from one tick to the next.
 */
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

[TaskCategory("EvmeTra/Movement")]
public class BossAshMoveToEnemy : BehaviorDesigner.Runtime.Tasks.Action
{
    /// <summary>
    /// Source of both Me and Enemy; every method reads through its Value, so it must be bound
    /// before the task runs.
    /// </summary>
    public BehaviorDataHolderSharedVariable dataHolder;

    /// <summary>
    /// Speed is clamped to MaxSpeed, and MaxSpeed is floored at minSpeed.
    /// </summary>
    float _speed = 4;
    float _maxSpeed = 4;
    float minSpeed = 1;

    /// <summary>
    /// Set when a jump-on-player charge starts; while it is true, OnUpdate only checks whether the
    /// charge should end.
    /// </summary>
    bool isDrift = false;
    /// <summary>
    /// Refreshed each tick from the agent's off-mesh-link state.
    /// </summary>
    bool isLink = false;
    private Vector3 nullVec = Vector3.zero;

    /// <summary>
    /// Area mask from the last successful NavMesh sample; it stays 0 until a sample succeeds.
    /// </summary>
    int navMeshMask = 0;

    /// <summary>
    /// Straight-line distance from this object's root to the attack target, not the agent's path
    /// distance.
    /// </summary>
    private float remainingDistance;

    #region props

    /// <summary>
    /// Текущий оружие
    /// </summary>
    /// 
    string weaponImage = "image_melee_aved_hand_03";

    /// <summary>
    /// Счетчик волн. Начинается с 0
    /// </summary>
    int curWave;

    DeaditeSettingsData deaditeSettingsData;

    /// <summary>
    /// Clamps only from above: with MaxSpeed 8, setting 10 stores 8, while values below minSpeed
    /// are kept as given.
    /// </summary>
    float Speed
    {
        get { return _speed; }
        set
        {
            _speed = value;
            if (_speed > MaxSpeed)
            {
                _speed = MaxSpeed;
            }
        }
    }

    /// <summary>
    /// Floors at minSpeed: setting 0.5 stores 1.
    /// </summary>
    float MaxSpeed
    {
        get { return _maxSpeed; }
        set
        {
            _maxSpeed = value;
            if (_maxSpeed < minSpeed)
            {
                _maxSpeed = minSpeed;
            }
        }
    }
    #endregion
    /// <summary>
    /// Calls SelectWeaponImage only when the cached key is null.
    /// </summary>
    protected string WeaponImage
    {
        get
        {
            if (weaponImage == null)
            {
                weaponImage = SelectWeaponImage(dataHolder.Value.Me.WeaponType);
            }

            return weaponImage;
        }
    }


    /// <summary>
    /// Maps the gun type to an image key; any other type gets the empty image.
    /// </summary>
    private string SelectWeaponImage(bl_Gun.weaponType type)
    {
        switch (type)
        {
            case bl_Gun.weaponType.Pistol:
                return "image_weapon_as_pistol_01";
            case bl_Gun.weaponType.Machinegun:
                return "image_weapon_as_riffle_01";
            case bl_Gun.weaponType.Shotgun:
                return "image_weapon_as_shotgun_01";
            default:
                return "image_empty";
        }
    }

   

    protected List<DeaditeSettingsData.BossData> bossData;
    /// <summary>
    /// Finds the first settings entry whose BossId is BossAsh and caches its per-level list. If
    /// nothing matches, it returns null and searches again on the next access. It depends on
    /// deaditeSettingsData being set in OnAwake.
    /// </summary>
    protected List<DeaditeSettingsData.BossData> BossData
    {
        get
        {
            if (bossData == null)
            {
                foreach (DeaditeSettingsData.DeaditeBossData data in deaditeSettingsData.Bosses)
                {
                    if (data.BossId == DeaditeType.BossAsh)
                    {
                        bossData = data.Bosses;
                        return bossData;
                    }
                }


            }
           return bossData;
            
        }
    }


    #region Overrides of Task

    public override void OnAwake()
    {
        deaditeSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.DeaditeSettings;
    }

    /// <summary>
    /// Returns early if there is no agent or the agent is off the mesh, leaving the agent's speed
    /// unchanged. MaxSpeed is set before Speed because the Speed setter clamps against the current
    /// MaxSpeed; for example, a level speed of 10 becomes 8.
    /// </summary>
    public override void OnStart()
    {
        if (dataHolder.Value.Me.Agent == null) return;

        NavMeshAgent agent = dataHolder.Value.Me.Agent;

        if (!agent.isOnNavMesh) return;

        // A stopped agent is pointed at the enemy and resumed so the first tick has a path.
        if (agent.isStopped)
        {
            Vector3 target = dataHolder.Value.Enemy.AttackTarget.position;
            dataHolder.Value.Me.SetDestination(target);
            dataHolder.Value.Me.StopAgent(false);
        }

        curWave = dataHolder.Value.Me.GameManager.DeaditeSpawnManager.WavesCount;

        MaxSpeed = 8;
        Speed = BossData[dataHolder.Value.Me.AISync.DeaditeLevel].Speed;
        agent.speed = Speed;
    }

    /// <summary>
    /// The checks run in order and return early. Death, a missing enemy, a missing agent, being off
    /// the mesh, or having no path end the task with Failure. An active jump keeps it Running
    /// without any movement changes.
    /// </summary>
    public override TaskStatus OnUpdate()
    {
        if (dataHolder.Value.Me.DamageManager.IsDead)
        {
            return TaskStatus.Failure;
        }
        if (dataHolder.Value.Me.IsJumping)
        {
            return TaskStatus.Running;
        }

        if (!dataHolder.Value.Enemy.Exist)
        {
            return TaskStatus.Failure;
        }

        if (dataHolder.Value.Me.Agent == null)
        {
            return TaskStatus.Failure;
        }
        var agent = dataHolder.Value.Me.Agent;
        if (!agent.isOnNavMesh)
        {
            dataHolder.Value.Me.StopAgent(true);
            return TaskStatus.Failure;
        }

        
         // Without a path the agent is stopped and the task fails, letting the tree choose again.
         if (!agent.hasPath)
         {
             dataHolder.Value.Me.StopAgent(true);
             return TaskStatus.Failure;
         }



        dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
        dataHolder.Value.Me.Animator.velocity = dataHolder.Value.Me.Agent.velocity;


        isLink = dataHolder.Value.Me.Agent.isOnOffMeshLink;
        #region isDrifrt
        
        // The drift ends within 1.6 units of the destination, when the path distance is infinite,
        // or on a link. It then restores speed 4, acceleration 8, jump type 0 and grounded. The
        // tick returns Running either way.
        if (isDrift)
        {
            dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;

            
            if (agent.remainingDistance <= 1.6f || float.IsInfinity(agent.remainingDistance)|| isLink)
            {
                StopCoroutine(CheckGounded(0.1f));
                isDrift = false;
                Speed = 4;
                agent.speed = Speed;
                agent.acceleration = 8;
                dataHolder.Value.Me.Animator.Anim.SetInteger("JumpType", 0);
                dataHolder.Value.Me.Animator.JumpType = 0;
                dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = true;
            }
            return TaskStatus.Running;
        }

        // Marks the character as not grounded while it crosses a link.
        dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = !isLink;

        if (isLink)
        {
            StartCoroutine(dataHolder.Value.Me.JumpParabola());
            return TaskStatus.Running;
        }
        #endregion
        #region OnNavMash
        // Crawl is shown whenever the sampled area mask is anything other than exactly 1.
        CheckNavMesh();
        if (navMeshMask != 1 || isLink)
        {
            dataHolder.Value.Me.Animator.Anim.SetBool("IsCrawl", true);
        }else
                dataHolder.Value.Me.Animator.Anim.SetBool("IsCrawl", false);


        #endregion

        
        
        remainingDistance = (this.transform.root.position - dataHolder.Value.Enemy.AttackTarget.position).magnitude;

        // Inside gun range, about 30% of ticks (rand above 0.7) raycast toward the target up to
        // effectiveRange. The attack fires only if the hit belongs to the target's root. Success
        // is returned whether or not it fired.
        if (dataHolder.Value.Me.Gun != null && remainingDistance <= dataHolder.Value.Me.Gun.range)
        {
            float rand = Random.Range(0, 1.0f);
            if (rand > 0.7f)
            {
                var gun = dataHolder.Value.Me.Gun;
                Transform target = dataHolder.Value.Enemy.AttackTarget;
                Vector3 dir = target.position - gun.transform.position;
                RaycastHit LocalHit;
                Physics.Raycast(gun.transform.position, dir, out LocalHit,
                    dataHolder.Value.Me.Gun.effectiveRange);
                if (LocalHit.transform != null && LocalHit.transform.root.Equals(target.root))
                {
                    Atack();
                }
            }

            return TaskStatus.Success;
        }

        // At or beyond SprintDistanceEnd the boss runs at MaxSpeed.
        if (remainingDistance >= dataHolder.Value.Me.AttackSettings.SprintDistanceEnd)
        {
            if (isLink)
            {
                return Run(Speed);
            }
            else
                return Run(MaxSpeed);
        }


        // The jump window is inclusive at both ends. With JumpOnPlayerProbability 0.25, about a
        // quarter of the ticks spent in the window start a charge.
        if (remainingDistance <= dataHolder.Value.Me.AttackSettings.JumpDistanceBegin
            && remainingDistance >= dataHolder.Value.Me.AttackSettings.JumpDistanceEnd)
        {
            Vector3 position = agent.gameObject.transform.position;

            float jopProb = dataHolder.Value.Me.AttackSettings.JumpOnPlayerProbability;

            float randy = Random.Range(0, 1.0f);
            if (randy <= jopProb && !isLink)
            {
                // Set directly on the agent, so the MaxSpeed clamp does not apply.
                agent.speed = 9;

                dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = true;
                dataHolder.Value.Me.Animator.Anim.SetInteger("JumpType", 0);
                dataHolder.Value.Me.Animator.JumpType = 0;
                Vector3 target = dataHolder.Value.Enemy.AttackTarget.position;
                dataHolder.Value.Me.SetDestination(target);
                dataHolder.Value.Me.StopAgent(false);
                dataHolder.Value.Me.AISync.target = dataHolder.Value.Enemy.AttackTarget;
                isDrift = true;
                return TaskStatus.Running;
            }
            else
                return Run(Speed);
        }

        return Run(Speed);
    }

    /// <summary>
    /// Applies damage straight to the target's damage manager, using this boss level's RangeDamage.
    /// It does nothing if the boss is dead, if the target has no bl_PlayerDamageManager on its
    /// root, or, in ED mode, if both sides share a team.
    /// </summary>
    private void Atack()
    {
        Animator animator = dataHolder.Value.Me.Animator.Anim;
        dataHolder.Value.Me.AISync.MeleeAttack = false;

        var gun = dataHolder.Value.Me.Gun;
        Transform target = dataHolder.Value.Enemy.AttackTarget;
        Vector3 dir = target.position - gun.transform.position;
        Debug.DrawRay(gun.transform.position, dir, Color.red);
        #region DamageShere

        


        Transform t = dataHolder.Value.Enemy.AttackTarget;

        bl_AISync from = dataHolder.Value.Me.AISync;
        bl_AISync to = t.transform.root.GetComponent<bl_AISync>();

        if (dataHolder.Value.Me.DamageManager != null && dataHolder.Value.Me.DamageManager.IsDead)
        {
            return;
        }


        
        if (dataHolder.Value.Me.RoomMenu.GetGameMode == GameMode.ED)
        {
            if (to != null)
            {
                if (from.Team == to.Team)
                {
                    return;
                }
            }
        }


        bl_PlayerDamageManager pdm = t.transform.root.GetComponent<bl_PlayerDamageManager>();

        bl_OnDamageInfo di = new bl_OnDamageInfo();

        if (pdm == null)
        {
            return;
        }

        
        
        di.mActor = null;
        di.mDamage = BossData[from.DeaditeLevel].RangeDamage;
        di.mDirection = transform.position;
        di.mHitPoint = t.transform.position;
        di.mFrom = from.aiName;
        di.mHeatShot = false;
        di.mWeapon = WeaponImage;
        di.mWeaponID = gun.GunID;
        di.mWeaponType = gun.typeOfGun.ToString();
        di.mWeaponLevel = 0;
        di.mWeaponRarity = 0;

        pdm.GetDamage(di);
#endregion


        // After the damage is applied, the gun is switched to AI mode with fire and aim off, then
        // given an AI input update.
        gun.CanFire = false;
        gun.canAIM = false;
        gun.isAIGun = true;
        gun.AIInputUpdate();

    }

    /// <summary>
    /// Resumes the agent, updates the crawl flag and speed, and retargets the enemy's current
    /// position on every call; it always reports Running.
    /// </summary>
    private TaskStatus Run(float speed)
    {
        dataHolder.Value.Me.StopAgent(false);

        dataHolder.Value.Me.Animator.Anim.SetBool("IsCrawl", navMeshMask == 1 ? false : true);

        dataHolder.Value.Me.Agent.speed = speed;
        dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
        Vector3 target = dataHolder.Value.Enemy.AttackTarget.position;
        dataHolder.Value.Me.SetDestination(target);
        dataHolder.Value.Me.AISync.target = dataHolder.Value.Enemy.AttackTarget;
         


        return TaskStatus.Running;
    }

    void CheckNavMesh()
    {


        // Samples within 2 units across all areas; if the sample fails, the previous mask is kept.
        if (NavMesh.SamplePosition(dataHolder.Value.Me.Agent.transform.position,
        out NavMeshHit hit, 2, NavMesh.AllAreas))
        {
            navMeshMask = hit.mask;
        }
 
    }

    /// <summary>
    /// After the delay, warps an agent whose path distance is infinite to the next patrol point. It
    /// then reschedules itself every 30 seconds for as long as the agent exists.
    /// </summary>
    IEnumerator ResetPatch(float sec)
    {
        yield return new WaitForSeconds(sec);
        NavMeshAgent agent = dataHolder.Value.Me.Agent;

        if (agent != null)
        {
            if (float.IsInfinity(agent.remainingDistance))
            {

                Vector3 target = dataHolder.Value.Me.MovementSettings.PatrolPath.GetNextPoint().position;
                agent.Warp(target);
            }
            StartCoroutine(ResetPatch(30));
        }
    }
    /// <summary>
    /// After the delay, forces the animation state back to grounded.
    /// </summary>
    IEnumerator CheckGounded(float sec)
    {
        yield return new WaitForSeconds(sec);

        if (!dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded)
        {
            dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = true;
        }
    }
}
#endregion
