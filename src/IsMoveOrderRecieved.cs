using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Shooter/Me")]
public class IsMoveOrderRecieved : Conditional
{
	public BehaviorDataHolderSharedVariable dataHolder;

    /// <summary>
    /// метод проверяет, получил ли данный игрок приказ двигаться. если да - возвращает Success, иначе - Failure
    /// </summary>
	public override TaskStatus OnUpdate()
	{
        if (dataHolder.Value.Me.MovementSettings.IsMoveOrderRecieved)
        {
            // Every tick with an order rewrites WalkSpeed: CustomWalkSpeed when enabled, otherwise
            // 1.
            dataHolder.Value.Me.MovementSettings.WalkSpeed = dataHolder.Value.Me.MovementSettings.UseCustomWalkSpeed ? dataHolder.Value.Me.MovementSettings.CustomWalkSpeed : 1f;
			return TaskStatus.Success;
        }
        else
        {
			// Without an order, WalkSpeed keeps whatever value it had.
			return TaskStatus.Failure;
        }

	}
}
