using System.Collections.Generic;
using UnityEngine;

namespace CytaVan.InAppPurchases
{
    /// <summary>
    /// What a store strategy needs from the purchase context that owns it.
    /// </summary>
    public interface IPurchaseContext
    {
        /// <summary>
        /// The object the strategy is added to, so both live and die together.
        /// </summary>
        GameObject GameObject { get; }

        List<string> GetProductsIds(InAppMarket market);
    }
}
