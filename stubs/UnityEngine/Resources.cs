// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject. Data files are read from
// the Resources folder that the player or a test names: a TextAsset from the file, a
// ScriptableObject from its JSON file (fields by name, as JsonUtility reads them). A component
// asked for is a prefab made with its links filled; art (sprites, textures, sounds, materials)
// is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
        private static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv", ".html", ".yaml" };

        internal static void ClearCache() { Cache.Clear(); }

        /// <summary>The player names what a prefab path holds (a builder of its objects).</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { Prefabs[path] = build; }

        private static string DataFile(string path)
        {
            if (Engine.ResourcesPath == null) return null;
            foreach (var ext in TextExtensions)
            {
                var f = Path.Combine(Engine.ResourcesPath, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            var key = type.FullName + ":" + path;
            Object cached;
            if (Cache.TryGetValue(key, out cached) && cached != null) return cached;
            var made = Make(path, type);
            if (made != null) Cache[key] = made;
            return made;
        }

        private static Object Make(string path, Type type)
        {
            var file = DataFile(path);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null && !Prefabs.ContainsKey(path)))
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (file == null || type.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = Path.GetFileNameWithoutExtension(path);
                return so;
            }
            // A GameObject or component type always gets a new object here, even when no builder
            // is registered for the path, unlike Unity, which returns null when nothing is at the
            // path.
            if (type == typeof(GameObject) || type == typeof(Object))
                return MakePrefab(path, null);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = MakePrefab(path, type);
                return go.GetComponent(type);
            }
            if (type.IsAbstract || type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return null;
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            return blank;
        }

        private static GameObject MakePrefab(string path, Type component)
        {
            bool was = Engine.CreatingAsset;
            Engine.CreatingAsset = true;
            Engine.BeginDefer();
            try
            {
                Func<GameObject> build;
                GameObject go = Prefabs.TryGetValue(path, out build) ? build() : new GameObject(Path.GetFileName(path));
                if (component != null && go.GetComponent(component) == null) go.AddComponent(component);
                return go;
            }
            finally
            {
                Engine.EndDefer();
                Engine.CreatingAsset = was;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type type)
        {
            if (Engine.ResourcesPath == null) return new Object[0];
            var dir = Path.Combine(Engine.ResourcesPath, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Where(f => TextExtensions.Contains(Path.GetExtension(f)))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'), type))
                .Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        /// <summary>
        /// The asset is loaded at once and the request is already complete on return, unlike Unity,
        /// which loads in the background and finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            r.Complete();
            return r;
        }

        /// <summary>
        /// Nothing is unloaded in this stub, and cached loads keep returning the same object, where
        /// Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Frees nothing and returns an operation that is already done, where Unity unloads
        /// unreferenced assets and completes the operation later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.FindAll<T>().ToArray(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            var awake = Messages.Find(type, "Awake");
            if (awake != null) awake.Invoke(so, null);
            var enable = Messages.Find(type, "OnEnable");
            if (enable != null) enable.Invoke(so, null);
            return so;
        }
    }
}
