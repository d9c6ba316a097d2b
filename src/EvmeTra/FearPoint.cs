/*
 * Works out a flee point 30 units from the unit and prepares the movement settings for it. The
 * point is computed once in OnAwake, with Vector3.zero meaning not yet computed. OnStart detaches
 * the movement target from its parent and sets the arrival distance to 0.26, and OnUpdate always
 * succeeds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace EvmeTra
{
    [TaskCategory("EvmeTra/MovePoint")]
    public class FearPoint : Conditional
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        private Vector3 fearPoint = Vector3.zero;

        public override void OnAwake()
        {
            if (fearPoint == Vector3.zero) CalculateFearPoint();
        }

        public override void OnStart()
        {
            dataHolder.Value.Me.MovementSettings.Target.parent = null;
            dataHolder.Value.Me.MovementSettings.TargetReachedDistance = GetDefaultTargetReachedDistance();
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        private void CalculateFearPoint()
        {
            fearPoint = GetFearPoint();
        }

        private Vector3 GetFearPoint()
        {
            Vector3 point = fearPoint;

            // With an enemy, the point lies straight away from it: a unit at (0,0,0) and an enemy
            // at (10,0,0) give (-30,0,0).
            if (point == Vector3.zero && dataHolder.Value.Enemy.Exist)
            {
                Quaternion rotation =
                    Quaternion.LookRotation(dataHolder.Value.Me.Controller.transform.position -
                                            dataHolder.Value.Enemy.Root.position, Vector3.up);
                point = dataHolder.Value.Me.Controller.transform.position + (rotation * Vector3.forward).normalized * 30;
            }
            else if (point == Vector3.zero)
            {
                // Without an enemy, the unit's rotation turned 180 degrees about the up axis puts
                // the point 30 units behind where it faces.
                Quaternion rotation = dataHolder.Value.Me.Controller.transform.rotation *
                                      Quaternion.AngleAxis(180, Vector3.up);
                point = dataHolder.Value.Me.Controller.transform.position + (rotation * Vector3.forward).normalized * 30;
            }

            return point;
        }

        private Transform GetNullParent()
        {
            return null;
        }

        private float GetDefaultTargetReachedDistance()
        {
            return 0.26f;
        }
    }
}
