/*
 * Holds the award-box panel's widget references and turns its two button clicks into events.
 * MatchResultsRewardsController subscribes to these events while enabled.
 */
using System;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsRewardsView : UIView
    {
        public Action OnBtnOneForFreeClickEvent;
        public Action OnBtnUnlockAllClickEvent;

        public Text AdButtonHint;
        public Text PremiumButtonHint;
        public GameObject BtnOneForFree;
        public GameObject BtnUnlockAll;
        public Text UnlockAllPrice;
        public Text AvailableBoxesHint;
        public Transform LootboxContainer1;
        public Transform LootboxContainer2;
        public Transform LootboxContainer3;
        public Animator UnlockAnimator;
        public Text GoldsValue;

        /// <summary>
        /// Each click handler raises its event only when it has subscribers, so unbound clicks do
        /// nothing.
        /// </summary>
        public void OnBtnOneForFreeClick()
        {
            if (OnBtnOneForFreeClickEvent != null)
            {
                OnBtnOneForFreeClickEvent();
            }
        }

        public void OnBtnUnlockAllClick()
        {
            if (OnBtnUnlockAllClickEvent != null)
            {
                OnBtnUnlockAllClickEvent();
            }
        }
    }
}
