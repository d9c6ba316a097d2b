/*
 * Drives a progress widget for one boost type, set in the view. When enabled, and each time player
 * settings load, it looks in the PlayFab inventory for an owned boost of that type. If it finds
 * one, it shows the active state with the remaining share of the boost's period. If it finds none,
 * it shows the inactive state. OnMoveToBoosts opens the store and then its boosts page.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using DateTime = System.DateTime;

namespace EvmeTra.UI.Menu.Shop
{
    public class BoostsMainController : UIController<BoostsMainView>
    {
        [SerializeField]
        private List<BoostInitSettings> _boosts;
        public List<BoostInitSettings> Boosts
        {
            get
            {
                // Filtered to the view's BoostType. This getter reads ItemInitSettings with no
                // null check, so the store's settings must already be loaded.
                if (_boosts == null || _boosts.Count == 0)
                {
                    _boosts = new List<BoostInitSettings>();

                    Dictionary<string, List<object>> itemInitSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;

                    foreach (BoostInitSettings item in itemInitSettings["Boosts"])
                    {
                        if (item.BoostType == View.BoostType)
                            _boosts.Add(item);
                    }
                }
                return _boosts;
            }
        }

        [SerializeField] private List<ItemInstance> _userInventory;

        public List<ItemInstance> UserInventory
        {
            get
            {
                // Read from the store on each access; the setter writes only to the store, so the
                // cached field catches up on the next get.
                _userInventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory;
                return _userInventory;
            }
            set
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory = value;
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            // Paired with the unsubscribe in _OnDisable, so the handler is attached only while the
            // widget is enabled.
            View.MainSceneConnection._playerSettingsStorage.OnDataLoaded += GetLoadedData;

            CheckBoostTime();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.MainSceneConnection._playerSettingsStorage.OnDataLoaded -= GetLoadedData;
        }

        private void GetLoadedData(PlayerSettingsData data)
        {
            CheckBoostTime();
        }

        public void OnMoveToBoosts()
        {
            View.MenuHUDController.View.OnBtnStoreClick();
            View.MenuHUDController.View.StoreMainPageController.View.OnBtnBoostsClick();
        }

        private void CheckBoostTime()
        {
            // With no inventory the widget keeps whatever Active/Inactive state it already had.
            if (UserInventory == null)
                return;

            DateTime now = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime;
            View.Active.SetActive(true);
            View.Inactive.SetActive(false);

            // The first Boost-class item matching a setting of this type wins, and the method
            // returns there; if nothing matches, the widget falls through to the inactive state.
            foreach (ItemInstance item in UserInventory)
            {
                if (item.ItemClass == "Boost")
                {
                    foreach (BoostInitSettings boostInitSettings in Boosts)
                    {
                        if (boostInitSettings.ItemID == item.ItemId && boostInitSettings.BoostType == View.BoostType)
                        {
                            // Expiration must have a value for matching items, because .Value is
                            // read directly.
                            TimeSpan leftTime = item.Expiration.Value - now;
                            // Remaining seconds over the full period: 43200 left of 86400 gives a
                            // fill of 0.5.
                            float progress = (float)leftTime.TotalSeconds / (float)boostInitSettings.UsagePeriod;
                            View.Progress.fillAmount = progress;
                            return;
                        }
                    }
                }
            }

            View.Active.SetActive(false);
            View.Inactive.SetActive(true);
        }
    }
}
