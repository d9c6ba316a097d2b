/*
 * Moves the unit's existing movement target to a retreat position and sets a 0.26 reach distance.
 * The position is the patrol path's next point when patrolling with a path, otherwise the unit's
 * own root position. The task always reports Success.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
/// <summary>
/// Get point to retreat.
/// </summary>
[TaskCategory("EvmeTra/MovePoint")]
public class RetreatPoint : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override void OnStart()
    {
        // Requires Target to be set. It is detached first so the world position written next is
        // not carried along by a former parent.
        dataHolder.Value.Me.MovementSettings.Target.parent = null;
        dataHolder.Value.Me.MovementSettings.Target.position = GetRetreatPoint();
        dataHolder.Value.Me.MovementSettings.TargetReachedDistance = GetDefaultTargetReachedDistance();
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }

    #region Private Methods
    private Vector3 GetRetreatPoint()
    {
        if (dataHolder.Value.Me.MovementSettings.CanPatrol && dataHolder.Value.Me.MovementSettings.PatrolPath != null)
        {
            return GetPointFromPatrolPoint();
        }

        // With no patrol path, the retreat point is where the unit already stands.
        return dataHolder.Value.Me.Root.position;
    }
    #endregion

    #region Point positions
    private Vector3 GetPointFromPatrolPoint()
    {
        return dataHolder.Value.Me.MovementSettings.PatrolPath.GetNextPoint().position;
    }

    private float GetDefaultTargetReachedDistance()
    {
        return 0.26f;
    }
    #endregion
}
