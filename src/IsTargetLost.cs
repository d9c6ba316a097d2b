/*
 * Behavior tree check that succeeds when the shared data marks the current enemy as lost, else
 * fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Slugterra/Enemy")]
public class IsTargetLost : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Enemy.IsTargetLost ? TaskStatus.Success : TaskStatus.Failure;
    }
}
