/*
 * Tracks which transforms on a configured set of layers are inside this object's trigger collider,
 * and raises enter and exit events for them. Unity's OnTriggerEnter and OnTriggerExit callbacks
 * add entries to Items and remove them. Every 0.1 seconds, Update drops entries that were
 * destroyed, deactivated, lost or disabled their collider, or moved to a layer not in the list,
 * and raises the exit event for each one. Subclasses hook in through OnCreate, OnStart, OnUpdate
 * and IsTriggerItem; IsTriggerItem filters which tracked items raise events without changing
 * whether they are in Items. Layers are stored as names and compared through
 * LayerMask.LayerToName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace EvmeTra.Game.AreaTrigger {
    public class AreaTrigger : MonoBehaviour {
        public event Action<Transform> OnTriggerEnterEvent;
        public event Action<Transform> OnTriggerExitEvent;
        [SerializeField]
        protected List<string> layersName;
        private List<Transform> _items;
        /// <summary>
        /// Transforms registered through AddIgnorObject; OnTriggerEnter returns early for them, so
        /// they are never added to Items there.
        /// </summary>
        private List<Transform> _ignorItems;
        private Transform _transform;
        /// <summary>
        /// Optional replacement for this object's transform, set through SetBaseTransform;
        /// subclasses measure positions and angles from baseTransform.
        /// </summary>
        private Transform _baseTransform;
        private const float UPDATE_INTERVAL = 0.1f;
        private float _nextUpdate;

        #region props
        public List<Transform> Items {
            get { return _items; }
        }

        /// <summary>
        /// Falls back to this object's own cached transform when no base transform has been set.
        /// </summary>
        protected Transform baseTransform {
            get {
                if ( _baseTransform != null )
                    return _baseTransform;
                return _transform;
            }
        }
        #endregion

        protected virtual void OnCreate() {

        }

        private void Awake() {
            _transform = transform;
            _items = new List<Transform>();
            _ignorItems = new List<Transform>();
            // The trigger object is moved onto the layer named "Area" as soon as it wakes.
            gameObject.layer = LayerMask.NameToLayer( "Area" );
            if ( layersName.Count == 0 )
                Debug.LogWarning( "AreaTrigger: does not have layer attribute" );
            // The first sweep in Update runs one interval after Awake.
            _nextUpdate = Time.time + UPDATE_INTERVAL;
            OnCreate();
        }

        protected virtual void OnStart() {

        }

        private void Start() {
            OnStart();
        }

        protected virtual void OnUpdate() {

        }

        private void Update() {
            // Runs the cleanup sweep and OnUpdate about every UPDATE_INTERVAL seconds instead of
            // every frame; e.g. with Time.time 5.02 and _nextUpdate 5.0 the sweep runs and the
            // next one is scheduled for 5.12.
            if ( _nextUpdate < Time.time ) {
                for ( int i = 0; i < _items.Count; i++ ) {
                    // A destroyed Unity object compares equal to null, so destroyed entries are
                    // caught by the first test before any member is read.
                    if ( _items[i] == null || _items[i].gameObject.activeSelf == false || _items[i].GetComponent<Collider>() == null || _items[i].GetComponent<Collider>().enabled == false || !IsCorrectLayer( _items[i].gameObject.layer ) ) {
                        Transform t = _items[i];
                        // The entry is removed before the exit event fires, so handlers already
                        // see it gone from Items; i-- keeps the loop from skipping the element
                        // that shifts into slot i.
                        _items.RemoveAt( i );
                        // This exit event fires without consulting IsTriggerItem, unlike the one
                        // raised in OnTriggerExit.
                        TriggerExit( t );
                        i--;
                    }
                }
                OnUpdate();
                _nextUpdate = Time.time + UPDATE_INTERVAL;
            }
        }

        protected void OnTriggerEnter( Collider item ) {
            if ( item == null )
                return;
            if ( _ignorItems.Contains( item.transform ) )
                return;
            if ( IsCorrectLayer( item.gameObject.layer ) ) {
                // The item is recorded in Items before the IsTriggerItem filter runs, so an item
                // can be tracked even though no enter event was raised for it.
                if ( !_items.Contains( item.transform ) )
                    _items.Add( item.transform );
                if ( IsTriggerItem( item.transform ) ) {
                    TriggerEnter( item.transform );
                }
            }
        }

        protected void TriggerEnter( Transform item ) {
            if ( OnTriggerEnterEvent != null )
                OnTriggerEnterEvent( item );
        }

        protected bool IsCorrectLayer( int layer ) {
            return layersName.Contains( LayerMask.LayerToName( layer ) );
        }

        /// <summary>
        /// Builds one bit per listed layer name; e.g. names that resolve to layers 8 and 9 give
        /// (1&lt;&lt;8)|(1&lt;&lt;9) = 768.
        /// </summary>
        public int GetLayerMask() {
            int mask = 0;
            layersName.ForEach( ( layerName ) => {
                mask = mask | ( 1 << LayerMask.NameToLayer( layerName ) );
            } );
            return mask;
        }

        protected virtual bool IsTriggerItem( Transform item ) {
            return true;
        }

        protected virtual void OnTriggerExit( Collider item ) {
            if ( !IsCorrectLayer( item.gameObject.layer ) )
                return;
            // Items that were never tracked, because they were on the wrong layer or ignored,
            // produce no exit event.
            if ( _items.Contains( item.transform ) ) {
                _items.Remove( item.transform );
                if ( IsTriggerItem( item.transform ) ) {
                    TriggerExit( item.transform );
                }
            }
        }

        protected void TriggerExit( Transform item ) {
            if ( OnTriggerExitEvent != null )
                OnTriggerExitEvent( item );
        }

        public bool IsEmpty() {
            return _items.Count == 0;
        }

        public void SetBaseTransform( Transform transform ) {
            _baseTransform = transform;
        }

        /// <summary>
        /// The same transform is never added twice.
        /// </summary>
        public void AddIgnorObject( Transform item ) {
            if ( !_ignorItems.Contains( item ) )
                _ignorItems.Add( item );
        }

        public void ClearLayer() {
            // Layer list changes take effect at the next enter or exit callback or the next sweep;
            // entries already in Items are rechecked only by the sweep.
            layersName.Clear();
        }

        public void AddLayer( string name ) {
            layersName.Add( name );
        }

        /// <summary>
        /// List.Remove drops only the first matching name, and AddLayer does not check for
        /// duplicates.
        /// </summary>
        public void RemoveLayer( string name ) {
            layersName.Remove( name );
        }
    }
}
