/*
 * Turns the area trigger into a field of view. A tracked item counts as seen only when a raycast
 * toward it, or toward one of its hit markers, first hits a collider on a tracked layer, and the
 * item also lies inside an angular sector around the base transform's facing. IsTriggerItem
 * applies both tests and keeps _itemsInSector in step with the result, so the base class raises
 * enter events only for items that are in view. OnUpdate runs from the base sweep: it retests
 * every tracked item, maintains VisibleItems with its own view enter and exit events, raises the
 * base enter and exit events when an item's sector state changes, and refreshes which markers of
 * CurrentItem are reachable. Call SetBaseLayer before relying on the raycasts, because _layerMask
 * starts at 0 and a mask of 0 hits nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.Utils;

namespace EvmeTra.Game.AreaTrigger {
    public class ViewAreaTrigger : AreaTrigger {
        /// <summary>
        /// Items that passed both the visibility test and the sector test the last time
        /// IsTriggerItem examined them.
        /// </summary>
        private List<Transform> _itemsInSector = new List<Transform>();
        public event Action<Transform> OnViewTriggerEnterEvent;
        public event Action<Transform> OnViewTriggerExitEvent;

        [SerializeField]
        private float _sectorAngle;
        [SerializeField]
        private float _baseAngleOffset;
        /// <summary>
        /// Markers of CurrentItem that the latest CheckHitMarkers rays could reach.
        /// </summary>
        public HitMarkers CurrentVisibleMarkers = new HitMarkers();
        /// <summary>
        /// Tracked items currently passing the view test; only OnUpdate adds or removes entries
        /// here and raises the view events.
        /// </summary>
        public List<Transform> VisibleItems = new List<Transform>();

        #region props
        /// <summary>
        /// Sector range, kept equal to the sphere collider's radius by OnCreate and SetRadius.
        /// </summary>
        private float _radius;
        private int _baseLayer;
        private SphereCollider _radiusCollider;
        private Transform _currentSelectedItem;
       
        private Transform _currentItem;
        public Transform CurrentItem {
            get {
                return _currentItem;
            }
            // Switching targets empties the visible-marker list; CheckHitMarkers refills it on the
            // next sweep.
            set {
                CurrentVisibleMarkers.Markers.Clear();
                _currentItem = value;
            }
        }

        #endregion
        #region mono_behav
        protected override void OnCreate() {
            // The cast requires the collider on this object to be a SphereCollider, otherwise it
            // throws; OnCreate runs from Awake, so the radius is read there once.
            _radiusCollider = (SphereCollider)GetComponent<Collider>();
            _radius = _radiusCollider.radius;
        }

        protected override bool IsTriggerItem( Transform item ) {
            // The && operator means the sector test runs only when the raycast test passes, and
            // IsVisible records the item in _currentSelectedItem.
            bool intersect = IsVisible( item ) && IsInsideSector( item);
            // The sector list is updated as a side effect, so callers that need the previous state
            // must read it before calling (as OnUpdate does).
            if ( intersect && !_itemsInSector.Contains( item ) ) 
                _itemsInSector.Add( item );
            else if ( !intersect && _itemsInSector.Contains( item ) ) {
                _itemsInSector.Remove( item );
            }
            return intersect;
        }

        protected override void OnTriggerExit( Collider item ) {
            // The base call removes the item from Items and may raise an exit event; sector
            // membership is dropped whatever IsTriggerItem would return now.
            base.OnTriggerExit( item );
            if ( _itemsInSector.Contains( item.transform ) )
                _itemsInSector.Remove( item.transform );
        }
        #endregion

        protected override void OnUpdate() {
            // Destroyed entries are dropped before the lists are compared.
            Items.RemoveAll( t => t == null );
            //clean visible items
            List<Transform> lostedItems = VisibleItems.FindAll( t => !Items.Contains( t ) );
            foreach ( Transform t in lostedItems ) {
                if ( OnViewTriggerExitEvent != null )
                    OnViewTriggerExitEvent( t );
            }
            VisibleItems.RemoveAll( t => !Items.Contains( t ) );

            foreach ( Transform item in Items ) {                
                // IsTriggerItem updates _itemsInSector, so the in-sector state is read before it.
                bool wasInSector = _itemsInSector.Contains( item );
                // Base enter and exit events here follow sector transitions; e.g. an item that
                // entered the collider while hidden got no enter event from OnTriggerEnter, but
                // when it comes into view wasInSector is false and intersect is true, so
                // TriggerEnter fires then.
                bool intersect = IsTriggerItem( item );
                if ( intersect && !VisibleItems.Contains( item ) ) {
                    VisibleItems.Add( item );
                    if ( OnViewTriggerEnterEvent != null )
                        OnViewTriggerEnterEvent( item );
                }

                if ( !intersect && VisibleItems.Contains( item ) ) {
                    VisibleItems.Remove( item );
                    if ( OnViewTriggerExitEvent != null )
                        OnViewTriggerExitEvent( item );
                }

                // An item that was in the sector and now fails the test raises the base exit event
                // even though it is still inside the collider.
                if ( wasInSector && !intersect ) {
                    TriggerExit( item );
                    
                } else if( !wasInSector && intersect ) {
                    TriggerEnter( item );
                }
            }

            // Destroyed entries are removed, and the index steps back so the element shifted into
            // slot i is not skipped.
            for ( int i = 0; i < _itemsInSector.Count; i++ ) {
                Transform item = _itemsInSector[i];
                if ( item == null ) {
                    _itemsInSector.RemoveAt( i );
                    i--;
                }
            }

            CheckHitMarkers();
        }
        
        /// <summary>
        /// Reflects the result of the last IsTriggerItem call, not a fresh test.
        /// </summary>
        public bool Contains( Transform item ) {
            if ( _itemsInSector.Contains( item ) )
                return true;
            return false;
        }

        /// <summary>
        /// Returns the first tracked item, in Items order, that lies inside the sector and then
        /// passes the raycast test; unlike IsTriggerItem it leaves _itemsInSector unchanged.
        /// </summary>
        public Transform GetEnemy() {
            if ( Items.Count == 0 ) {
                return null;
            }
            List<Transform> enemys = new List<Transform>();
            foreach ( Transform item in Items ) {
                if ( item == null )
                    continue;
                // Every item is filtered by sector before any ray is cast for the candidates.
                if ( IsInsideSector( item ) ) { 
                    enemys.Add( item );
                }
            }

            foreach ( Transform item in enemys ) {
                if ( IsVisible( item ) ) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The mask is the complement of the chosen layers, so rays hit everything except the base
        /// layer and the layers named TouchLayer, AllyConstraint and UnitsConstraints; e.g. if
        /// these resolve to 8, 9, 10 and 11 the set bits are 0xF00 and the mask is ~0xF00.
        /// </summary>
        public void SetBaseLayer( int layer ) {
            _baseLayer = layer;
            
            if ( _baseLayer != 0 ) {
                int touch = LayerMask.NameToLayer("TouchLayer");
                int ally  = LayerMask.NameToLayer("AllyConstraint");
                int units = LayerMask.NameToLayer("UnitsConstraints");
                _layerMask = 1 << _baseLayer;
                _layerMask = _layerMask | ( 1 << touch );
                _layerMask = _layerMask | ( 1 << ally );
                _layerMask = _layerMask | ( 1 << units );
                _layerMask =~_layerMask;
            }else
                _layerMask = ~(1 << 2);
        }

        /// <summary>
        /// Changing the collider radius changes which objects Unity reports as entering, and the
        /// sector test uses the same value.
        /// </summary>
        public void SetRadius( float radius ) {
            _radius = radius;
            _radiusCollider.radius = radius;
        }

        public void SetAngle( float angle ) {
            _sectorAngle = angle;
        }

        private bool IsInsideSector( Transform item ) {
            return MathUtil.IsInsideSector( baseTransform.position, item.position, baseTransform.eulerAngles.y + _baseAngleOffset, _sectorAngle, _radius );
        }

        private int _layerMask;

        private bool IsVisible( Transform item ) {
            // IsIntersectCollider returns false while this field is null.
            _currentSelectedItem = item;
            HitMarker hit = item.GetComponent<HitMarker>();
           
            // Rays start one unit above the base position.
            Vector3 origin = baseTransform.position + Vector3.up;
            Vector3 direction = Vector3.zero;
            Collider col = null;
            if ( hit != null ) {
                // The item is visible as soon as any non-null marker is reachable; if no marker is
                // usable, it is not visible.
                foreach ( Transform marker in hit.Markers ) {
                    if ( marker == null )
                        continue;
                    direction = marker.position - origin;
                    if ( IsIntersectCollider( origin, direction, out col ) ) {
                        return true;
                    }
                }
            } else {
                // Without a HitMarker component, the ray aims one unit above the item's pivot.
                direction = item.position + Vector3.up - origin;
                if ( IsIntersectCollider( origin, direction, out col ) )
                    return true;
            }
            
            return false;
        }

        private bool IsIntersectCollider( Vector3 origin, Vector3 direction, out Collider collider ) {
            collider = null;
            if ( _currentSelectedItem == null ) {
                return false;
            }
            Ray ray = new Ray( origin, direction );
            RaycastHit hit;
            // The ray has unbounded length and ignores the layers excluded by _layerMask; when
            // nothing is hit, hit keeps its default value, whose collider is null.
            Physics.Raycast( ray, out hit, float.PositiveInfinity, _layerMask );
            
            // The test passes when the first collider hit is on a tracked layer, which may be a
            // different tracked object standing in front of the target.
            if ( hit.collider != null && IsCorrectLayer( hit.collider.gameObject.layer ) ) {
                collider = hit.collider;
                return true;
            }
            return false;
        }

        private void CheckHitMarkers() {
            if ( CurrentItem != null ) {
                HitMarker hit = CurrentItem.GetComponent<HitMarker>();
                if ( hit != null ) {
                    // Marker rays start 1.3 units up, higher than the one unit that IsVisible
                    // uses.
                    Vector3 origin = baseTransform.position + Vector3.up * 1.3f;
                    Vector3 direction;
                    Collider col;
                    // Each marker is added when reachable and removed when not, so the list
                    // follows line of sight sweep by sweep without duplicates.
                    foreach ( Transform marker in hit.Markers ) {
                        if ( marker == null )
                            continue;
                        direction = marker.position - origin;
                        if ( IsIntersectCollider( origin, direction, out col ) ) {
                            if ( !CurrentVisibleMarkers.Markers.Contains( marker ) )
                                CurrentVisibleMarkers.Markers.Add( marker );
                        } else {
                            if ( CurrentVisibleMarkers.Markers.Contains( marker ) )
                                CurrentVisibleMarkers.Markers.Remove( marker );
                        }
                        
                    }
                }
            }
        }

        public void UpdateTargets() {
            _radiusCollider.enabled = false;
            _radiusCollider.enabled = true;
        }
    }
}
