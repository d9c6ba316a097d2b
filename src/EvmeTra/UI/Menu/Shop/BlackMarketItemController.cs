/*
 * Fills one black-market tile from a ShopItemsData: it sets the localized title and count, shows
 * the one reward image that fits the item type, and passes the price and bought state to the
 * tile's buy control. Enable, disable, create and start only forward to the base controller.
 */
using CytaVan.Common.UI;
using CytaVan.Core;
using PlayFab.ClientModels;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    public class BlackMarketItemController : UIController<BlackMarketItemView>
    {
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
        /// All reward images are hidden first, so only the one chosen below is visible; the count
        /// shows packItemCount except for blueprints, which show 1.
        /// </summary>
        public void OnFillItem(ShopItemsData data)
        {
            View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemName;
            View.HideItemsData();
            View.Count.text = data.packItemCount.ToString();
            var image = View.RewardCurrency;
            if (data.type == "Blueprint")
            {
                image = View.RewardBlueprints;
                image.gameObject.SetActive(true);
                image.RarityView.UpdateView(data.Rarity);
                View.Count.text = "1";
            }
            else if (data.type == ItemType.Consumable.ToString())
            {
                image = View.RewardConsumables;
                image.gameObject.SetActive(true);
            }
            else if (data.type == ItemType.ArmorKits.ToString() || data.type == ItemType.Parts.ToString() || data.type == ItemType.WeaponKits.ToString() || data.type == ItemType.Pack.ToString()
               || data.type == ItemType.Character.ToString() || data.type == ItemType.Hair.ToString() || data.type == ItemType.PartItem.ToString())
            {
                image = View.RewardConsumables;
                image.gameObject.SetActive(true);
            }
            else if (data.type == ItemType.Credits.ToString() || data.type == ItemType.Golds.ToString())
            {
                image = View.RewardCurrency;
                image.gameObject.SetActive(true);
            }
            else if (data.type == ItemType.GrenadesAndMedikits.ToString())
            {
                image = View.RewardGrenadesAndMedikits;
                image.gameObject.SetActive(true);
            }
            
            // For a type none of the branches names, the currency image gets the sprite but stays
            // hidden.
            image.Image.sprite = data.itemSprite;

            // The price is the first entry, in dictionary order, with a value above zero: "GD"
            // means gold, "CS" credit, any other key real money. Example: {GD: 0, CS: 50} gives
            // credit 50. If every value is zero the last entry's type stays with a count of 0;
            // with no prices the item is free and CanUseAds is set.
            var currencyType = CurrencyType.Free;
            uint curency = 0;
            if (data.CurrencyPrices != null)
            {
                foreach (var p in data.CurrencyPrices)
                {
                    currencyType = p.Key == "GD" ? CurrencyType.Gold : p.Key == "CS" ? CurrencyType.Credit : CurrencyType.RealMoney;
                    if (p.Value > 0)
                    {
                        curency = p.Value;
                        break;
                    }
                }
            }

            View.BuyController.View.CurrencyType = currencyType;
            View.BuyController.View.CurrencyCount = curency;
            View.BuyController.View.ItemData = data;

            if (currencyType == CurrencyType.Free)
                View.BuyController.View.CanUseAds = true;

            // The buyable state is set before the redraw, and the bought state last.
            View.BuyController.CanBought = true;
            View.BuyController.CurrencyRedraw();
            View.BuyController.IsBought = data.IsBought;
        }
    }
}
