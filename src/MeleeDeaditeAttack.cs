/*
 * Runs a melee enemy's attack as a behavior-tree task. OnStart restarts a stopped agent, copies
 * the gun's fire rate and resets animator flags. It also sets a speed cap that grows with the
 * current wave. Each OnUpdate then chases the shared target, turns toward it and, once inside the
 * gun's range, opens an attack and deals a hit at most once per attackRate seconds. Enemy, agent,
 * animator and gun are all reached through the shared dataHolder. The per-level deadite settings
 * that Atack reads are cached in OnAwake. Leaving range clears the stab flags and ends the task
 * with Success.
 */
using System.Collections;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("EvmeTra/Atack")]
public class MeleeDeaditeAttack : Action
{
    /// <summary>
    /// Every member reads through Value, so the shared variable must be bound before OnStart runs.
    /// </summary>
    public BehaviorDataHolderSharedVariable dataHolder;
    private float lastCheckTime;
    private float remainingDistance;
    public float attackRateTime;
    public float attackTime;
    private bool canAtack;
    private int curWave;
    /// <summary>
    /// -1 is a sentinel: OnStart stamps the time only on the first start, and OnUpdate refreshes it
    /// on every frame that reaches the range check.
    /// </summary>
    private float lastCheckMovingTime = -1f;

    public float attackRate = 0.3f;
    public float atackDelay = 2.5f;
    /// <summary>
    /// Speed is capped by MaxSpeed, and MaxSpeed is floored at minSpeed. Both start at 4.
    /// </summary>
    private float _speed = 4f;
    private float _maxSpeed = 4f;
    private float minSpeed = 1f;

    /// <summary>
    /// Replaced from the settings on each OnStart that gets past the agent checks.
    /// </summary>
    private int maxSpeedAfterWave = 6;

    private string weaponImage = "image_melee_aved_hand_03";
    private DeaditeSettingsData deaditeSettingsData;

    protected string WeaponImage
    {
        get
        {
            // The weapon type is looked up only while the field is null. The result is then cached
            // for later hits.
            if (weaponImage == null)
            {
                weaponImage = this.SelectWeaponImage(this.dataHolder.Value.Me.WeaponType);
            }

            return this.weaponImage;
        }
    }

    /// <summary>
    /// Maps the three gun kinds to their kill-feed images. Every other type gets the empty
    /// placeholder.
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
    
    private float Speed
    {
        get => _speed;
        // The MaxSpeed setter does not pull an existing Speed down, so a new cap only limits
        // speeds assigned after it. OnStart sets MaxSpeed before Speed, so the 4 it assigns is cut
        // to the new cap.
        set
        {
            _speed = value;
            if(_speed > MaxSpeed)
                _speed = MaxSpeed;
        }
    }

    private float MaxSpeed
    {
        get => _maxSpeed;
        set
        {
            _maxSpeed = value;
            if(_maxSpeed < minSpeed)
                _maxSpeed =  minSpeed;
        }
    }

    public override void OnAwake()
    {
        // Cached once per task. OnStart and Atack read it without a null check.
        this.deaditeSettingsData = PlayFabManager.Instance.PlayFabStore.DeaditeSettings;
    }
    
    public override void OnStart()
    {
        this.lastCheckTime = Time.time;

        if (this.lastCheckMovingTime == -1.0f)
        {
            this.lastCheckMovingTime = Time.time;
        }

        // With no agent, or an agent off the NavMesh, OnStart returns here. The fire rate,
        // animator flags and wave speed then keep their values from an earlier start.
        if (this.dataHolder.Value.Me.Agent == null)
        {
            return;
        }

        if (!this.dataHolder.Value.Me.Agent.isOnNavMesh)
        {
            return;
        }

        // A stopped agent is pointed at the target and released, so the chase resumes on the first
        // update.
        if (this.dataHolder.Value.Me.Agent.isStopped)
        {
            var attackTarget = this.dataHolder.Value.Enemy.AttackTarget.position;
            this.dataHolder.Value.Me.SetDestination(attackTarget);
            this.dataHolder.Value.Me.StopAgent(false);
        }

        this.attackRate = this.dataHolder.Value.Me.Gun.fireRate;
        
        // Sets melee animation speed, forces the grounded jump state and clears any stab left from
        // a previous run.
        this.dataHolder.Value.Me.Animator.Anim.SetFloat("MeleeSpeedCoefficient",
            this.dataHolder.Value.Me.Gun.meleeSpeed);
        this.dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = true;
        this.dataHolder.Value.Me.Animator.Anim.SetInteger("JumpType",1);
        this.dataHolder.Value.Me.Animator.JumpType = 1;
        
        this.dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", false);
        this.dataHolder.Value.Me.AISync.MeleeAttack = false;

        // Example with a setting of 6: wave 3 gives 4/6*3 = 2, so MaxSpeed is 2 and Speed is cut
        // from 4 to 2. Wave 0 gives 0, which is floored to 1. Wave 6 or later sets the cap to 8
        // but leaves Speed unchanged. A setting of 0 takes the first branch for any wave count of
        // zero or more, so the division never sees zero.
        curWave = this.dataHolder.Value.Me.GameManager.DeaditeSpawnManager.WavesCount;
        maxSpeedAfterWave = deaditeSettingsData.MaxSpeedAfterWave;
        if (curWave >= maxSpeedAfterWave)
        {
            MaxSpeed = 8;
        }
        else
        {
            var waveSpeedDifference = 4f / maxSpeedAfterWave;
            this.MaxSpeed = waveSpeedDifference * curWave;
            this.Speed = 4;
        }
    }

    public override TaskStatus OnUpdate()
    {
        // Target gone: the stab flags are cleared only when the animator exists, then the task
        // fails.
        if (!this.dataHolder.Value.Enemy.Exist)
        {
            if (this.dataHolder.Value.Me.Animator != null && this.dataHolder.Value.Me.Animator.Anim != null)
            {
                this.dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", false);
                this.dataHolder.Value.Me.AISync.MeleeAttack = false;
            }

            return TaskStatus.Failure;
        }

        if (this.dataHolder.Value.Me.DamageManager == null || this.dataHolder.Value.Me.DamageManager.IsDead)
        {
            return TaskStatus.Failure;
        }

        // While a jump is in progress the task stays Running and skips chasing and attacking.
        if (this.dataHolder.Value.Me.IsJumping)
        {
            return TaskStatus.Running;
        }
        
        // On an off-mesh link the jump coroutine is started. Grounded is set false so the jump
        // animation plays.
        var IsOnLink = this.dataHolder.Value.Me.Agent.isOnOffMeshLink;
        this.dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = !IsOnLink;
        if (IsOnLink)
        {
            StartCoroutine(this.dataHolder.Value.Me.JumpParabola());
            return TaskStatus.Running;
        }

        // The destination, sync target and agent speed are refreshed every frame, so the chase
        // follows a moving target at the current Speed.
        if (this.dataHolder.Value.Enemy.Exist)
        {
            var attackTarget = this.dataHolder.Value.Enemy.AttackTarget.position;
            
            this.dataHolder.Value.Me.SetDestination(attackTarget);
            this.dataHolder.Value.Me.AISync.target = this.dataHolder.Value.Enemy.AttackTarget;
            this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;
            this.dataHolder.Value.Me.Agent.speed = this.Speed;
            this.dataHolder.Value.Me.StopAgent(false);

            // Straight-line distance from this object's root to the target, not the NavMesh path
            // length.
            this.remainingDistance = (this.transform.root.position - this.dataHolder.Value.Enemy.AttackTarget.position)
                .magnitude;
        }

        this.Look();

        // The cast truncates the range. For example, a range of 2.9 becomes 2, so the enemy must
        // close to 2 units.
        int range = (int) this.dataHolder.Value.Me.Gun.range;
        if (this.remainingDistance <= range)
        {
            this.lastCheckMovingTime = Time.time;
            // This test is strictly greater, while OnStart uses greater-or-equal. At the wave
            // equal to the setting, the cap is already 8 but the agent still halts in range.
            if (curWave > this.maxSpeedAfterWave)
            {
                this.dataHolder.Value.Me.StopAgent(false);
            }
            else
            {
                this.dataHolder.Value.Me.StopAgent(true);
            }

            this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;

            // Only the first in-range frame opens the attack. Later frames fall through to the
            // timed hit below.
            if (!this.canAtack)
            {
                this.StartAtack();
            }
        }
        else
        {
            // Out of range: the attack state is reset and the task returns Success, so the next
            // start opens a fresh attack.
            this.lastCheckMovingTime = Time.time;
            this.dataHolder.Value.Me.StopAgent(false);
            this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;
            this.canAtack = false;
            this.dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", false);
            this.dataHolder.Value.Me.AISync.MeleeAttack = false;
            return TaskStatus.Success;
        }

        // A hit lands once Time.time passes attackRateTime. With fireRate 0.5 and an attack opened
        // at t, hits come at about t+0.5, t+1.0 and so on while the target stays in range.
        if (this.canAtack)
        {
            if (Time.time > this.attackRateTime)
            {
                this.Atack();
                this.lastCheckTime = Time.time;
                this.lastCheckMovingTime = Time.time;
                this.attackTime = Time.time + this.atackDelay;
                this.attackRateTime = Time.time + this.attackRate;
            }

            return TaskStatus.Running;
        }

        return TaskStatus.Success;
    }
    
    
    /// <summary>
    /// Turns on the stab animation and sync flag, and schedules the first hit one attackRate later.
    /// It also refills the gun's clip. The canAtack guard makes repeat calls harmless.
    /// </summary>
    private void StartAtack()
    {
        if (this.canAtack)
        {
            return;
        }
        this.dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", true);
        this.dataHolder.Value.Me.AISync.MeleeAttack = true;
        this.canAtack = true;
        this.attackTime = Time.time + this.atackDelay;
        this.attackRateTime = Time.time + this.attackRate;
        this.dataHolder.Value.Me.Gun.BulletsLeft = this.dataHolder.Value.Me.Gun.bulletsPerClip;
    }


    private void CheckAtack()
    {
        if (this.canAtack)
        {
            this.Atack();
        }
    }

    private void Atack()
    {
        var anim = this.dataHolder.Value.Me.Animator.Anim;
        // The int overload excludes the maximum, so the melee animation index is 0 to 3.
        var nextIntIndex = Random.Range(0, 4);
        this.dataHolder.Value.Me.Animator.Anim.SetInteger("MeleeType", nextIntIndex);
        // The stab flags are raised again only when the upper body layer is not already in a state
        // tagged melee.
        var state = anim.GetCurrentAnimatorStateInfo(anim.GetLayerIndex("UpBodyLayer")).IsTag("melee");
        if (!state)
        {
            this.dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", true);
            this.dataHolder.Value.Me.AISync.MeleeAttack = true;
        }

        var gun = this.dataHolder.Value.Me.Gun;
        var attackTarget = this.dataHolder.Value.Enemy.AttackTarget;
        var direction = attackTarget.position - gun.transform.position;
        Debug.DrawRay(gun.transform.position, direction, Color.red);

        Transform myTransform = transform;

        var raycastTransform = this.dataHolder.Value.Enemy.AttackTarget;
        var myAiSync = this.dataHolder.Value.Me.AISync;
        var otherAiSync = raycastTransform.transform.root.GetComponent<bl_AISync>();
        if (this.dataHolder.Value.Me.DamageManager != null && this.dataHolder.Value.Me.DamageManager.IsDead)
        {
            return;
        }

        // In ED mode a target on the same team is never damaged.
        if (this.dataHolder.Value.Me.RoomMenu.GetGameMode == GameMode.ED && otherAiSync != null &&
            myAiSync.Team == otherAiSync.Team)
        {
            return;
        }

        var distance = Vector3.Distance(raycastTransform.transform.position, myTransform.position);

        // Only targets with a player damage manager take damage. Others return before any gun
        // update.
        var player = raycastTransform.transform.root.GetComponent<bl_PlayerDamageManager>();
        var damageInfo = new bl_OnDamageInfo();

        if (player == null)
        {
            return;
        }

        
        
        damageInfo.mActor = null;
        // Damage is drawn between the Min and Max of this deadite's level entry, so DeaditeLevel
        // must index a valid entry.
        damageInfo.mDamage = UnityEngine.Random.Range(deaditeSettingsData.Deadites[myAiSync.DeaditeLevel].MinDamage,
            deaditeSettingsData.Deadites[myAiSync.DeaditeLevel].MaxDamage);
        damageInfo.mDirection = myTransform.position;
        damageInfo.mHitPoint = raycastTransform.transform.position;
        damageInfo.mFrom = myAiSync.aiName;
        damageInfo.mHeatShot = false;
        damageInfo.mWeapon = this.WeaponImage;
        damageInfo.mWeaponID = gun.GunID;
        damageInfo.mWeaponType = gun.typeOfGun.ToString();
        damageInfo.mWeaponLevel = 0;
        damageInfo.mWeaponRarity = 0;

        player.GetDamage(damageInfo);

        // The gun is put into AI mode with firing and aiming off before AIInputUpdate runs.
        gun.CanFire = false;
        gun.canAIM = false;
        gun.isAIGun = true;
        gun.AIInputUpdate();

    }

    /// <summary>
    /// Endless coroutine that eases the agent toward a random speed between the level's min and max
    /// speed ratios times 4. It then pauses and repeats.
    /// </summary>
    private IEnumerator SpeedChange()
    {
        var humanSpeed = 4f;
        
        var minSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MinSpeedRatio;
        var maxSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MaxSpeedRatio;

        this.Speed = minSpeed;
        
        while (true)
        {
            float currentSpeed = Speed;
            float newSpeed =  Random.Range(minSpeed, maxSpeed);
            // The blend takes 0.5 to 2 seconds. With 1 second at 60 fps, t grows by about 1/60
            // each frame, and the Speed setter still caps each step at MaxSpeed.
            var accelerationTime = Random.Range(.5f, 2f);
            var t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / accelerationTime;
                Speed = Mathf.Lerp(currentSpeed, newSpeed, t);
                // Speeds strictly between 4 and 6 are snapped down to 4. Only values of 4 or less,
                // or 6 and above, reach the agent.
                if (Speed > 4)
                {
                    if(Speed < 6)
                        Speed = 4;
                }

                if (this.dataHolder.Value.Me.Agent != null)
                {
                    this.dataHolder.Value.Me.Agent.speed = Speed;
                }

                yield return new WaitForEndOfFrame();
            } 
            // The int overload gives a pause of 2 to 9 whole seconds.
            int waitTime = Random.Range(2, 10);
            yield return new WaitForSeconds(waitTime);
        }
    }
    
    /// <summary>
    /// One-shot version of SpeedChange. It picks one random speed with the same 4-to-6 snap and
    /// applies it to the agent if there is one.
    /// </summary>
    private void SetSpeed()
    {
        
        var humanSpeed = 4f;
        
        var minSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MinSpeedRatio;
        var maxSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MaxSpeedRatio;

        this.Speed = Random.Range(minSpeed, maxSpeed);
        if (Speed > 4)
        {
            if (Speed < 6)
                Speed = 4;
        }

        if (this.dataHolder.Value.Me.Agent != null)
        {
            this.dataHolder.Value.Me.Agent.speed = Speed;
        }
    }
    

    /// <summary>
    /// Only y is ever written, so x and z stay zero.
    /// </summary>
    Vector3 onlyB;

    protected void Look()
    {
        if (!this.dataHolder.Value.Enemy.Exist)
        {
            return;
        }

        // Rotates the forward direction part way toward the target each frame, scaled by
        // RotationSpeed times deltaTime.
        this.dataHolder.Value.Me.Agent.transform.forward = Vector3.Slerp(
            this.dataHolder.Value.Me.Agent.transform.forward,
            -(this.dataHolder.Value.Me.Agent.transform.position -
              this.dataHolder.Value.Enemy.AttackTarget.position),
            this.dataHolder.Value.Me.AttackSettings.RotationSpeed * Time.deltaTime);
        // Rebuilding the angles from yaw alone drops any pitch or roll picked up from a target at
        // a different height.
        this.onlyB.y = this.dataHolder.Value.Me.Agent.transform.eulerAngles.y;
        this.dataHolder.Value.Me.Agent.transform.eulerAngles = this.onlyB;
    }
}
