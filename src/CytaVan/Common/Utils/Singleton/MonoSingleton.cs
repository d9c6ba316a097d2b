using UnityEngine;

namespace CytaVan.Common.Utils.Singleton
{
    /// <summary>
    /// One component of type T per scene. Instance takes the active one in the scene, or creates
    /// an object for it; a second copy that wakes up is removed. Classes marked with
    /// AppSingletonAttribute are made by code only, so they are never looked up in the scene.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    if (!typeof(T).IsDefined(typeof(AppSingletonAttribute), true))
                    {
                        _instance = FindObjectOfType<T>();
                    }
                    if (_instance == null)
                    {
                        // The new component's Awake normally takes the place at once; if it has
                        // not run yet, the place is taken here and Awake keeps it.
                        var created = new GameObject(typeof(T).Name).AddComponent<T>();
                        if (_instance == null)
                        {
                            _instance = created;
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// True while the instance exists; reading it never creates one, so teardown code checks
        /// it before touching Instance.
        /// </summary>
        public static bool IsAlive
        {
            get { return _instance != null; }
        }

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnReleaseResource()
        {
        }

        internal virtual void Keep()
        {
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                // Removed at once, so the copy gets no OnEnable, Start or Update.
                Debug.LogWarning(typeof(T).Name + " already exists; the copy on " + name + " is removed.");
                DestroyImmediate(this);
                return;
            }
            _instance = this as T;
            Keep();
            OnCreate();
        }

        private void OnDestroy()
        {
            // A removed copy never took the place, so only the live instance releases.
            if (ReferenceEquals(_instance, this))
            {
                OnReleaseResource();
                _instance = null;
            }
        }
    }
}
