/*
 * Grants one tournament reward item and shows its amount and icon. Reward runs once per instance
 * and asks the PlayFab store for the reward only when the amount is positive. It signals
 * OnRewardCompleted either from the store callback or straight away for non-positive amounts.
 */
namespace EvmeTra.UI.Game.PopupResults
{
    using CytaVan.Common.Utils.PlayFab;

    using CytaVan.Common.Utils;
    using CytaVan.Common.Utils.Singleton;

    using UnityEngine;

	using CytaVan.Common.UI;
    using System;


    public class TournamentRewardItemController : UIController<TournamentRewardItemView>
    {
        /// <summary>
        /// Invoked once the reward is granted, or at once when there is nothing to grant; it may
        /// stay null.
        /// </summary>
        public Action OnRewardCompleted = null;

        /// <summary>
        /// NonSerialized, so every new instance starts able to reward regardless of inspector data.
        /// </summary>
        [NonSerialized]
        public bool CanReward = true;

        public void Reward(bool getInfo, AwardBox.AwardType type, int amount)
        {
            // The flag is cleared before any work, so a second call does nothing, even while the
            // store request is pending.
            if (!CanReward)
            {
                return;
            }
            CanReward = false;

            // The key is built from type and amount. For example, a type value of 1 and amount 50
            // gives (10000+50)*2312 = 23,235,600; sums above 928,842 overflow int and wrap in an
            // unchecked context.
            int intRandomKey = ((int)type * 10000 + amount) * 2312;
            switch (type)
            {
                case AwardBox.AwardType.Credits:
                case AwardBox.AwardType.Golds:
                case AwardBox.AwardType.Grenade:              
                case AwardBox.AwardType.MedKit:
                    if (amount > 0)
                    {
                        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetReward(intRandomKey, string.Empty, -1, getInfo, () => {
                            if(OnRewardCompleted != null)
                            {
                                OnRewardCompleted();
                            }
                        });
                    }
                    else if (OnRewardCompleted != null)                    
                    {
                        OnRewardCompleted();
                    }
                    // The view is updated at once, without waiting for the store callback.
                    View.RewardItemCount.text = amount.ToString();
                    View.RewardCurrency_01.SetActive(type == AwardBox.AwardType.Golds);
                    View.RewardCurrency_02.SetActive(type == AwardBox.AwardType.Credits);
                    View.RewardItemGrenades.SetActive(type == AwardBox.AwardType.Grenade);
                    View.RewardItemMedikits.SetActive(type == AwardBox.AwardType.MedKit);
                    break;
                default:
                    // Other types log a warning, never fire OnRewardCompleted, and leave CanReward
                    // false.
                    Debug.LogWarning("TorunamentRewardItemController.Reward() undefined type " + type.ToString());
                    break;
            }
        }
    }
}
