/*
 * Fills one pack row from a ShopItemsData record built by PacksController. OnFillItem stores the
 * data on the view, sets the row's localization keys and sprite, works out the price and currency
 * type, and pushes them with the data into the row's BuyController. AddDescItems builds the
 * contents list under DescriptionContainer: one cloned PacksItemDescView per distinct item id,
 * plus Golds and Credits rows whose icons come from the catalog items item_gold and item_credits.
 * Rows are kept in the view's DescriptionItems map, so repeat calls refresh rather than duplicate
 * them.
 */
using UnityEngine;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.InAppPurchases;
using CytaVan.UI.Menu.Shop;
using EvmeTra.App;
using EvmeTra.Game;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    using PlayFab.ClientModels;


    using Newtonsoft.Json;

    /// <summary>
    /// Fills one pack row and its BuyController from ShopItemsData.
    /// </summary>
    public class PacksItemController : UIController<PacksItemView>
    {
        #region Methods

        /// <summary>
        /// The four lifecycle overrides only forward to the base UIController, so the row adds
        /// nothing of its own on create, start, enable or disable.
        /// </summary>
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
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
        }

        /// <summary>
        /// Works out price and currency type: the first positive virtual price wins, and any pack
        /// with a purchase id that is not free is then switched to real money.
        /// </summary>
        public void OnFillItem(ShopItemsData data)
        {
            // Stored first so the view holds the same record that is later passed to BuyController
            // and, through PacksItemView.OnShowInfoClick, to the shared popup.
            View.ShopItemsData = data;

            // Keys rather than literal text are set, so the shown title and description come from
            // the localization tables.
            View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemName;
            View.Desc.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemDesc;
            View.Image.sprite = data.itemSprite;

            // Defaults for a pack with no positive price. The text is only replaced on the
            // real-money path, so a virtually priced pack still carries this placeholder in
            // CurrencyTextCount.
            CurrencyType currencyType = CurrencyType.Free;
            string currencyStringType = "";
            string currencyTextCount = "0.00 Rub";
            uint currencyCount = 0;

            if (data.CurrencyPrices != null)
            {
                // Dictionary order decides which price wins: with GD 0 then CS 200, the GD pass
                // sets Gold, resets to Free, and the CS pass ends on Credits with a count of 200.
                foreach (var price in data.CurrencyPrices)
                {
                    // Only GD and CS are mapped; any other code is treated as XP.
                    currencyType = price.Key == "GD"
                        ? CurrencyType.Gold
                        : price.Key == "CS"
                            ? CurrencyType.Credits
                            : CurrencyType.XP;
                    // The code is kept even for a zero price, so an all-zero list ends as Free
                    // with the last code visited.
                    currencyStringType = price.Key;
                    if (price.Value > 0)
                    {
                        currencyCount = price.Value;
                        break;
                    }
                    // A zero price resets to Free and the loop moves on; if every price is zero
                    // the item stays Free with a count of 0.
                    currencyType = CurrencyType.Free;
                }
            }

            // Real-money pricing overrides any virtual price found above; a null purchaseId also
            // passes this test.
            if (data.purchaseId != string.Empty && !data.isFree)
            {
                currencyType = CurrencyType.Real;
                // currencyStringType and currencyCount keep whatever the virtual loop found, so a
                // Real item can still carry a virtual code and amount.
                currencyTextCount = DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.GetFormattedPrice(data.purchaseId, "Add me to locale");
            }

            // ItemData is written after the price fields, and PacksController later reads
            // buyOneTime back from it when a purchase arrives.
            View.BuyController.View.CurrencyType = currencyType;
            View.BuyController.View.CurrencyStringType = currencyStringType;
            View.BuyController.View.CurrencyTextCount = currencyTextCount;
            View.BuyController.View.CurrencyCount = currencyCount;
            View.BuyController.View.ItemData = data;
            // One-time packs stay buyable until owned; repeatable ones get the purchase delay
            // instead.
            View.BuyController.CanBought = data.buyOneTime;
            // NeedDelay is always the inverse of CanBought, so exactly one of the two is set for
            // any pack.
            View.BuyController.NeedDelay = !data.buyOneTime;
        }

        /// <summary>
        /// Adds description rows once per item id, plus Golds and Credits rows; existing rows are
        /// kept, and the currency rows only have their amount refreshed.
        /// </summary>
        private void AddDescItems(ShopItemsData data)
        {
            PacksItemDescView itemController = null;

            // Keyed by itemId, so a second call adds rows only for new ids; rows for ids no longer
            // in itemsType stay in place and itemCount is not shown.
            foreach (var item in data.itemsType)
            {
                if (!View.DescriptionItems.ContainsKey(item.itemId))
                {
                    // The prefab's scale is copied because reparenting can change the clone's
                    // scale, and Z is zeroed to keep it on the canvas plane.
                    Transform item_ = View.DescriptionItem.transform;
                    itemController = Instantiate(View.DescriptionItem);
                    itemController.transform.SetParent(View.DescriptionContainer.transform);
                    itemController.transform.localScale = item_.localScale;
                    Vector3 position = new Vector3(itemController.transform.localPosition.x, itemController.transform.localPosition.y, 0f);
                    itemController.transform.localPosition = position;
                    itemController.gameObject.SetActive(true);

                    var catalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(item.itemId);

                    if (catalogItem != null)
                    {
                        itemController.DescriptionHighligted.GetComponent<LocalizationTextUI>().LocalizationKey = catalogItem.DisplayName;
                        itemController.Description.GetComponent<LocalizationTextUI>().LocalizationKey = catalogItem.Description;
                    }
                    else
                    {
                        // The same fallback key is used for both title and description when the
                        // catalog has no such item.
                        itemController.DescriptionHighligted.GetComponent<LocalizationTextUI>().LocalizationKey = "title_not_fount";
                        itemController.Description.GetComponent<LocalizationTextUI>().LocalizationKey = "title_not_fount";
                    }

                    View.DescriptionItems.Add(item.itemId, itemController);
                }
            }

            // When the amount is 0 but a Golds row already exists, the else branch updates it to
            // show 0 instead of hiding it.
            if (data.GoldsCount > 0 && !View.DescriptionItems.ContainsKey("Golds"))
            {
                Transform item_ = View.DescriptionItem.transform;
                itemController = Instantiate(View.DescriptionItem);
                itemController.transform.SetParent(View.DescriptionContainer.transform);
                itemController.transform.localScale = item_.localScale;
                Vector3 position = new Vector3(itemController.transform.localPosition.x, itemController.transform.localPosition.y, 0f);
                itemController.transform.localPosition = position;
                itemController.gameObject.SetActive(true);

                LocalizationTextUI research = itemController.DescriptionHighligted.GetComponent<LocalizationTextUI>();
                research.LocalizationKey = "title_number_count";
                // The gold amount fills the parameter of title_number_count, so the highlighted
                // line shows the count, not a name.
                research.SetParameters(data.GoldsCount);
                itemController.Description.GetComponent<LocalizationTextUI>().LocalizationKey = string.Empty;

                var playFabReferenceGolds = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog("item_gold");
                // Requires the catalog item with this id and valid CustomData JSON; a missing
                // catalog item throws a null reference.
                var jsonObjectGolds = JsonConvert.DeserializeObject<BlueprintInitSettings>(playFabReferenceGolds.CustomData);
                // The icon is resolved through the data's sprite lookup using the PreviewIcon name
                // from the catalog JSON.
                itemController.Image.sprite = data.GetSprite(jsonObjectGolds.PreviewIcon);

                // Color is applied only when the catalog JSON supplies a ColorArr.
                if (jsonObjectGolds.ColorArr != null)
                {
                    itemController.Image.color = jsonObjectGolds.Color;
                }

                View.DescriptionItems.Add("Golds", itemController);
            }
            else
            {
                // Reached both when a Golds row exists and when GoldsCount is 0 with no row; on a
                // miss TryGetValue sets itemController to null, so a row left over from the loop
                // above is never edited.
                View.DescriptionItems.TryGetValue("Golds", out itemController);

                if (itemController != null)
                {
                    LocalizationTextUI research = itemController.DescriptionHighligted.GetComponent<LocalizationTextUI>();
                    research.LocalizationKey = "title_number_count";
                    research.SetParameters(data.GoldsCount);
                    itemController.Description.GetComponent<LocalizationTextUI>().LocalizationKey = string.Empty;
                }
            }

            // Mirrors the Golds branch with the Credits key; setting color before sprite here does
            // not change the result.
            if (data.CreditsCount > 0 && !View.DescriptionItems.ContainsKey("Credits"))
            {
                Transform item_ = View.DescriptionItem.transform;
                itemController = Instantiate(View.DescriptionItem);
                itemController.transform.SetParent(View.DescriptionContainer.transform);
                itemController.transform.localScale = item_.localScale;
                Vector3 position = new Vector3(itemController.transform.localPosition.x, itemController.transform.localPosition.y, 0f);
                itemController.transform.localPosition = position;
                itemController.gameObject.SetActive(true);

                LocalizationTextUI research = itemController.DescriptionHighligted.GetComponent<LocalizationTextUI>();
                research.LocalizationKey = "title_number_count";
                research.SetParameters(data.CreditsCount);
                itemController.Description.GetComponent<LocalizationTextUI>().LocalizationKey = string.Empty;

                // As with gold, a missing item_credits catalog entry makes the next line throw a
                // null reference.
                var playFabReferenceCredits = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog("item_credits");
                var jsonObjectCredits = JsonConvert.DeserializeObject<BlueprintInitSettings>(playFabReferenceCredits.CustomData);

                if (jsonObjectCredits.ColorArr != null)
                {
                    itemController.Image.color = jsonObjectCredits.Color;
                }

                itemController.Image.sprite = data.GetSprite(jsonObjectCredits.PreviewIcon);

                View.DescriptionItems.Add("Credits", itemController);
            }
            else
            {
                // Same refresh as Golds: an existing Credits row is updated in place, even to show
                // 0.
                View.DescriptionItems.TryGetValue("Credits", out itemController);

                if (itemController != null)
                {
                    LocalizationTextUI research = itemController.DescriptionHighligted.GetComponent<LocalizationTextUI>();
                    research.LocalizationKey = "title_number_count";
                    research.SetParameters(data.CreditsCount);
                    itemController.Description.GetComponent<LocalizationTextUI>().LocalizationKey = string.Empty;
                }
            }
        }


        #endregion
    }
}
