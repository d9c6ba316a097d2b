/*
 * Fills one boost shop entry from ShopItemsData, in both its enabled and disabled versions. It
 * sets the localisation key for the title, shows the usage period in whole hours, and sets the
 * image when a sprite is supplied. It then sets the buy controller to a formatted real-money price
 * for the purchase id, stores the item data on it, and has it check the boost time.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.InAppPurchases;

namespace EvmeTra.UI.Menu.Shop
{
    public class BoostsItemController : UIController<BoostsItemView>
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

        public void OnFillItem(ShopItemsData data)
        {
            // Integer division drops partial hours: 432000 becomes 120, and 5400 becomes 1.
            uint time = (uint)data.usagePeriod / 3600;

            if (View.Title != null)
                View.Title.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = data.itemName;
            if (View.TitleDisable != null)
                View.TitleDisable.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = data.itemName;

            if (View.Time != null)
                View.Time.text = time.ToString();
            if (View.TimeDisable != null)
                View.TimeDisable.text = time.ToString();

            if (data.itemSprite != null)
            {
                if (View.Image != null)
                    View.Image.sprite = data.itemSprite;
                if (View.ImageDisable != null)
                    View.ImageDisable.sprite = data.itemSprite;
            }

            var formattedPrice = DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.GetFormattedPrice(data.purchaseId, "Add me to locale");
            // BuyController is used with no null check, unlike the optional labels and images
            // above.
            View.BuyController.View.CurrencyType = CurrencyType.Real;
            View.BuyController.View.CurrencyTextCount = formattedPrice;
            View.BuyController.View.ItemData = data;
            View.BuyController.CanBought = true;
            View.BuyController.NeedDelay = true;
            View.BuyController.CheckBoostTime();
        }
    }
}
