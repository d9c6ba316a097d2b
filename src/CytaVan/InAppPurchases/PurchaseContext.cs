/*
 * Wraps a purchase strategy in a singleton that the rest of the game calls to buy, restore and
 * price in-app products. OnCreate adds a UnityIapStrategy component to the same GameObject,
 * subscribes to its events and starts initialization. Strategy events are then re-raised through
 * this class's own events. A success also credits the matching InApps entry and is tracked in
 * analytics. The purchasing flag is owned by the strategy and is only read or written through it,
 * and store prices are cached in PlayerPrefs under the product ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using EvmeTra.App;
using UnityEngine;

namespace CytaVan.InAppPurchases
{
    [AppSingleton]
    public class CytaVanPurchaseContext : PurchaseContext<CytaVanPurchaseContext>
    {
        /// <summary>
        /// Runs when the runtime loads. Instance is read only for its side effect of obtaining the
        /// singleton, and the local itself is not used.
        /// </summary>
        [RuntimeInitializeOnLoadMethod()]
        private static void Init()
        {
            var manager = CytaVanPurchaseContext.Instance;
        }
        protected override List<InAppPurchase> GetInApps()
        {
            return InApps.ALL_INAPPS;
        }
    }
    
    
    [AppSingleton]
    public abstract class PurchaseContext<T> : DontDestroyMonoSingleton<T>, IPurchaseContext where T : PurchaseContext<T>
    {
        protected PurchaseService _strategy;
        
        public event Action<string> OnSuccessPurchase;

        public event Action<string> OnFailPurchase;

        public event Action<string> OnRestorePurchase;

        public event Action OnSuccessInitialize;
        

        public bool IsPromotionalPurchase => false;

        private Action<string> OnSuccessPromoPurchase;

        protected abstract List<InAppPurchase> GetInApps();

        public GameObject GameObject => gameObject;

        private float _purchasingDelay = 15f;

        /// <summary>
        /// Mirrors the strategy's isPurchasing. It reads false and ignores writes while there is no
        /// strategy, so no purchase counts as in progress before OnCreate.
        /// </summary>
        private bool _isPurchasing
        {
            get
            {
                if (_strategy != null)
                {
                    return _strategy.isPurchasing;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (_strategy != null)
                {
                    _strategy.isPurchasing = value;
                }
            }
        }

        public bool IsPurchasingDelay => _isPurchasing;

        protected override void OnCreate()
        {
            base.OnCreate();
            // The strategy is added to this singleton's own GameObject, so it shares that object's
            // lifetime.
            _strategy = PurchaseService.Create<UnityIapStrategy>(this);
            // Handlers are attached before Initialize so that no outcome the strategy reports is
            // missed.
            _strategy.OnUpdateSuccessPurchase += UpdateSuccessPurchase;
            _strategy.OnUpdateFailPurchase += UpdateFailPurchase;
            _strategy.OnSuccessInitialize += InitializeFinished;
            _strategy.OnRestorePurchase += RestorePurchase;
            Initialize();
        }

        public void Initialize() => _strategy.Initialize();

        /// <summary>
        /// Returns the ProductID of every InApps.ALL_INAPPS entry in list order. The market
        /// argument does not change the result.
        /// </summary>
        public List<string> GetProductsIds(InAppMarket market)
        {
            return InApps.ALL_INAPPS.Select(obj => obj.ProductID).ToList();
        }

        /// <summary>
        /// productId is the store product id (SKU)
        /// </summary>
        /// <param name="productId"></param>
        public void PurchaseProduct(string productId, Action OnSuccess = null, Action OnFail = null, Action OnCancel = null)
        {
            // Clears any promo callback set earlier, so it fires only for a promotional purchase
            // that arrives before the next regular purchase request.
            OnSuccessPromoPurchase = null;
            // While a purchase is in progress the request is dropped silently, and none of the
            // given callbacks runs.
            if (_isPurchasing)
            {
                return;
            }

            _strategy.PurchaseProduct(productId, OnSuccess, OnFail, OnCancel);
        }

        IEnumerator CoroutinePurchasingDelay(float time)
        {
            yield return new WaitForSeconds(time);
            _isPurchasing = false;
        }

        public void RestorePurchases()
        {
            _strategy.RestorePurchases();
        }

        public string GetFormattedPrice(string productID, string defaultPrice = "Add me to locale")
        {
            string localTitle = MonoSingleton<Localization>.Instance.GetValueByKey(productID, defaultPrice, null);
            // The strategy returns an empty string when the store is not ready or the product is
            // unknown, so only a real store price overwrites the cache.
            string localPrice = _strategy.GetFormattedPrice(productID);
            if (localPrice != null && !string.IsNullOrEmpty(localPrice)) // Update game data with local price
            {
                PlayerPrefs.SetString(productID, localPrice);
            }
            // From here a cached price wins, and without one the localization value is used.
            // Example: the store returns "$0.99", which is saved and returned, and a later offline
            // session still returns "$0.99".
            if (!PlayerPrefs.HasKey(productID))
            {
                localTitle = MonoSingleton<Localization>.Instance.GetValueByKey(productID);
            }
            else
            {
                localTitle = PlayerPrefs.GetString(productID);
            }

            // A value containing this substring is treated as a bad cached entry: the key is
            // removed and the localization value is returned instead.
            if (localTitle.Contains("com.cytavan")) // Delete cached data if it is corrupted
            {
                PlayerPrefs.DeleteKey(productID);
                localTitle = MonoSingleton<Localization>.Instance.GetValueByKey(productID);
            }
            return localTitle;
        }

        public string GetCountryCode()
        {
            return _strategy.countryCode;
        }

        public bool IsPurchasing()
        {
            return _strategy.isPurchasing;
        }

        void UpdateSuccessPurchase(string productId, int validThru)
        {
            Debug.Log("PurchaseContext::UpdateSuccessPurchase productId = " + productId);
            
            AnalyticsManager.Instance.TrackPurchase("Any IAP");
            
            
            // productId must match an InApps.ALL_INAPPS entry. Otherwise Find returns null and
            // this call throws before any listener is notified.
            InApps.ALL_INAPPS.Find(obj => obj.ProductID == productId).OnSuccessBuy(validThru);
            if (OnSuccessPurchase != null)
            {
                OnSuccessPurchase(productId);
            }
            
            // The promo callback fires only when the product is marked IsPromo and a callback is
            // still set from SetOnSuccessPromoPurchaseEvent.
            InAppPurchase iapProduct = InApps.ALL_INAPPS.Find(obj => obj.ProductID == productId && (obj.IsPromo));

            if (OnSuccessPromoPurchase != null && iapProduct != null)
            {
                OnSuccessPromoPurchase(productId);
            }
        }

        void UpdateFailPurchase(string productId)
        {
            Debug.Log("PurchaseContext::UpdateFailPurchase");
            if (OnFailPurchase != null)
            {
                OnFailPurchase(productId);
            }
        }

        private void RestorePurchase(string productId)
        {
            Debug.Log("PurchaseContext::RestorePurchase");
            if (OnRestorePurchase != null)
            {
                OnRestorePurchase(productId);
            }
        }

        void InitializeFinished()
        {
            if (OnSuccessInitialize != null)
            {
                OnSuccessInitialize();
            }
        }

        public void SetOnSuccessPromoPurchaseEvent(Action<string> action)
        {
            OnSuccessPromoPurchase = action;
        }

        public void ContinuePromotionalPurchases()
        {
            _strategy.ContinuePromotionalPurchases();
        }
    }
}
