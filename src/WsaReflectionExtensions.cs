/*
 * Extension methods for System.Type and delegates. GetTypeInfo and AsType return the type
 * unchanged, so calls written in that style resolve to plain System.Type.
 */
using System.Reflection;

public static class WsaReflectionExtensions
{
    public static System.Delegate CreateDelegate(this MethodInfo methodInfo, System.Type delegateType, object instance)
    {
        // The method is the extension receiver, but it is passed last here, after the delegate
        // type and bound instance.
        return System.Delegate.CreateDelegate(delegateType, instance, methodInfo);
    }

    public static System.Type GetTypeInfo(this System.Type type)
    {
        return type;
    }

    public static System.Type AsType(this System.Type type)
    {
        return type;
    }

    public static string GetDelegateName(this System.Delegate delegateInstance)
    {
        return delegateInstance.Method.Name;
    }
}
