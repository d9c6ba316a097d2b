// Stand-in for Behavior Designer's BehaviorTree component: a small runner of a task tree whose
// layout is data, a JSON TextAsset.
//
// Where the layout comes from: the tree's `layout` TextAsset, else the TextAsset that
// Resources.Load<TextAsset>(layoutPath) finds. Both are fields, so Instantiate copies them. The
// tree reads its layout when it is enabled or asked for a variable, and again after either field
// changed (so they may be set after the component woke); every tree, instantiated ones too, gets
// its own tasks and variables. A tree with neither runs nothing and says so once.
//
// The layout:
// {
//   "variables": { "DataHolder": { "type": "BehaviorDataHolderSharedVariable" },
//                  "Range": { "type": "SharedFloat", "value": 40 } },
//   "root": { "task": "Parallel", "children": [
//     { "task": "Interrupt", "id": "chase", "children": [ { "task": "MoveToEnemy", "fields": { "dataHolder": { "shared": "DataHolder" } } } ] },
//     { "task": "Repeater", "fields": { "repeatForever": true }, "children": [ { "task": "Sequence", "children": [
//       { "task": "IsInStun", "fields": { "dataHolder": { "shared": "DataHolder" } } },
//       { "task": "PerformInterruption", "fields": { "interruptTasks": [ { "ref": "chase" } ], "interruptSuccess": false } } ] } ] } ] }
// }
// - "variables": the tree's shared variables by name: "type" is a SharedVariable class (SharedBool,
//   SharedFloat, SharedString, SharedTransform, SharedGameObject, SharedObject, SharedVector3 or a
//   project one), "value" (optional) its initial value.
// - A node: "task" is a task class by name or full name: a project task, or the built-in Sequence,
//   Selector, Parallel, Inverter, Repeater (fields count, repeatForever, endOnFailure), Interrupt,
//   BehaviorTreeReference (field "layouts": Resources paths of layouts run inside this one).
//   "children" only on the built-ins (exactly one under Inverter, Repeater, Interrupt); "id"
//   names the node for a {"ref": ...}.
// - "fields": the task's public or [SerializeField] fields by name. A plain JSON value is
//   converted to the field's type (numbers, true/false, strings, enum names, {"x":1,"y":2,"z":3}).
//   For a shared-variable field a plain value makes a variable of the task's own, and
//   {"shared": "Name"} binds the tree's variable (made with the field's type when "variables"
//   does not declare it). A task field or task array takes {"ref": "id"} / [{"ref": "id"}, ...].
//   A shared-variable field the layout leaves out gets a blank variable of its own.
// A layout that can't be read is logged as an error and the tree runs nothing.
//
// Running: a task is made, gets OnReset (its defaults), then the layout's fields. While the tree
// is enabled and its object active, it ticks its root once a frame (Update): OnAwake of every task
// before the first tick, then a task that is not running gets OnStart and OnUpdate, and OnEnd once
// it returns Success or Failure or is aborted. When the root finishes the tree idles until it is
// enabled again (EnableBehavior after DisableBehavior, or the component or object re-enabled),
// which starts it over. A task that throws is logged (Debug) and fails; nothing leaks into the
// frame loop. There are no conditional aborts: a condition is checked again each frame under a
// Repeater (as above), and a running branch is stopped with Interrupt and PerformInterruption.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public class BehaviorTree : MonoBehaviour
    {
        /// <summary>The layout; when null, the TextAsset at layoutPath in Resources.</summary>
        public TextAsset layout;
        public string layoutPath;

        private sealed class State
        {
            public bool Loaded, Awoken, Running, Warned;
            public object Source;
            public Task Root;
            public readonly List<Task> Tasks = new List<Task>();
            public readonly Dictionary<string, SharedVariable> Variables = new Dictionary<string, SharedVariable>();
        }

        // Read-only, so Instantiate gives the copy a state of its own.
        private readonly State _state = new State();

        public SharedVariable GetVariable(string name)
        {
            Load();
            SharedVariable v;
            return name != null && _state.Variables.TryGetValue(name, out v) ? v : null;
        }

        /// <summary>Sets the variable's value; a name the layout lacks gets a new variable.</summary>
        public void SetVariableValue(string name, object value)
        {
            var v = GetVariable(name);
            if (v == null) _state.Variables[name] = v = new SharedAny();
            v.SetValue(value);
        }

        public void EnableBehavior()
        {
            Load();
            _state.Running = true;
        }

        public void DisableBehavior()
        {
            if (!_state.Running) return;
            _state.Running = false;
            if (_state.Root != null) Task.Abort(_state.Root);
        }

        private void OnEnable() { EnableBehavior(); }

        private void OnDisable() { DisableBehavior(); }

        private void Update()
        {
            if (!_state.Running) return;
            Load();
            if (_state.Root == null)
            {
                if (_state.Source == null && !_state.Warned) Debug.LogWarning("BehaviorTree '" + name + "' has no layout: it runs nothing");
                _state.Warned = true;
                return;
            }
            if (!_state.Awoken)
            {
                _state.Awoken = true;
                foreach (var t in _state.Tasks) t.Call(t.OnAwake, "OnAwake");
            }
            if (Task.Run(_state.Root) != TaskStatus.Running) _state.Running = false;
        }

        /// <summary>Builds the tasks from the layout, again whenever the layout was changed.</summary>
        private void Load()
        {
            var source = layout != null ? (object)layout : string.IsNullOrEmpty(layoutPath) ? null : layoutPath;
            if (_state.Loaded && Equals(source, _state.Source)) return;
            _state.Loaded = true;
            _state.Source = source;
            if (_state.Root != null) Task.Abort(_state.Root);
            _state.Root = null;
            _state.Tasks.Clear();
            _state.Awoken = _state.Warned = false;
            var text = layout != null ? layout : source == null ? null : Resources.Load<TextAsset>(layoutPath);
            if (text == null)
            {
                if (source != null) Debug.LogError("BehaviorTree '" + name + "': no layout at '" + layoutPath + "'");
                return;
            }
            try
            {
                _state.Root = new Loader(this).Build(Parse(text), 0);
            }
            catch (Exception e)
            {
                Debug.LogError("BehaviorTree '" + name + "': layout '" + text.name + "' can't be read: " + e.Message);
                _state.Root = null;
                _state.Tasks.Clear();
            }
        }

        private static JObject Parse(TextAsset text) { return JObject.Parse(text.text.TrimStart('\uFEFF')); }

        private sealed class LayoutException : Exception
        {
            public LayoutException(string message) : base(message) { }
        }

        /// <summary>Builds the tasks of a layout (and of the layouts it references).</summary>
        private sealed class Loader
        {
            private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            private readonly BehaviorTree _tree;

            public Loader(BehaviorTree tree) { _tree = tree; }

            public Task Build(JObject doc, int depth)
            {
                var vars = doc["variables"] as JObject;
                if (vars != null)
                {
                    foreach (var p in vars.Properties())
                    {
                        var type = TaskUtility.Find((string)p.Value["type"], typeof(SharedVariable));
                        if (type == null || !typeof(SharedVariable).IsAssignableFrom(type) || type.IsAbstract)
                            throw new LayoutException("variable '" + p.Name + "': no shared variable type '" + p.Value["type"] + "'");
                        bool had = _tree._state.Variables.ContainsKey(p.Name);
                        var v = Declare(p.Name, type);
                        var value = p.Value["value"];
                        if (!had && value != null) v.SetValue(Convert(value, ValueType(type), "variable '" + p.Name + "'"));
                    }
                }
                var root = doc["root"] as JObject;
                if (root == null) throw new LayoutException("no \"root\" node");
                var ids = new Dictionary<string, Task>();
                var links = new List<System.Action>();
                var task = Node(root, ids, links, depth);
                foreach (var link in links) link();
                return task;
            }

            private Task Node(JObject node, Dictionary<string, Task> ids, List<System.Action> links, int depth)
            {
                var typeName = (string)node["task"];
                var type = TaskUtility.Find(typeName, typeof(Task));
                if (type == null || !typeof(Task).IsAssignableFrom(type) || type.IsAbstract)
                    throw new LayoutException("no task type '" + typeName + "'");
                var task = (Task)Activator.CreateInstance(type);
                task.Owner = _tree;
                _tree._state.Tasks.Add(task);
                task.Call(task.OnReset, "OnReset");
                var fields = node["fields"] as JObject;
                if (fields != null)
                    foreach (var p in fields.Properties()) SetField(task, p.Name, p.Value, ids, links);
                for (var t = type; t != typeof(Task); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(Declared))
                    {
                        if (Serialized(f) && typeof(SharedVariable).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(task) == null)
                            f.SetValue(task, Activator.CreateInstance(f.FieldType));
                    }
                }
                var id = (string)node["id"];
                if (id != null) ids[id] = task;

                var children = node["children"] as JArray;
                var parent = task as ParentTask;
                if (children != null && children.Count > 0 && (parent == null || task is BehaviorReference))
                    throw new LayoutException("task '" + typeName + "' takes no children");
                if (children != null)
                    foreach (var c in children) parent._children.Add(Node((JObject)c, ids, links, depth));
                var reference = task as BehaviorReference;
                if (reference != null && reference.layouts != null)
                {
                    if (depth > 8) throw new LayoutException("layouts reference each other too deep");
                    foreach (var path in reference.layouts)
                    {
                        var text = Resources.Load<TextAsset>(path);
                        if (text == null) throw new LayoutException("no layout at '" + path + "'");
                        reference._children.Add(Build(Parse(text), depth + 1));
                    }
                }
                if (parent != null && parent.Decorator && parent._children.Count != 1)
                    throw new LayoutException("task '" + typeName + "' needs exactly one child");
                return task;
            }

            private static bool Serialized(FieldInfo f)
            {
                return !f.IsStatic && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
            }

            private void SetField(Task task, string name, JToken value, Dictionary<string, Task> ids, List<System.Action> links)
            {
                FieldInfo field = null;
                for (var t = task.GetType(); t != null && field == null; t = t.BaseType)
                {
                    var f = t.GetField(name, Declared);
                    if (f != null && Serialized(f)) field = f;
                }
                var where = task.GetType().Name + "." + name;
                if (field == null) throw new LayoutException("no field " + where);
                var ft = field.FieldType;
                if (typeof(SharedVariable).IsAssignableFrom(ft))
                {
                    field.SetValue(task, Shared(ft, value, where));
                }
                else if (typeof(Task).IsAssignableFrom(ft) || (ft.IsArray && typeof(Task).IsAssignableFrom(ft.GetElementType())))
                {
                    links.Add(() => field.SetValue(task, Refs(ft, value, ids, where)));
                }
                else
                {
                    field.SetValue(task, Convert(value, ft, where));
                }
            }

            private SharedVariable Shared(Type ft, JToken value, string where)
            {
                var shared = value is JObject ? (string)value["shared"] : null;
                if (shared != null)
                {
                    SharedVariable v;
                    _tree._state.Variables.TryGetValue(shared, out v);
                    if (v == null && ft.IsAbstract) throw new LayoutException(where + ": variable '" + shared + "' is not declared");
                    if (!ft.IsAbstract) v = Declare(shared, ft);
                    if (!ft.IsInstanceOfType(v)) throw new LayoutException(where + ": variable '" + shared + "' is a " + v.GetType().Name + ", not a " + ft.Name);
                    return v;
                }
                if (ft.IsAbstract) throw new LayoutException(where + " takes {\"shared\": name}");
                var own = (SharedVariable)Activator.CreateInstance(ft);
                own.SetValue(Convert(value, ValueType(ft), where));
                return own;
            }

            private static object Refs(Type ft, JToken value, Dictionary<string, Task> ids, string where)
            {
                Func<JToken, Task> one = tok =>
                {
                    if (tok.Type == JTokenType.Null) return null;
                    var id = tok is JObject ? (string)tok["ref"] : null;
                    Task t;
                    if (id == null || !ids.TryGetValue(id, out t)) throw new LayoutException(where + ": no node with id '" + id + "'");
                    var type = ft.IsArray ? ft.GetElementType() : ft;
                    if (!type.IsInstanceOfType(t)) throw new LayoutException(where + ": node '" + id + "' is not a " + type.Name);
                    return t;
                };
                if (!ft.IsArray) return one(value);
                var items = value as JArray ?? new JArray(value);
                var array = Array.CreateInstance(ft.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(one(items[i]), i);
                return array;
            }

            /// <summary>The tree's variable of that name; made with the type when missing or when
            /// only the code has set it so far (its value is kept).</summary>
            private SharedVariable Declare(string name, Type type)
            {
                SharedVariable v;
                if (_tree._state.Variables.TryGetValue(name, out v) && !(v is SharedAny)) return v;
                var made = (SharedVariable)Activator.CreateInstance(type);
                if (v != null) made.SetValue(v.GetValue());
                _tree._state.Variables[name] = made;
                return made;
            }

            private static Type ValueType(Type shared)
            {
                var p = shared.GetProperty("Value", BindingFlags.Instance | BindingFlags.Public);
                return p == null ? typeof(object) : p.PropertyType;
            }

            private static object Convert(JToken value, Type type, string where)
            {
                if (value.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
                if (typeof(UnityEngine.Object).IsAssignableFrom(type)) throw new LayoutException(where + ": an engine object can't come from a layout");
                try { return value.ToObject(type); }
                catch (Exception e) { throw new LayoutException(where + ": " + e.Message); }
            }
        }
    }
}
