/*
 * Plain data holder for enemy settings: five wave thresholds as integers, a list of per-enemy
 * stats, and boss entries. Nothing here reads or checks these values.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeaditeSettingsData
{
	public int CanAllJumpAfterWave;
	public int GoOnBackAfterWave;
	public int CantGoOnWallWave;
	public int MaxSpeedAfterWave;
	public int JumpOnPlayerAfterWave;
	
	public List<DeaditeData> Deadites;
	public List<DeaditeBossData> Bosses;

	public class DeaditeData
	{
		public int Health;
		public int MinDamage;
		public int MaxDamage;
		public float SpeedRatio;
		public float MinSpeedRatio;
		public float MaxSpeedRatio;
	}
	
	public class DeaditeBossData
	{
		/// <summary>
		/// Each boss entry pairs one DeaditeType with a list of BossData, so one type can carry
		/// several stat sets.
		/// </summary>
		public DeaditeType BossId;
		public List<BossData> Bosses;
	}
	
	public class BossData
	{
		public int Health;
		public int HealCount;
		public int HealRateTime;
		public int MeleeDamage;
		public int RangeDamage;
		public float Speed;
	}
}
