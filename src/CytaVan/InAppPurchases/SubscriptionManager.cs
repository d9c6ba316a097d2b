/*
 * Keeps the subscription catalogue keyed by SKU, pairs each item with a controller chosen by the
 * item's runtime type, and keeps item states consistent with each other. OnCreate builds the
 * catalogue. Init then hooks each controller's resolution event to the state recomputation.
 * Purchases arrive through OnSubscriptionPurchased. The recomputation blocks Gold items while any
 * subscription is active and restores them once none is. A separate list records blaster types
 * marked as subscribed, with no duplicates.
 */
using System.Collections.Generic;
using System;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils;
using CytaVan.Game.Shop;

namespace CytaVan.InAppPurchases
{
	[AppSingleton]
    public class SubscriptionManager: DontDestroyMonoSingleton<SubscriptionManager>
    {
        /// <summary>
        /// Catalogue of subscription items keyed by SKU; FillItems repopulates it, and the same
        /// keys index _subscriptionControllers.
        /// </summary>
        private Dictionary <string, SubscriptionItem> _subscriptions = new Dictionary <string, SubscriptionItem>();
        /// <summary>
        /// One controller per catalogue item of Gold or Multiplier type, stored under the item's
        /// SKU; an item of any other type gets no entry here, so purchases and state updates skip
        /// it.
        /// </summary>
        private Dictionary <string, SubscriptionController> _subscriptionControllers = new Dictionary<string, SubscriptionController>();
        /// <summary>
        /// Blaster type names treated as a set: AddSubscribeBlaster ignores duplicates and
        /// RemoveSubscribeBlaster ignores absent names.
        /// </summary>
        private List <string> _subscribedBlasters = new List<string>();

        public Dictionary <string, SubscriptionItem> Subscriptions
        {
            get { return _subscriptions; }
        }

        public Dictionary <string, SubscriptionController> SubscriptionControllers
        {
            get { return _subscriptionControllers; }
        }

        public List <string> SubscribedBlasters
        {
            get { return _subscribedBlasters; }
        }
        /// <summary>
        /// Expiry of the most recent purchase passed to OnSubscriptionPurchased, converted from
        /// Unix seconds.
        /// </summary>
        private DateTime dateSub = new DateTime();
        protected override void OnCreate()
        {
            base.OnCreate();
            // Items and controllers are built at creation so they exist before Init attaches their
            // events.
            FillItems();
        }

        /// <summary>
        /// Unity pause/resume message, forwarded to every controller so each can react on its own.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            foreach(SubscriptionController subscriptionController in _subscriptionControllers.Values)
            {
                subscriptionController.OnApplicationPause(paused);
            }
        }

        /// <summary>
        /// Public start point; it must come after OnCreate has filled the controllers, otherwise
        /// there is nothing to initialise.
        /// </summary>
        public void Init()
        {
            InitSubscription();
        }

        private void FillItems()
        {
            // Only the items map is cleared here; controllers are added with Dictionary.Add, which
            // throws on a repeated SKU, so this relies on running once per manager.
            _subscriptions.Clear();

            _subscriptions.Add("com.cytavan.slugterra.2x_multiplier", new SubscriptionItemMultiplier("2_x_multiplier_title", "multiplier", "2_x_multiplier_desc3", "com.cytavan.slugterra.2x_multiplier", 90));

            // The multiplier starts AVAILABLE; OnSubscriptionPurchased later moves it to ACTIVATE.
            _subscriptions["com.cytavan.slugterra.2x_multiplier"].State = SubscriptionItemState.AVAILABLE;

            foreach(string key in _subscriptions.Keys)
            {
                // Controller type follows the item's runtime type; the two checks are independent,
                // so an item matching neither gets no controller.
                if(_subscriptions[key] is SubscriptionItemGold)
                {
                    SubscriptionControllerGold subscriptionController = new SubscriptionControllerGold();
                    subscriptionController.SetSubsciptionItem(_subscriptions[key]);

                    _subscriptionControllers.Add(key, subscriptionController);
                }

                if(_subscriptions[key] is SubscriptionItemMultiplier)
                {
                    SubscriptionControllerMultiplier subscriptionController = new SubscriptionControllerMultiplier();
                    subscriptionController.SetSubsciptionItem(_subscriptions[key]);

                    _subscriptionControllers.Add(key, subscriptionController);
                }
            }
        }

        public void OnSubscriptionPurchased(string SKU, int validThru)
        {
            dateSub = WWWUtils.UnixTimeStampToDateTime((double)validThru);

            // A subscription whose expiry is now or earlier is ignored entirely, so an expired
            // receipt changes no state.
            if (DateTime.UtcNow.CompareTo(dateSub) >= 0) return;

            // Any SKU other than the multiplier goes through its controller and then the state
            // recomputation; an SKU lacking either an item or a controller is ignored.
            if (SKU != "com.cytavan.slugterra.2x_multiplier")
            {

                if (_subscriptions.ContainsKey(SKU) && _subscriptionControllers.ContainsKey(SKU))
                {
                    SubscriptionController subscriptionController = _subscriptionControllers[SKU];
                    subscriptionController.OnSubscriptionPurchased(validThru);

                    UpadteSubStates();
                }
            }
            else if (_subscriptions.ContainsKey(SKU) && _subscriptionControllers.ContainsKey(SKU))
            {
                // The multiplier is switched to ACTIVATE directly, without calling its controller
                // or recomputing the other states here.
                SubscriptionController subscriptionController = _subscriptionControllers[SKU];

                subscriptionController.Item.State = SubscriptionItemState.ACTIVATE;
            }
        }
            
            
        private void InitSubscription()
        {
            foreach(SubscriptionController subscriptionController in _subscriptionControllers.Values)
            {
                // The handler is attached before controller.Init so a resolution raised during
                // Init is already caught.
                subscriptionController.OnResolveSubscription += UpadteSubStates;
                subscriptionController.Init();
            }

            // Runs once after all controllers are set up, so states start consistent even if no
            // controller raised its event.
            UpadteSubStates();
        }

        private void UpadteSubStates()
        {

            // Despite its name, the flag is set by an active item of any type, the multiplier
            // included.
            bool isAnyGoldSubscriptionActive = false;

            foreach(SubscriptionController subscriptionController in _subscriptionControllers.Values)
            {
                if(subscriptionController.Item != null && subscriptionController.Item.State == SubscriptionItemState.ACTIVATE)
                {
                    isAnyGoldSubscriptionActive = true;
                }
            }

            // This pass changes only Gold items in AVAILABLE or UNAVAILABLE; a Gold item in
            // ACTIVATE keeps its state. Example: with the multiplier in ACTIVATE, every AVAILABLE
            // Gold item becomes UNAVAILABLE, and once nothing is active they return to AVAILABLE.
            foreach(SubscriptionController subscriptionController in _subscriptionControllers.Values)
            {
                if(subscriptionController.Item is SubscriptionItemGold && subscriptionController.Item.State == SubscriptionItemState.AVAILABLE && isAnyGoldSubscriptionActive)
                {
                    subscriptionController.Item.State = SubscriptionItemState.UNAVAILABLE;
                }

                // This check needs the opposite flag value from the one above, so an item changed
                // there cannot be changed back in the same pass.
                if(subscriptionController.Item is SubscriptionItemGold && subscriptionController.Item.State == SubscriptionItemState.UNAVAILABLE && !isAnyGoldSubscriptionActive)
                {
                    subscriptionController.Item.State = SubscriptionItemState.AVAILABLE;
                }
            }
        }

        public void AddSubscribeBlaster(string blasterType)
        {
          if (_subscribedBlasters.Contains(blasterType) == false)
          {
            _subscribedBlasters.Add(blasterType);
          }
      }

        /// <summary>
        /// Removing a name that is not in the list does nothing.
        /// </summary>
        public void RemoveSubscribeBlaster(string blasterType)
        {
          if (_subscribedBlasters.Contains(blasterType))
          {
            _subscribedBlasters.Remove(blasterType);
          }
      }
  }
}
