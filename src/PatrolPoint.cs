/*
 * On start, detaches the shared move point from its parent and sets the reach distance to 0.26,
 * without changing the point's position; each tick then succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("EvmeTra/MovePoint")]
public class PatrolPoint : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override void OnStart()
    {
        // Unity keeps the world position when the parent is cleared.
        dataHolder.Value.Me.Movement.MovePoint.parent = null;
        dataHolder.Value.Me.MovementSettings.TargetReachedDistance = GetDefaultTargetReachedDistance();
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }

    private Vector3 GetPointFromPatrolPoint()
    {
        return dataHolder.Value.Me.MovementSettings.PatrolPath.GetNextPoint().position;
    }

    private float GetDefaultTargetReachedDistance()
    {
        return 0.26f;
    }
}
