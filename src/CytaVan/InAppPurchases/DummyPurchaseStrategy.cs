/*
 * Stands in for a store-backed purchase service. PurchaseProduct only marks a purchase as in
 * progress and keeps its success callback. A purchase completes when outside code calls
 * UpdateSuccessPurchase, which raises the base success event and then runs that callback. Setting
 * isPurchasing to false drops the callback.
 */
using System;
using UnityEngine;
using CytaVan.Common.Utils;

namespace CytaVan.InAppPurchases
{
    public class DummyPurchaseStrategy : PurchaseService
    {
        private bool _isPurchasing = false;
        private bool _isProductListRecieved = true;
        private Action _OnSuccess = null;
        private bool _isRestoringPurchase = false;
        private static bool _isInitialized = false;

        public DummyPurchaseStrategy()
        {
        }

        #region PurchaseService

        public override bool isPurchasing
        {
            get
            {
                return _isPurchasing;
            }
            set
            {
                _isPurchasing = value;
                // Dropping the callback here keeps a later UpdateSuccessPurchase from running the
                // success action of a purchase that has already ended.
                if(!_isPurchasing)
                {
                    _OnSuccess = null;
                }
            }
        }

        public override void Initialize()
        {
            _isRestoringPurchase = false;

            WWWUtils.Instance.InitializeCountryCode(() =>
            {
                // countryCode is set only when the lookup invokes this callback, not during
                // Initialize itself.
                countryCode = WWWUtils.Instance.CountryCode;
            });
        }

        public override void PurchaseProduct(string productId, Action OnSuccess, Action OnFail = null, Action OnCancel = null)
        {
            isPurchasing = true;
            // OnFail and OnCancel are never stored, so only success is ever reported.
            _OnSuccess = OnSuccess;
        }

        public override void RestorePurchases()
        {
            _isRestoringPurchase = true;
        }

        /// <summary>
        /// Gets the formatted price of a product.
        /// </summary>
        /// <param name="productID">ProductID.</param>
        public override string GetFormattedPrice(string productID)
        {
            // There are no store prices, so the product ID itself serves as the displayed price.
            return productID;
        }

        public override void UpdateSuccessPurchase(string productId, int validThru = -1)
        {
            RaiseUpdateSuccessPurchase(productId, validThru);

            if(_OnSuccess != null)
            {
                _OnSuccess();
            }
        }

        public override void ContinuePromotionalPurchases()
        {
            // No store behind this strategy, so no promotional purchase is ever held back.
        }

        #endregion
    }

}
