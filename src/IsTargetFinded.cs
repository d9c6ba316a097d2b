/*
 * Succeeds while the shared data holder reports that an enemy exists, and fails when there is
 * none.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Slugterra/Enemy")]
public class IsTargetFinded : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Enemy.Exist ? TaskStatus.Success : TaskStatus.Failure;
    }
}
