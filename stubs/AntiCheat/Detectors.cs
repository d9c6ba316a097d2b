// Stand-in for the Anti-Cheat Toolkit's detectors (speed hack, injection, obscured-type cheating):
// a detector sits on a scene object, keeps it across scene loads (where one of its kind is kept
// already, its object is destroyed), and raises its detection event, which the scene links to the
// game's reaction. Nothing watches the process here: a test or the player (the `cheat` command)
// raises a detection by the detector's name.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace CodeStage.AntiCheat.Detectors
{
    public abstract class DetectorBase : MonoBehaviour
    {
        /// <summary>Linked in the inspector to the reaction.</summary>
        public UnityEvent detectionEvent = new UnityEvent();

        public bool keepAlive = true;

        private void Awake()
        {
            if (!keepAlive || transform.parent != null) return;
            if (FindObjectsOfType(GetType()).Length > 1) Destroy(gameObject); else DontDestroyOnLoad(gameObject);
        }

        /// <summary>The active detector whose type name starts with the name ("speedhack",
        /// "injection", "obscured") detects a cheat; false when there is none.</summary>
        public static bool Raise(string name)
        {
            var detector = string.IsNullOrEmpty(name) ? null : FindObjectsOfType<DetectorBase>()
                .FirstOrDefault(d => d.isActiveAndEnabled && d.GetType().Name.StartsWith(name, StringComparison.OrdinalIgnoreCase));
            if (detector == null) return false;
            detector.detectionEvent.Invoke();
            return true;
        }
    }

    public sealed class SpeedHackDetector : DetectorBase { }

    public sealed class InjectionDetector : DetectorBase { }

    public sealed class ObscuredCheatingDetector : DetectorBase { }
}
