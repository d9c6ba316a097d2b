/*
 * Destroys both the item's game object and this trigger's own game object on the first enter event
 * raised for a tracked item. The handler is subscribed only while the component is enabled.
 */
using UnityEngine;

namespace EvmeTra.Game.AreaTrigger {
    public class DestroyTrigger : AreaTrigger {
        #region MonoBehaviour callbacks
        private void OnEnable() {
            OnTriggerEnterEvent += OnDestroyUnit;
        }

        private void OnDisable() {
            OnTriggerEnterEvent -= OnDestroyUnit;
        }

        private void OnDestroyUnit( Transform item ) {
            Destroy( item.gameObject );
            Destroy( gameObject );
        }
        #endregion
    }
}
