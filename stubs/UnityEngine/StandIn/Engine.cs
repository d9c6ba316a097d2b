// The engine stand-in's core: the objects alive in the scenes, the lifecycle messages in Unity's
// order, the frame loop with its simulated clock, scene loading through registered builders,
// Destroy, Instantiate, Invoke, and the queue through which outside services answer on a later
// frame. The player and the tests drive it; the project's scripts reach it through the engine API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>Simulated seconds per frame.</summary>
        public const float FrameTime = 0.02f;
        internal const int KeptHandle = -1;

        private sealed class SceneInfo
        {
            public string Name;
            public int BuildIndex;
            public Action Builder;
            public int Handle;
            public bool Loaded;
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float At;
            public float Repeat;
        }

        private sealed class Posted
        {
            public int Frame;
            public float At;
            public Action Action;
        }

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Component> Components = new List<Component>();
        private static readonly List<SceneInfo> Scenes = new List<SceneInfo>();
        private static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        private static readonly List<Posted> PostedActions = new List<Posted>();
        private static readonly List<KeyValuePair<Object, float>> DestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<Component> Deferred = new List<Component>();
        private static readonly List<KeyValuePair<SceneInfo, AsyncOperation>> AsyncLoads = new List<KeyValuePair<SceneInfo, AsyncOperation>>();
        private static int _deferDepth;
        private static int _nextHandle = 1;
        private static SceneInfo _pendingLoad;
        private static SceneInfo _activeScene;

        internal static float _time, _unscaledTime, _levelLoadTime;
        internal static float _deltaTime = FrameTime;
        internal static float _timeScale = 1f;
        internal static int _frameCount;

        /// <summary>Every exception a script threw inside a message, a coroutine or a callback.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>The last lines that Debug printed.</summary>
        public static readonly List<string> LogLines = new List<string>();

        /// <summary>URLs the code asked the device to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>Folder of the data files that Resources.Load reads.</summary>
        public static string ResourcesPath { get; set; }

        /// <summary>Folder the code saves to (Application.persistentDataPath, PlayerPrefs).</summary>
        public static string PersistentDataPath { get; set; }

        internal static bool CreatingAsset { get; set; }
        internal static int ActiveSceneHandle { get { return _activeScene == null ? 0 : _activeScene.Handle; } }

        public static event Action<string> Logged;

        // ---------------------------------------------------------------- setup

        /// <summary>Ends the last run as the app ends (its objects are destroyed: OnDisable,
        /// OnDestroy), then forgets every object, scene, timer and pending callback, and the clock.</summary>
        public static void Reset()
        {
            foreach (var root in Roots()) DestroyNow(root);
            foreach (var go in Objects) { go._destroyed = true; foreach (var c in go._components) c._destroyed = true; }
            Objects.Clear(); Components.Clear(); Scenes.Clear(); Invokes.Clear(); PostedActions.Clear();
            DestroyQueue.Clear(); Deferred.Clear(); AsyncLoads.Clear(); Coroutines.Clear();
            Exceptions.Clear(); LogLines.Clear(); OpenedUrls.Clear();
            _deferDepth = 0; _pendingLoad = null; _activeScene = null; _nextHandle = 1;
            _time = _unscaledTime = _levelLoadTime = 0f; _deltaTime = FrameTime; _timeScale = 1f; _frameCount = 0;
            QuitRequested = false;
            CreatingAsset = false;
            Resources.ClearCache();
            PlayerPrefs.Reload();
            Input.Clear();
            SceneManagement.SceneManager.ClearHandlers();
            ResetHook?.Invoke();
        }

        /// <summary>Stand-ins of outside libraries hook here to drop their state on Reset.</summary>
        public static event Action ResetHook;

        public static void RegisterScene(string name, int buildIndex, Action builder)
        {
            Scenes.RemoveAll(s => s.Name == name);
            Scenes.Add(new SceneInfo { Name = name, BuildIndex = buildIndex, Builder = builder });
        }

        public static bool HasBuilder(string name)
        {
            var s = Scenes.FirstOrDefault(x => x.Name == name);
            return s != null && s.Builder != null;
        }

        /// <summary>What the player does at start: the [RuntimeInitializeOnLoadMethod] methods
        /// around loading scene 0, as Unity orders them.</summary>
        public static void Boot(Assembly project)
        {
            var inits = project.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => new { m, a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(x => x.a != null).ToList();
            // Every load type other than AfterSceneLoad runs here as one group, in reflection
            // order, unlike Unity, which runs SubsystemRegistration, AfterAssembliesLoaded,
            // BeforeSplashScreen and BeforeSceneLoad one after another.
            foreach (var x in inits.Where(x => x.a.loadType != RuntimeInitializeLoadType.AfterSceneLoad)) RunInit(x.m);
            var first = Scenes.FirstOrDefault(s => s.BuildIndex == 0);
            if (first != null) PerformLoad(first, LoadSceneMode.Single);
            foreach (var x in inits.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) RunInit(x.m);
        }

        private static void RunInit(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { ReportException(e.InnerException ?? e); }
        }

        // ---------------------------------------------------------------- frame loop

        public static void Step()
        {
            // Every frame lasts exactly FrameTime of unscaled time, unlike Unity, whose frame time
            // follows the real clock; the time scale changes only the scaled deltaTime and time.
            _unscaledTime += FrameTime;
            _deltaTime = FrameTime * _timeScale;
            _time += _deltaTime;
            _frameCount++;
            Input.BeginFrame();

            if (_pendingLoad != null)
            {
                var s = _pendingLoad;
                _pendingLoad = null;
                PerformLoad(s, LoadSceneMode.Single);
            }
            AdvanceAsyncLoads();
            RunPosted();

            foreach (var c in Components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null || b._destroyed || !b._awoken || b._started || !b.isActiveAndEnabled) continue;
                b._started = true;
                Messages.Send(b, "Start");
            }
            // FixedUpdate runs exactly once per Step, even at a time scale of 0, unlike Unity,
            // which runs it zero or more times per frame from its fixed timestep and runs none
            // while time is stopped.
            Broadcast("FixedUpdate");
            foreach (var c in Components.ToArray())
            {
                if (c is IFrameTick t && !c._destroyed && (!(c is Behaviour bh) || bh.isActiveAndEnabled) && c.gameObject.activeInHierarchy)
                {
                    try { t.FrameTick(); } catch (Exception e) { ReportException(e); }
                }
            }
            Broadcast("Update");
            Coroutines.Tick(false);
            RunInvokes();
            Broadcast("LateUpdate");
            Coroutines.Tick(true);
            RunDestroyQueue();
        }

        public static void StepFrames(int frames) { for (int i = 0; i < frames && !QuitRequested; i++) Step(); }

        public static void StepSeconds(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            StepFrames(frames);
        }

        /// <summary>Steps frames until the condition holds or the simulated seconds run out;
        /// true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            float end = _unscaledTime + maxSeconds;
            while (!condition())
            {
                if (_unscaledTime >= end) return false;
                Step();
            }
            return true;
        }

        private static void Broadcast(string message)
        {
            foreach (var c in Components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null || b._destroyed || !b._started || !b.isActiveAndEnabled) continue;
                Messages.Send(b, message);
            }
        }

        /// <summary>Sends OnApplicationPause (and OnApplicationFocus) to every active script, as
        /// when the app goes to the background and comes back.</summary>
        public static void Pause(bool paused)
        {
            foreach (var c in Components.ToArray())
            {
                if (c is MonoBehaviour b && !b._destroyed && b._awoken && b.gameObject.activeInHierarchy)
                {
                    Messages.Send(b, "OnApplicationFocus", !paused);
                    Messages.Send(b, "OnApplicationPause", paused);
                }
            }
        }

        public static void Quit()
        {
            foreach (var c in Components.ToArray())
                if (c is MonoBehaviour b && !b._destroyed && b._awoken && b.gameObject.activeInHierarchy) Messages.Send(b, "OnApplicationQuit");
            // Nothing is disabled or destroyed here, unlike Unity, which follows OnApplicationQuit
            // with OnDisable and OnDestroy as the app closes; here that happens in Reset, and
            // StepFrames stops stepping once QuitRequested is set.
            QuitRequested = true;
        }

        /// <summary>Runs the action on a later frame, after the given simulated seconds: the way
        /// the outside services' stand-ins answer a call.</summary>
        public static void Post(Action action, float delaySeconds = 0f)
        {
            PostedActions.Add(new Posted { Frame = _frameCount + 1, At = _unscaledTime + delaySeconds, Action = action });
        }

        private static void RunPosted()
        {
            var due = PostedActions.Where(p => p.Frame <= _frameCount && p.At <= _unscaledTime + 1e-5f).ToList();
            foreach (var p in due)
            {
                PostedActions.Remove(p);
                try { p.Action(); } catch (Exception e) { ReportException(e); }
            }
        }

        internal static void Invoke(MonoBehaviour target, string method, float time, float repeat)
        {
            Invokes.Add(new InvokeEntry { Target = target, Method = method, At = _time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            Invokes.RemoveAll(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return Invokes.Any(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (var i in Invokes.ToArray())
            {
                if (!Invokes.Contains(i)) continue;
                if (i.Target == null) { Invokes.Remove(i); continue; }
                if (_time + 1e-5f < i.At) continue;
                if (i.Repeat > 0f) i.At += i.Repeat; else Invokes.Remove(i);
                if (!Messages.Send(i.Target, i.Method))
                    Debug.LogError("Trying to Invoke method: " + i.Target.GetType().Name + "." + i.Method + " couldn't be called.");
            }
        }

        public static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Print(string line)
        {
            LogLines.Add(line);
            if (LogLines.Count > 5000) LogLines.RemoveRange(0, 1000);
            var h = Logged;
            if (h != null) h(line); else Console.Out.WriteLine(line);
        }

        // ---------------------------------------------------------------- objects

        internal static void Register(GameObject go)
        {
            if (!go._isAsset) Objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return Objects.Where(g => !g._destroyed).ToArray();
        }

        internal static IEnumerable<GameObject> Descendants(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            yield return go;
            foreach (var c in go.transform._children.ToArray())
                foreach (var d in Descendants(c.gameObject, includeInactive)) yield return d;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in Objects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Objects of the type in the loaded scenes, the hidden ones too.</summary>
        public static IEnumerable<T> FindAll<T>() where T : Object
        {
            return FindObjects(typeof(T), true).Cast<T>();
        }

        public static IEnumerable<GameObject> Roots()
        {
            return Objects.Where(g => !g._destroyed && g.transform.parent == null).ToArray();
        }

        internal static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var trimmed = name.TrimStart('/');
                int cut = trimmed.IndexOf('/');
                var rootName = cut < 0 ? trimmed : trimmed.Substring(0, cut);
                foreach (var r in Roots())
                {
                    if (r.name != rootName || !r.activeInHierarchy) continue;
                    var t = cut < 0 ? r.transform : r.transform.Find(trimmed.Substring(cut + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Objects.FirstOrDefault(g => !g._destroyed && g.activeInHierarchy && g.name == name);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.GetComponent(t) == null && !t.IsAbstract) AddComponent(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = go;
            go._components.Add(c);
            if (!go._isAsset) Components.Add(c);
            if (_deferDepth > 0 || go._isAsset) Deferred.Add(c);
            else if (go.activeInHierarchy) Wake(c);
            return c;
        }

        private static void Wake(Component c)
        {
            if (c._destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c._awoken)
            {
                c._awoken = true;
                if (c is MonoBehaviour mb) Messages.Send(mb, "Awake");
            }
            if (c._destroyed || !c.gameObject.activeInHierarchy) return;
            if (c is Behaviour b && b._enabled && !b._enabledCalled)
            {
                b._enabledCalled = true;
                if (b is MonoBehaviour m) Messages.Send(m, "OnEnable");
            }
        }

        private static void Sleep(Component c)
        {
            if (c is Behaviour b && b._enabledCalled)
            {
                b._enabledCalled = false;
                if (b is MonoBehaviour m) Messages.Send(m, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b._destroyed || _deferDepth > 0 || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b._enabled) Wake(b); else Sleep(b);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            var tree = Descendants(go, true).ToList();
            var before = tree.ToDictionary(g => g, g => g.activeInHierarchy);
            go._activeSelf = value;
            ApplyActivity(tree, before);
        }

        internal static void Reparent(Transform t, Transform p)
        {
            var tree = Descendants(t.gameObject, true).ToList();
            var before = tree.ToDictionary(g => g, g => g.activeInHierarchy);
            if (t._parent != null) t._parent._children.Remove(t);
            t._parent = p;
            if (p != null)
            {
                p._children.Add(t);
                t.gameObject._kept = false;
            }
            else t.gameObject._sceneHandle = ActiveSceneHandle;
            ApplyActivity(tree, before);
        }

        private static void ApplyActivity(List<GameObject> tree, Dictionary<GameObject, bool> before)
        {
            if (_deferDepth > 0) return;
            foreach (var g in tree)
            {
                bool now = g.activeInHierarchy;
                if (now == before[g]) continue;
                if (now)
                {
                    foreach (var c in g._components.ToArray()) if (g.activeInHierarchy) Wake(c);
                }
                else
                {
                    foreach (var c in g._components.ToArray()) Sleep(c);
                    Coroutines.StopAllOn(g);
                }
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.transform.root.gameObject;
            root._kept = true;
            root._sceneHandle = KeptHandle;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj == null) return;
            DestroyQueue.Add(new KeyValuePair<Object, float>(obj, _time + t));
        }

        private static void RunDestroyQueue()
        {
            foreach (var e in DestroyQueue.ToArray())
            {
                if (e.Value > _time + 1e-5f) continue;
                DestroyQueue.Remove(e);
                DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var tree = Descendants(go, true).ToList();
                foreach (var g in tree) foreach (var c in g._components.ToArray()) Sleep(c);
                foreach (var g in tree)
                    foreach (var c in g._components.ToArray())
                        if (c._awoken && c is MonoBehaviour mb && !c._destroyed) Messages.Send(mb, "OnDestroy");
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                foreach (var g in tree)
                {
                    Coroutines.StopAllOn(g);
                    foreach (var c in g._components) { c._destroyed = true; Components.Remove(c); }
                    g._destroyed = true;
                    Objects.Remove(g);
                }
                Invokes.RemoveAll(i => i.Target == null);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
                Sleep(c);
                if (c._awoken && c is MonoBehaviour mb) Messages.Send(mb, "OnDestroy");
                if (c is MonoBehaviour m) { Coroutines.StopAll(m); CancelInvoke(m, null); }
                c._destroyed = true;
                Components.Remove(c);
                c._gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        // ---------------------------------------------------------------- building

        /// <summary>Creates an object with the component, the way a scene or prefab holds it: its
        /// serialized links are made up, then it wakes (at the end of a scene build).</summary>
        public static T Spawn<T>(string name = null, Transform parent = null) where T : Component
        {
            BeginDefer();
            try
            {
                var go = new GameObject(name ?? typeof(T).Name);
                if (parent != null) go.transform.SetParent(parent, false);
                return go.AddComponent<T>();
            }
            finally { EndDefer(); }
        }

        internal static void BeginDefer() { _deferDepth++; }

        internal static void EndDefer()
        {
            if (_deferDepth > 1) { _deferDepth--; return; }
            // Fill the links of everything made in this build; filling may make more.
            int done = 0;
            while (done < Deferred.Count)
            {
                var c = Deferred[done++];
                if (!c._destroyed) Wiring.Fill(c);
            }
            var woken = Deferred.ToList();
            Deferred.Clear();
            _deferDepth = 0;
            foreach (var c in woken) if (!c._destroyed && !c.gameObject._isAsset) Wake(c);
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) return original.ShallowCopy();
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            bool wasAsset = CreatingAsset;
            CreatingAsset = false;
            BeginDefer();
            GameObject root;
            var map = new Dictionary<Object, Object>();
            try
            {
                root = CloneTree(srcGo, null, map);
                root.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from && !(from is Transform)) Wiring.CopyFields(from, (Component)pair.Value, map);
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally
            {
                CreatingAsset = wasAsset;
                EndDefer();
            }
            if (original is GameObject) return root;
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go._activeSelf = src._activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            var st = (RectTransform)src.transform;
            var dt = (RectTransform)go.transform;
            map[st] = dt;
            if (parent != null) { dt._parent = parent; parent._children.Add(dt); }
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            dt.sizeDelta = st.sizeDelta; dt.anchoredPosition = st.anchoredPosition; dt.anchorMin = st.anchorMin;
            dt.anchorMax = st.anchorMax; dt.pivot = st.pivot;
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                go._components.Add(copy);
                Components.Add(copy);
                Deferred.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform._children) CloneTree(child.gameObject, dt, map);
            return go;
        }

        // ---------------------------------------------------------------- scenes

        internal static Scene SceneOf(GameObject go)
        {
            var root = go.transform.root.gameObject;
            return new Scene(root._kept ? KeptHandle : root._sceneHandle);
        }

        internal static string SceneName(int handle)
        {
            if (handle == KeptHandle) return "DontDestroyOnLoad";
            var s = Scenes.FirstOrDefault(x => x.Handle == handle && handle != 0);
            return s == null ? null : s.Name;
        }

        internal static int SceneIndex(int handle)
        {
            var s = Scenes.FirstOrDefault(x => x.Handle == handle && handle != 0);
            return s == null ? -1 : s.BuildIndex;
        }

        internal static bool SceneLoaded(int handle)
        {
            if (handle == KeptHandle) return true;
            var s = Scenes.FirstOrDefault(x => x.Handle == handle && handle != 0);
            return s != null && s.Loaded;
        }

        internal static Scene ActiveScene { get { return new Scene(ActiveSceneHandle); } }

        internal static IEnumerable<GameObject> RootsOf(int handle)
        {
            return Roots().Where(g => (g._kept ? KeptHandle : g._sceneHandle) == handle);
        }

        internal static int SceneCountInBuild { get { return Scenes.Count; } }

        private static SceneInfo Lookup(string name, int index)
        {
            var s = name != null
                ? Scenes.FirstOrDefault(x => x.Name == name || x.Name == System.IO.Path.GetFileNameWithoutExtension(name))
                : Scenes.FirstOrDefault(x => x.BuildIndex == index);
            if (s == null)
                Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return s;
        }

        internal static void LoadScene(string name, int index)
        {
            var s = Lookup(name, index);
            if (s != null) _pendingLoad = s;
        }

        internal static AsyncOperation LoadSceneAsync(string name, int index)
        {
            var s = Lookup(name, index);
            if (s == null) return null;
            var op = new AsyncOperation();
            AsyncLoads.Add(new KeyValuePair<SceneInfo, AsyncOperation>(s, op));
            return op;
        }

        private static void AdvanceAsyncLoads()
        {
            foreach (var pair in AsyncLoads.ToArray())
            {
                var op = pair.Value;
                // Progress here rises by 0.15 per Step, capped at 0.9, whatever the scene holds.
                // The scene loads on a later Step, once allowSceneActivation is true, and always
                // in Single mode. In Unity, the pace follows the actual loading.
                if (op.progress < 0.9f) { op.progress = Math.Min(0.9f, op.progress + 0.15f); continue; }
                if (!op.allowSceneActivation) continue;
                AsyncLoads.Remove(pair);
                PerformLoad(pair.Key, LoadSceneMode.Single);
                op.Complete();
            }
        }

        private static void PerformLoad(SceneInfo s, LoadSceneMode mode)
        {
            var old = ActiveScene;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var r in Roots().Where(g => !g._kept).ToArray()) DestroyNow(r);
                foreach (var other in Scenes) other.Loaded = false;
                DestroyQueue.RemoveAll(e => e.Key == null);
            }
            s.Handle = _nextHandle++;
            s.Loaded = true;
            _activeScene = s;
            _levelLoadTime = _time;
            if (s.Builder == null)
                Debug.Log("[stand-in] scene '" + s.Name + "' has no builder yet: it loads empty");
            BeginDefer();
            try { if (s.Builder != null) s.Builder(); }
            catch (Exception e) { ReportException(e); }
            finally { EndDefer(); }
            SceneManager.RaiseLoaded(new Scene(s.Handle), mode);
            if (mode == LoadSceneMode.Single) SceneManager.RaiseActiveChanged(old, new Scene(s.Handle));
        }
    }

    /// <summary>An engine-side component (navigation agent, animator, ...) that the frame loop
    /// moves each frame while it is active.</summary>
    public interface IFrameTick
    {
        void FrameTick();
    }
}
