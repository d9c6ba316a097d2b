/*
 * Adds a payout schedule to the subscription context: countPay payouts spread evenly across the
 * period, and donePay of them already made. periodPay is the gap in whole seconds, found by
 * integer division; for example, periodSub 2592000 with countPay 30 gives 86400, and a countPay of
 * 0 gives 0.
 */
using System;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Domain.App;
using UnityEngine;
using CytaVan.Game.Shop;

namespace CytaVan.InAppPurchases
{
    public class SubscriptionContextGold : SubscriptionContext
    {
        public int countPay;
        public int donePay;
        public int periodPay;

        public SubscriptionContextGold(SubscriptionItem sItem, string nameSub, DateTime dateStart, int periodSub, int countPay, int donePay) :
            base(sItem, nameSub, dateStart, periodSub)
        {
            this.countPay = countPay;
            this.donePay = donePay;
            if (countPay > 0)
            {
                this.periodPay = periodSub / countPay;
            }
            else
            {
                periodPay = 0;
            }
        }

        /// <summary>
        /// True while payouts remain, as with donePay 3 of countPay 30; with a countPay of 0 it is
        /// never true.
        /// </summary>
        public bool IsSubscriptionActive()
        {
            return (donePay < countPay ? true : false);
        }
    }
}
