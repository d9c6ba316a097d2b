/*
 * Defines an action that reports Running on every update, so it never finishes on its own and
 * relies on the tree to interrupt or abort it.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;
 
	[TaskDescription("Returns a TaskStatus of running. Will only stop when interrupted or a conditional abort is triggered."),
     HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=112"),
     TaskIcon("{SkinColor}IdleIcon.png")]
	public class Idle : Action
    {
        // Returns TaskStatus.Running.
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Running;
        }
    }
}
