/*
 * Static cache in front of Resources loading. Single assets are loaded once per path and reused,
 * and mesh groups under a path are loaded once with LoadAll and cached separately. The typed
 * getters cast the cached object with as, so an asset of another type yields null. Clear empties
 * both caches, so later calls load again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.Game {
    public static class CustomizationFactory {
        private static Dictionary<string, Object> _loadedPrefab;
        private static Dictionary<string, Mesh[]> _loadedMeshGroups;

        static CustomizationFactory() {
            _loadedPrefab = new Dictionary<string, Object>();
            _loadedMeshGroups = new Dictionary<string, Mesh[]>();
        }

        #region private methods

        private static Object GetPrefab( string path ) {
            Object prefab = null;
            if ( !_loadedPrefab.TryGetValue( path, out prefab ) ) {
                prefab = Resources.Load( path );
                // Failed loads are not cached, so a missing path is tried again on every call.
                if ( prefab != null )
                    _loadedPrefab.Add( path, prefab );
            }
            return prefab;
        }
        #endregion

        #region public methods
        public static Transform GetCharacter( string path ) {
            // Returns the prefab asset's own transform, not an instance of it.
            return ( GetPrefab( path ) as GameObject ).transform;
        }

        public static Mesh[] GetMeshes( string path ) {
            Mesh[] prefabs = null;
            // Mesh groups are keyed by path in their own dictionary, independent of the
            // single-asset cache.
            if ( !_loadedMeshGroups.TryGetValue( path, out prefabs ) ) {
                prefabs = Resources.LoadAll<Mesh>( path );
                if ( prefabs != null )
                    _loadedMeshGroups.Add( path, prefabs );
            }
            return prefabs;
        }

        public static Mesh GetMesh( string path ) {
            return GetPrefab( path ) as Mesh;
        }

        public static Material GetMaterial( string path ) {
            return GetPrefab( path ) as Material;
        }

        public static void Clear() {
            // Only the dictionaries are emptied; no asset is unloaded here.
            _loadedPrefab.Clear();
            _loadedMeshGroups.Clear();
        }
        #endregion
    }
}
