/*
 * Places the shared move point at the enemy's last known position on start and sets its reach
 * distance, then succeeds each tick for a later move task.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("EvmeTra/MovePoint")]
public class LastKnownPoint : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override void OnStart()
    {
        // Unparenting before setting the position keeps the point fixed in world space.
        dataHolder.Value.Me.Movement.MovePoint.parent = null;
        dataHolder.Value.Me.Movement.MovePoint.position = LastKnownPos();
        dataHolder.Value.Me.MovementSettings.TargetReachedDistance = GetDefaultTargetReachedDistance();
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }

    public Vector3 LastKnownPos()
    {
        return dataHolder.Value.Enemy.LastKnownPos;
    }

    private float GetDefaultTargetReachedDistance()
    {
        return 0.26f;
    }
}
