/*
 * Drives a boss enemy as a Behavior Designer action. Each tick it chases the current attack target
 * on the nav mesh and turns to face it. Once within the gun's effective range, it runs timed
 * shooting, melee, grenade and self-heal cycles. OnStart reads per-level tuning from the BossAsh
 * entry of the PlayFab deadite settings, indexed by the boss's DeaditeLevel, and takes fire rates
 * from the equipped guns. Attack timers are absolute Time.time deadlines that StartAtack resets
 * together, and shooting and grenades each need a raycast that reaches the target's root first.
 * Damage is applied straight to the target's bl_PlayerDamageManager, while the gun and grenade
 * scripts only play their AI fire.
 */
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[TaskCategory("EvmeTra/Atack")]
public class BossAshAttack : Action
{
    /// <summary>
    /// Shared blackboard holding this boss (Me) and its current Enemy; every method reads agent,
    /// animator, guns and sync data through it.
    /// </summary>
    public BehaviorDataHolderSharedVariable dataHolder;
    private float lastCheckTime;
    /// <summary>
    /// -1 acts as an unset marker, so only the first OnStart seeds it and later restarts of the
    /// task keep the earlier value.
    /// </summary>
    private float lastCheckMovingTime = -1f;
    /// <summary>
    /// Straight-line distance from this object's root to the target, refreshed each tick while an
    /// enemy exists; it is compared against gun ranges, not the nav-mesh path length.
    /// </summary>
    private float remainingDistance;

    /// <summary>
    /// Seconds between shots; OnStart overwrites it with the gun's fireRate.
    /// </summary>
    public float attackRate = 0.3f;
    public float attackRateTime;
    public float attackTime;
    public float atackDelay = 2.5f;

    public float attackRateMelee = 0.8f;
    public float attackMeleeRateTime;

    public float attackGrenadeRate = 5f;
    public float attackGrenadeRateTime;

    public float healRate = 10f;
    public float healRateTime;
    public int healCount = 300;
    /// <summary>
    /// Each read raises the boss's maxHealth by 50 + 50 × DeaditeLevel and resets healCount to 300
    /// + 60 × DeaditeLevel, so reading it twice adds the health bonus twice; at level 2 that is
    /// +150 max health and a returned 420.
    /// </summary>
    public int HealCount
    {
        get
        {
            var life = 50+dataHolder.Value.Me.AISync.DeaditeLevel * 50;
            dataHolder.Value.Me.DamageManager.maxHealth += life;
            healCount = 300 + dataHolder.Value.Me.AISync.DeaditeLevel * 60;
            return healCount;
        }
    }

    private float _speed = 4f;
    private float _maxSpeed = 4f;
    private float minSpeed = 1f;
    private int maxSpeedAfterWave = 6;
    private bool useStab = false;
    /// <summary>
    /// The setter caps the value at MaxSpeed; there is no lower bound here, so the value is only as
    /// low as what callers pass.
    /// </summary>
    private float Speed
    {
        get
        {
            return _speed;
        }
        set
        {
            _speed = value;
            if (_speed > MaxSpeed)
                _speed = MaxSpeed;
        }
    }

    /// <summary>
    /// The setter keeps the ceiling at or above minSpeed (1), so a request of 0.5 stores 1.
    /// </summary>
    private float MaxSpeed
    {
        get
        {
            return _maxSpeed;
        }
        set
        {
            _maxSpeed = value;
            if (_maxSpeed < minSpeed)
                _maxSpeed = minSpeed;
        }
    }
    bool canAtack = false;

    bool stopAgentForShoot = false;
    int curWave = 0;

    bool throwingGrenade = false;
    private string weaponImage = "image_weapon_aved_boomstick_ash_03";

    protected string WeaponImage
    {
        get
        {
            if (weaponImage == null)
                weaponImage = SelectWeaponImage(dataHolder.Value.Me.WeaponType);
            return weaponImage;
        }
    }

    /// <summary>
    /// Maps the equipped weapon type to a weapon image key for damage reports; types other than
    /// pistol, machine gun and shotgun fall back to a default key. WeaponImage consults it only
    /// when weaponImage is null.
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

    DeaditeSettingsData deaditeSettingsData;

    List<DeaditeSettingsData.BossData> bossData;

    /// <summary>
    /// Lazily finds the first settings entry whose BossId is BossAsh and caches its per-level list;
    /// if none matches, the field stays null and the search repeats on every read. Callers index it
    /// by DeaditeLevel, so the list needs an entry for each level the boss can spawn at.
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

    /// <summary>
    /// Euler-angle buffer for Look. Only its y is ever written, so its x and z stay zero and the
    /// boss is kept upright.
    /// </summary>
    Vector3 onlyB;

    /// <summary>
    /// Settings are fetched once here, before OnStart, because BossData and the speed helpers read
    /// them.
    /// </summary>
    public override void OnAwake()
    {
        deaditeSettingsData = PlayFabManager.Instance.PlayFabStore.DeaditeSettings;
    }

    /// <summary>
    /// Prepares a new run of the task. If the agent is missing or off the nav mesh it returns early
    /// and leaves fire rates, speed and heal interval at their previous values.
    /// </summary>
    public override void OnStart()
    {
        lastCheckTime = Time.time;

        if (lastCheckMovingTime == -1f)
            lastCheckMovingTime = Time.time;

        if (dataHolder.Value.Me.Agent == null)
        {
            return;
        }

        if (!dataHolder.Value.Me.Agent.isOnNavMesh)
        {
            return;
        }

        // A stopped agent is given the target's position as destination again before StopAgent is
        // called with stopAgentForShoot (false).
        if (dataHolder.Value.Me.Agent.isStopped)
        {
            var enemyPosition = dataHolder.Value.Enemy.AttackTarget.position;
            dataHolder.Value.Me.SetDestination(enemyPosition);
            dataHolder.Value.Me.StopAgent(stopAgentForShoot);
        }

        // Inspector defaults are replaced here by the guns' own fire rates.
        attackRate = dataHolder.Value.Me.Gun.fireRate;
        attackRateMelee = dataHolder.Value.Me.MeleeGun.fireRate;

        dataHolder.Value.Me.Animator.Anim.SetFloat("MeleeSpeedCoefficient", dataHolder.Value.Me.Gun.meleeSpeed);

        dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = true;

        dataHolder.Value.Me.AISync.MeleeAttack = false;

        // The ceiling is set before Speed, so the level's speed is clamped to 8; a configured 10
        // becomes 8.
        MaxSpeed = 8;

        Speed = BossData[dataHolder.Value.Me.AISync.DeaditeLevel].Speed;
        healRate = BossData[dataHolder.Value.Me.AISync.DeaditeLevel].HealRateTime;
    }

    /// <summary>
    /// Fails when the target is gone or the boss is dead, and keeps running during jumps. Returns
    /// Success whenever the target is out of gun range or hidden from the shot raycast, so the tree
    /// can re-evaluate; it returns Running while the attack cycle continues.
    /// </summary>
    public override TaskStatus OnUpdate()
    {
        if (!dataHolder.Value.Enemy.Exist)
        {
            if(dataHolder.Value.Me.Animator != null && dataHolder.Value.Me.Animator.Anim != null)
                dataHolder.Value.Me.AISync.MeleeAttack = false;
            return TaskStatus.Failure;
        }

        if (dataHolder.Value.Me.DamageManager == null || dataHolder.Value.Me.DamageManager.IsDead)
        {
            return TaskStatus.Failure;
        }

        if (dataHolder.Value.Me.IsJumping)
            return TaskStatus.Running;

        // Off-mesh links are crossed by a jump coroutine; Grounded is cleared for the animator and
        // the tick ends there.
        bool isOnOffLink = dataHolder.Value.Me.Agent.isOnOffMeshLink;

        dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = !isOnOffLink;
        if (isOnOffLink)
        {
            StartCoroutine(dataHolder.Value.Me.JumpParabola());
            return TaskStatus.Running;
        }

        if (dataHolder.Value.Enemy.Exist)
        {

            var enemyPosition = dataHolder.Value.Enemy.AttackTarget.position;

            dataHolder.Value.Me.SetDestination(enemyPosition);

            dataHolder.Value.Me.AISync.target = dataHolder.Value.Enemy.AttackTarget;
            dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;

            // Speed has already been clamped by MaxSpeed, so the agent always gets the capped
            // value.
            dataHolder.Value.Me.Agent.speed = Speed;
            dataHolder.Value.Me.StopAgent(stopAgentForShoot);
            remainingDistance = (transform.root.position - dataHolder.Value.Enemy.AttackTarget.position).magnitude;
        }

        Look();

        // Example: with effectiveRange 20, a distance of 15 starts the attack cycle, while 25
        // clears canAtack and MeleeAttack and returns Success.
        var attackRange = dataHolder.Value.Me.Gun.effectiveRange;
        if (remainingDistance <= attackRange)
        {
            lastCheckMovingTime = Time.time;
            dataHolder.Value.Me.StopAgent(stopAgentForShoot);
            dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
            if (!canAtack)
            {
                StartAtack();
            }
        }
        else
        {
            lastCheckMovingTime = Time.time;
            dataHolder.Value.Me.StopAgent(stopAgentForShoot);
            dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
            canAtack = false;
            dataHolder.Value.Me.AISync.MeleeAttack = false;
            return TaskStatus.Success;
        }

        // Heals at most once per healRate seconds, and StartAtack's reset of healRateTime delays
        // the first heal. The amount comes from the level's HealCount entry, not the HealCount
        // property.
        if (Time.time > healRateTime)
        {
            dataHolder.Value.Me.DamageManager.health += BossData[dataHolder.Value.Me.AISync.DeaditeLevel].HealCount;
            healRateTime = Time.time + healRate;
        }

        if (canAtack)
        {
            // A grenade needs line of sight within effectiveRange: the raycast must hit something
            // whose root is the target's root. The timer moves forward only when a throw starts,
            // so a blocked view retries on the next tick.
            if (Time.time > attackGrenadeRateTime)
            {

                bl_Gun _gun = dataHolder.Value.Me.Gun;
                var enemy = dataHolder.Value.Enemy.AttackTarget;
                Vector3 direction = enemy.position - _gun.transform.position;
                RaycastHit hit;
                Physics.Raycast(_gun.transform.position, direction, out hit, dataHolder.Value.Me.Gun.effectiveRange);
                if (hit.transform != null && hit.transform.root.Equals(enemy.root))
                {
                    StartCoroutine(StartThrowGrenade(0.5f));
                    attackGrenadeRateTime = Time.time + attackGrenadeRate;
                }
            }


            // No shots are fired while a grenade is being thrown. throwingGrenade is cleared by
            // the grenade's end callback, or at once when the boss has no grenade.
            if (Time.time > attackRateTime && !throwingGrenade)
            {
                bl_Gun _gun = dataHolder.Value.Me.Gun;
                var enemy = dataHolder.Value.Enemy.AttackTarget;
                Vector3 direction = enemy.position - _gun.transform.position;
                RaycastHit hit;
                // Shots use the gun's range rather than effectiveRange for the sight check. If
                // something else is hit first, the tick returns Success and skips melee.
                Physics.Raycast(_gun.transform.position, direction, out hit, dataHolder.Value.Me.Gun.range);
                if (hit.transform != null && hit.transform.root.Equals(enemy.root))
                {
                    Atack();
                    lastCheckTime = Time.time;
                    lastCheckMovingTime = Time.time;

                    attackTime = Time.time + atackDelay;
                    attackRateTime = Time.time + attackRate;
                } else
                {
                    return TaskStatus.Success;
                }

            }

            // Melee happens only when the target is within the melee gun's range and the melee
            // timer has expired; StopAgent(true) is used during the strike and StopAgent(false)
            // otherwise.
            if (Time.time > attackMeleeRateTime && remainingDistance <= dataHolder.Value.Me.MeleeGun.range)
            {
                attackMeleeRateTime = Time.time + attackRateMelee;
                dataHolder.Value.Me.StopAgent(true);
                AtackMelee();
            }
            else
                dataHolder.Value.Me.StopAgent(false);

            return TaskStatus.Running;
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Opens the attack cycle with every deadline set relative to now. The first shot comes after
    /// attackRate, the first grenade after attackGrenadeRate (5 s by default) and the first heal
    /// after healRate; the clip is also refilled.
    /// </summary>
    private void StartAtack()
    {
        if (canAtack) return;
        dataHolder.Value.Me.AISync.MeleeAttack = true;
        canAtack = true;
        attackTime = Time.time + atackDelay;
        attackRateTime = Time.time + attackRate;
        attackMeleeRateTime = Time.time + attackRateMelee;
        attackGrenadeRateTime = Time.time + attackGrenadeRate;
        healRateTime = Time.time + healRate;
        dataHolder.Value.Me.Gun.BulletsLeft = dataHolder.Value.Me.Gun.bulletsPerClip;
    }

    /// <summary>
    /// Fires only while the attack cycle is open.
    /// </summary>
    private void CheckAtack()
    {
        if (canAtack)
        {
            Atack();
        }
    }

    /// <summary>
    /// Plays a random upper-body attack animation and applies the level's RangeDamage directly to
    /// the target's damage manager. It then lets the gun play its AI fire from one unit in front of
    /// the root.
    /// </summary>
    private void Atack()
    {
        Animator anim = dataHolder.Value.Me.Animator.Anim;

        // Integer Random.Range excludes the upper bound, so MeleeType is 0 to 3.
        int meleeTypeId = Random.Range(0, 4);
        dataHolder.Value.Me.Animator.Anim.SetInteger("MeleeType", meleeTypeId);
        // MeleeAttack is raised only when the upper-body layer is not already in a melee-tagged
        // state.
        bool isMelee = anim.GetCurrentAnimatorStateInfo(anim.GetLayerIndex("UpBodyLayer")).IsTag("melee");
        if (!isMelee)
        {
            dataHolder.Value.Me.AISync.MeleeAttack = true;
        }

        bl_Gun _gun = dataHolder.Value.Me.Gun;

        Transform enemy = dataHolder.Value.Enemy.AttackTarget;

        Vector3 direction = enemy.position - _gun.transform.position;

        Debug.DrawRay(_gun.transform.position, direction, Color.red);

        if (dataHolder.Value.Me.DamageManager != null && dataHolder.Value.Me.DamageManager.IsDead)
        {
            return;
        }

        //friendly fire off (for team mode - ED) and not setting damage to other AIs
        if (dataHolder.Value.Me.RoomMenu.GetGameMode == GameMode.ED
            && enemy.transform.root.GetComponent<bl_AISync>() != null
            && dataHolder.Value.Me.AISync.Team == enemy.transform.root.GetComponent<bl_AISync>().Team)
        {
            return;
        }

        bl_PlayerDamageManager ai = enemy.transform.root.GetComponent<bl_PlayerDamageManager>();

        bl_OnDamageInfo info = new bl_OnDamageInfo();
        // A target with no bl_PlayerDamageManager on its root takes no damage, and the gun effect
        // is not played either.
        if (ai == null)
        {
            return;
        }
        // mActor is left null, and the source is identified by the AI name in mFrom.
        info.mActor = null;
        info.mDamage = BossData[dataHolder.Value.Me.AISync.DeaditeLevel].RangeDamage;
        info.mDirection = transform.position;
        info.mHitPoint = enemy.transform.position;
        info.mFrom = dataHolder.Value.Me.AISync.aiName;
        info.mHeatShot = false;
        info.mWeapon = WeaponImage;
        info.mWeaponID = _gun.GunID;
        info.mWeaponType = _gun.typeOfGun.ToString();
        info.mWeaponLevel = 0;
        info.mWeaponRarity = 0;
        ai.GetDamage(info);

        // The gun is put in AI mode so that AIInputUpdate plays its effect from the given position
        // and rotation instead of player input.
        _gun.CanFire = false;
        _gun.canAIM = false;
        _gun.isAIGun = true;

        Vector3 aiGunPosition = transform.root.position + transform.root.forward;
        _gun.AiGunPosition = aiGunPosition;
        _gun.AiGunRotation = transform.root.rotation;

        _gun.AIInputUpdate();

    }

    /// <summary>
    /// Toggles on every call, so the UseStab trigger is set on every second melee strike and set
    /// again attackRateMelee seconds later by EndUseStab.
    /// </summary>
    private void UseStab()
    {
        useStab = !useStab;

        if (useStab)
        {
            dataHolder.Value.Me.Animator.Anim.SetTrigger("UseStab");
            StartCoroutine(EndUseStab(attackRateMelee));
        }

    }

    /// <summary>
    /// Same damage path as Atack, but with the melee gun, its fixed meleeTypeID and the level's
    /// MeleeDamage. No sight raycast is done here, only the range check in OnUpdate.
    /// </summary>
    private void AtackMelee()
    {
        bl_Gun _gun = dataHolder.Value.Me.MeleeGun;

        dataHolder.Value.Me.Animator.Anim.SetInteger("MeleeType", _gun.meleeTypeID);

        UseStab();

        dataHolder.Value.Me.AISync.MeleeAttack = true;


        Transform enemy = dataHolder.Value.Enemy.AttackTarget;

        if (dataHolder.Value.Me.DamageManager != null && dataHolder.Value.Me.DamageManager.IsDead)
        {
            return;
        }

        //friendly fire off (for team mode - ED) and not setting damage to other AIs
        if (dataHolder.Value.Me.RoomMenu.GetGameMode == GameMode.ED
            && enemy.transform.root.GetComponent<bl_AISync>() != null
            && dataHolder.Value.Me.AISync.Team == enemy.transform.root.GetComponent<bl_AISync>().Team)
        {
            return;
        }

        bl_PlayerDamageManager ai = enemy.transform.root.GetComponent<bl_PlayerDamageManager>();

        bl_OnDamageInfo info = new bl_OnDamageInfo();
        if (ai == null)
        {
            return;
        }
        info.mActor = null;
        info.mDamage = BossData[dataHolder.Value.Me.AISync.DeaditeLevel].MeleeDamage;
        info.mDirection = transform.position;
        info.mHitPoint = enemy.transform.position;
        info.mFrom = dataHolder.Value.Me.AISync.aiName;
        info.mHeatShot = false;
        info.mWeapon = WeaponImage;
        info.mWeaponID = _gun.GunID;
        info.mWeaponType = _gun.typeOfGun.ToString();
        info.mWeaponLevel = 0;
        info.mWeaponRarity = 0;
        ai.GetDamage(info);

        _gun.CanFire = false;
        _gun.canAIM = false;
        _gun.isAIGun = true;

        _gun.AIInputUpdate();
    }


    /// <summary>
    /// Sets throwingGrenade first so shooting pauses, then hides and disables the main gun and
    /// starts the wind-up animation. The grenade is released after waitTime seconds.
    /// </summary>
    IEnumerator StartThrowGrenade(float waitTime)
    {
        throwingGrenade = true;



        dataHolder.Value.Me.Gun.DisableWeapon(DoubleGunHelper.Hand.Unknow, true);


        dataHolder.Value.Me.Gun.gameObject.SetActive(false);

        Animator Animator = dataHolder.Value.Me.Animator.Anim;
        if (null != Animator)
        {
            Animator.SetTrigger("UseGranede");
        }


        yield return new WaitForSeconds(waitTime);

        ThrowGrenade(false);
    }

    IEnumerator EndUseStab(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        dataHolder.Value.Me.Animator.Anim.SetTrigger("UseStab");

    }

    /// <summary>
    /// The timeout flag is passed straight to GrenadeFire, and the grenade is placed one unit in
    /// front of the root, matching the shooting position.
    /// </summary>
    private void ThrowGrenade(bool timeout)
    {
        Animator Animator = dataHolder.Value.Me.Animator.Anim;
        if (null != Animator)
        {
            Animator.SetTrigger("ThrowGranade");
        }



        bl_Gun myGrenadeScript = dataHolder.Value.Me.AISync.Grenade;
        if (myGrenadeScript)
        {
            Vector3 aiGunPosition = transform.root.position + transform.root.forward;


            myGrenadeScript.gameObject.SetActive(true);

            myGrenadeScript.AiGunPosition = aiGunPosition;
            myGrenadeScript.AiGunRotation = transform.root.rotation;


            myGrenadeScript.GrenadeFire(timeout);

            myGrenadeScript.endOfThrowGrenade = new System.Action(() =>
            {
                EndOfThrowGrenade();
            });
        }
        else
        {
            throwingGrenade = false;
            dataHolder.Value.Me.Gun.EnableWeapon(DoubleGunHelper.Hand.Unknow);
            dataHolder.Value.Me.Gun.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Undoes StartThrowGrenade: the main gun is enabled and shown again, and the grenade object is
    /// hidden.
    /// </summary>
    void EndOfThrowGrenade()
    {
        throwingGrenade = false;

        dataHolder.Value.Me.Gun.EnableWeapon(DoubleGunHelper.Hand.Unknow);


        dataHolder.Value.Me.Gun.gameObject.SetActive(true);
        dataHolder.Value.Me.AISync.Grenade.gameObject.SetActive(false);
    }


    /// <summary>
    /// Endless coroutine that eases the agent speed toward a random target between the level's min
    /// and max ratios of a base speed of 4, then holds it for a while. Example: ratios 0.5 and 1.5
    /// give a range of 2 to 6, and a target of 5 is snapped to 4 during the ramp. The local
    /// minSpeed hides the field of the same name.
    /// </summary>
    IEnumerator SpeedChange()
    {
        float humanSpeed = 4f; // твоя скорость
        float minSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MinSpeedRatio;
        float maxSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MaxSpeedRatio;
        Speed = minSpeed; // с какой-то начинаем

        while (true)
        {

            float currentSpeed = Speed;
            float newSpeed = Random.Range(minSpeed, maxSpeed); // следующая скорость

            float accelerationTime = Random.Range(0.5f, 2f); // сколько секунд разгоняемся
            float t = 0f;

            while (t < 1f)
            {
                // t reaches 1 after accelerationTime seconds (0.5 to 2), advancing once per end of
                // frame.
                t += Time.deltaTime / accelerationTime;
                Speed = Mathf.Lerp(currentSpeed, newSpeed, t);

                // Values strictly between 4 and 6 are pulled down to 4, so the speed skips that
                // band; the Speed setter also caps anything above MaxSpeed.
                if (Speed > 4 && Speed < 6)
                    Speed = 4;

                if (dataHolder.Value.Me.Agent != null)
                    dataHolder.Value.Me.Agent.speed = Speed; // реально двигаем AI с динамичной скоростью

                yield return new WaitForEndOfFrame();
            }

            // The integer overload makes the pause a whole 2 to 9 seconds.
            int waitTime = Random.Range(2, 10); // через сколько секунд менять поведение снова
            yield return new WaitForSeconds(waitTime);
        }
    }

    /// <summary>
    /// One-shot form of SpeedChange: picks a random speed in the level's range at once, with the
    /// same 4–6 band snap and MaxSpeed cap.
    /// </summary>
    void SetSpeed()
    {
        float humanSpeed = 4f; // твоя скорость
        float minSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MinSpeedRatio;
        float maxSpeed = humanSpeed * deaditeSettingsData.Deadites[dataHolder.Value.Me.AISync.DeaditeLevel].MaxSpeedRatio;
        Speed = Random.Range(minSpeed, maxSpeed); // следующая скорость
        
        if (Speed > 4 && Speed < 6)
            Speed = 4;

        if (dataHolder.Value.Me.Agent != null)
            dataHolder.Value.Me.Agent.speed = Speed; // реально двигаем AI с динамичной скоростью
    }

    /// <summary>
    /// Look to the enemy target.
    /// </summary>
    protected void Look()
    {

        if (!dataHolder.Value.Enemy.Exist)
        {
            return;
        }

        // Turns the agent's forward a fraction RotationSpeed × deltaTime of the way toward the
        // target each tick; Slerp clamps the fraction, so a value of 1 or more snaps straight to
        // it.
        dataHolder.Value.Me.Agent.transform.forward = Vector3.Slerp(dataHolder.Value.Me.Agent.transform.forward,
           -(dataHolder.Value.Me.Agent.transform.position - dataHolder.Value.Enemy.AttackTarget.position),
           dataHolder.Value.Me.AttackSettings.RotationSpeed * Time.deltaTime);

        // Only the yaw is kept, dropping any pitch or roll the Slerp introduced when the target
        // sits higher or lower.
        onlyB.y = dataHolder.Value.Me.Agent.transform.eulerAngles.y;
        dataHolder.Value.Me.Agent.transform.eulerAngles = onlyB;
    }
}
