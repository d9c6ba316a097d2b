/*
 * Reward count text and four icon objects; TournamentRewardItemController shows the one matching
 * the reward type and hides the rest.
 */
namespace EvmeTra.UI.Game.PopupResults
{
    using UnityEngine;
    using UnityEngine.UI;
	using CytaVan.Common.UI;

    public class TournamentRewardItemView : UIView
    {
        public GameObject RewardCurrency_01;
        public GameObject RewardCurrency_02;
        public GameObject RewardItemGrenades;
        public GameObject RewardItemMedikits;

        public Text RewardItemCount;
    }
}
