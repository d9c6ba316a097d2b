/*
 * Declares a behavior tree task that adds nothing to BehaviorReference beyond its editor
 * description, help link and icon attributes.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;
 
	[TaskDescription("Behavior Tree Reference allows you to run another behavior tree within the current behavior tree."),
     HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=53"),
     TaskIcon("BehaviorTreeReferenceIcon.png")]
	public class BehaviorTreeReference : BehaviorReference
    { }
}
