/*
 * Picks a random reachable spot near the unit and makes it the patrol target. OnStart skips dead
 * units and, when no marker is set, finds or creates a GameObject named after the root object plus
 * "_Target". It then moves that marker onto a random NavMesh point, assigns its transform as the
 * movement target, and switches walking to the custom patrol speed when that is enabled.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

#region Using
using UnityEngine.AI;

#endregion

namespace EvmeTra
{
    //Search for a random point near the bot and set it as the movement target
    [TaskCategory("EvmeTra/MovePoint")]
    [TaskIcon("Assets/Behavior Designer/Editor/Icons/{SkinColor}SelPoint.png")]
    public class GetNearPoint : Conditional
    {
        public BehaviorDataHolderSharedVariable dataHolder;
        public GameObject tmpGO;


        public override void OnStart()
        {
            if (dataHolder.Value.Me.DamageManager.IsDead) return;
            if (tmpGO == null)
            {
                tmpGO = GameObject.Find(transform.root.name + "_Target");
                if (tmpGO == null)
                    tmpGO = new GameObject(transform.root.name + "_Target");
            }

            dataHolder.Value.Me.MovementSettings.Target = GetRandomTarget();
            dataHolder.Value.Me.MovementSettings.WalkSpeed = dataHolder.Value.Me.MovementSettings.UseCustomPatrolSpeed
                ? dataHolder.Value.Me.MovementSettings.CustomPatrolSpeed
                : dataHolder.Value.Me.MovementSettings.WalkSpeed;
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        private Transform GetRandomTarget()
        {
            var point = new Vector3();
            if (GetRandomPoint(ref point))
            {
                // If sampling fails, the marker keeps its previous position and is still returned
                // as the target.
                tmpGO.transform.position = point;
            }

            return tmpGO.transform;
        }

        private bool GetRandomPoint(ref Vector3 randomPosition)
        {
            float range = dataHolder.Value.Me.MovementSettings.RandomPatrolRadius;
            // The random offset is inside a sphere, so it can also point up or down before
            // sampling snaps it onto the mesh.
            Vector3 randomPoint = UnityEngine.Random.insideUnitSphere * range;
            randomPoint += transform.position;
            NavMeshHit hit;
            // Samples within the same radius on area mask 1, which covers only NavMesh area index
            // 0.
            if (NavMesh.SamplePosition(randomPoint, out hit, range, 1))
            {
                randomPosition = hit.position;
                return true;
            }

            return false;
        }
    }
}
