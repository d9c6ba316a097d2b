/*
 * Serializable pair linking a behavior tree to a deadite type, defaulting to None.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace EvmeTra.App
{
    [System.Serializable]
    public class DeaditeBosses
    {
        public BehaviorTree Tree;

        public DeaditeType Type = DeaditeType.None;
    }
}
