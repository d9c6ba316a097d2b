/*
 * A cover position made of several point transforms that units can cycle through, pick by
 * distance, or claim exclusively. GetControlPoint hands out the free point farthest from a target
 * and keeps it reserved until ReleasePoint is called. The GetNextPathPoint overloads share the
 * curPoint cursor and ignore reservations. The cover type sets a damage multiplier, and Start must
 * run before the reservation methods are used because it creates the occupied list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.Utils;

namespace EvmeTra.Game {
    public class CoverNode : MonoBehaviour {
        #region ptops
        [SerializeField]
        private Transform[] _coverPoints;
        public Transform[] CoverPoints {
            get {
                return _coverPoints;
            }
            set {
                _coverPoints = value;
            }
        }
        /// <summary>
        /// Index of the last point returned by any GetNextPathPoint overload; starts at 0.
        /// </summary>
        private int curPoint;
        private List<Transform> _occupiedPoints;
        private Transform _cachedTransform;
        public Transform Transform {
            get {
                return _cachedTransform;
            }
        }
        [SerializeField]
        private CoverType _type = CoverType.Low;
        #endregion

        #region mono behav
        private void Start() {
            _cachedTransform = transform;
            _occupiedPoints = new List<Transform>();
        }
        #endregion
        
        /// <summary>
        /// The cursor advances before it is read, so the first call returns index 1; with 3 points
        /// successive calls return 1, 2, 0, 1.
        /// </summary>
        public Transform GetNextPathPoint() {
            curPoint++;
            if ( curPoint > _coverPoints.Length - 1 )
                curPoint = 0;
            return _coverPoints[curPoint];
        }

        /// <summary>
        /// Returns the point nearest to the position; on ties the earlier index wins, and the
        /// chosen index becomes the cursor.
        /// </summary>
        public Transform GetNextPathPoint( Vector3 position ) {
            float optimalDistance = float.MaxValue;
            for ( int i = 0; i < _coverPoints.Length; i++ ) {
                float distance = ( ( _coverPoints[i] ).transform.position - position ).magnitude;
                if ( distance < optimalDistance ) {
                    optimalDistance = distance;
                    curPoint = i;
                }
            }
            return _coverPoints[curPoint];
        }

        /// <summary>
        /// Picks uniformly among the points within radius of the position, or the nearest point
        /// when none qualify; e.g. with distances 3, 7 and 12 and radius 8 it returns index 0 or 1
        /// at random, and with radius 2 it returns index 0.
        /// </summary>
        public Transform GetNextPathPoint( Vector3 position, float radius ) {
            List<int> indices = new List<int>();
            float optimalDistance = float.MaxValue;
            for ( int i = 0; i < _coverPoints.Length; i++ ) {
                float distance = ( ( _coverPoints[i] ).transform.position - position ).magnitude;
                if ( distance <= radius ) {
                    indices.Add( i );
                }
                if ( distance < optimalDistance ) {
                    optimalDistance = distance;
                    curPoint = i;
                }
            }

            if ( indices.Count > 0 ) {
                int index = UnityEngine.Random.Range( 0, indices.Count );
                curPoint = indices[index];
            }
            return _coverPoints[curPoint];
        }

        public Transform GetControlPoint( Transform target ) {
            if ( _coverPoints == null || _coverPoints.Length == 0 ) {
                Debug.LogWarning( "ShelterController: controllPoints is null or count of controlPoints is 0" );
                return null;
            }
            if ( target == null )
                return null;

            // Squared distances are compared, which keeps the same ordering as real distances
            // without taking a square root.
            float maxDistance = 0;
            Transform selectedPoint = null;
            // Chooses the unreserved, non-null point farthest from the target; a point exactly at
            // the target's position never wins, because the comparison against the starting value
            // of 0 is strict.
            foreach ( Transform point in _coverPoints ) {
                if ( _occupiedPoints.Contains( point ) )
                    continue;
                if ( point == null )
                    continue;
                float currentMagnitude = Vector3.SqrMagnitude( point.position - target.position );
                if ( currentMagnitude > maxDistance ) {
                    maxDistance = currentMagnitude;
                    selectedPoint = point;
                }
            }

            // The chosen point stays reserved until ReleasePoint is called; the result is null
            // when every point is taken.
            if ( selectedPoint != null )
                _occupiedPoints.Add( selectedPoint );
            return selectedPoint;
        }

        public void ReleasePoint( Transform point ) {
            if ( _occupiedPoints.Contains( point ) )
                _occupiedPoints.Remove( point );
        }

        /// <summary>
        /// Compares counts only: true while fewer points are reserved than exist in the array.
        /// </summary>
        public bool IsContainEmptyPoint() {
            if ( _occupiedPoints.Count < _coverPoints.Length )
                return true;
            return false;
        }

        public void OnDrawGizmos() {
            Gizmos.color = Color.white;
            foreach ( Transform point in _coverPoints ) {
                // Draws a two-unit line from each point, raised 0.1 units, in a direction obtained
                // by rotating the unit vector (0, 1) by the point's yaw with the Rotate helper.
                var direction = new Vector2( 0.0f, 1.0f ).Rotate( point.eulerAngles.y );
                Gizmos.DrawLine( point.position + Vector3.up * 0.1f, point.position + new Vector3( direction.x, 0.0f, direction.y ) * 2 + Vector3.up * 0.1f );
            }
        }

        /// <summary>
        /// Taller cover gives a lower multiplier: Low 0.8, Medium 0.6, High 0.4, and 1 for any
        /// other type.
        /// </summary>
        public virtual float GetDamageRatio() {
            if ( _type == CoverType.Low )
                return 0.8f;
            if ( _type == CoverType.Medium )
                return 0.6f;
            if ( _type == CoverType.High )
                return 0.4f;
            return 1;
        }
    }
}
