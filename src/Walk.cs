/*
 * Movement action whose OnStart does nothing and whose OnUpdate fails on every tick, so the task
 * never moves the unit.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("EvmeTra/Movement")]
public class Walk : Action
{
	public BehaviorDataHolderSharedVariable dataHolder;

	private bool _isTargetFinded;

	private const string ANIMATOR_VELOCITY_X = "VelocityX";

	private const string ANIMATOR_VELOCITY_Y = "VelocityY";

	private const string ANIMATOR_SPEED = "Speed";

	public override void OnStart()
	{
	}

	public override TaskStatus OnUpdate()
	{
		return TaskStatus.Failure;
	}

	private void DisablePathfinder()
	{
		dataHolder.Value.Me.MovementSettings.IsMoveOrderRecieved = false;
		// The velocity and speed parameters are zeroed only when both the controller and its
		// animator are present.
		if (dataHolder.Value.Me.Controller != null && dataHolder.Value.Me.Controller.Animator != null)
		{
			dataHolder.Value.Me.Controller.Animator.SetFloat(ANIMATOR_VELOCITY_X, 0f);
			dataHolder.Value.Me.Controller.Animator.SetFloat(ANIMATOR_VELOCITY_Y, 0f);
			dataHolder.Value.Me.Controller.Animator.SetFloat(ANIMATOR_SPEED, 0f);
		}
	}
}
