using System;
using System.Reflection;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>
    /// The links that a scene's inspector makes from a control to a view's method, which the
    /// engine stand-in cannot know: a view's public <c>On&lt;Name&gt;Click()</c> is called by a
    /// button named &lt;Name&gt; under the view, and <c>On&lt;Name&gt;Switch(bool)</c> by a toggle
    /// named &lt;Name&gt;; a screen's controller gets its view on its object. Applied to every view a scene build or Instantiate creates.
    /// </summary>
    public static class InspectorLinks
    {
        public static void Apply(Component component)
        {
            AddView(component);
            if (!(component is UIView)) return;
            foreach (var m in component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.ReturnType != typeof(void) || !m.Name.StartsWith("On", StringComparison.Ordinal) || m.IsGenericMethod) continue;
                var ps = m.GetParameters();
                if (ps.Length == 0 && m.Name.EndsWith("Click", StringComparison.Ordinal) && m.Name.Length > 7)
                {
                    var call = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), component, m);
                    Control<Button>(component, m.Name.Substring(2, m.Name.Length - 7)).onClick.AddListener(call);
                }
                else if (ps.Length == 1 && ps[0].ParameterType == typeof(bool) && m.Name.EndsWith("Switch", StringComparison.Ordinal) && m.Name.Length > 8)
                {
                    var call = (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), component, m);
                    Control<Toggle>(component, m.Name.Substring(2, m.Name.Length - 8)).onValueChanged.AddListener(call);
                }
            }
        }

        /// <summary>A screen's controller finds its view on its own object: a controller made
        /// up without one gets it there.</summary>
        private static void AddView(Component component)
        {
            for (var t = component.GetType(); t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(UIController<>))
                {
                    var view = t.GetGenericArguments()[0];
                    if (component.GetComponent(view) == null) component.gameObject.AddComponent(view);
                    return;
                }
        }

        private static T Control<T>(Component view, string name) where T : Component
        {
            var child = view.transform.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(view.transform, false);
            }
            return child.GetComponent<T>() ?? child.gameObject.AddComponent<T>();
        }
    }
}
