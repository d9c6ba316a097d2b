// Stand-in for UnityEngine.Input: keys that the player presses (a typed command) are down for
// one frame; there is no mouse or touch.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> Pressed = new Dictionary<KeyCode, int>();
        private static readonly List<KeyCode> Queued = new List<KeyCode>();

        internal static void Clear() { Pressed.Clear(); Queued.Clear(); }

        /// <summary>The key goes down in the next frame and up in the one after.</summary>
        public static void Press(KeyCode key) { Queued.Add(key); }

        internal static void BeginFrame()
        {
            foreach (var k in Queued) Pressed[k] = Time.frameCount;
            Queued.Clear();
        }

        public static bool GetKeyDown(KeyCode key) { int f; return Pressed.TryGetValue(key, out f) && f == Time.frameCount; }
        /// <summary>
        /// True only in the frame the key went down, since a key is held for no longer than that
        /// here; in Unity GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
        public static bool GetKeyUp(KeyCode key) { int f; return Pressed.TryGetValue(key, out f) && f == Time.frameCount - 1; }
        /// <summary>
        /// Always false in this stub, while Unity maps key names such as "space" to real key state.
        /// </summary>
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetKey(string name) { return false; }
        public static bool anyKey { get { return anyKeyDown; } }
        public static bool anyKeyDown { get { foreach (var f in Pressed.Values) if (f == Time.frameCount) return true; return false; } }
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static int touchCount { get { return 0; } }
        public static bool multiTouchEnabled { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
