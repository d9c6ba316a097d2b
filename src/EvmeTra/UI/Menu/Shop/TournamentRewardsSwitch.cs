/*
 * Small widget that shows the tournament prize currently chosen by HomeController and asks it for
 * the next one. It listens to OnUpdateTournamentRewardsItem only while enabled. Updates sent while
 * it is disabled are missed, and it keeps showing the last prize it received.
 */
using EvmeTra.UI.Menu.Home;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class TournamentRewardsSwitch : MonoBehaviour
    {
        [SerializeField] private HomeController _homeController;
        public HomeController HomeController
        {
            get
            {
                return _homeController;
            }
            set
            {
                _homeController = value;
            }
        }


        [SerializeField] Image TournamentRewardsImage;
        [SerializeField] Text TournamentRewardsTitle;
        [SerializeField] Text TournamentRewardsRank;


        void OnEnable()
        {
            HomeController.OnUpdateTournamentRewardsItem += UpdateItem;   
        }

        void OnDisable()
        {
            HomeController.OnUpdateTournamentRewardsItem -= UpdateItem;
        }

        public void NextItem()
        {
            HomeController.ShowNextTournamentItem();
        }

        /// <summary>
        /// The sprite is assigned even when null, and the rank range is shown as "from-to".
        /// </summary>
        void UpdateItem(TournamentRewardData data)
        {
            TournamentRewardsImage.sprite = data.itemSprite;
            TournamentRewardsTitle.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemName;
            TournamentRewardsRank.text = data.rankFrom.ToString() + "-" + data.rankTo.ToString();
        }
    }
}
