/*
 * Tutorial AI that, while tracing is on, picks the nearest eligible player within look range, then
 * looks at and attacks it while in range. Update first feeds a per-frame velocity estimate to
 * AISync, then either searches PlayersInRoom for a target or, once Target is set, calls Look and
 * CheckAtackTime by distance. Attack applies damage straight to the target's damage manager,
 * drives the gun's AI fire with refilled ammo, and sets the next AttackRate from the gun's fire
 * rate plus a random delay that grows at every clip or tenth shot.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
public class bl_AITutor : bl_SimpleAI
{
    Vector3 randomHit;
    private int countFire;
    private Vector3 CurPos, PrevPos;

    [SerializeField] private bool _traceTarget = false;
    public bool TraceTarget
    {
        get => _traceTarget;
        set =>_traceTarget = value;
    }

    [SerializeField] private bool _canFire=false;
    public bool CanFire
    {
        get => _canFire;
        set => _canFire = value;
    }

    public float moveSpeedCoef = 2.5f;

    private Vector3 moveVelocity;

    private Vector3 _oldPosition;

    protected override void OnEnable()
    {
        // Seeding the last position on enable keeps the first velocity sample from spanning the
        // time the object was disabled.
        _oldPosition = transform.position;
        GetComponent<bl_PlayerAnimator>().effect = 0;
    }


    protected override void Update()
    {
        ProcessMoveAnimation();
        if (TraceTarget)
        {
            if (Target == null)
            {
                // Starts one beyond LookRange so any player found inside range beats it; players
                // at exactly zero distance are skipped.
                float distance = LookRange + 1;
                Transform target = null;
                foreach (var p in PlayersInRoom)
                {
                    Team enumTeam = GetTeamEnum(p.Value);
                    if (p.Key != null)
                    {
                        // Outside FFA teammates are skipped; in FFA every player is a candidate
                        // here, and Attack later drops same-team AI targets.
                        if (GetGameMode != GameMode.FFA && enumTeam == team) { continue; }
                        float d = Vector3.Distance(p.Key.position, transform.position);
                        if (d != 0 && d < LookRange && distance > d)
                        {
                            distance = d;
                            target = p.Key;
                        }
                    }
                }

                if (target != null)
                {
                    SetAtackRange();
                    GetTarget(target);
                }
            }
            else
            {
                float distance = Vector3.Distance(Target.position, transform.position);
                if (distance < LookRange)
                {
                    Look();
                }

                if (distance < AttackRange)
                {
                    CheckAtackTime(distance);
                }
            }
        }
    }

    private void ProcessMoveAnimation()
    {
        // A frame without movement reports zero velocity and leaves the stored position unchanged.
        if (_oldPosition == transform.position)
        {
            AISync.velocity = Vector3.zero;
            return;
        }
            
        // Velocity is displacement over smoothed frame time, e.g. 0.1 units moved over 0.02 s
        // gives 5 units per second.
        moveVelocity =  (transform.position - _oldPosition) / Time.smoothDeltaTime;
        AISync.velocity = moveVelocity;
        _oldPosition = transform.position;
    }

    public override void Attack()
    {
        // Since && binds tighter than ||, the death check only runs when DamageManager exists.
        if (!CanFire || DamageManager != null && DamageManager.IsDead) { return; }
        if (GetGameMode == GameMode.FFA)
        {
            bl_SimpleAI aTarget = Target.transform.root.GetComponent<bl_SimpleAI>();
            if (aTarget != null && team == aTarget.team)
            {
                return;
            }
        }

        float targetDistance = Vector3.Distance(Target.transform.position, transform.position);
        float normalizeDistance = targetDistance / AttackHalfRange;
        float random = Random.Range(0, 1f);
        bl_PlayerDamageManager dm = Target.transform.root.GetComponent<bl_PlayerDamageManager>();
        bl_OnDamageInfo onDamage = new bl_OnDamageInfo();
        // Targets without a damage manager end the attack before any damage, gun update or
        // AttackRate change.
        if (dm == null) { return; }
        {
            onDamage.mActor = null;
            // Damage is triple the gun's base damage and goes directly to the target's damage
            // manager.
            onDamage.mDamage = Gun.damage * 3;
            onDamage.mDirection = transform.position;
            // The hit point is jittered around the target's position, wider vertically (-0.6 to
            // 0.75) than sideways (±0.2).
            randomHit.y = Random.Range(-0.6f, 0.75f);
            randomHit.x = Random.Range(-0.2f, 0.2f);
            randomHit.z = Random.Range(-0.2f, 0.2f);
            onDamage.mHitPoint = Target.transform.position + randomHit;
            onDamage.mFrom = aiName;
            onDamage.mHeatShot = (UnityEngine.Random.Range(0, 100) < heatShotPercent ? true : false);
            onDamage.mWeapon = this.WeaponImage;
            onDamage.mWeaponID = Gun.GunID;
            onDamage.mWeaponType = Gun.typeOfGun.ToString();
            onDamage.mWeaponLevel = 0;
            onDamage.mWeaponRarity = 0;
            dm.GetDamage(onDamage);

            // Gun state is reset for AI use before each AIInputUpdate: aiming off, ammo refilled
            // to 10, crosshair at the muzzle.
            Gun.CanFire = false;
            Gun.canAIM = false;
            Gun.isAIGun = true;
            Gun.BulletsLeft = 10;
            Gun.NumberOfClips = 10;
            Gun.CrosshairPosition = Gun.muzzlePoint.transform.position;
            Gun.AIInputUpdate();
        }
        // The next delay is fireRate plus 0 to 0.2 s; when countFire reaches the clip size or 10,
        // it resets and the extra becomes 1 to 1.5 s, e.g. a 30-round clip pauses after every 10th
        // shot.
        float increaseRate = Random.Range(0, 0.2f);
        countFire += 1;
        if (countFire >= Gun.bulletsPerClip || countFire >= 10)
        {
            increaseRate = Random.Range(1f, 1.5f);
            countFire = 0;
        }
        AttackRate = Gun.fireRate + increaseRate;
    }
}
