// Stand-in for UnityEngine.Time: the simulated clock that the stand-in's frame loop moves by a
// fixed step each frame.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// realtimeSinceStartup follows the simulated clock here, unlike Unity's real wall-clock
        /// time.
        /// </summary>
        public static float time { get { return Engine._time; } }
        public static float deltaTime { get { return Engine._deltaTime; } }
        public static float unscaledTime { get { return Engine._unscaledTime; } }
        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
        public static float smoothDeltaTime { get { return Engine._deltaTime; } }
        public static float realtimeSinceStartup { get { return Engine._unscaledTime; } }
        public static float timeSinceLevelLoad { get { return Engine._time - Engine._levelLoadTime; } }
        public static float fixedTime { get { return Engine._time; } }
        public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
        public static int frameCount { get { return Engine._frameCount; } }
        public static float timeScale
        {
            get { return Engine._timeScale; }
            set { Engine._timeScale = value < 0f ? 0f : value; }
        }
    }
}
