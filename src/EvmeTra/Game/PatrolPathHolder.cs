/*
 * Hands a patroller the nodes of a path from a queue. The queue is rebuilt from the serialized
 * list whenever the component is enabled or SetPath is called. In endless mode each node returned
 * is moved from the front to the back, so the path repeats; otherwise nodes are consumed and the
 * last one keeps being returned. Null entries are skipped when the queue is built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.Utils;

namespace EvmeTra.Game {
    public class PatrolPathHolder : MonoBehaviour {
        #region private fields
        [SerializeField]
        private List<Transform> _pathNodes;
        /// <summary>
        /// Despite its name this is a queue, holding the nodes in the order they are still to be
        /// handed out.
        /// </summary>
        private Queue<Transform> _pathNodesStack = new Queue<Transform>();
        #endregion

        #region public properties
        /// <summary>
        /// Defaults to endless; set to false through EndlessPath.
        /// </summary>
        private bool endlessPath = true;
        public bool EndlessPath {
            set {
                endlessPath = value;
            }
        }
        #endregion

        #region mono behav
        private void OnEnable() {
            RecalculatePath();
        }
        #endregion
        #region public methods
        public Transform GetNextPathPoint() {
            Transform node = null;
            if ( _pathNodesStack.Count == 0 ) {
                Debug.Log( "<color=red>PatrolPathHolder not enabled or have 0 nodes</color>" );
                return node;
            } else {
                if ( endlessPath ) {
                    // Rotates the queue: nodes A, B, C are returned as A, B, C, A, B and so on.
                    node = _pathNodesStack.Dequeue();
                    _pathNodesStack.Enqueue( node );
                } else {
                    // Non-endless mode: nodes A, B, C are returned as A, B, and then C on every
                    // later call.
                    if( _pathNodesStack.Count == 1 ) {
                        node = _pathNodesStack.Peek();
                    } else
                        node = _pathNodesStack.Dequeue();
                }
            }
            return node;
        }

        public bool IsEmpty {
            get {
                // Checks the source list rather than the queue, and also reports empty while the
                // game object is inactive.
                return _pathNodes.Count == 0 || !gameObject.activeSelf;
            }
        }

        #endregion
        #region private methods
        private void RecalculatePath() {
            // A null or empty list returns before the queue is cleared, so the previous queue
            // stays in use.
            if ( _pathNodes == null || _pathNodes.Count == 0 )
                return;
            _pathNodesStack.Clear();
            _pathNodes.ForEach( ( node ) => {
                if ( node != null )
                    _pathNodesStack.Enqueue( node );
            } );
        }
        #endregion

        public void SetPath( List<Transform> newPath ) {
            // The list is stored by reference, so later changes the caller makes to it show up in
            // IsEmpty and in the next rebuild.
            _pathNodes = newPath;
            RecalculatePath();
        }
    }
}
