// Stand-in for Behavior Designer's tasks (BehaviorDesigner.Runtime.Tasks): the task base classes
// that the project's tasks derive from, the built-in composites and decorators a layout can use
// (Sequence, Selector, Parallel, Inverter, Repeater, Interrupt, BehaviorReference) and the
// attributes the task files carry. BehaviorTree.cs runs them; its header describes the order.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }

    public abstract class Task
    {
        internal bool _running;

        /// <summary>The tree that runs this task.</summary>
        public BehaviorTree Owner { get; internal set; }
        public GameObject gameObject { get { return Owner == null ? null : Owner.gameObject; } }
        public Transform transform { get { return Owner == null ? null : Owner.transform; } }

        /// <summary>Once, before the tree's first tick.</summary>
        public virtual void OnAwake() { }
        /// <summary>Each time the task starts running.</summary>
        public virtual void OnStart() { }
        /// <summary>Each tick while running; Running keeps it running.</summary>
        public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
        /// <summary>When it finishes or is aborted.</summary>
        public virtual void OnEnd() { }
        /// <summary>The task's defaults: runs when the task is made, before the layout's fields.</summary>
        public virtual void OnReset() { }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Coroutine StartCoroutine(IEnumerator routine) { return Owner.StartCoroutine(routine); }
        public void StopCoroutine(IEnumerator routine) { Owner.StopCoroutine(routine); }
        public GameObject GetDefaultGameObject(GameObject target) { return target == null ? gameObject : target; }

        internal virtual void Begin() { }
        internal virtual TaskStatus Tick() { return OnUpdate(); }

        /// <summary>Runs the task for one tick: OnStart when it was not running, then its update;
        /// OnEnd when it finishes. An exception is logged and fails the task.</summary>
        internal static TaskStatus Run(Task t)
        {
            if (!t._running)
            {
                t._running = true;
                t.Begin();
                if (!t.Call(t.OnStart, "OnStart")) return t.Finish(TaskStatus.Failure);
            }
            TaskStatus s;
            try { s = t.Tick(); }
            catch (Exception e) { t.Report("OnUpdate", e); s = TaskStatus.Failure; }
            if (s == TaskStatus.Running) return s;
            return t.Finish(s == TaskStatus.Success ? s : TaskStatus.Failure);
        }

        /// <summary>Stops a running task and its running children, each getting OnEnd.</summary>
        internal static void Abort(Task t)
        {
            if (!t._running) return;
            var p = t as ParentTask;
            if (p != null) foreach (var c in p._children) Abort(c);
            t.Finish(TaskStatus.Failure);
        }

        private TaskStatus Finish(TaskStatus s)
        {
            _running = false;
            Call(OnEnd, "OnEnd");
            return s;
        }

        internal bool Call(System.Action step, string stage)
        {
            try { step(); return true; }
            catch (Exception e) { Report(stage, e); return false; }
        }

        private void Report(string stage, Exception e)
        {
            Debug.LogError("BehaviorTree '" + ((object)Owner == null ? "?" : Owner.name) + "': task " + GetType().Name + "." + stage + " failed");
            Engine.ReportException(e);
        }
    }

    public class Action : Task { }

    public class Conditional : Task { }

    /// <summary>A task with children, which it runs itself.</summary>
    public abstract class ParentTask : Task
    {
        internal readonly List<Task> _children = new List<Task>();
        internal virtual bool Decorator { get { return false; } }
    }

    /// <summary>Runs its children in order until one fails.</summary>
    public class Sequence : ParentTask
    {
        private int _index;
        internal override void Begin() { _index = 0; }

        internal override TaskStatus Tick()
        {
            for (; _index < _children.Count; _index++)
            {
                var s = Run(_children[_index]);
                if (s != TaskStatus.Success) return s;
            }
            return TaskStatus.Success;
        }
    }

    /// <summary>Runs its children in order until one succeeds.</summary>
    public class Selector : ParentTask
    {
        private int _index;
        internal override void Begin() { _index = 0; }

        internal override TaskStatus Tick()
        {
            for (; _index < _children.Count; _index++)
            {
                var s = Run(_children[_index]);
                if (s != TaskStatus.Failure) return s;
            }
            return TaskStatus.Failure;
        }
    }

    /// <summary>Runs all children each tick: fails (aborting the others) when one fails,
    /// succeeds when all have succeeded.</summary>
    public class Parallel : ParentTask
    {
        private readonly HashSet<Task> _done = new HashSet<Task>();
        internal override void Begin() { _done.Clear(); }

        internal override TaskStatus Tick()
        {
            foreach (var c in _children)
            {
                if (_done.Contains(c)) continue;
                var s = Run(c);
                if (s == TaskStatus.Failure)
                {
                    foreach (var o in _children) Abort(o);
                    return TaskStatus.Failure;
                }
                if (s == TaskStatus.Success) _done.Add(c);
            }
            return _done.Count == _children.Count ? TaskStatus.Success : TaskStatus.Running;
        }
    }

    /// <summary>Swaps its child's success and failure.</summary>
    public class Inverter : ParentTask
    {
        internal override bool Decorator { get { return true; } }

        internal override TaskStatus Tick()
        {
            var s = Run(_children[0]);
            if (s == TaskStatus.Running) return s;
            return s == TaskStatus.Success ? TaskStatus.Failure : TaskStatus.Success;
        }
    }

    /// <summary>Runs its child count times (or forever), one run per tick at most.</summary>
    public class Repeater : ParentTask
    {
        public int count = 1;
        public bool repeatForever;
        public bool endOnFailure;
        private int _runs;

        internal override bool Decorator { get { return true; } }
        internal override void Begin() { _runs = 0; }

        internal override TaskStatus Tick()
        {
            var s = Run(_children[0]);
            if (s == TaskStatus.Running) return s;
            if (endOnFailure && s == TaskStatus.Failure) return s;
            _runs++;
            return repeatForever || _runs < count ? TaskStatus.Running : TaskStatus.Success;
        }
    }

    /// <summary>Runs its child until another task (PerformInterruption) calls DoInterrupt: the
    /// child is then aborted and this task ends with the given status.</summary>
    public class Interrupt : ParentTask
    {
        private TaskStatus? _interrupted;

        internal override bool Decorator { get { return true; } }
        internal override void Begin() { _interrupted = null; }

        public void DoInterrupt(TaskStatus status)
        {
            if (!_running) return;
            _interrupted = status;
            Abort(_children[0]);
        }

        internal override TaskStatus Tick()
        {
            if (_interrupted.HasValue)
            {
                var s = _interrupted.Value;
                _interrupted = null;
                return s;
            }
            return Run(_children[0]);
        }
    }

    /// <summary>Runs other layouts inside this tree: "layouts" names their Resources paths; their
    /// roots run in order as this task's children and their variables join the tree's.</summary>
    public class BehaviorReference : Sequence
    {
        public string[] layouts;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TaskCategoryAttribute : Attribute
    {
        public readonly string Category;
        public TaskCategoryAttribute(string category) { Category = category; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TaskIconAttribute : Attribute
    {
        public readonly string IconPath;
        public TaskIconAttribute(string iconPath) { IconPath = iconPath; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TaskDescriptionAttribute : Attribute
    {
        public readonly string Description;
        public TaskDescriptionAttribute(string description) { Description = description; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HelpURLAttribute : Attribute
    {
        public readonly string URL;
        public HelpURLAttribute(string url) { URL = url; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string Tooltip;
        public TooltipAttribute(string tooltip) { Tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }
}
