using BehaviorDesigner.Runtime.Tasks;
 

[TaskCategory("Shooter/Me")]
public class IsInStun : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;
    
    /// <summary>
    /// данный метод возвращает информацию о нахождение персонажа в состоянии стана
    /// </summary>
    /// <returns>если мы в ступоре, то возрращается Sucsess, иначе - Failure</returns>
    public override TaskStatus OnUpdate()
    {
        // No state is kept here, so Success lasts exactly as long as the stun flag stays set.
        return dataHolder.Value.Me.Effects.InStun? TaskStatus.Success : TaskStatus.Failure;
    }
}
