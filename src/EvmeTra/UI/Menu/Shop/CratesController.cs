/*
 * Builds the crate shop grid from the crate settings in the store. Crates are sorted by rank, and
 * each one goes to a card. Free crates, which have no virtual-currency price, use the single free
 * card in the scene. Features crates get a "coming soon" clone. Other crates get a filled clone
 * placed in the content rows, HorizontalItems per row. Cards are recorded by item ID, so enabling
 * the shop again does not create duplicates. Each card's buy widget is connected to its crate view
 * on creation.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class CratesController : CytaVan.Common.UI.UIController<CratesView>
    {
        [SerializeField]
        private List<CrateInitSettings> _crates;

        [SerializeField]
        private List<ItemInstance> _userInventory;

        public List<CrateInitSettings> Crates
        {
            get
            {
                // Built once from the store's "Crates" settings, with null entries skipped. Later
                // reads return the cached list.
                if (_crates == null)
                {
                    _crates = new List<CrateInitSettings>();
                    var list = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;

                    foreach (CrateInitSettings item in list["Crates"])
                    {
                        if (item != null)
                        {
                            _crates.Add(item);
                        }
                    }
                }
                return _crates;
            }
        }

        public List<ItemInstance> UserInventory
        {
            get
            {
                // Read from the store on every access. The setter writes to the store only, and
                // the field catches up on the next read.
                _userInventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory;

                return _userInventory;
            }
            set { DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory = value; }
        }

        /// <summary>
        /// Number of paid crates placed in a row before moving to the next row.
        /// </summary>
        public int HorizontalItems = 2;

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
            View.OnShopBtnBackClickEvent += OnShopBackBtn;
            // Runs on every enable. CreateCrate skips IDs that are already recorded, so only new
            // crates add cards.
            GetLoadedData();

        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnShopBtnBackClickEvent -= OnShopBackBtn;
        }

        private void OnShopBackBtn()
        {
            gameObject.SetActive(false);
        }

        void GetLoadedData()
        {
            if (Crates != null)
            {
                int verticalItems = 0;
                int Rows = 0;

                // The layout starts at the first row, so at least one row must exist.
                var curRow = View.ContentRows.Rows[0];

                List<CrateInitSettings> ordered = Crates.OrderBy(x => x.Rank).ToList();

                foreach (CrateInitSettings crate in ordered)
                {
                    // A crate with no virtual-currency prices is treated as free. It is not
                    // counted toward the row's width.
                    if (crate.VirtualCurrencyPrices.Count == 0)
                    {
                        CreateCrate(crate, curRow, true);
                        continue;
                    }

                    CreateCrate(crate, curRow);

                    verticalItems++;

                    // When a row fills, the next row is used. After the last row, remaining crates
                    // stay in the last row. Example: with 2 per row, 2 rows and 5 paid crates,
                    // crates 3 to 5 all go in row 1.
                    if (verticalItems >= HorizontalItems)
                    {
                        verticalItems = 0;
                        Rows++;
                        if (Rows < View.ContentRows.Rows.Length)
                        {
                            curRow = View.ContentRows.Rows[Rows];
                        }
                    }
                }
            }
        }

        void CreateCrate(CrateInitSettings item,GameObject curRow,bool isFree = false)
        {
    

            // Clones copy the scale of the regular card template.
            Transform curTransform = View.CrateItemController.transform;

            if (item != null && !View.CratesItemControllers.ContainsKey(item.ItemID))
            {
                
                ShopItemsData shopItemsData = null;
                CrateItemController clone = null;
                
                    if (item.ContainerType == CratesContainerType.Features)
                    {
                        // Features crates use the "coming soon" template. OnFillItem is not called
                        // for them, so they show only what the template shows.
                        clone = Instantiate(View.CrateItemComingSoonController);
                        clone.transform.SetParent(curRow.transform);
                        clone.transform.localScale = curTransform.localScale;
                        // Only the local z is reset to 0. The x and y left after reparenting are
                        // kept.
                        Vector3 position = new Vector3(clone.transform.localPosition.x, clone.transform.localPosition.y, 0);
                        clone.transform.localPosition = position;
                    }
                    else if (isFree)
                    {
                        // The free card is the existing scene instance, not a clone, so its row
                        // argument is ignored.
                        clone = View.CrateFreeItemController;
                        clone.View.IsFree = true;
                         clone.View.BuyController.View.CanUseAds = true;
                    }
                    else
                    {
                        clone = Instantiate(View.CrateItemController);
                        clone.transform.SetParent(curRow.transform);
                        clone.transform.localScale = curTransform.localScale;
                        Vector3 position = new Vector3(clone.transform.localPosition.x, clone.transform.localPosition.y, 0);
                        clone.transform.localPosition = position;
                    }

                    clone.gameObject.SetActive(true);

                    shopItemsData = new ShopItemsData();
                    shopItemsData.itemID = item.ItemID;
                    shopItemsData.itemName = item.DisplayName;
                    shopItemsData.itemDesc = item.Description;
                    shopItemsData.ItemSpriteName = item.PreviewIcon;
                    shopItemsData.type = "Crate";
                    shopItemsData.Rarity = item.Rank;
                    shopItemsData.CurrencyPrices = item.VirtualCurrencyPrices;
                    shopItemsData.crateSettings = item;
                    if(item.ContainerType != CratesContainerType.Features) clone.OnFillItem(shopItemsData);
                    // Recording the ID stops the same crate from being created again on a later
                    // enable.
                    View.CratesItemControllers.Add(item.ItemID, clone);
                if (clone.View.BuyController != null)
                {
                    // Added only when the card is first created, so each buy widget forwards
                    // clicks to its crate once.
                    clone.View.BuyController.View.OnBuyBtnBuyClickEvent += clone.View.OnBuyBtnClick;
                }
            }
        }

    }
}
