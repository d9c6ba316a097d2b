/*
 * Defines an action that calls DoInterrupt on each listed Interrupt task within a single update,
 * passing Success or Failure according to interruptSuccess, and then returns Success itself.
 * OnReset clears the list and the flag.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;

	[TaskDescription("Perform the actual interruption. This will immediately stop the specified tasks from running and will " +
                    "return success or failure depending on the value of interrupt success."),
     HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=17"),
     TaskIcon("{SkinColor}PerformInterruptionIcon.png")]
    public class PerformInterruption : Action
    {
        [Tooltip("The list of tasks to interrupt. Can be any number of tasks")]
        public Interrupt[] interruptTasks;
        [Tooltip("When we interrupt the task should we return a task status of success?")]
        public SharedBool interruptSuccess;

        // Immediately interrupt the specified tasks.
        public override TaskStatus OnUpdate()
        {
            // The array must be assigned before the task runs, because OnReset leaves it null and
            // reading Length would then throw.
            for (int i = 0; i < interruptTasks.Length; ++i) {
                // Every listed task receives the same status, chosen from the flag's value on this
                // update.
                interruptTasks[i].DoInterrupt(interruptSuccess.Value ? TaskStatus.Success : TaskStatus.Failure);
            }
            // Success is returned whatever status was handed to the interrupted tasks.
            return TaskStatus.Success;
        }

        // Reset to the default values
        public override void OnReset()
        {
            interruptTasks = null;
            interruptSuccess = false;
        }
    }
}
