// Stand-in for UnityEngine.SceneManagement: scenes that the player registers by name and build
// index, each with a builder of its root objects; loading one replaces what was not kept.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle) { _handle = handle; }

        public int handle { get { return _handle; } }
        public string name { get { return Engine.SceneName(_handle); } }
        public string path { get { return name == null ? null : "Assets/Scenes/" + name + ".unity"; } }
        public int buildIndex { get { return Engine.SceneIndex(_handle); } }
        public bool isLoaded { get { return Engine.SceneLoaded(_handle); } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return _handle != 0; }
        public GameObject[] GetRootGameObjects() { return Engine.RootsOf(_handle).ToArray(); }

        public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
        public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
        public bool Equals(Scene other) { return _handle == other._handle; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return _handle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// This is always 1 here, where Unity counts the scenes currently loaded.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return Engine.SceneCountInBuild; } }

        public static Scene GetActiveScene() { return Engine.ActiveScene; }
        /// <summary>
        /// The active scene never changes here: this gives true only for the scene already active,
        /// where Unity switches to any loaded scene.
        /// </summary>
        public static bool SetActiveScene(Scene scene) { return scene == Engine.ActiveScene; }

        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName, -1); }
        public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(null, sceneBuildIndex); }
        /// <summary>
        /// The mode is ignored, so an Additive load replaces the scene as Single does, unlike
        /// Unity; the async overloads ignore it too.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName, -1); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Engine.LoadScene(null, sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadSceneAsync(sceneName, -1); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Engine.LoadSceneAsync(null, sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.LoadSceneAsync(sceneName, -1); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Engine.LoadSceneAsync(null, sceneBuildIndex); }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            var h = sceneLoaded;
            if (h != null) Safe(() => h(scene, mode));
        }

        internal static void RaiseActiveChanged(Scene old, Scene now)
        {
            var u = sceneUnloaded;
            if (u != null && old.IsValid()) Safe(() => u(old));
            var h = activeSceneChanged;
            if (h != null) Safe(() => h(old, now));
        }

        internal static void ClearHandlers() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }

        private static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Engine.ReportException(e); }
        }
    }
}
