/*
 * Places the shared move point two units behind this unit on start, or at the patrol path's next
 * point when no enemy exists; the task then succeeds each tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("EvmeTra/MovePoint")]
public class StepBackPoint : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override void OnStart()
    {
        dataHolder.Value.Me.Movement.MovePoint.parent = null;
        dataHolder.Value.Me.Movement.MovePoint.position = GetStepBackPoint();
        dataHolder.Value.Me.MovementSettings.TargetReachedDistance = GetDefaultTargetReachedDistance();
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }

    private Vector3 GetStepBackPoint()
    {
        // With no enemy, the patrol path supplies the point instead.
        if (!dataHolder.Value.Enemy.Exist)
        {
            return GetPointFromPatrolPoint();
        }

        float stepBackDistance = 2f;
        // Example: a root at (0,0,0) facing +Z gives (0,0,-2), two units directly behind.
        return dataHolder.Value.Me.Root.position - dataHolder.Value.Me.Root.forward * stepBackDistance;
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
