/*
 * Plain container for marker transforms that belongs to no game object and offers a random pick;
 * ViewAreaTrigger fills one with the markers currently in line of sight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.Game.AreaTrigger {
    public class HitMarkers {
        private List<Transform> _markers;

        #region props
        public List<Transform> Markers {
            get { return _markers; }
        }
        #endregion
        public Transform GetRandomMarker() {
            // The integer overload of Random.Range excludes the upper bound, giving 0 to Count-1;
            // an empty list throws.
            return _markers[Random.Range(0, _markers.Count)];
        }

        public HitMarkers() {
            _markers = new List<Transform>();
        }
    }
}
