/*
 * Holds the parts of one black-market tile: title, count text, buy control, shop controller and
 * four reward image slots, which BlackMarketItemController switches between.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BlackMarketItemView : UIView
    {
        [SerializeField] private ShopController _shopController;

        public ShopController ShopController
        {
            get { return _shopController; }
        }
        
        [SerializeField] private Text _title;

        public Text Title
        {
            get { return _title; }
        }

        [SerializeField] private Text _count;

        public Text Count
        {
            get { return _count; }
        }

        public BlackMarketImageItemData RewardCurrency;
        public BlackMarketImageItemData RewardConsumables;
        public BlackMarketImageItemData RewardGrenadesAndMedikits;
        public BlackMarketImageItemData RewardBlueprints;
        
        [SerializeField] private BuyController _buyController;
        public BuyController BuyController
        {
            get { return _buyController; }
        }
        
        /// <summary>
        /// Hides each reward slot that is assigned; unassigned slots are skipped, so a tile may
        /// leave some of them empty.
        /// </summary>
        public void HideItemsData()
        {
            if (RewardCurrency != null)
                RewardCurrency.gameObject.SetActive(false);
            if (RewardConsumables != null)
                RewardConsumables.gameObject.SetActive(false);
            if (RewardGrenadesAndMedikits != null)
                RewardGrenadesAndMedikits.gameObject.SetActive(false);
            if (RewardBlueprints != null)
                RewardBlueprints.gameObject.SetActive(false);
        }
    }
}
