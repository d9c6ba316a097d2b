/*
 * Behavior tree condition that returns Success while the character in the shared data holder is
 * not dead.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("EvmeTra/Me")]
public class IsAlive : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;
    
    public override TaskStatus OnUpdate()
    {
        // A missing holder, character or damage manager gives Failure instead of an exception.
        if (dataHolder.Value == null || dataHolder.Value.Me == null || dataHolder.Value.Me.DamageManager == null)
            return TaskStatus.Failure;
         
        return dataHolder.Value.Me.DamageManager.IsDead? 
            TaskStatus.Failure : TaskStatus.Success;
    }
}
