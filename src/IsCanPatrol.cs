/*
 * Behavior tree condition that returns Success when the character's movement settings allow
 * patrolling, otherwise Failure.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("EvmeTra/Move")]
public class IsCanPatrol : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;
    
    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Me.MovementSettings.CanPatrol? TaskStatus.Success : TaskStatus.Failure;
    }
}
