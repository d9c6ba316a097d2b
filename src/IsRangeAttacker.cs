/*
 * Behavior tree check that succeeds when this unit's attack settings mark it as a ranged attacker,
 * else fails.
 */
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Slugterra/Me")]
public class IsRangeAttacker : Conditional
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override TaskStatus OnUpdate()
    {
        return dataHolder.Value.Me.AttackSettings.IsRangeAttacker ? TaskStatus.Success : TaskStatus.Failure;
    }
}
