/*
 * Reads a public field, by name, from a component located by type name on a GameObject, and writes
 * the value into a shared variable. OnUpdate resolves the type, then the component, then the
 * field. It returns Failure at the first step that yields null, and returns Success only after the
 * value has been written. OnReset sets every input back to null.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;
    using System.Reflection;

    // Retrieves the requested field from any class.
	[TaskDescription("Gets the value from the field specified. Returns success if the field was retrieved."),
     TaskCategory("Reflection"),
     HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=147"),
     TaskIcon("{SkinColor}ReflectionIcon.png")]
	public class GetFieldValue : Action
    {
        [Tooltip("The GameObject to get the field on")]
        public SharedGameObject targetGameObject;
        [Tooltip("The component to get the field on")]
        public SharedString componentName;
        [Tooltip("The name of the field")]
        public SharedString fieldName;
        [Tooltip("The value of the field")]
        [RequiredField]
        public SharedVariable fieldValue;

        // Returns success if the field value was retrieved.
        public override TaskStatus OnUpdate()
        {
            // fieldValue is marked RequiredField, but it is still checked here because OnReset
            // leaves it null.
            if (fieldValue == null) {
                return TaskStatus.Failure;
            }

            // An unknown type name ends the task with Failure before any GameObject is looked at.
            var type = TaskUtility.GetTypeWithinAssembly(componentName.Value);
            if (type == null) {
                return TaskStatus.Failure;
            }

            var component = GetDefaultGameObject(targetGameObject.Value).GetComponent(type);
            if (component == null) {
                return TaskStatus.Failure;
            }

            // The field is looked up on the component's runtime type, which can be a subclass of
            // the type found by name.
            var field = component.GetType().GetField(fieldName.Value);
            if (field == null) {
                return TaskStatus.Failure;
            }
            fieldValue.SetValue(field.GetValue(component));

            return TaskStatus.Success;
        }

        // Reset to the default values
        public override void OnReset()
        {
            targetGameObject = null;
            componentName = null;
            fieldName = null;
            fieldValue = null;
        }
    }
}
