/*
 * Area trigger whose tracked items can be taken out one at a time, newest first; it returns null
 * once none are left.
 */
using UnityEngine;

namespace EvmeTra.Game.AreaTrigger {
    public class PickUpAreaTrigger : AreaTrigger {

        #region PowerUp
        public Transform Pop() {
            if ( Items.Count == 0 ) {
                return null;
            }
            Transform item = Items[Items.Count - 1];
            // Taking an item out this way raises no exit event.
            Items.Remove( item );
            return item;
        }
        #endregion
    }
}
