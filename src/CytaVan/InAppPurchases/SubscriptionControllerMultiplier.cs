/*
 * Keeps a multiplier subscription item and otherwise leans on the base class: pause, Init and
 * purchase calls have no effect here, and ResolveSubscription only raises OnResolveSubscription
 * through the base.
 */
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Domain.App;
using UnityEngine;
using CytaVan.Game.Shop;

namespace CytaVan.InAppPurchases
{
    public class SubscriptionControllerMultiplier : SubscriptionController
    {
        private SubscriptionItemMultiplier _subscriptionItem;

        public override SubscriptionItem Item
        {
            get
            {
                return _subscriptionItem;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the item is not a SubscriptionItemMultiplier.
        /// </summary>
        public override void SetSubsciptionItem(CytaVan.Game.Shop.SubscriptionItem subItem)
        {
            this._subscriptionItem = (SubscriptionItemMultiplier)subItem;
        }

        public override void OnApplicationPause(bool paused)
        {
        }

        public override void Init()
        {
        }

        public override void OnSubscriptionPurchased(int validThru)
        {
        }

        protected override void ResolveSubscription()
        {
            base.ResolveSubscription();
        }
    }
}
