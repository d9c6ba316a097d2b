/*
 * Melee-style AI attack for a humanoid that requires a NavMeshAgent. Each call deals damage
 * straight to the target's bl_PlayerDamageManager through GetDamage, then refills and runs its
 * gun's AI update and sets the next AttackRate. It returns early when this AI is dead, when in TDM
 * the target is an AI on the same team, or when the target has no damage manager.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
public class bl_AIHumanoid : bl_SimpleAI
{
	Vector3 randomHit;
    public override void Attack()
	{		
		if (DamageManager != null && DamageManager.IsDead)
			return;

		if (GetGameMode == GameMode.TDM)
		{
			var targetAI = Target.transform.root.GetComponent<bl_SimpleAI>();
			if (targetAI != null)
			{
				if (this.team == targetAI.team)
					return;
			}
		}
				
		float dist = Vector3.Distance(Target.transform.position, this.transform.position);
		float ff = (dist / AttackHalfRange);
		
		bl_PlayerDamageManager dm = Target.transform.root.GetComponent<bl_PlayerDamageManager>();
		bl_OnDamageInfo DamageData = new bl_OnDamageInfo();
		if (dm == null)
			return;

		DamageData.mActor = null;
		// Damage is three times the gun's damage value; for example, 20 becomes 60.
		DamageData.mDamage = (Gun.damage*3);
		DamageData.mDirection = this.transform.position;
		// Offsets the hit point from the target's position by -0.6 to 0.75 vertically and up to
		// 0.2 on each horizontal axis.
		randomHit.y = Random.Range (-0.6f, 0.75f);
		randomHit.x = Random.Range (-0.2f, 0.2f);
		randomHit.z = Random.Range (-0.2f, 0.2f);
		DamageData.mHitPoint = Target.transform.position+randomHit;
		DamageData.mFrom = this.aiName;
		// Random.Range(int, int) excludes its max, so a roll from 0 to 99 below heatShotPercent
		// makes a headshot with that percent chance.
		DamageData.mHeatShot = Random.Range(0, 100) < heatShotPercent ? true : false;
		DamageData.mWeapon = WeaponImage;
        DamageData.mWeaponID = Gun.GunID;
        DamageData.mWeaponType = Gun.typeOfGun.ToString();
        DamageData.mWeaponLevel = 0;
        DamageData.mWeaponRarity = 0;
        dm.GetDamage(DamageData);

		// On every call the gun is set as an AI gun with firing and aiming off and with 10 bullets
		// and 10 clips, before AIInputUpdate runs.
		Gun.CanFire = false;
		Gun.canAIM = false;
		Gun.isAIGun = true;
		Gun.BulletsLeft = 10;
		Gun.NumberOfClips = 10;
		// A zero crosshair position triggers CheckGun and then takes the muzzle point's position.
		if(Gun.CrosshairPosition == Vector3.zero)
		{
			Gun.CheckGun();
			Gun.CrosshairPosition = Gun.muzzlePoint.transform.position;
		}
		Gun.AIInputUpdate();

		// Example: fireRate 0.1 and jitter 0.25 give AttackRate 0.3 + 0.25 = 0.55.
		float jitter = Random.Range(0,0.4f);
		AttackRate = ((Gun.fireRate*3)+jitter);
	}
}
