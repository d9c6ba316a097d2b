/*
 * Holds the description of one store product: its store identifier, type, category, market,
 * display and pricing text, promo flags and reward amounts. The constructor sets only the identity
 * fields and the success callback, and callers assign every other public field afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace CytaVan.InAppPurchases
{
    public class InAppPurchase
    {
        public string ProductID;
        public string Description;
        public InAppCategory Category;
        public string Price;
        public string FormattedPrice;
        public string CurrencyCode;
        public string CurrencySymbol;
        public string StoreSpriteName;
        public ProductType InAppType;
        public InAppMarket InAppMarket;
        public bool IsBestSeller;
        public int Sale;
        public string TitleLocalizationKey;

        /// <summary>
        /// Each reward amount starts at -1 and keeps that value until a caller assigns it.
        /// </summary>
        public int GoldValue = -1;
        public int CreditValue = -1;
        public int TicketValue = -1;

        public bool IsPromo = false;

        public List<string> PromoPlacements;

        /// <summary>
        /// Set by the constructor; takes an int argument whose meaning is decided by whoever
        /// invokes it.
        /// </summary>
        public Action<int> OnSuccessBuy;

        public InAppPurchase(string productID, ProductType inAppType, InAppCategory category,
            InAppMarket inAppMarket, Action<int> onSuccessBuy, string titleLocalizationKey = "")
        {
            ProductID = productID;
            InAppType = inAppType;
            Category = category;
            InAppMarket = inAppMarket;
            TitleLocalizationKey = titleLocalizationKey;
            OnSuccessBuy = onSuccessBuy;
        }

        public enum InAppCategory
        {
            Coins,
            Credits,
            Packs,
            Boosts,
            Skins
        }
    }
}
