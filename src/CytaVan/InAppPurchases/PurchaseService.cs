/*
 * Defines what every purchase backend implements and the events it raises back to the purchase
 * context. Create attaches a concrete backend as a component on the context's GameObject and gives
 * it the context. Backends then report outcomes through the protected Raise helpers, which forward
 * them to any subscribers.
 */
using System;
using EvmeTra.App;
using UnityEngine;

namespace CytaVan.InAppPurchases
{
    public abstract class PurchaseService : MonoBehaviour
    {
        /// <summary>
        /// Serialized so it can be set in the inspector. It stays empty until a backend assigns it
        /// through the protected setter.
        /// </summary>
        [SerializeField]
        string _countryCode = string.Empty;
        protected IPurchaseContext _context;

        public bool IsPromotionalPurchase = false;
        
        public string countryCode
        {
            get { return _countryCode; }
            protected set { _countryCode = value; }
        }

        /// <summary>
        /// Backends own the in-progress flag, and the context reads and writes it only through this
        /// property.
        /// </summary>
        public abstract bool isPurchasing { get; set; }

        public static T Create<T>(IPurchaseContext context) where T : PurchaseService
        {
            var gameObject = context.GameObject;
            T iapStrategy = gameObject.AddComponent<T>();
            iapStrategy._context = context;
            return iapStrategy;
        }

        public abstract void Initialize();

        public abstract void PurchaseProduct(string productId, Action OnSuccess, Action OnFail = null, Action OnCancel = null);

        public abstract void RestorePurchases();

        public abstract string GetFormattedPrice(string productID);

        
        public abstract void UpdateSuccessPurchase(string productId, int validThru);

        public abstract void ContinuePromotionalPurchases();

        public event Action<string, int> OnUpdateSuccessPurchase;

        public event Action<string> OnUpdateFailPurchase;

        public event Action<string> OnRestorePurchase;

        public event Action OnSuccessInitialize;

        /// <summary>
        /// Each Raise helper does nothing when no handler is attached, so a backend may report an
        /// outcome before the context has subscribed without failing.
        /// </summary>
        protected void RaiseUpdateSuccessPurchase(string productId, int validThru)
        {
            if (OnUpdateSuccessPurchase != null)
            {
                OnUpdateSuccessPurchase(productId, validThru);
            }
        }

        protected void RaiseFailPurchase(string productId)
        {
            if (OnUpdateFailPurchase != null)
            {
                OnUpdateFailPurchase(productId);
            }
        }

        protected void RaiseRestoreFinished(string productId)
        {
            if (OnRestorePurchase != null)
            {
                OnRestorePurchase(productId);
            }
        }

        protected void RaiseInitializeFinished()
        {
            if (OnSuccessInitialize != null)
            {
                OnSuccessInitialize();
            }
        }
    }

}
