/*
 * Succeeds while the shared enemy data reports an existing enemy and fails otherwise, without
 * changing any state.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace EvmeTra
{
    [TaskCategory("EvmeTra/Enemy")]
    public class IsEnemyFinded : Conditional
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        public override TaskStatus OnUpdate()
        {
            return dataHolder.Value.Enemy.Exist ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
