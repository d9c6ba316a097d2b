/*
 * Behavior tree check that succeeds when this unit's movement is set to step back after attacking,
 * else fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Slugterra/Me")]
public class IsStepBack : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Me.Movement.StepBackAfterAttack ? TaskStatus.Success : TaskStatus.Failure;
    }
}
