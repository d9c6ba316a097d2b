// Stand-in for Behavior Designer's shared variables (BehaviorDesigner.Runtime): a value that a
// tree and its tasks hold by reference, so a task field bound to a tree variable sees what the
// code sets with BehaviorTree.SetVariableValue; and TaskUtility's type lookup by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public abstract object GetValue();
        public abstract void SetValue(object value);
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        public T Value { get; set; }
        public override object GetValue() { return Value; }
        public override void SetValue(object value) { Value = value == null ? default(T) : (T)value; }
        public override string ToString() { return Value == null ? "null" : Value.ToString(); }
    }

    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value) { return new SharedBool { Value = value }; }
    }

    public class SharedFloat : SharedVariable<float> { }

    public class SharedString : SharedVariable<string>
    {
        public static implicit operator SharedString(string value) { return new SharedString { Value = value }; }
    }

    public class SharedTransform : SharedVariable<Transform> { }

    public class SharedGameObject : SharedVariable<GameObject> { }

    public class SharedObject : SharedVariable<UnityEngine.Object> { }

    public class SharedVector3 : SharedVariable<Vector3> { }

    /// <summary>A variable the code set by a name that the layout does not declare.</summary>
    internal sealed class SharedAny : SharedVariable<object> { }

    public static class TaskUtility
    {
        private static readonly Dictionary<string, Type> Found = new Dictionary<string, Type>();

        /// <summary>The type of that full name in the loaded assemblies, else the one of that
        /// simple name; null when there is none.</summary>
        public static Type GetTypeWithinAssembly(string typeName) { return Find(typeName, null); }

        /// <summary>As above, preferring by simple name a type that derives from the given one.</summary>
        internal static Type Find(string typeName, Type baseType)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            var key = typeName + "|" + baseType;
            Type t;
            if (Found.TryGetValue(key, out t)) return t;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            t = Type.GetType(typeName);
            foreach (var a in assemblies)
            {
                if (t != null) break;
                t = a.GetType(typeName);
            }
            if (t == null || (baseType != null && !baseType.IsAssignableFrom(t)))
            {
                var named = assemblies.SelectMany(Types).Where(x => x.Name == typeName).ToList();
                t = named.FirstOrDefault(x => baseType == null || baseType.IsAssignableFrom(x)) ?? t;
            }
            if (t != null) Found[key] = t;
            return t;
        }

        private static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); }
        }
    }
}
