/*
 * Behavior tree action that drives the unit toward its move point until it arrives or an enemy
 * exists. OnStart issues the destination once. OnUpdate then fails if the unit can't move, is
 * stunned, dead or afraid, and succeeds on an enemy or on arrival. Each exit runs
 * DisablePathfinder, which clears the move order and resets the lost-target state.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Slugterra/Movement")]
public class MoveToLastKnownPos : Action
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
		if (dataHolder.Value.Enemy.Exist)
		{
			DisablePathfinder();
			return TaskStatus.Success;
		}
		float sqrMagnitude = (dataHolder.Value.Me.Movement.MovePoint.position - dataHolder.Value.Me.Root.position).sqrMagnitude;
		// The squared distance is compared to TargetReachedDistance as is, so a setting of 4
		// counts the unit as arrived within 2 units.
		if (sqrMagnitude <= dataHolder.Value.Me.MovementSettings.TargetReachedDistance)
		{
			dataHolder.Value.Me.Movement.StepBackAfterAttack = false;
			DisablePathfinder();
			return TaskStatus.Success;
		}
		return TaskStatus.Running;
	}

	private void DisablePathfinder()
	{
		// On every exit the lost-target flag is cleared and the post-loss delay flag is raised.
		dataHolder.Value.Me.MovementSettings.IsMoveOrderRecieved = false;
		dataHolder.Value.Enemy.IsTargetLost = false;
		dataHolder.Value.Me.UnitSettings.DelayAfterLoseTarget = true;
	}
}
