/*
 * Holds one subscription's item, name, start and period, and derives the end date by adding
 * periodSub seconds to the start; for example, periodSub 86400 ends exactly one day after
 * dateStart.
 */
using System;
using CytaVan.Game.Shop;

namespace CytaVan.InAppPurchases
{
    public abstract class SubscriptionContext
    {
        public SubscriptionItem sItem;
        public string nameSub;
        public DateTime dateEnd;
        public DateTime dateStart;
        public int periodSub;

        public SubscriptionContext(SubscriptionItem sItem, string nameSub, DateTime dateStart, int periodSub)
        {
            this.sItem = sItem;
            this.nameSub = nameSub;
            this.dateStart = dateStart;
            this.dateEnd = dateStart.AddSeconds(periodSub);
            this.periodSub = periodSub;
        }
    }

}
