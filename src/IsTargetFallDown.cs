using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// Succeeds while the current enemy is down (dead, its body still there), otherwise fails.
/// </summary>
[TaskCategory("Slugterra/Enemy")]
public class IsTargetFallDown : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Enemy.IsFallDown ? TaskStatus.Success : TaskStatus.Failure;
    }
}
