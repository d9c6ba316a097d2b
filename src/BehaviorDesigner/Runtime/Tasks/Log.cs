/*
 * Defines a debugging action that holds a text and an error flag, and whose update returns Success
 * at once.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;

	[TaskDescription("Log is a simple task which will output the specified text and return success. It can be used for debugging."),
     HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=16"),
     TaskIcon("{SkinColor}LogIcon.png")]
	public class Log : Action
    {
        [Tooltip("Text to output to the log")]
        public SharedString text;
        [Tooltip("Is this text an error?")]
        public SharedBool logError;

        // Returns success immediately.
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        // Reset to the default values
        public override void OnReset()
        {
            // Assigning a plain string and bool to these fields compiles only through implicit
            // conversions, which create new shared variables holding those values.
            text = string.Empty;
            logError = false;
        }
    }
}
