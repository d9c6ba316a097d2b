using BehaviorDesigner.Runtime.Tasks;


[TaskCategory("Shooter/Me")]
public class IsInFear : Conditional
{

    public BehaviorDataHolderSharedVariable dataHolder;

    /// <summary>
    /// данный метод возвращает информацию о нахождение персонажа в состоянии страха
    /// </summary>
    /// <returns>если мы в панике, то возрращается Sucsess, иначе - Failure</returns>
    public override TaskStatus OnUpdate()
    {
        // No state is kept here, so Success lasts exactly as long as the fear flag stays set.
        return dataHolder.Value.Me.Effects.InFear? TaskStatus.Success : TaskStatus.Failure;
    }
}
