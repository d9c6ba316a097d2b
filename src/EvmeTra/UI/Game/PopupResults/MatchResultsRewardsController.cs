/*
 * Runs the award-box grid on the match-results screen. UpdateView sets the starting number of
 * unlocks from RewardsLogicId and creates maxBoxes LootboxController instances (nine by default)
 * spread over three containers. More unlocks come from a rewarded video (availableBoxesAfterAd) or
 * from a gold purchase through PlayFabStore.UnlockAwardBoxes; both are capped at maxBoxes and then
 * call OnUnlockMorePressed, a delegate that chains every box's handler. _OnEnable and _OnDisable
 * subscribe and unsubscribe the view, ads and store events in matching pairs.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using CytaVan.UI.Menu.Shop;
using EvmeTra;
using EvmeTra.UI.Menu.Shop;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsRewardsController : UIController<MatchResultsRewardsView>
    {
        [SerializeField]
        private LootboxController lootboxPrefab = null;

        /// <summary>
        /// Rebuilt in FillBoxes so it holds exactly the handlers of the boxes currently in the
        /// grid.
        /// </summary>
        private Action OnUnlockMorePressed;

        public Action OnAwardBoxOpenedEvent;

        [SerializeField]
        private string availableBoxesHintFormat = "YOU HAVE {0} AVAILABLE UNLOCKS";
        [SerializeField]
        private int maxBoxes = 9; // 3 * 3 = 9

        private bool trainingBattleBlueprints = false;
        public bool TrainingBattleBlueprints { get{ return trainingBattleBlueprints; } set{ trainingBattleBlueprints = value; } }

        private List<LootboxController> boxes = new List<LootboxController>();
        public List<string> LockedItems = new List<string>();

        public Action OnShowGreenQuitButton;

        private MatchResultsInfo mri;

        public int CountOpenBoxes;

        private int availableBoxes;
        /// <summary>
        /// Writing through the property refreshes the hint. At zero it plays Unavailable if an
        /// unlock button is still visible, and otherwise raises OnShowGreenQuitButton. UpdateView
        /// writes the field directly, so it skips this zero handling.
        /// </summary>
        public int AvailableBoxes
        {
            get
            {
                return availableBoxes;
            }
            set
            {
                availableBoxes = value;
                if(availableBoxes == 0)
                {
                    if (View.BtnUnlockAll.activeSelf || View.BtnOneForFree.gameObject.activeSelf)
                        View.UnlockAnimator.SetTrigger("Unavailable");
                    else if (OnShowGreenQuitButton != null)
                        OnShowGreenQuitButton();
                        
                }
                UpdateHint();
            }
        }

        private int availableBoxesAfterAd;
        private int availableBoxesAfterUnlock;
        private int boxCost;
        private bool showUnlockMoreButton;

        /// <summary>
        /// RewardsLogicId 1, 2 and 3 give 4, 3 and 2 unlocks; any other id keeps the previous
        /// count. availableBoxesAfterUnlock only feeds the premium hint, since a purchase adds the
        /// count the store returns.
        /// </summary>
        public void UpdateView(MatchResultsInfo matchResults)
        {   
            mri = matchResults;

            boxCost = 15;

            availableBoxesAfterUnlock = 3;
            availableBoxesAfterAd = 2;
            switch (mri.RewardsLogicId)
            {
                case 1:
                    availableBoxes = 4;
                    break;
                case 2:
                    availableBoxes = 3;
                    break;
                case 3:
                    availableBoxes = 2;
                    break;
                default:
                    break;
            }

            var localizationTextUI = View.AdButtonHint.GetComponent<LocalizationTextUI>();
            localizationTextUI.SetParameters(availableBoxesAfterAd);
            var premiumLocalizationTextUI = View.PremiumButtonHint.GetComponent<LocalizationTextUI>();
            premiumLocalizationTextUI.SetParameters(availableBoxesAfterUnlock);

            UpdateHint();
            // Boxes are created only while the first container is empty, so repeated UpdateView
            // calls do not duplicate them.
            FillBoxes();
        }

        private void UpdateHint()
        {
            if (string.IsNullOrEmpty(availableBoxesHintFormat))
                View.AvailableBoxesHint.text = availableBoxes.ToString();
            else
                View.AvailableBoxesHint.text = string.Format(availableBoxesHintFormat, availableBoxes);
        }

        public void OnAwardBoxOpened()
        {
            if (OnAwardBoxOpenedEvent != null)
            {
                OnAwardBoxOpenedEvent();
            }
        }

        private void FillBoxes()
        {
            if (View.LootboxContainer1.childCount == 0)
            {
                OnUnlockMorePressed = null;
                boxes.Clear();
                var container = View.LootboxContainer1;
                for (var i = 0; i < maxBoxes; ++i)
                {
                    if (i >= 3 && i < 6)
                        container = View.LootboxContainer2;
                    else if (i >= 6)
                        container = View.LootboxContainer3;

                    // Instantiated with worldPositionStays false, so the prefab keeps its local
                    // layout inside the container.
                    var newLootboxController = Instantiate(lootboxPrefab, container, false);
                    OnUnlockMorePressed += newLootboxController.OnUnlockMorePressed;
                    newLootboxController.Init(i, this);

                    boxes.Add(newLootboxController);
                }
            }
        }

        override protected void _OnEnable()
        {
            base._OnEnable();

            View.OnBtnOneForFreeClickEvent += OnBtnOneForFreeClick;
            View.OnBtnUnlockAllClickEvent += OnBtnUnlockAllClick;

            // Restores the gold-unlock button state and price each time the panel is re-enabled.
            View.BtnUnlockAll.SetActive(showUnlockMoreButton);
            View.UnlockAllPrice.text = boxCost.ToString();

            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings != null)
            {
                View.GoldsValue.text = playerSettings.Currency[PlayerCurrencyType.Golds].ToString();
            }

            AdsManager.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
            AdsManager.Instance.OnRewardedVideoIsNotReady += OnRewardedVideoIsNotReady;

            if (PlayFabManager.Instance.PlayFabStore != null)
                PlayFabManager.Instance.PlayFabStore.OnVirtualCurrencyChanged += OnVirtualCurrencyChanged;
        }

        override protected void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnOneForFreeClickEvent -= OnBtnOneForFreeClick;
            View.OnBtnUnlockAllClickEvent -= OnBtnUnlockAllClick;

            // Unsubscribing from the singletons is skipped when they are no longer alive.
            if (AdsManager.IsAlive)
            {
                AdsManager.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
                AdsManager.Instance.OnRewardedVideoIsNotReady -= OnRewardedVideoIsNotReady;
            }

            if (PlayFabManager.IsAlive && PlayFabManager.Instance.PlayFabStore != null)
                PlayFabManager.Instance.PlayFabStore.OnVirtualCurrencyChanged -= OnVirtualCurrencyChanged;
        }

        private void OnVirtualCurrencyChanged(string currency)
        {
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings != null)
            {
                // Only gold changes refresh the label.
                if (currency == PlayerCurrencyType.Golds)
                {
                    View.GoldsValue.text = playerSettings.Currency[PlayerCurrencyType.Golds].ToString();
                }
            }
        }

        public void OnFadeOut()
        {
            gameObject.SetActive(false);
        }

        private void OnBtnOneForFreeClick()
        {
            // The result arrives later through OnRewardedVideoFinished or
            // OnRewardedVideoIsNotReady.
            if (AdsManager.IsAlive)
                AdsManager.Instance.ShowRewardedVideo();
        }

        private void OnRewardedVideoFinished()
        {
            View.BtnOneForFree.GetComponent<Button>().interactable = false;

            // Adds the ad reward capped at maxBoxes. For example, 1 + 2 gives 3, and 8 + 2 gives 9
            // rather than 10.
            AvailableBoxes = Mathf.Min( availableBoxes + availableBoxesAfterAd, maxBoxes);

            View.UnlockAnimator.SetTrigger("Available");

            if (OnUnlockMorePressed != null)
                OnUnlockMorePressed();

            StartCoroutine(ShowUnlockMoreButton());

            AnalyticsManager.Instance.TrackAdWatch("award boxes");
        }

        /// <summary>
        /// After 1 second it hides the ad button for good and shows the gold unlock only if the
        /// player has at least boxCost gold.
        /// </summary>
        private IEnumerator ShowUnlockMoreButton()
        {
            yield return new WaitForSeconds(1.0f);

            View.BtnOneForFree.SetActive(false);

            var ps = PlayFabManager.Instance.PlayerSettings;
            if (ps != null && ps.Currency[PlayerCurrencyType.Golds] >= boxCost)
            {
                showUnlockMoreButton = true;
                View.BtnUnlockAll.SetActive(showUnlockMoreButton);
            }
        }

        private void OnRewardedVideoIsNotReady()
        {
            string message = Localization.GetValue("ad_is_not_available", "Advertising is not available now. Try again later");
            AndroidMessage.Create(string.Empty, message);
        }

        private int ClosedBoxesNumber
        {
            get
            {
                var num = 0;
                foreach (var box in boxes)
                {
                    if (box.Closed)
                        num++;
                }
                return num;
            }
        }

        /// <summary>
        /// Checks run in order: no closed boxes returns at once, and too little gold opens the
        /// currency popup with the shortfall (9 gold against a cost of 15 asks for 6). Otherwise
        /// the button is disabled until the store answers.
        /// </summary>
        private void OnBtnUnlockAllClick()
        {
            var ps = PlayFabManager.Instance.PlayerSettings;
            if (ps != null)
            {
                var closedBoxes = ClosedBoxesNumber;
                if(closedBoxes == 0)
                {
                    Debug.Log("TODO show AllLootboxesOpenedPopup");
                    return;
                }

                if (ps.Currency[PlayerCurrencyType.Golds] < boxCost)
                {
                    var popupNotEnoughGold = PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                    if (popupNotEnoughGold != null)
                    {
                        popupNotEnoughGold.CurCurrencyType = CurrencyType.Gold;
                        popupNotEnoughGold.Show(boxCost - ps.Currency[PlayerCurrencyType.Golds]);
                    }
                    else
                        Debug.LogWarning("OnBtnUnlockAllClick() can't get PopupNotEnoughCurrencyView");

                    return;
                }

                View.BtnUnlockAll.GetComponent<Button>().interactable = false;

                PlayFabManager.Instance.PlayFabStore.UnlockAwardBoxes(numBoxes =>
                {
                    // The null check against the destroyed Unity object stops the callback from
                    // touching a view that has been torn down.
                    if (View.BtnUnlockAll != null)
                    {
                        var btnUnlock = View.BtnUnlockAll.GetComponent<Button>();
                        if (btnUnlock != null)
                            btnUnlock.interactable = true;
                    }
                    else
                        return;

                    // A count of zero or less only re-enables the button. A positive count adds
                    // the unlocks, hides the gold button for this screen and reports the purchase.
                    if (numBoxes > 0)
                    {
                        AvailableBoxes = Mathf.Min( availableBoxes + numBoxes, maxBoxes);

                        View.UnlockAnimator.SetTrigger("Available");

                        if (OnUnlockMorePressed != null)
                            OnUnlockMorePressed();

                        showUnlockMoreButton = false;
                        View.BtnUnlockAll.SetActive(showUnlockMoreButton);

                        AnalyticsManager.Instance.TrackPurchase("Award Boxes for Gold");
                        AnalyticsManager.Instance.TrackGetRewardForGold();
                    }
                });
            }
        }
    }
}
