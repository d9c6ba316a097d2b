/*
 * Fills one currency-pack row from ShopItemsData and sets up the row's BuyController for a
 * real-money purchase. Close resets that controller's flags and hides the row.
 */
using CytaVan.Common.UI;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    public class NotEnoughCurrencyItemController : CytaVan.Common.UI.UIController<NotEnoughCurrencyItemView>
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
        /// The title is chosen from currencyType alone: "GOLD PACK" for Gold, "CREDITS PACK" for
        /// anything else. A BonusText of "None" hides the bonus label. Any other BonusText is
        /// looked up as a localization key, with the key itself passed as the fallback.
        /// </summary>
        public void OnFillItem( ShopItemsData itemsData , CurrencyType currencyType, CurrencyType currencyByeType)
        {
            var isgold = currencyType == CurrencyType.Gold;
            View.Title.text = isgold ? "GOLD PACK" : "CREDITS PACK";
            View.Count.text = itemsData.AllCount.ToString();
            if (itemsData.BonusText == "None")
            {
                View.Bonus.gameObject.SetActive(false);
            }
            else
            {
                View.Bonus.gameObject.SetActive(true);
                View.Bonus.text = CytaVan.Core.Localization.Instance.GetValueByKey(itemsData.BonusText, itemsData.BonusText);
            }

            View.Image.sprite = itemsData.itemSprite;
           
            // The price label comes from the purchase context's formatted price for purchaseId.
            var textPriceItem = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<CytaVan.InAppPurchases.CytaVanPurchaseContext>.Instance.GetFormattedPrice(itemsData.purchaseId, "Add me to locale");

            // currencyByeType becomes the buy controller's payment currency. The flags below start
            // the row as not bought, not yet buyable, and with a delay.
            View.BuyController.View.CurrencyType = currencyByeType;
            View.BuyController.View.CurrencyTextCount = textPriceItem;
            View.BuyController.View.ItemData = itemsData;
            View.BuyController.CanBought = false;
            View.BuyController.NeedDelay = true;
            View.BuyController.IsBought = false;
        }

        /// <summary>
        /// Shows the real-price state, clears NeedDelay and IsBought, then hides the row.
        /// </summary>
        public void Close()
        {
            View.BuyController.ShowReal();
            View.BuyController.NeedDelay = false;
            View.BuyController.IsBought = false;
            gameObject.SetActive(false);
        }
    }
}
