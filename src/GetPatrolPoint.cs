/*
 * Behavior Designer conditional that gives the unit a movement target only when it has none. With
 * RandomPatrol on, the target is a helper GameObject named after the root plus "_Target", moved to
 * a random NavMesh point; otherwise it is the patrol path's next point. It then points AISync at
 * that target, sets the weapon state and walk speed, and always reports Success.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.AI;

[TaskCategory("EvmeTra/MovePoint")]
[TaskIcon("Assets/Behavior Designer/Editor/Icons/{SkinColor}SelPoint.png")]
public class GetPatrolPoint : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public GameObject tmpGO;

    public override void OnStart()
    {
        // The helper object is looked up by name first, so a restarted task or a second task on
        // the same root reuses it.
        if (tmpGO == null)
        {
            tmpGO = GameObject.Find(transform.root.name + "_Target");
            if (tmpGO == null)
            {
                tmpGO = new GameObject(transform.root.name + "_Target");
            }
        }
        bool pointIsNull = dataHolder.Value.Me.MovementSettings.Target == null;
        if(dataHolder.Value.Me.MovementSettings.RandomPatrol && pointIsNull)
        {
            dataHolder.Value.Me.MovementSettings.Target = GetRandomTarget();
        }
        else if (pointIsNull)
        {
            dataHolder.Value.Me.MovementSettings.Target = dataHolder.Value.Me.MovementSettings.PatrolPath.GetNextPoint();
        }
        // All of this runs only when the target was null at start; a target that already exists is
        // left untouched.
        if (pointIsNull)
        {
            dataHolder.Value.Me.AISync.target = dataHolder.Value.Me.MovementSettings.Target;
            dataHolder.Value.Me.AISync.WeaponState = "Reloading";
            // Without a custom patrol speed, WalkSpeed keeps its current value.
            dataHolder.Value.Me.MovementSettings.WalkSpeed = dataHolder.Value.Me.MovementSettings.UseCustomPatrolSpeed ? dataHolder.Value.Me.MovementSettings.CustomPatrolSpeed : dataHolder.Value.Me.MovementSettings.WalkSpeed;
        }
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }

    private Transform GetRandomTarget()
    {
        Vector3 takePoint = new Vector3();
        //take random target
        if (GetRandomPoint(ref takePoint))
        {
            tmpGO.transform.position = takePoint;
        }
        // The helper transform is returned even when sampling fails, in which case it stays where
        // it was, at the origin after creation.
        return tmpGO.transform;
    }

    private bool GetRandomPoint(ref Vector3 randomPosition)
    {
        float wanderRadius = dataHolder.Value.Me.MovementSettings.RandomPatrolRadius;
        // insideUnitSphere also offsets vertically; SamplePosition then searches the same radius
        // for the nearest NavMesh point, using area mask 1.
        Vector3 randomPos = UnityEngine.Random.insideUnitSphere * wanderRadius;
        randomPos += transform.root.position;
        NavMeshHit hit;
        if (NavMesh.SamplePosition(randomPos, out hit, wanderRadius, 1))
        {
            randomPosition = hit.position;

            return true;
        }
        return false;
    }
}
