using System.Collections.Generic;
using UnityEngine;

namespace CytaVan.Core
{
    /// <summary>
    /// Loads resources by a short name from their Resources path, each once, and keeps them until
    /// Clear.
    /// </summary>
    public class ResourceLoader<T> where T : Object
    {
        private readonly Dictionary<string, string> _paths = new Dictionary<string, string>();
        private readonly Dictionary<string, T> _loaded = new Dictionary<string, T>();

        /// <summary>
        /// Names the resource at path; adding a name again points it at the new path.
        /// </summary>
        public void Add(string name, string path)
        {
            _paths[name] = path;
            _loaded.Remove(name);
        }

        /// <summary>
        /// The resource added under name, or null when the name is unknown or nothing is at its
        /// path.
        /// </summary>
        public T GetObjectByName(string name)
        {
            T result;
            if (_loaded.TryGetValue(name, out result) && result != null)
            {
                return result;
            }
            string path;
            if (!_paths.TryGetValue(name, out path))
            {
                return null;
            }
            result = Resources.Load<T>(path);
            if (result != null)
            {
                _loaded[name] = result;
            }
            return result;
        }

        public virtual void Clear()
        {
            _paths.Clear();
            _loaded.Clear();
        }
    }
}
