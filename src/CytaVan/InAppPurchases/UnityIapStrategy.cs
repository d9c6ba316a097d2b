/*
 * Implements purchasing on Unity IAP, using PlayFab for login and receipt validation, and reports
 * each outcome to the purchase context. Initialize registers the InApps.ALL_INAPPS products, and
 * Unity IAP then calls back into this listener's OnInitialized, ProcessPurchase, OnPurchaseFailed
 * and OnInitializeFailed. A purchase runs from PurchaseProduct to the store, then to
 * ProcessPurchase and receipt validation. UpdateSuccessPurchase then refreshes PlayFab data after
 * a delay and raises the success event. The store controller and extension provider are static and
 * shared by every instance. Per-purchase callbacks are cleared whenever isPurchasing is set to
 * false.
 */
using System;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.Analytics;
using EvmeTra.App;
using PlayFab;
using PlayFab.ClientModels;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Core;

namespace CytaVan.InAppPurchases
{
    public class UnityIapStrategy : PurchaseService, IStoreListener
    {
        /// <summary>
        /// Both stay null until OnInitialized. GetFormattedPrice, Initialize, PurchaseProduct and
        /// RestorePurchases check IsInitialized before using them.
        /// </summary>
        private static IStoreController storeController;
        private static IExtensionProvider storeExtensionProvider;

        
        private Action _OnSuccess;
        private Action _OnFail;
        private Action _OnCancel;

        /// <summary>
        /// Setting false also clears the stored callbacks and the promotional flag, so a callback
        /// must be invoked before the flag is reset. Setting true keeps them.
        /// </summary>
        public override bool isPurchasing
        {
            get => _isPurchasing;
            set
            {
                _isPurchasing = value;
                if (!_isPurchasing)
                {
                    _OnSuccess = null;
                    _OnFail = null;
                    _OnCancel = null;
                    IsPromotionalPurchase = false;
                }
            }
        }

        private bool _isPurchasing;

        bool IsInitialized => storeController != null && storeExtensionProvider != null;

        /// <summary>
        /// Returns the store's localized price string, or an empty string before initialization or
        /// for an ID the store does not know.
        /// </summary>
        public override string GetFormattedPrice(string productID)
        {
            if (IsInitialized)
            {
                Product product = storeController.products.WithID(productID);
                if (product != null)
                {
                    return product.metadata.localizedPriceString;
                }
            }
            return string.Empty;
        }

        public override void Initialize()
        {
            // Does nothing once the store is ready. Otherwise each call starts a new Unity IAP
            // initialization.
            if (!IsInitialized)
            {
                var builder = ConfigurationBuilder.Instance(
                    StandardPurchasingModule.Instance()
                );
                foreach (var inapp in InApps.ALL_INAPPS)
                {
                    // Every product is registered as Consumable, whatever its own InAppType.
                    builder.AddProduct(inapp.ProductID, ProductType.Consumable);
                }

                // On Apple platforms, purchases started from the App Store's promotion are routed
                // to OnPromotionalPurchase instead of proceeding at once.
                builder.Configure<IAppleConfiguration>().SetApplePromotionalPurchaseInterceptorCallback(OnPromotionalPurchase);
                
                // Completes asynchronously through OnInitialized or OnInitializeFailed on this
                // object.
                UnityPurchasing.Initialize(this, builder);
            }
        }

        /// <summary>
        /// Таким можно купить встроеные покупки. ProductID  = SKU!!!!
        /// </summary>
        /// <param name="productId"></param>
        public override void PurchaseProduct(string productId, Action OnSuccess, Action OnFail = null, Action OnCancel = null)
        {
            // Without a PlayFab session the purchase is not started. A login is requested and the
            // call returns without touching isPurchasing or any callback, so the caller has to try
            // again.
            if (!PlayFabClientAPI.IsClientLoggedIn())
            {
                Debug.LogWarning("UnityIapStrategy::PurchaseProduct Must be logged in to call this method " + productId);
                DontDestroyMonoSingleton<PlayFabManager>.Instance.LogIn();
                return;
            }
            
            Debug.Log("UnityIapStrategy::PurchaseProduct purchase " + productId);
            Debug.Log("-----------------------------------------------------------");
            Debug.Log($"UnityIapStrategy::PurchaseProduct _OnSuccess == null: {_OnSuccess == null} _OnFail == null: {_OnFail == null}");
            // When offline, or before the store is ready, the flag is reset and no callback runs.
            // The not-ready branch also starts initialization so that a later attempt can proceed.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("UnityIapStrategy::PurchaseProduct Network NotReachable  Show Alert here ");
                isPurchasing = false;
            }
            else
            {
                if (!IsInitialized)
                {
                    this.Initialize();
                    isPurchasing = false;
                }
                else
                {
                    // Callbacks are stored after the flag is set true, so they survive until
                    // ProcessPurchase or OnPurchaseFailed reports back.
                    isPurchasing = true;

                    _OnSuccess = OnSuccess;
                    _OnFail = OnFail;
                    _OnCancel = OnCancel;

                    var product = storeController.products.WithID(productId);
                    
                    // If the product exists and is available for purchase:
                    if (product != null && product.availableToPurchase)
                    {

                        Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                        AnalyticsManager.Instance.TrackInitiateIAP(productId);
                        storeController.InitiatePurchase(product);
                    }
                    else
                    {
                        // An unknown or unavailable product resets the flag, which drops the
                        // callbacks just stored without calling them.
                        isPurchasing = false;
                        Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    }
                }
            }
        }

        public override void RestorePurchases()
        {
            // Restoring needs an initialized store and only runs on iPhone and macOS players.
            // Elsewhere it only logs.
            if (!IsInitialized)
            {
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // iOS and OSX
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) =>
                {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                    // An alert is shown only when the restore request succeeds. A failed request
                    // is only logged.
                    if (result)
                    {
                        PlatformUtil.ShowAlert(string.Empty, "All restored");
                    }
                });
            }
            else
            {
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }

        }

        /// <summary>
        /// For Auto validated purchases
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="validThru"></param>
        public override void UpdateSuccessPurchase(string productId, int validThru)
        {
            Debug.Log("UnityIapStrategy::UpdateSuccessPurchase productId = " + productId + "_OnSuccess == null: " + (_OnSuccess == null));

            // The success event and callback are deferred to UpdateData, so this method returns
            // before either runs.
            StartCoroutine(UpdateData(productId, validThru));


        }

        IEnumerator UpdateData(string productId, int validThru)
        {
            // Waits five seconds and then refreshes player data from PlayFab. Only a success
            // handler is passed, so the event, the wallet buy event, the callback and the flag
            // reset all depend on that refresh succeeding.
            yield return new WaitForSeconds(5);

            //Get Player data
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo(success =>
            {
                RaiseUpdateSuccessPurchase(productId, validThru);
                AppController.Instance.Model.Wallet.SendBuyEvent();
                // _OnSuccess must run before the flag reset below, because that reset clears it.
                if (_OnSuccess != null)
                {
                    _OnSuccess();
                }
                
                isPurchasing = false;
            });
        }

        /// <summary>
        /// Check receipt and confirm purchase
        /// For Validate On Server use e.purchasedProduct.transactionID (+ productID)
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Restores, promotional purchases and transactions left over from an earlier session
            // arrive here without a PurchaseProduct call. Setting the flag blocks other purchases
            // meanwhile, and the stored callbacks are null in that case.
            if (!isPurchasing)
            {
                isPurchasing = true;
            }
            Debug.LogFormat("UnityIapStrategy::ProcessPurchase productID {0}, transactionID {1}",
                e.purchasedProduct.definition.id, 
                e.purchasedProduct.transactionID);

            var receivedAmount = (float)e.purchasedProduct.metadata.localizedPrice;

            // Pending keeps the transaction open in Unity IAP until a validation callback calls
            // ConfirmPendingPurchase. Without a receipt or a PlayFab session the transaction
            // completes at once, with no validation and no success event.
            if (!string.IsNullOrEmpty(e.purchasedProduct.receipt) && PlayFabClientAPI.IsClientLoggedIn())
            {   
                ValidateReceiptGooglePlay(e.purchasedProduct);
            }
            else
            {
                return PurchaseProcessingResult.Complete;
            }
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Sends the Payload field of the Unity IAP receipt JSON to PlayFab as the receipt data.
        /// The price is sent in hundredths and truncated, so a localized price of 1.99 becomes 199.
        /// </summary>
        void ValidateReceiptAppStore(Product product)
        {
            var receipt = JsonConvert.DeserializeObject<Dictionary<string, object>>(product.receipt);
            PlayFabClientAPI.ValidateIOSReceipt(new ValidateIOSReceiptRequest()
            {
                ReceiptData = (string)receipt["Payload"],
                PurchasePrice = (int)(product.metadata.localizedPrice * 100),
                CurrencyCode = product.metadata.isoCurrencyCode
            },
                result =>
                {
                    AnalyticsManager.LogInApp(product.transactionID,
                        MonoSingleton<Localization>.Instance.GetValueByKey(product.definition.id, product.definition.id, "English"),
                        product.definition.id,
                        (float) product.metadata.localizedPrice,
                        1,
                        "BuyServerSuccess",
                        product.metadata.isoCurrencyCode
                    );
                    AnalyticsManager.Instance.TrackSuccessfulIAP();
                    // A validThru of -1 is forwarded to the context, which passes it on to the
                    // product's OnSuccessBuy.
                    UpdateSuccessPurchase(product.definition.id, -1);
                    
                    if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
                    {
                        InAppPurchase inAppPurchase = InApps.ALL_INAPPS.Find(i => i.ProductID == product.definition.id);
                        // On Apple platforms a validated non-consumable is hidden from the store's
                        // promoted purchases.
                        if (inAppPurchase != null && inAppPurchase.InAppType == ProductType.NonConsumable)
                        {
                            IAppleExtensions apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
                            
                            apple.SetStorePromotionVisibility(product, AppleStorePromotionVisibility.Hide);
                        }
                    }
                    
                    // The transaction is confirmed only after validation answers, on both the
                    // success and error paths, so the store stops delivering it again.
                    storeController.ConfirmPendingPurchase(product);
                }, error =>
                {
                    Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "ValidateIOSReceipt(): " + error);
                    // The flag is reset first on failure, which clears the callbacks, so the
                    // caller's OnFail does not run here. Listeners learn of the failure only
                    // through the fail event.
                    isPurchasing = false;
                    storeController.ConfirmPendingPurchase(product);
                    RaiseFailPurchase(product.definition.id);
                });
        }

        /// <summary>
        /// A Google Play receipt holds a second JSON string in Payload, and its json and signature
        /// fields are what PlayFab validates. Convert.ToUInt32 rounds the price in hundredths, so
        /// 0.99 becomes 99.
        /// </summary>
        void ValidateReceiptGooglePlay(Product product)
        {
            var receipt = JsonConvert.DeserializeObject<Dictionary<string, object>>(product.receipt);
            var payload = JsonConvert.DeserializeObject<Dictionary<string, object>>((string)receipt["Payload"]);
            PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest
            {
                ReceiptJson = (string)payload["json"],
                Signature = (string)payload["signature"],
                PurchasePrice = Convert.ToUInt32(product.metadata.localizedPrice * 100),
                CurrencyCode = product.metadata.isoCurrencyCode
            },
                result =>
                {
                    AnalyticsManager.LogInApp(product.transactionID,
                        MonoSingleton<Localization>.Instance.GetValueByKey(product.definition.id, product.definition.id, "English"),
                        product.definition.id,
                        (float) product.metadata.localizedPrice,
                        1,
                        "BuyServerSuccess",
                        product.metadata.isoCurrencyCode
                    );
                    AnalyticsManager.Instance.TrackSuccessfulIAP();
                    UpdateSuccessPurchase(product.definition.id, -1);
                    storeController.ConfirmPendingPurchase(product);
                }, error =>
                {
                    var errorMessage = error.ErrorMessage;
                    AnalyticsManager.Instance.TrackPurchaseFailure("PlayFab: " + error.Error);
                    Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "ValidateGooglePlayPurchase() " + errorMessage);
                    // As on the App Store path, a failed validation still confirms the transaction
                    // so it is not delivered again.
                    isPurchasing = false;
                    storeController.ConfirmPendingPurchase(product);
                    RaiseFailPurchase(product.definition.id);
                });
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            AnalyticsManager.Instance.TrackPurchaseFailure(failureReason.ToString());
            // A cancel runs _OnCancel when one is set. Otherwise, including a cancel with no
            // _OnCancel, _OnFail runs. Example: UserCancelled with only OnFail given calls OnFail
            // and shows no alert.
            if (failureReason == PurchaseFailureReason.UserCancelled && _OnCancel != null) 
            {
                _OnCancel();
            }
            else if (_OnFail != null) 
            {
                _OnFail();
            }
            RaiseFailPurchase(product.definition.id);
            if (failureReason != PurchaseFailureReason.UserCancelled)
            {
                PlatformUtil.ShowAlert("Purchase Error", failureReason.ToString());
            }
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", 
                product.definition.storeSpecificId,failureReason));

            // The reset comes last so the callbacks above run before they are cleared.
            isPurchasing = false;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("Unity IAP: OnInitializeSuccess: " + Time.realtimeSinceStartup);
            // Ad initialization starts on both the success and failure paths of store setup.
            DontDestroyMonoSingleton<AdsManager>.Instance.Initialize();
            
            // The initialize-finished event is held back until Unity Ads reports itself
            // initialized.
            StartCoroutine(WaitInitializeUnityAds());

            storeController = controller;
            storeExtensionProvider = extensions;

            // Populate the market product titles and descriptions from the extension
            // Note that if using the Microsoft store these will be names from their system

            var products = storeController.products.all;
            // Copies store metadata into the matching InApps entries. Store products with no
            // matching entry are skipped.
            foreach (var product in products)
            {
                var newProduct = InApps.ALL_INAPPS.Find(obj => obj.ProductID == product.definition.id);
                if (newProduct != null)
                {
                    newProduct.Price = product.metadata.localizedPrice.ToString();
                    newProduct.CurrencyCode = product.metadata.isoCurrencyCode;
                    newProduct.Description = product.metadata.localizedDescription;
                    newProduct.FormattedPrice = product.metadata.localizedPriceString;
                    newProduct.TitleLocalizationKey = product.metadata.localizedTitle;
                }
            }
        }

        private IEnumerator WaitInitializeUnityAds()
        {
            // Polls once per frame, with no timeout.
            while (!Advertisement.isInitialized)
            {
                yield return null;
            }
            
            Debug.Log("Unity IAP: UnityAds OnInitializeSuccess: " + Time.realtimeSinceStartup);
            RaiseInitializeFinished();
        }
        
        /// <summary>
        /// No initialize-finished event is raised on this path, so OnSuccessInitialize subscribers
        /// are not notified.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
            DontDestroyMonoSingleton<AdsManager>.Instance.Initialize();
        }
        
        private void OnPromotionalPurchase(Product product)
        {
            // Only records that a promotional purchase is waiting. The purchase proceeds when
            // ContinuePromotionalPurchases is called.
            IsPromotionalPurchase = true;
        }

        public override void ContinuePromotionalPurchases()
        {
            // Does nothing unless a promotional purchase was intercepted and the player is on
            // iPhone or macOS. The result then arrives through ProcessPurchase.
            if (IsPromotionalPurchase)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    isPurchasing = true;
                    
                    IAppleExtensions apple = storeExtensionProvider.GetExtension<IAppleExtensions>();

                    apple.ContinuePromotionalPurchases();
                }
            }
        }
    }

}
