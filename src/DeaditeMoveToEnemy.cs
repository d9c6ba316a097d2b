/*
 * Drives a monster chasing its attack target on the nav mesh, one decision per behavior-tree tick.
 * OnAwake fetches the PlayFab settings, and OnStart reads the wave thresholds from them and sets a
 * speed cap that grows with the current wave. OnUpdate first checks for death, jumps, a missing
 * enemy, agent or path. It then lets a running drift (dodge, forward leap or charge) or wall run
 * finish, and handles off-mesh links. After that it picks melee, sprint, a jump-band manoeuvre or
 * a plain chase from the straight-line distance. The isDrift, isGoWall, navMeshMask and speed
 * fields carry state between ticks.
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

/// <summary>
/// Behavior Designer action for regular monsters: chase, melee inside gun range, sprint when far,
/// and from set waves dodge-jump, wall-run or leap on the player.
/// </summary>
[TaskCategory("EvmeTra/Movement")]
public class DeaditeMoveToEnemy : BehaviorDesigner.Runtime.Tasks.Action
{
    /// <summary>
    /// Every step goes through dataHolder.Value: Me supplies this monster's agent, animator, gun,
    /// settings and sync component, and Enemy supplies the attack target and whether it exists.
    /// </summary>
    public BehaviorDataHolderSharedVariable dataHolder;

    /// <summary>
    /// These are the backing fields for Speed and MaxSpeed; Speed is clamped to MaxSpeed when
    /// assigned, so MaxSpeed has to be set first for a higher speed to stick.
    /// </summary>
    float _speed = 4;
    float _maxSpeed = 4;
    float minSpeed = 1;

    /// <summary>
    /// isDrift is true while a dodge, forward leap or charge is under way, and isGoWall is true
    /// while heading to a wall point; each one makes later ticks only wait for its end.
    /// </summary>
    bool isDrift = false;
    bool isGoWall = false;
    bool isLink = false;
    private Vector3 nullVec = Vector3.zero;

    /// <summary>
    /// Area mask from the last successful CheckNavMesh sample; any value other than 1 turns
    /// crawling on, including the starting 0.
    /// </summary>
    int navMeshMask = 0;

    /// <summary>
    /// Straight-line distance to the target; it differs from agent.remainingDistance, which follows
    /// the path.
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

    /// <summary>
    /// Defaults are overwritten from the PlayFab settings in OnStart.
    /// </summary>
    int canAllJumpAfterWave = 4;
    /// <summary>
    /// The thresholds use different comparisons: jumps and charges need curWave &gt;=
    /// canAllJumpAfterWave, the forward leap needs curWave &gt; goOnBackAfterWave, wall runs need
    /// curWave &lt;= cantGoOnWallWave, and the full cap needs curWave &gt;= maxSpeedAfterWave.
    /// </summary>
    int goOnBackAfterWave = 5;
    int cantGoOnWallWave = 6;
    int maxSpeedAfterWave = 6;
    int jumpOnPlayerAfterWave = 7;
    DeaditeSettingsData deaditeSettingsData;

    /// <summary>
    /// Upper clamp only; for example, with MaxSpeed 2, assigning 4 stores 2.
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
    /// Raising or lowering the cap does not re-clamp the stored _speed; only the next Speed
    /// assignment is checked against it.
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
    /// The field starts with a melee image, so SelectWeaponImage runs only if weaponImage is later
    /// set to null.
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
    /// Returns the image name that Atack places in mWeapon; any type other than the three guns gets
    /// "image_empty".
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


    #region Overrides of Task

    /// <summary>
    /// OnStart and Atack read this reference, so the PlayFab settings must already be loaded when
    /// the task awakes.
    /// </summary>
    public override void OnAwake()
    {
        deaditeSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.DeaditeSettings;
    }

    public override void OnStart()
    {
        // Returning early skips the threshold and speed setup, so values from an earlier start or
        // the field defaults stay in effect.
        if (dataHolder.Value.Me.Agent == null) return;

        NavMeshAgent agent = dataHolder.Value.Me.Agent;

        if (!agent.isOnNavMesh) return;

        // A stopped agent has no path and OnUpdate fails on !hasPath, so a destination is set
        // before the agent resumes.
        if (agent.isStopped)
        {
            Vector3 target = dataHolder.Value.Enemy.AttackTarget.position;
            dataHolder.Value.Me.SetDestination(target);
            dataHolder.Value.Me.StopAgent(false);
        }

 

        // Clears the stab flag that Atack sets, so a new chase does not begin in the stab state.
        dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", false);

        canAllJumpAfterWave = deaditeSettingsData.CanAllJumpAfterWave;
        goOnBackAfterWave = deaditeSettingsData.GoOnBackAfterWave;
        cantGoOnWallWave = deaditeSettingsData.CantGoOnWallWave;
        maxSpeedAfterWave = deaditeSettingsData.MaxSpeedAfterWave;
        jumpOnPlayerAfterWave = deaditeSettingsData.JumpOnPlayerAfterWave;

        // The wave is read once per start, so a wave change during the task is not seen until the
        // next OnStart.
        curWave = dataHolder.Value.Me.GameManager.DeaditeSpawnManager.WavesCount;

        // Before maxSpeedAfterWave, the cap grows linearly from 0; e.g. with 6, wave 3 gives 4/6*3
        // = 2. Wave 0 is clamped to minSpeed 1.
        if (curWave >= maxSpeedAfterWave)
        {
            MaxSpeed = 8;
        }
        else
        {
            // A maxSpeedAfterWave of 0 is not reached here, because any wave >= 0 takes the branch
            // above.
            float maxSpeedPerWave = 4f / maxSpeedAfterWave;
            MaxSpeed = maxSpeedPerWave * curWave;
            // Speed 4 is clamped to the wave cap, so early waves move slower than 4.
            Speed = 4;
        }

        
        // In the full-cap branch Speed is not reassigned and keeps its previous value; a first
        // start at wave 8 gives MaxSpeed 8 but agent speed 4.
        agent.speed = Speed;
    }

    public override TaskStatus OnUpdate()
    {
        if (dataHolder.Value.Me.DamageManager.IsDead)
        {
            return TaskStatus.Failure;
        }
        // The task keeps running without touching the agent while Me reports a jump.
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

        
         // Without a path the distance checks below would mean nothing, so the agent stops and the
         // tree can choose another branch.
         if (!agent.hasPath)
         {
             dataHolder.Value.Me.StopAgent(true);
             return TaskStatus.Failure;
         }


        // Agent velocity is copied to the sync component and the animator on every tick that gets
        // this far.
        dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
        dataHolder.Value.Me.Animator.velocity = dataHolder.Value.Me.Agent.velocity;


        isLink = dataHolder.Value.Me.Agent.isOnOffMeshLink;
        #region isDrifrt
        
        if (isDrift)
        {
            dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;

            
            // The drift ends within 1.6 units of its destination, when the distance is infinite
            // (unknown), or on an off-mesh link.
            if (agent.remainingDistance <= 1.6f || float.IsInfinity(agent.remainingDistance)|| isLink)
            {
                // StopCoroutine with a newly created enumerator matches no running instance, so
                // this call does not stop a CheckGounded that is already waiting.
                StopCoroutine(CheckGounded(0.1f));
                isDrift = false;
                // Speed 4 is clamped to the wave cap again; for example, at wave 3 with a cap of 2
                // the monster returns to 2 after a drift.
                Speed = 4;
                agent.speed = Speed;
                agent.acceleration = 8;
                dataHolder.Value.Me.Animator.Anim.SetInteger("JumpType", 0);
                dataHolder.Value.Me.Animator.JumpType = 0;
                dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = true;
            }
            return TaskStatus.Running;
        }

        // Grounded is cleared on off-mesh links so the jump animation can play.
        dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = !isLink;

        if (isLink)
        {
            // Every tick spent on a link returns here, so the distance-based choices below only
            // run off links.
            StartCoroutine(dataHolder.Value.Me.JumpParabola());
            return TaskStatus.Running;
        }
        #endregion
        #region OnNavMash
        CheckNavMesh();
        // Crawling is driven by the sampled area mask.
        if (navMeshMask != 1 || isLink)
        {
            dataHolder.Value.Me.Animator.Anim.SetBool("IsCrawl", true);
        }else
                dataHolder.Value.Me.Animator.Anim.SetBool("IsCrawl", false);


        #endregion
        // While heading to a wall point, other decisions wait until within 2 units of it.
        if (isGoWall)
        {
            if (agent.remainingDistance <= 2)
            {
                isGoWall = false;
            }
            return TaskStatus.Running;
        }
        

        
        // The distance is measured from the root transform, so a child object holding this task
        // still measures from the whole monster.
        remainingDistance = (this.transform.root.position - dataHolder.Value.Enemy.AttackTarget.position).magnitude;

        // Inside gun range the monster stops and clears its synced velocity so the melee animation
        // plays in place.
        if (dataHolder.Value.Me.Gun != null && remainingDistance <= dataHolder.Value.Me.Gun.range)
        {
            // The monster stops and zeroes its synced velocity so the melee animation plays in
            // place.
            dataHolder.Value.Me.StopAgent(true);
            dataHolder.Value.Me.AISync.velocity = nullVec;
            dataHolder.Value.Me.Animator.velocity = nullVec;

            // About 30% of ticks inside range attack.
            float rand = Random.Range(0, 1.0f);
            if (rand > 0.7f)
            {
                Atack();
            }

            // Success comes back inside range even when no attack happens, which ends the move
            // task for this tick.
            return TaskStatus.Success;
        }

        // At or beyond SprintDistanceEnd the monster chases at the wave cap.
        if (remainingDistance >= dataHolder.Value.Me.AttackSettings.SprintDistanceEnd)
        {
            if (isLink)
            {
                return Run(Speed);
            }
            else
                return Run(MaxSpeed);
        }


        // The jump band runs from JumpDistanceEnd to JumpDistanceBegin and includes both ends.
        if (remainingDistance <= dataHolder.Value.Me.AttackSettings.JumpDistanceBegin
            && remainingDistance >= dataHolder.Value.Me.AttackSettings.JumpDistanceEnd)
        {
            Vector3 position = agent.gameObject.transform.position;

            float atackProb = dataHolder.Value.Me.AttackSettings.AtackJumpProbability;
            float wwProb = dataHolder.Value.Me.AttackSettings.WalkWallProbability;
            float jopProb = dataHolder.Value.Me.AttackSettings.JumpOnPlayerProbability;
            float randx = Random.Range(0, 1.0f);
            Transform wallMidPoint = null;

            // Without a wall point set, wall runs are skipped and the dodge and charge rolls still
            // apply.
            if (dataHolder.Value.Me.MovementSettings.WallPoint != null)
            {
                wallMidPoint = dataHolder.Value.Me.MovementSettings.WallPoint.GetNearestPoint(position);
            }


            // Wall running is only allowed up to and including cantGoOnWallWave, and only within 5
            // units of the nearest wall point.
            if (wallMidPoint != null && curWave <= cantGoOnWallWave)
            {

                float distToWall = (position - wallMidPoint.position).magnitude;
                if (distToWall < 5)
                {
                    if (randx <= wwProb)
                    {
                        isGoWall = true;
                        // The agent is stopped, sent to the wall point and resumed, and isGoWall
                        // holds later decisions until it is within 2 units.
                        dataHolder.Value.Me.StopAgent(true);
                        dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
                        dataHolder.Value.Me.SetDestination(wallMidPoint.position);
                        dataHolder.Value.Me.StopAgent(false);
                        dataHolder.Value.Me.AISync.target = dataHolder.Value.Enemy.AttackTarget;
                        return TaskStatus.Running;
                    }
                }
            }

            // One roll, randx, is shared by the wall, dodge and leap checks, so the leap only
            // happens when randx falls between atackProb and jopProb.
            if (randx <= atackProb && curWave >= canAllJumpAfterWave && !isLink)
            {
                
                Vector3 rightDir = agent.gameObject.transform.right;
                Vector3 leftDir = rightDir * -1;
                //JMP type
                int jumpType = Random.Range(1, 5);
                float anotherFar = Random.Range(2, 2.2f);
                // jumpType comes from the integer overload, so it is 1 to 4, and it reaches the
                // animator before the type 3 downgrade below.
                dataHolder.Value.Me.Animator.Anim.SetInteger("JumpType", jumpType);
                dataHolder.Value.Me.Animator.JumpType = jumpType;
                // Type 1 dodges left; types 2 and 4, and a downgraded 3, dodge right.
                Vector3 dir = jumpType == 1 ? leftDir : rightDir;
                // The forward leap (type 3) is only unlocked after goOnBackAfterWave; before that
                // it becomes a side dodge, though the animator keeps 3.
                if (jumpType == 3 && curWave <= goOnBackAfterWave)
                {
                    jumpType = 2;
                }

                // The forward leap resets the animator jump type to 0 and drifts with Grounded
                // kept on.
                if (jumpType == 3)
                {
                    dataHolder.Value.Me.Animator.Anim.SetInteger("JumpType", 0);
                    dataHolder.Value.Me.Animator.JumpType = 0;
                    dir = agent.gameObject.transform.forward;
                    // The forward leap targets 11 units ahead at speed 8 with acceleration 40.
                    anotherFar = 11;
                    agent.speed = 8;
                    agent.acceleration = 40;
                    Vector3 target2 = position + dir * anotherFar;
                    dataHolder.Value.Me.StopAgent(false);
                    dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
                    dataHolder.Value.Me.SetDestination(target2);
                    dataHolder.Value.Me.AISync.target = dataHolder.Value.Enemy.AttackTarget;
                    dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = true;

                    isDrift = true;
                    return TaskStatus.Running;
                }


                // Side dodges clear Grounded for the air animation; CheckGounded restores it after
                // 1.2 seconds.
                dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = false;
                StartCoroutine(CheckGounded(1.2f));

                // For example, from (0,0,0), with right = (1,0,0) and anotherFar 2.1, the end
                // point is (2.1,0,0).
                Vector3 endPoint = position + dir * anotherFar;

                // rDir points from the end point back to the start and is used only for the debug
                // ray.
                Vector3 rDir = position - endPoint;
                // The agent stops before speed, acceleration and the new destination are applied,
                // and it resumes only after SetDestination.
                dataHolder.Value.Me.StopAgent(true);
                dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
                // The dodge moves about 2 to 2.2 units sideways at speed 14, so it ends almost at
                // once through the 1.6 drift threshold.
                agent.speed = 14;

                agent.acceleration = 40;
                Debug.DrawRay(agent.gameObject.transform.position, rDir, Color.blue);
                isDrift = true;
                randx = Random.Range(0, 1.0f);
                dataHolder.Value.Me.SetDestination(endPoint);
                dataHolder.Value.Me.StopAgent(false);
                dataHolder.Value.Me.AISync.target = dataHolder.Value.Enemy.AttackTarget;
                return TaskStatus.Running;
            }
            else if (randx <= jopProb && curWave >= canAllJumpAfterWave && !isLink)
            {
                // The charge sets speed 9 straight on the agent, bypassing the Speed and MaxSpeed
                // clamps, until the drift block sets it back.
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

        // This covers distances below JumpDistanceEnd that are outside gun range, plus any gap
        // below SprintDistanceEnd and above JumpDistanceBegin.
        return Run(Speed);
    }

    /// <summary>
    /// Picks one of four melee animations (0 to 3), then deals damage drawn from the level's
    /// Min/MaxDamage range.
    /// </summary>
    private void Atack()
    {
        Animator animator = dataHolder.Value.Me.Animator.Anim;
        int meleeType = Random.Range(0, 4);
        dataHolder.Value.Me.Animator.Anim.SetInteger("MeleeType", meleeType);
        // The stab flag stays on until the next OnStart clears it.
        dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", true);
        dataHolder.Value.Me.AISync.MeleeAttack = true;

        var gun = dataHolder.Value.Me.Gun;
        Transform target = dataHolder.Value.Enemy.AttackTarget;
        Vector3 dir = target.position - gun.transform.position;
        // The ray is for the editor only and has no effect on whether damage lands.
        Debug.DrawRay(gun.transform.position, dir, Color.red);
        #region DamageShere

        


        Transform t = dataHolder.Value.Enemy.AttackTarget;

        bl_AISync from = dataHolder.Value.Me.AISync;
        bl_AISync to = t.transform.root.GetComponent<bl_AISync>();

        if (dataHolder.Value.Me.DamageManager != null && dataHolder.Value.Me.DamageManager.IsDead)
        {
            return;
        }


        
        // In this game mode a target whose root has an AI sync on the same team takes no damage.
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

        // Targets with no player damage manager at their root take no damage.
        if (pdm == null)
        {
            return;
        }

        
        
        di.mActor = null;
        // The AI level indexes Deadites directly; an out-of-range level throws.
        di.mDamage = Random.Range(deaditeSettingsData.Deadites[from.DeaditeLevel].MinDamage,
            deaditeSettingsData.Deadites[from.DeaditeLevel].MaxDamage);
        // mDirection holds the attacker's position, not a direction vector, and mHitPoint holds
        // the target's position.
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


        // After damage is applied, the gun runs its AI input update with firing and aiming turned
        // off.
        gun.CanFire = false;
        gun.canAIM = false;
        gun.isAIGun = true;
        gun.AIInputUpdate();

    }

    /// <summary>
    /// Each call resumes the agent and re-targets it to the target's current position, so a moving
    /// target is followed tick by tick.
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

    /// <summary>
    /// The sample radius is 2 units across all areas; when nothing is found, navMeshMask keeps its
    /// previous value.
    /// </summary>
    void CheckNavMesh()
    {


        if (NavMesh.SamplePosition(dataHolder.Value.Me.Agent.transform.position,
        out NavMeshHit hit, 2, NavMesh.AllAreas))
        {
            navMeshMask = hit.mask;
        }
    }

    /// <summary>
    /// After the delay, an agent with an infinite remaining distance is warped to the next patrol
    /// point, and the coroutine schedules itself again every 30 seconds while the agent exists.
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
    /// Endlessly eases agent speed toward random targets between 4 times the level's min and max
    /// ratios over 0.5 to 2 seconds, then waits 2 to 9 seconds.
    /// </summary>
    IEnumerator SpeedChange()
    {
        float humanSpeed = 4;
        // The range is 4 times the level's ratios; for example, ratios 0.75 and 2 give a range
        // from 3 to 8 before the MaxSpeed clamp.
        float minSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MinSpeedRatio;
        float maxSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MaxSpeedRatio;
        Speed = minSpeed;
        while (true)
        {
            float currentSpeed = Speed;
            float newSpeed = Random.Range(minSpeed, maxSpeed);
            float accelerationTime = Random.Range(0.5f, 2f);

            float t = 0;
            // Time.deltaTime / accelerationTime moves t toward 1; Mathf.Lerp clamps t, so a step
            // past 1 ends exactly at newSpeed.
            while (t < 1)
            {
                t += (Time.deltaTime / accelerationTime);
                Speed = Mathf.Lerp(currentSpeed, newSpeed, t);

                // Speeds strictly between 4 and 6 snap to 4, so the monster never moves in that
                // band.
                if (Speed > 4 && Speed < 6) Speed = 4;

                if (dataHolder.Value.Me.Agent != null)
                {
                    dataHolder.Value.Me.Agent.speed = Speed;
                }

                yield return new WaitForEndOfFrame();
            }

            // The integer overload gives a pause of 2 to 9 whole seconds.
            int waitTime = Random.Range(2, 10);
            yield return new WaitForSeconds(waitTime);
        }
    }

    void ChangeRunType()
    {
        // Integer Random.Range overload, so the run type is only ever 0 or 1.
        float runType = Random.Range(0, 2);

        Animator animator = dataHolder.Value.Me.Animator.Anim;
        // Without an animator the run type is simply not set.
        if (animator != null)
        {
            animator.SetFloat("RunType", runType);
        }
    }
    /// <summary>
    /// Puts Grounded back on after the delay so a dodge cannot leave the animation stuck airborne;
    /// side dodges call it with 1.2 seconds.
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
