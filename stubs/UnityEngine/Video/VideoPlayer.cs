// Stand-in for UnityEngine.Video (VideoPlayer, VideoRenderMode, VideoAspectRatio). Nothing is
// shown: a clip plays on the clock for a short simulated length, then raises loopPointReached
// and stops unless it loops.
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public sealed class VideoPlayer : Behaviour, IFrameTick
    {
        /// <summary>Simulated seconds every clip lasts.</summary>
        private const float ClipSeconds = 1f;

        public delegate void EventHandler(VideoPlayer source);

        private bool _awoken;
        private float _played;

        public event EventHandler loopPointReached;

        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public float targetCameraAlpha { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!isActiveAndEnabled || string.IsNullOrEmpty(url)) return;
            isPlaying = true;
        }

        void IFrameTick.FrameTick()
        {
            if (!_awoken)
            {
                _awoken = true;
                // Playback on awake starts at the first frame tick, and Play's checks on url and
                // enabled state are made then, not when the component awakes as in Unity.
                if (playOnAwake) Play();
            }
            if (!isPlaying) return;
            _played += Time.unscaledDeltaTime;
            if (_played < ClipSeconds - 1e-4f) return;
            _played = 0f;
            if (!isLooping) isPlaying = false;
            var h = loopPointReached;
            if (h != null) h(this);
        }
    }
}
