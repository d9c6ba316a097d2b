/*
 * Behavior tree condition that returns Success when the character's attack settings allow
 * shooting, otherwise Failure.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Shooter/Me")]
public class IsCanShoot : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;
    
    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Me.AttackSettings.CanShoot? TaskStatus.Success : TaskStatus.Failure;
    }
}
