/*
 * Behavior tree condition that returns Success when the character's movement settings allow
 * moving, otherwise Failure.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("EvmeTra/Move")]
public class IsCanMove : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;
    
    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Me.MovementSettings.CanMove? TaskStatus.Success : TaskStatus.Failure;
    }
}
