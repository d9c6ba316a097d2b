/*
 * Two conditions over the shared data. IsHaveTarget succeeds whenever a movement target is
 * assigned.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace EvmeTra
{
    [TaskCategory("Shooter/Me")]
    public class IsHaveTarget : Conditional
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        public override TaskStatus OnUpdate()
        {
            return dataHolder.Value.Me.MovementSettings.Target == null ? TaskStatus.Failure : TaskStatus.Success;
        }
    }

    public class IsTargetClearlyVisible : Conditional
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        public override TaskStatus OnUpdate()
        {
            // Fails without an enemy root or its own controller. Past that, only units that are
            // not range attackers succeed, so range attackers always get Failure.
            if (dataHolder.Value.Enemy.Root == null || dataHolder.Value.Me.Controller == null)
                return TaskStatus.Failure;

            if (!dataHolder.Value.Me.AttackSettings.IsRangeAttacker)
                return TaskStatus.Success;

            return TaskStatus.Failure;
        }
    }
}
