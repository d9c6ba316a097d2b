// Stand-in for UnityEngine.ParticleSystem (with its main module) and ParticleSystemRenderer:
// nothing is emitted or drawn; a system keeps its settings and whether it plays (as a system with
// "play on awake" it plays from the start).
namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private int _maxParticles = 1000;
        private bool _paused;

        public bool isPlaying { get { return !_paused && gameObject.activeInHierarchy; } }

        public MainModule main { get { return new MainModule(this); } }

        public void Play(bool withChildren) { foreach (var ps in Systems(withChildren)) ps._paused = false; }
        public void Pause(bool withChildren) { foreach (var ps in Systems(withChildren)) ps._paused = true; }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        /// <summary>A view of the system's main settings: writes go to the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public int maxParticles
            {
                get { return _system._maxParticles; }
                set { _system._maxParticles = value; }
            }
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
