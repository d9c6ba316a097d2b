/*
 * Behavior tree action that flees toward the unit's move point while it is afraid or the enemy is
 * reloading. OnStart caches the scene's bl_GameManager on first run and sets the destination.
 * OnUpdate fails once neither flee condition holds, or if the unit can't move, is stunned or is
 * dead, and succeeds on arrival. Each exit clears the move-order flag.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("EvmeTra/Movement")]
public class RunAway : Action
{
	public BehaviorDataHolderSharedVariable dataHolder;

	private bl_GameManager _gameManager;

	private const string ANIMATOR_VELOCITY_X = "VelocityX";

	private const string ANIMATOR_VELOCITY_Y = "VelocityY";

	private const string ANIMATOR_SPEED = "Speed";

	public override void OnStart()
	{
		// The lookup happens once per task instance, and later starts reuse the cached reference.
		if (_gameManager == null)
		{
			_gameManager = Object.FindObjectOfType<bl_GameManager>();
		}
		// Heads for the move point; OnUpdate tells when it is reached.
		dataHolder.Value.Me.SetDestination(dataHolder.Value.Me.Movement.MovePoint.position);
		dataHolder.Value.Me.StopAgent(false);
	}

	public override TaskStatus OnUpdate()
	{
		if (!dataHolder.Value.Me.MovementSettings.CanMove || dataHolder.Value.Me.Effects.InStun)
		{
			DisablePathfinder();
			return TaskStatus.Failure;
		}
		if (dataHolder.Value.Me.DamageManager.IsDead)
		{
			DisablePathfinder();
			return TaskStatus.Failure;
		}
		// Fleeing continues as long as either fear or the enemy's reload is active.
		if (!dataHolder.Value.Me.Effects.InFear && !dataHolder.Value.Enemy.IsReloadSlug)
		{
			DisablePathfinder();
			return TaskStatus.Failure;
		}
		float sqrMagnitude = (dataHolder.Value.Me.Movement.MovePoint.position - dataHolder.Value.Me.Root.position).sqrMagnitude;
		if (sqrMagnitude <= dataHolder.Value.Me.MovementSettings.TargetReachedDistance)
		{
			if (dataHolder.Value.Enemy.Exist)
			{
				dataHolder.Value.Me.Movement.StepBackAfterAttack = false;
				DisablePathfinder();
				return TaskStatus.Success;
			}
			dataHolder.Value.Me.Movement.StepBackAfterAttack = false;
			DisablePathfinder();
			return TaskStatus.Success;
		}
		return TaskStatus.Running;
	}

	private void DisablePathfinder()
	{
		dataHolder.Value.Me.MovementSettings.IsMoveOrderRecieved = false;
	}
}
