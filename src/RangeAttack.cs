/*
 * Runs a ranged enemy's attack as a behavior-tree task. OnStart restarts a stopped agent and
 * copies the gun's fire rate. Each OnUpdate then chases the shared target and turns the root
 * toward it. The distance picks one of three outcomes: too close halts and steps back, within
 * start range opens a timed firing window, and farther away keeps chasing. Inside the window,
 * AtackRange raycasts at the target and damages it only when nothing else blocks the line. Two
 * optional timers end the task early, one when attacks stop and one when the target has been
 * chased too long.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("EvmeTra/Atack")]
public class RangeAttack : Action {

	/// <summary>
	/// Refreshed on each frame inside an open firing window. checkingTime measures from here.
	/// </summary>
	private float lastCheckTime;
	/// <summary>
	/// -1 disables the check. With 5, the task returns Success once 5 seconds pass without a firing
	/// window.
	/// </summary>
	public float checkingTime = -1.0f;
	/// <summary>
	/// -1 disables the moving limit. Otherwise, after this long without attacking, the enemy stops,
	/// records the last known position, marks the target lost and drops it.
	/// </summary>
	public float maxMovingTime = -1;
	private float lastCheckMovingTime = -1;

	private float remainingDistance;

	/// <summary>
	/// Percent chance, 0 to 100, that a hit counts as a headshot.
	/// </summary>
	public int heatShotPercent = 20;

	public BehaviorDataHolderSharedVariable dataHolder;

	public float attackRateTime;
	public float attackRate = 0.3f;
	public float atackDelay = 2.5f;
	public float reloadDelay = 3f;
	public float attackTime;
	public float reloadTime;
	private bool canAtack;
    
    private string weaponImage;

    protected string WeaponImage
    {
        get
        {
            if (weaponImage == null)
            {
                weaponImage = selectWeaponImage(dataHolder.Value.Me.WeaponType);
            }

            return weaponImage;
        }
    }
    
    /// <summary>
    /// Replaced from AttackSettings on each hit against a non-bot target.
    /// </summary>
    private float remoteDmgCoef = 1;

    public float atackCoef = 0.4f;

	public override void OnAwake()
	{
	}

	/// <summary>
	/// Unlike the melee task, both timers are stamped on every start, so each run gets its full
	/// checkingTime and maxMovingTime.
	/// </summary>
	public override void OnStart ()
	{
		this.lastCheckTime = Time.time;
		this.lastCheckMovingTime = Time.time;
		if (this.dataHolder.Value.Me.Agent == null) {
			return;
		}
		if (!this.dataHolder.Value.Me.Agent.isOnNavMesh) {
			return;
		}
		if (this.dataHolder.Value.Me.Agent.isStopped) {
			Vector3 attackTarget = this.dataHolder.Value.Enemy.AttackTarget.position;
			this.dataHolder.Value.Me.SetDestination(attackTarget);
			this.dataHolder.Value.Me.StopAgent(false);
		}

		// Skipped when there is no agent or the agent is off the NavMesh, so an earlier fire rate
		// stays in use.
		this.attackRate = this.dataHolder.Value.Me.Gun.fireRate;
	}

	public override TaskStatus OnUpdate ()
	{
		// Checks run in order: jumping, no target, dead, off-mesh link, the two timers, then
		// chasing and attacking.
		if (this.dataHolder.Value.Me.IsJumping) {
			return TaskStatus.Running;
		}
		if (!this.dataHolder.Value.Enemy.Exist) {
			return TaskStatus.Failure;
		}
		if (this.dataHolder.Value.Me.DamageManager.IsDead) {
			return TaskStatus.Failure;
		}

		bool isOnLink = this.dataHolder.Value.Me.Agent.isOnOffMeshLink;
		this.dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = !isOnLink;
		if (isOnLink) {
			StartCoroutine(this.dataHolder.Value.Me.JumpParabola());
			return TaskStatus.Running;
		}

		if (this.checkingTime != -1.0f && this.lastCheckTime + this.checkingTime < Time.time) {
			this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;
			return TaskStatus.Success;
		}

		if (this.maxMovingTime != -1.0f && this.lastCheckMovingTime + this.maxMovingTime < Time.time) {
			this.lastCheckMovingTime = Time.time;
			this.dataHolder.Value.Me.StopAgent(true);
			this.dataHolder.Value.Enemy.LastKnownPos = this.dataHolder.Value.Enemy.AttackTarget.position;
			this.dataHolder.Value.Enemy.IsTargetLost = true;
			this.dataHolder.Value.Enemy.AttackTarget = null;
			Vector3 stoppedVelocity = new Vector3(0f, 0f, 0f);
			this.dataHolder.Value.Me.AISync.velocity = stoppedVelocity;
			this.dataHolder.Value.Me.Animator.velocity = stoppedVelocity;
			return TaskStatus.Failure;
		}

		if (this.dataHolder.Value.Enemy.Exist) {
			Vector3 targetPosition = this.dataHolder.Value.Enemy.AttackTarget.position;
			this.dataHolder.Value.Me.SetDestination(targetPosition);
			this.dataHolder.Value.Me.AISync.target = this.dataHolder.Value.Enemy.AttackTarget;
			this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;
			this.dataHolder.Value.Me.StopAgent(false);
			this.remainingDistance = (transform.root.position - this.dataHolder.Value.Enemy.AttackTarget.position).magnitude;
		}

		this.Look();

		// Example with atackDelay 2.5 and fireRate 0.3: the window lasts 2.5 seconds and shots
		// fall about every 0.3 seconds, roughly 8 in all, if the clip holds out.
		if (this.canAtack) {
			if (Time.time <= this.attackTime) {
				if (this.attackRateTime < Time.time) {
					this.AtackRange();
					this.attackRateTime = Time.time + this.attackRate;
				}
				this.lastCheckTime = Time.time;
				this.lastCheckMovingTime = Time.time;
			} else {
				// When the window closes, the task ends with Success, and the next start can open
				// a new window.
				this.canAtack = false;
				return TaskStatus.Success;
			}
		}

		// Checked before the start range so that, too close, the enemy halts instead of advancing
		// and steps back.
		if (this.remainingDistance <= this.dataHolder.Value.Me.AttackSettings.MinAtackRange) {
			this.lastCheckMovingTime = Time.time;
			this.dataHolder.Value.Me.StopAgent(true);
			this.dataHolder.Value.Me.Movement.StepBackAfterAttack = true;
			this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;
			return TaskStatus.Success;
		}

		// Opens a window only if none is open. Each frame in this band returns Running.
		if (this.remainingDistance <= this.dataHolder.Value.Me.AttackSettings.StartAtackRange) {
			this.dataHolder.Value.Me.StopAgent(false);
			this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;
			this.lastCheckMovingTime = Time.time;
			this.StartAtackRange();
			return TaskStatus.Running;
		}

		// Beyond start range, the enemy keeps chasing with the agent released.
		this.dataHolder.Value.Me.StopAgent(false);
		this.dataHolder.Value.Me.AISync.velocity = this.dataHolder.Value.Me.Agent.velocity;
		return TaskStatus.Running;
	}

	/// <summary>
	/// Opens a window of atackDelay seconds, delays the first shot by attackRate and refills the
	/// clip.
	/// </summary>
	private void StartAtackRange()
	{
		if (this.canAtack)
		{
			return;
		}
		this.canAtack = true;
		this.attackTime = Time.time + this.atackDelay;
		this.attackRateTime = Time.time + this.attackRate;
		this.dataHolder.Value.Me.Gun.BulletsLeft = this.dataHolder.Value.Me.Gun.bulletsPerClip;
	}

	private Vector3 randomHit;

	private void AtackRange()
	{
		var gun = this.dataHolder.Value.Me.Gun;
		if (gun == null)
		{
		    return;
		}

		if (gun.BulletsLeft <= 0)
		{
		    return;
		}

		var attackTarget = this.dataHolder.Value.Enemy.AttackTarget;
		var dir = attackTarget.position - gun.transform.position;
		RaycastHit rh;
		// The ray is limited to StartAtackRange. If it hits nothing, rh.transform is null and only
		// the yellow miss ray is drawn.
		Physics.Raycast(gun.transform.position, dir, out rh, this.dataHolder.Value.Me.AttackSettings.StartAtackRange);

		// Damage is dealt only when the first collider hit belongs to the target's own hierarchy,
		// that is, when the line of sight is clear.
		if (rh.transform != null && rh.transform.root.Equals(attackTarget.root))
		{
			Debug.DrawRay(gun.transform.position, dir, Color.red);

			Transform raycastTransform = this.dataHolder.Value.Enemy.AttackTarget;
			var myAiSync = this.dataHolder.Value.Me.AISync;
			var otherAiSync = raycastTransform.transform.root.GetComponent<bl_AISync>();
			// The bullet is spent before the dead and team checks, so a blocked friendly shot
			// still uses ammo.
			gun.BulletsLeft--;

			if (this.dataHolder.Value.Me.DamageManager != null && this.dataHolder.Value.Me.DamageManager.IsDead)
			{
				return;
			}

			// In TDM mode a teammate is never damaged.
			if (this.dataHolder.Value.Me.RoomMenu.GetGameMode == GameMode.TDM && otherAiSync != null &&
			    myAiSync.Team == otherAiSync.Team)
			{
				return;
			}

			var distance = Vector3.Distance(raycastTransform.transform.position, transform.position);

			var player = raycastTransform.transform.root.GetComponent<bl_PlayerDamageManager>();
			var damageInfo = new bl_OnDamageInfo();

			if (player == null)
			{
				return;
			}

			damageInfo.mActor = null;
			remoteDmgCoef = this.dataHolder.Value.Me.AttackSettings.RemoteDmgCoef;
			// Against bots the gun damage is scaled by BotVsBotDmgCoef. Otherwise 50 damage with
			// atackCoef 0.4 and RemoteDmgCoef 1 gives 20.
			if (dataHolder.Value.Enemy.IsBot)
			{
				damageInfo.mDamage = gun.damage * this.dataHolder.Value.Me.BotVsBotDmgCoef;
			}
			else
			{
				damageInfo.mDamage = gun.damage * atackCoef * remoteDmgCoef;
			}

			damageInfo.mDirection = transform.position;
			
			
			// Each axis gets its own offset between baseSpread and maxSpread, so the reported hit
			// point is shifted off the target's position.
			float baseSpread = gun.baseSpread;
			float maxSpread = gun.maxSpread;
			randomHit.y = Random.Range(baseSpread, maxSpread);
			randomHit.x = Random.Range(baseSpread, maxSpread);
			randomHit.z = Random.Range(baseSpread, maxSpread);
			

			damageInfo.mHitPoint = raycastTransform.transform.position + randomHit;
			
			damageInfo.mFrom = myAiSync.aiName;
			// Int range 0..100 exclusive. A draw below heatShotPercent makes the hit a headshot,
			// so about heatShotPercent percent of hits come out as headshots.
			damageInfo.mHeatShot = Random.Range(0, 100) < heatShotPercent;
			damageInfo.mWeapon = WeaponImage;
			damageInfo.mWeaponID = gun.GunID;
			damageInfo.mWeaponType = gun.typeOfGun.ToString();
			damageInfo.mWeaponLevel = 0;
			damageInfo.mWeaponRarity = 0;

			player.GetDamage(damageInfo);
            
			gun.CanFire = false;
			gun.canAIM = false;
			gun.isAIGun = true;
			// The crosshair is set to the muzzle before AIInputUpdate.
			gun.CrosshairPosition = gun.muzzlePoint.transform.position;
			gun.AIInputUpdate();
		}
		else
		{
			Debug.DrawRay(gun.transform.position, dir, Color.yellow);
		}
	}

    
    /// <summary>
    /// Same mapping as the melee task: three gun kinds get images, and every other type gets the
    /// empty placeholder.
    /// </summary>
    private string selectWeaponImage(bl_Gun.weaponType type)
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
	/// <summary>
	/// Only turns toward the target. No damage is dealt.
	/// </summary>
	private void AtackMelee()
	{
		this.Look();
	}

	/// <summary>
	/// Slerps the root toward the target at RotationSpeed times deltaTime. It returns false when
	/// there is no gun or target and after each turn, and true only when the target sits exactly at
	/// the gun's position.
	/// </summary>
	protected bool Look()
	{
		var gun = this.dataHolder.Value.Me.Gun;

		if (gun == null || this.dataHolder.Value.Enemy.AttackTarget == null)
		{
			return false;
		}

		var pos = this.dataHolder.Value.Enemy.AttackTarget.position - gun.transform.position;
		if (pos != Vector3.zero)
		{
			var look = Quaternion.LookRotation(pos);
			transform.root.rotation = Quaternion.Slerp(transform.root.rotation, look,
				Time.deltaTime * this.dataHolder.Value.Me.AttackSettings.RotationSpeed);
			return false;
		}

		return true;
	}
}
