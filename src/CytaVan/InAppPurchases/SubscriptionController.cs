/*
 * Serves as the base for subscription controllers. It holds the PlayerPrefs key prefixes that
 * subclasses join with an item's SKU, and raises OnResolveSubscription when a subclass ends a
 * subscription through ResolveSubscription.
 */
using System;

namespace CytaVan.InAppPurchases
{
    public abstract class SubscriptionController
    {
        public const string SUBSCRIPTION_NAME_MASK = "nameSub";
        public const string SUBSCRIPTION_STARTDATE_MASK = "dateStartStamp";
        public const string SUBSCRIPTION_DURATION_MASK = "countPay";
        public const string SUBSCRIPTION_PERIOD_MASK = "periodAction";
        public const string SUBSCRIPTION_WORKSDAY_MASK = "donePay";

        /// <summary>
        /// Raised only by the base ResolveSubscription, so an override must call
        /// base.ResolveSubscription for listeners to be notified.
        /// </summary>
        public event Action OnResolveSubscription;

        public abstract CytaVan.Game.Shop.SubscriptionItem Item
        {
            get;
        }

        public abstract void SetSubsciptionItem(CytaVan.Game.Shop.SubscriptionItem subItem);

        public abstract void OnApplicationPause(bool paused);

        public abstract void Init();

        public abstract void OnSubscriptionPurchased(int validThru);

        protected virtual void ResolveSubscription()
        {
            if (OnResolveSubscription != null)
            {
                OnResolveSubscription();
            }
        }
    }
}
