/*
 * Connects to Google Play billing through the static AndroidInAppPurchaseManager client, and
 * handles purchases, consumes, restores and price lookups through that client's events. Initialize
 * registers the Google-market product IDs, attaches the purchased, consumed and setup handlers,
 * and connects. A successful setup requests product details, and the result walks the owned
 * purchases. Non-consumables are validated by the analytics manager right away, while consumables
 * are consumed first and validated from the consume result. A successful validation calls
 * UpdateSuccessPurchase. Either outcome then clears isPurchasing, which also drops the stored
 * success callback.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils;
using CytaVan.Plugins;
using CytaVan.Core;

namespace CytaVan.InAppPurchases
{
    public class GoogleMarketStrategy_ANP : PurchaseService
    {
        /// <summary>
        /// The same key is passed to Client.Connect and as the first argument of each validation
        /// call in this class.
        /// </summary>
        private const string GOOGLE_PLAY_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_BASE64_PUBLIC_KEY";

        /// <summary>
        /// Static, so it is shared by every instance; it is set true by a successful billing setup
        /// or product retrieval and never set back to false here. RequestProductData does nothing
        /// while it is false.
        /// </summary>
        private static bool _isInitialized = false;

        #region Work Flow

        /// <summary>
        /// Field for the all inap purchases.
        /// </summary>
        private bool _isPurchasing = false;

        /// <summary>
        /// Callback invoked when the purchase succeeds.
        /// </summary>
        private Action _OnSuccess = null;

        /// <summary>
        /// Field for the indicitate perhaps restored purchase.
        /// </summary>
        private bool _isRestoringPurchase;

        /// <summary>
        /// Field for the indicitate validation in progress.
        /// </summary>
        private bool _isValidating = false;

        /// <summary>
        /// Field for the indicitate product data request in progress.
        /// </summary>
        private bool _isRequestProductInProgress = false;

        /// <summary>
        /// Field for the indicitate does exists success response for product data.
        /// </summary>
        private bool _isProductListRecieved = true;

        /// <summary>
        /// Besides tracking whether a purchase is under way, the setter ties the lifetime of the
        /// success callback to this flag.
        /// </summary>
        public override bool isPurchasing
        {
            get
            {
                return _isPurchasing;
            }
            protected set
            {
                _isPurchasing = value;
                // Clearing the flag also nulls _OnSuccess, so a later UpdateSuccessPurchase (for
                // example from a restore) cannot run the callback of an earlier purchase.
                if (_isPurchasing == false)
                    _OnSuccess = null;
            }
        }

        #endregion
        #region Public API

        public override void Initialize()
        {
            #region Initilization of the service

            // Every product ID the context lists for the Google market is added to the client
            // before Connect is called.
            List<string> iapList = _context.GetProductsIds(InAppMarket.GoogleMarket);
            foreach (string productIdentifier in iapList)
            {
                AndroidInAppPurchaseManager.Client.AddProduct(productIdentifier);

            }

            // These are += subscriptions on static events, so calling Initialize a second time
            // would attach each handler twice and every event would reach it twice.
            AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
            AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingSetupFinished;

            // The outcome of Connect arrives in OnBillingSetupFinished, which is what starts the
            // first product-detail request.
            AndroidInAppPurchaseManager.Client.Connect(GOOGLE_PLAY_PUBLIC_KEY);
            _isRestoringPurchase = false;

            // countryCode is filled in only when WWWUtils calls back, so right after Initialize
            // returns it may still hold its earlier value.
            WWWUtils.Instance.InitializeCountryCode(() =>
            {
                countryCode = WWWUtils.Instance.CountryCode;               
            });

            #endregion
        }

        /// <summary>
        /// Only OnSuccess is kept; OnFail and OnCancel are not stored, and the result comes back
        /// through OnProductPurchased.
        /// </summary>
        public override void PurchaseProduct(string productId, Action OnSuccess, Action OnFail = null, Action OnCancel = null)
        {
            isPurchasing = true;
            // Starting another purchase before this one finishes replaces the stored callback.
            _OnSuccess = OnSuccess;

            AndroidInAppPurchaseManager.Client.Purchase(productId);
        }

        /// <summary>
        /// Setting _isRestoringPurchase makes the next successful retrieval show a restore summary.
        /// If a request is already in progress or billing is not initialized, RequestProductData
        /// returns at once, the flag stays set, and the handler stays attached until a later
        /// retrieval fires it.
        /// </summary>
        public override void RestorePurchases()
        {
            _isRestoringPurchase = true;
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;

            RequestProductData();
        }

        /// <summary>
        /// Returns the store's localized price when product details are present; otherwise it
        /// returns the product ID itself, so an unknown ID "x" yields "x". When the last retrieval
        /// failed, it also asks for product data again.
        /// </summary>
        public override string GetFormattedPrice(string productID)
        {
            if (_isProductListRecieved)
            {
                GoogleProductTemplate googleSku = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(productID);
                if (googleSku != null)
                {
                    return googleSku.LocalizedPrice;
                }
            }
            else
            {
                RequestProductData();
            }
            return productID;
        }

        /// <summary>
        /// Every caller in this class passes validThru as -1, either explicitly or through the
        /// default. The base notification is raised before the stored success callback runs.
        /// </summary>
        public override void UpdateSuccessPurchase(string productId, int validThru = -1)
        {
            RaiseUpdateSuccessPurchase(productId, validThru);

            if (_OnSuccess != null)
                _OnSuccess.Invoke();
        }

        #endregion
        #region In-app Purchases flow

        /// <summary>
        /// _isRequestProductInProgress keeps requests from overlapping. It is cleared only at the
        /// end of OnQueryInventorySucceededEvent, so after a failed retrieval it stays true and
        /// later calls here return without requesting.
        /// </summary>
        private void RequestProductData()
        {
            if (_isRequestProductInProgress || _isInitialized == false)
            {
                return;
            }

            _isRequestProductInProgress = true;

            UnityEngine.Debug.Log("GoogleMarketStrategy_ANP::RequestProductData ");

            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }

        /// <summary>
        /// On failure, the response code and message are logged, and OnPurchaseFailedEvent clears
        /// isPurchasing, which also discards the stored success callback.
        /// </summary>
        private void OnProductPurchased(BillingResult result)
        {
            if (result.isSuccess)
            {
                OnPurchaseSucceededEvent(result.purchase);
            }
            else
            {
                UnityEngine.Debug.LogError("GoogleMarketStrategy_ANP::OnProductPurchased Failed " + result.response + " " + result.message);
                OnPurchaseFailedEvent(result.message);
            }
        }

        /// <summary>
        /// A SKU that is not in InApps.ALL_INAPPS is skipped entirely, and isPurchasing is left
        /// set.
        /// </summary>
        private void OnPurchaseSucceededEvent(GooglePurchaseTemplate purchase)
        {
            UnityEngine.Debug.Log("GoogleMarketStrategy_ANP::OnPurchaseSucceededEvent  " + purchase);

            InAppPurchase product = InApps.ALL_INAPPS.Find(obj => obj.ProductID == purchase.SKU);
            if (product != null)
            {
                // When product details are unavailable, the price stays 0 and the currency is an
                // empty string, and validation and logging still run with those values.
                float productPrice = 0f;
                GoogleProductTemplate googleSku = null;
                if (_isProductListRecieved)
                {
                    if (AndroidInAppPurchaseManager.Client.Inventory != null)
                    {
                        googleSku = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(purchase.SKU);
                        if (googleSku != null)
                        {
                            productPrice = googleSku.Price;
                        }
                    }
                }

                // Consumables are not validated here: Consume leads to OnProductConsumed, whose
                // success path validates the purchase and grants it.
                if (product.InAppType == InApps.InAppType.Consumable)
                    AndroidInAppPurchaseManager.Client.Consume(purchase.SKU);
                else
                {
                    // Non-consumables are validated with the raw purchase JSON and signature. The
                    // purchase is reported, and isPurchasing cleared, only from the callbacks that
                    // follow.
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.AppsFlyerValidatePurchase(
                        GOOGLE_PLAY_PUBLIC_KEY,
                        purchase.OriginalJson,
                        purchase.Signature,
                        productPrice.ToString(),
                        googleSku != null ? googleSku.PriceCurrencyCode : string.Empty,
                        null,
                        () =>
                        {
                            // UpdateSuccessPurchase must run before isPurchasing is set to false,
                            // because clearing the flag nulls _OnSuccess, which
                            // UpdateSuccessPurchase invokes.
                            UpdateSuccessPurchase(purchase.SKU, -1);
                            AnalyticsManager.LogInApp(purchase.OrderId, purchase.PackageName, purchase.SKU, productPrice, 1, "BuyServerSuccess", googleSku != null ? googleSku.PriceCurrencyCode : string.Empty);
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Purchase", purchase.SKU, "success");
                            isPurchasing = false;
                        },
                        (error) =>
                        {
                            // A validation failure only records the failure and clears
                            // isPurchasing; UpdateSuccessPurchase is not called.
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Purchase", purchase.SKU, "fail");
                            isPurchasing = false;
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Clearing isPurchasing also drops the stored success callback.
        /// </summary>
        private void OnPurchaseFailedEvent(string error)
        {
            UnityEngine.Debug.Log("GoogleMarketStrategy_ANP::OnPurchaseFailedEvent  " + error);
            isPurchasing = false;
        }

        /// <summary>
        /// Handles consumes started both by a new purchase and by an inventory restore.
        /// </summary>
        private void OnProductConsumed(BillingResult result)
        {
            if (result.IsSuccess)
            {
                OnConsumePurchaseSucceededEvent(result.Purchase);
            }
            else
            {
                UnityEngine.Debug.LogError("GoogleMarketStrategy_ANP::OnProductConsumed  Failed " + result.Response + " " + result.Message);
                OnConsumePurchaseFailedEvent(result.Message);
            }
        }

        /// <summary>
        /// Runs the same validate-then-grant steps as the non-consumable path, so consumables found
        /// in inventory are granted here as well as new purchases.
        /// </summary>
        private void OnConsumePurchaseSucceededEvent(GooglePurchaseTemplate purchase)
        {
            UnityEngine.Debug.Log("GoogleMarketStrategy_ANP::OnConsumePurchaseSucceededEvent  " + purchase);

            float productPrice = 0f;
            GoogleProductTemplate googleSku = null;
            if (_isProductListRecieved)
            {
                if (AndroidInAppPurchaseManager.Client.Inventory != null)
                {
                    googleSku = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(purchase.SKU);
                    if (googleSku != null)
                    {
                        productPrice = googleSku.Price;
                    }
                }

            }
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.AppsFlyerValidatePurchase(
                                                    GOOGLE_PLAY_PUBLIC_KEY,
                                                    purchase.OriginalJson,
                                                    purchase.Signature,
                                                    productPrice.ToString(),
                                                    googleSku != null ? googleSku.PriceCurrencyCode : string.Empty,
                                                    null,
                                                    () =>
                                                    {
                                                        // Called before isPurchasing is set to false for the
                                                        // same callback-ordering reason as in
                                                        // OnPurchaseSucceededEvent.
                                                        UpdateSuccessPurchase(purchase.SKU);
                                                        AnalyticsManager.LogInApp(purchase.OrderId, purchase.PackageName, purchase.SKU, productPrice, 1, "BuyServerSuccess", googleSku != null ? googleSku.PriceCurrencyCode : string.Empty);
                                                        DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Purchase", purchase.SKU, "success");
                                                        isPurchasing = false;
                                                    },
                                                    (error) =>
                                                    {
                                                        DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Purchase", purchase.SKU, "fail");
                                                        isPurchasing = false;
                                                    }
                                                );
        }

        /// <summary>
        /// Clears isPurchasing, which also drops the stored success callback.
        /// </summary>
        private void OnConsumePurchaseFailedEvent(string error)
        {
            UnityEngine.Debug.LogError("GoogleMarketStrategy_ANP::OnConsumePurchaseFailedEvent  " + error);

            isPurchasing = false;
        }

        /// <summary>
        /// The handler detaches itself first, so each subscription handles exactly one retrieval
        /// result.
        /// </summary>
        private void OnRetriveProductsFinised(BillingResult result)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;

            if (result.IsSuccess)
            {
                // A successful retrieval also marks billing initialized, then passes the client's
                // current purchase list on for processing.
                _isInitialized = true;
                OnQueryInventorySucceededEvent(AndroidInAppPurchaseManager.Client.Inventory.Purchases);
            }
            else
            {
                UnityEngine.Debug.LogError("GoogleMarketStrategy_ANP::OnRetriveProductsFinised  Failed " + result.Response + " " + result.Message);
                OnQueryInventoryFailedEvent(result.Message);
            }
        }

        /// <summary>
        /// Only a successful setup subscribes to retrieval results and requests product details. On
        /// failure it only logs, nothing is retried, and _isInitialized keeps its previous value.
        /// </summary>
        private void OnBillingSetupFinished(BillingResult result)
        {
            if (result.IsSuccess)
            {
                // This must be set before RequestProductData is called, since that method returns
                // early while it is false.
                _isInitialized = true;
                UnityEngine.Debug.Log("GoogleMarketStrategy_ANP::OnBillingSetupFinished ");
                AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
                RequestProductData();
            }
            else
            {
                UnityEngine.Debug.LogError("GoogleMarketStrategy_ANP::OnBillingSetupFinished  Failed " + result.Response + " " + result.Message);
            }
        }

        /// <summary>
        /// Only purchases in the PURCHASED state whose SKU appears in InApps.ALL_INAPPS are acted
        /// on. Non-consumables are validated and granted directly. For consumables, only the first
        /// one found in a pass is consumed, so any further owned consumables wait for a later
        /// retrieval.
        /// </summary>
        private void OnQueryInventorySucceededEvent(List<GooglePurchaseTemplate> purchases)
        {
            _isProductListRecieved = true;
            UnityEngine.Debug.Log("GoogleMarketStrategy_ANP::OnQueryInventorySucceededEvent  " + string.Format("total purchases: {0}", purchases.Count));

            int itemsRestored = 0;
            // Limits each pass to one Consume call, whose result arrives through
            // OnProductConsumed.
            bool firstConsumable = false;
            foreach (GooglePurchaseTemplate purchase in purchases)
            {
                if (purchase.State == GooglePurchaseState.PURCHASED)
                {
                    //Consume product only if it was not consumed and item is consumable
                    InAppPurchase product = InApps.ALL_INAPPS.Find(obj => obj.ProductID == purchase.SKU);
                    if (product != null)
                    {
                        if (product.InAppType == InApps.InAppType.Consumable)
                        {
                            if (firstConsumable == false)
                            {
                                firstConsumable = true;
                                AndroidInAppPurchaseManager.Client.Consume(purchase.SKU);
                            }
                        }
                        else
                        {
                            float productPrice = 0f;
                            GoogleProductTemplate googleSku = null;
                            if (_isProductListRecieved)
                            {
                                if (AndroidInAppPurchaseManager.Client.Inventory != null)
                                {
                                    googleSku = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(purchase.SKU);
                                    if (googleSku != null)
                                    {
                                        productPrice = googleSku.Price;
                                    }
                                }
                            }
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.AppsFlyerValidatePurchase(
                                                                    GOOGLE_PLAY_PUBLIC_KEY,
                                                                    purchase.OriginalJson,
                                                                    purchase.Signature,
                                                                    productPrice.ToString(),
                                                                    googleSku != null ? googleSku.PriceCurrencyCode : string.Empty,
                                                                    null,
                                                                    () =>
                                                                    {
                                                                        // The count grows only inside the success callback.
                                                                        // If validation reports back after this method
                                                                        // returns, the increment comes too late for the
                                                                        // summary below; for example, two restores still
                                                                        // pending at that point show a count of 0.
                                                                        itemsRestored++;
                                                                        UpdateSuccessPurchase(purchase.SKU);
                                                                        AnalyticsManager.LogInApp(purchase.OrderId, purchase.PackageName, purchase.SKU, productPrice, 1, "RestoredPurchase", googleSku != null ? googleSku.PriceCurrencyCode : string.Empty);
                                                                        DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Purchase", purchase.SKU, "restore success");
                                                                        isPurchasing = false;
                                                                    },
                                                                    (error) =>
                                                                    {
                                                                        DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Purchase", purchase.SKU, "restore fail");
                                                                        isPurchasing = false;
                                                                    }
                                                                );
                        }
                    }
                }
            }

            UnityEngine.Debug.Log("GoogleMarketStrategy_ANP::OnQueryInventorySucceededEvent Restored " + itemsRestored);

            // The summary is shown only for restores started through RestorePurchases, not for the
            // retrieval that follows billing setup. For example, an itemsRestored of 2 shows "2 "
            // followed by the localized items_restored text.
            if (_isRestoringPurchase == true)
            {
                if (itemsRestored == 0)
                {
                    AndroidMessage.Create(string.Empty, Localization.GetValue("no_items_for_restored", "Unable to restore any purchases"));
                }
                else
                {
                    string message = string.Format("{0} {1}", itemsRestored, Localization.GetValue("items_restored", "purchase(s) restored"));
                    AndroidMessage.Create(string.Empty, message);
                }

                _isRestoringPurchase = false;
            }

            // The request guard is released only here, after the whole purchase list has been
            // handled.
            _isRequestProductInProgress = false;
        }

        /// <summary>
        /// Marking the product list as not received makes GetFormattedPrice request again and makes
        /// price lookups fall back to 0. _isRequestProductInProgress is left unchanged here.
        /// </summary>
        private void OnQueryInventoryFailedEvent(string error)
        {
            _isRestoringPurchase = false;
            UnityEngine.Debug.LogError("GoogleMarketStrategy_ANP::OnQueryInventoryFailedEvent " + error);

            _isProductListRecieved = false;
        }
        #endregion
    }
}
