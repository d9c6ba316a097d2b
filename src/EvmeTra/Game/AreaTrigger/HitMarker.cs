/*
 * Holds the marker transforms on a target that line-of-sight rays aim at, and can pick one of them
 * at random. If the list is still empty at Start, the object's own transform becomes its only
 * marker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.Game.AreaTrigger {
    public class HitMarker : MonoBehaviour {
        [SerializeField]
        private List<Transform> _markers;

        #region props
        public List<Transform> Markers {
            get { return _markers; }
        }
        #endregion
        
        private void Start() {
            if ( _markers == null )
                _markers = new List<Transform>();
            if ( _markers.Count == 0 )
                _markers.Add( transform );
        }

        public Transform GetRandomMarker() {
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count-1 can be returned; an empty list throws.
            return _markers[Random.Range( 0, _markers.Count )];
        }

        public HitMarker() {
            _markers = new List<Transform>();
        }
    }
}
