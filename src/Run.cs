/*
 * Behavior tree action that moves the unit to its move point and ends when it arrives or the
 * enemy's presence changes. OnStart sets the destination. OnUpdate fails while the unit can't
 * move, is stunned, is dead or is afraid, or while the enemy is reloading. Every exit clears the
 * move-order flag through DisablePathfinder.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("EvmeTra/Movement")]
public class Run : Action
{
	public BehaviorDataHolderSharedVariable dataHolder;

	private bool _isTargetFinded;

	private const string ANIMATOR_VELOCITY_X = "VelocityX";

	private const string ANIMATOR_VELOCITY_Y = "VelocityY";

	private const string ANIMATOR_SPEED = "Speed";

	public override void OnStart()
	{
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
		if (dataHolder.Value.Enemy.IsReloadSlug)
		{
			DisablePathfinder();
			return TaskStatus.Failure;
		}
		if (dataHolder.Value.Me.DamageManager.IsDead)
		{
			DisablePathfinder();
			return TaskStatus.Failure;
		}
		if (dataHolder.Value.Me.Effects.InFear)
		{
			DisablePathfinder();
			return TaskStatus.Failure;
		}
		// _isTargetFinded keeps the last seen presence and starts false. An enemy appearing and an
		// enemy vanishing each succeed once per change.
		if (dataHolder.Value.Enemy.Exist != _isTargetFinded)
		{
			_isTargetFinded = dataHolder.Value.Enemy.Exist;
			DisablePathfinder();
			return TaskStatus.Success;
		}
		float sqrMagnitude = (dataHolder.Value.Me.Movement.MovePoint.position - dataHolder.Value.Me.Root.position).sqrMagnitude;
		// Arrival treats TargetReachedDistance as a squared value: with a setting of 1, a unit 0.9
		// away has arrived. Arrival succeeds whether or not an enemy exists.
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
