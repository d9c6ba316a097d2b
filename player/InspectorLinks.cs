using System;
using System.Collections.Generic;
using System.Linq;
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
    /// button named &lt;Name&gt; under the view (a builder may put it under a state object), and
    /// <c>On&lt;Name&gt;Switch(bool)</c> by a toggle named &lt;Name&gt; (none beside a builder's row
    /// &lt;Name&gt;Row, which switches it); <c>On&lt;Name&gt;TextChanged()</c>
    /// is called when editing of the view's input field ends, <c>On&lt;Name&gt;TextChanging()</c>
    /// when its text changes. Applied to every view a scene build or Instantiate creates. A
    /// screen's view and its controller (UIController&lt;TView&gt;) sit on one object: either one
    /// made alone gets the other (a view whose controller is not one type alone gets none). A
    /// ToggleButton is tapped through a button on its object. The
    /// list rows and panels that carry their own controls (<see cref="Parts"/>) are linked as views are.
    /// </summary>
    public static class InspectorLinks
    {
        private static Dictionary<Type, Type[]> _controllers;

        /// <summary>Rows and panels whose prefab's controls call their own methods: the friends
        /// list, search, lobby and invitation rows.</summary>
        private static readonly HashSet<Type> Parts = new HashSet<Type>
        {
            typeof(EvmeTra.UI.Menu.Friends.FriendItem), typeof(EvmeTra.UI.Menu.Friends.SearchFriend), typeof(EvmeTra.UI.Menu.Friends.NotificationItem),
            typeof(EvmeTra.UI.Menu.MatchLobby.FriendItem), typeof(EvmeTra.UI.Menu.MatchLobby.SquadMemberItem)
        };

        /// <summary>View methods that the code itself links to a control, so a scene gives them
        /// none: a crate card's buy click, which the crate list hands to the card's buy button.</summary>
        private static readonly HashSet<MethodInfo> Linked = new HashSet<MethodInfo> { typeof(EvmeTra.UI.Menu.Shop.CrateItemView).GetMethod("OnBuyBtnClick") };

        public static void Apply(Component component)
        {
            Pair(component);
            var toggle = component as ToggleButton;
            if (toggle != null) (toggle.GetComponent<Button>() ?? toggle.gameObject.AddComponent<Button>()).onClick.AddListener(toggle.Toggle);
            if (!(component is UIView) && !Parts.Contains(component.GetType())) return;
            foreach (var m in component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.ReturnType != typeof(void) || !m.Name.StartsWith("On", StringComparison.Ordinal) || m.IsGenericMethod || Linked.Contains(m)) continue;
                var ps = m.GetParameters();
                if (ps.Length == 0 && m.Name.EndsWith("Click", StringComparison.Ordinal) && m.Name.Length > 7)
                {
                    var call = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), component, m);
                    Control<Button>(component, m.Name.Substring(2, m.Name.Length - 7)).onClick.AddListener(call);
                }
                else if (ps.Length == 0 && (m.Name.EndsWith("TextChanged", StringComparison.Ordinal) || m.Name.EndsWith("TextChanging", StringComparison.Ordinal)))
                {
                    var call = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), component, m);
                    var field = component.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        .Where(f => f.FieldType == typeof(InputField)).Select(f => (InputField)f.GetValue(component)).FirstOrDefault(f => f != null);
                    if (field == null) continue;
                    if (m.Name.EndsWith("Changed", StringComparison.Ordinal)) field.onEndEdit.AddListener(t => call());
                    else field.onValueChanged.AddListener(t => call());
                }
                else if (ps.Length == 1 && ps[0].ParameterType == typeof(bool) && m.Name.EndsWith("Switch", StringComparison.Ordinal) && m.Name.Length > 8)
                {
                    if (Find(component.transform, m.Name.Substring(2, m.Name.Length - 8) + "Row") != null) continue;
                    var call = (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), component, m);
                    Control<Toggle>(component, m.Name.Substring(2, m.Name.Length - 8)).onValueChanged.AddListener(call);
                }
            }
        }

        private static void Pair(Component component)
        {
            var type = component.GetType();
            for (var t = type.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(UIController<>))
                {
                    var view = t.GetGenericArguments()[0];
                    if (component.GetComponent(view) == null) component.gameObject.AddComponent(view);
                    return;
                }
            if (_controllers == null)
                _controllers = typeof(UIView).Assembly.GetTypes()
                    .Where(c => !c.IsAbstract && c.BaseType != null && c.BaseType.IsGenericType && c.BaseType.GetGenericTypeDefinition() == typeof(UIController<>))
                    .GroupBy(c => c.BaseType.GetGenericArguments()[0]).ToDictionary(g => g.Key, g => g.ToArray());
            Type[] controllers;
            if (component is UIView && _controllers.TryGetValue(type, out controllers) && controllers.Length == 1 && component.GetComponent(controllers[0]) == null)
                component.gameObject.AddComponent(controllers[0]);
        }

        private static T Control<T>(Component view, string name) where T : Component
        {
            var child = Find(view.transform, name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(view.transform, false);
            }
            return child.GetComponent<T>() ?? child.gameObject.AddComponent<T>();
        }

        /// <summary>The object of that name under the view, outside the views nested in it.</summary>
        private static Transform Find(Transform parent, string name)
        {
            foreach (Transform c in parent)
            {
                if (c.gameObject.name == name) return c;
                var inner = c.GetComponent<UIView>() == null ? Find(c, name) : null;
                if (inner != null) return inner;
            }
            return null;
        }
    }
}
