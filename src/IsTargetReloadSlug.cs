/*
 * Succeeds while the shared data reports that the current enemy is reloading a slug; otherwise it
 * fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Slugterra/Enemy")]
public class IsTargetReloadSlug : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Enemy.IsReloadSlug ? TaskStatus.Success : TaskStatus.Failure;
    }
}
