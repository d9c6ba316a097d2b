// Stand-in for UnityEngine's animation types: Animator, AnimatorStateInfo, RuntimeAnimatorController,
// the legacy Animation component and AnimationCurve. Nothing is animated: the controllers' state
// graphs are assets that are not rebuilt, so an Animator keeps the parameters the code sets and
// reports each layer in its default state. A clip's animation event is named by the scene
// builder, as the controller asset holds it: the trigger that plays the clip sends the event's
// message to the object on a later frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>The default state of the project's controllers (the one their units settle in).</summary>
        internal const string DefaultState = "Locomotion";

        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        private readonly HashSet<string> _triggers = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        public void SetFloat(string name, float value) { _values[name] = value; }
        public void SetInteger(string name, int value) { _values[name] = value; }
        public void SetBool(string name, bool value) { _values[name] = value ? 1f : 0f; }
        private readonly Dictionary<string, string> _clipEvents = new Dictionary<string, string>();

        /// <summary>The clip that the trigger plays calls the method (an animation event).</summary>
        public void AddClipEvent(string trigger, string methodName) { _clipEvents[trigger] = methodName; }

        public void SetTrigger(string name)
        {
            _triggers.Add(name);
            string method;
            if (_clipEvents.TryGetValue(name, out method))
                StandIn.Engine.Post(() => { if (this != null) SendMessage(method, SendMessageOptions.DontRequireReceiver); });
        }
        public void ResetTrigger(string name) { _triggers.Remove(name); }
        public float GetFloat(string name) { float v; return _values.TryGetValue(name, out v) ? v : 0f; }
        public int GetInteger(string name) { return (int)GetFloat(name); }
        public bool GetBool(string name) { return _triggers.Contains(name) || GetFloat(name) != 0f; }

        /// <summary>Back to the start: parameters cleared, every layer in its default state.</summary>
        public void Rebind()
        {
            _values.Clear();
            _triggers.Clear();
        }

        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(DefaultState); }

        // Inverse kinematics moves no bones here.
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtWeight(float weight) { }
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name) { _name = name; }

        public bool IsName(string name) { return name == _name || name == "Base Layer." + _name; }

        /// <summary>The default state carries no tag.</summary>
        public bool IsTag(string tag) { return false; }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullCompletely = 2
    }

    public enum AvatarIKGoal
    {
        LeftHand = 2,
        RightHand = 3
    }

    public class RuntimeAnimatorController : Object { }

    public class Animation : Behaviour { }

    /// <summary>Serialized curves are not loaded: a curve is empty and evaluates to 0, as an empty
    /// curve does; a straight curve (Linear) evaluates along its line, held at its ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private float[] _line;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { _line = new[] { timeStart, valueStart, timeEnd, valueEnd } };
        }

        public float Evaluate(float time)
        {
            if (_line == null) return 0f;
            float t = _line[2] == _line[0] ? 1f : Mathf.Clamp01((time - _line[0]) / (_line[2] - _line[0]));
            return _line[1] + (_line[3] - _line[1]) * t;
        }
    }
}
