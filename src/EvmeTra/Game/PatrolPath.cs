/*
 * Ordered list of waypoints that is walked either as a loop back to the start or back and forth
 * between the ends, plus bounds on the wait time for callers. Each GetNextPoint call advances an
 * internal index and returns the point at it, and the index and direction carry over between
 * calls. Awake only warns when fewer than two points are set.
 */
using UnityEngine;
using CytaVan.Common.Utils;

namespace EvmeTra.Game {
    public class PatrolPath : MonoBehaviour {
        [SerializeField]
        private Transform[] _pathPoints;
        public Transform[] PathPoints {
            get {
                return _pathPoints;
            }
        }
        public PatrolType _patrolType;
        /// <summary>
        /// Index of the point most recently returned; it starts at 0, so the first GetNextPoint
        /// call returns index 1.
        /// </summary>
        private int _currentPointIndex;
        private bool _reverse;

        [SerializeField]
        private float _minWaitTime = 2f;
        public float MinWaitTime {
            get {
                return _minWaitTime;
            }
        }

        [SerializeField]
        private float _maxWaitTime = 4f;
        public float MaxWaitTime {
            get {
                return _maxWaitTime;
            }
        }

        #region mono_behav
        private void Awake() {
            if ( _pathPoints.Length < 2 )
                Debug.LogWarning( "Path is short" );
            _currentPointIndex = 0;
        }
        #endregion

        /// <summary>
        /// With 4 points in PingPong the returned indices from the start are 1, 2, 3, then 4 is out
        /// of range so the index jumps to 2 and reverses, then 1, 0, then -1 becomes 1 going
        /// forward again; in Cycle they are 1, 2, 3, 0, 1.
        /// </summary>
        private int NextPoint() {
            if ( _reverse )
                _currentPointIndex--;
            else
                _currentPointIndex++;

            if ( _currentPointIndex >= _pathPoints.Length ) {
                if ( _patrolType == PatrolType.Cycle )
                    _currentPointIndex = 0;
                else if ( _patrolType == PatrolType.PingPong ) {
                    // Jumping to Length-2 keeps the end point from being returned twice in a row.
                    _currentPointIndex = _pathPoints.Length - 2;
                    _reverse = true;
                }
            } else if ( _currentPointIndex < 0 ) {
                if ( _patrolType == PatrolType.PingPong ) {
                    _currentPointIndex = 1;
                    _reverse = false;
                }
            }
            return _currentPointIndex;
        }

        public Transform GetNextPoint() {
            if ( _pathPoints == null || _pathPoints.Length == 0 )
                return null;
            // A single point is returned without advancing, so NextPoint only runs with at least
            // two points.
            if ( _pathPoints.Length == 1 )
                return _pathPoints[0];
            return _pathPoints[NextPoint()];
        }

        public enum PatrolType {
            Cycle = 0,
            PingPong
        }

        public void OnDrawGizmos() {
            if ( PathPoints == null || PathPoints.Length == 0 || PathPoints[0] == null )
                return;
            foreach ( Transform point in _pathPoints ) {
                Gizmos.color = Color.white;
                // Draws a two-unit line from each point, raised 0.1 units, with (0, 1) rotated by
                // the negated yaw through the Rotate helper, and a red wire sphere of radius 0.3
                // at the point.
                var direction = new Vector2( 0.0f, 1.0f ).Rotate( -point.eulerAngles.y );
                Gizmos.DrawLine( point.position + Vector3.up * 0.1f, point.position + new Vector3( direction.x, 0.0f, direction.y ) * 2 + Vector3.up * 0.1f );

                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere( point.position, 0.3f );
            }
        }
    }
}
