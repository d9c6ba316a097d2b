/*
 * Bundles the shared game state, this unit's own data, its current enemy and a list of behaviors
 * into one holder object.
 */
using EvmeTra.Behavior.Data;
using System.Collections.Generic;

namespace EvmeTra.Behavior
{
    #region Data Holder
    public class BehaviorDataHolder
    {
        public GameVars GameVars = new GameVars();

        public Unit Me = new Unit();

        public Enemy Enemy = new Enemy();

        public List<IBehavior> Soulders;
    }
    #endregion
}
