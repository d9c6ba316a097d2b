/*
 * Shows the popup that announces the player's current league and hands out that league's welcome
 * crate. When enabled, it looks up the league for the player's Rating statistic, marks it opened
 * in the player settings, tints the view with the league colour, and finds the crate whose ItemID
 * matches the league's WelcomeReward. If the settings are absent or the league is missing from
 * LeagueWasOpened, it closes at once. Tapping rolls one item per crate slot and hands the list to
 * the wallet. On success it refreshes store data and then passes the same list to the reward
 * popup.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Core;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.Plugins.PromoIAP;
using EvmeTra.App;
using EvmeTra.UI.Menu.Equipment;

namespace EvmeTra.UI.Popups
{
    public class PopupNewLeagueView : PopupView
    {
        [SerializeField]
        private Text               bigTitle;
        [SerializeField]
        private Image              progressImage;
        [SerializeField]
        private Text               ratingText;
        [SerializeField]
        private PreviewIcon        WelcomeRewardImage;
        /// <summary>
        /// Each image is tinted with the league colour in OnEnable while keeping its own alpha.
        /// </summary>
        [SerializeField]
        private List<Image>        coloredImages = new List<Image>();
        
        /// <summary>
        /// Copied onto the reward popup when that popup is opened after a successful crate grant.
        /// </summary>
        [NonSerialized]
		public bool                canShowPopupTournamentUnlocked;
        /// <summary>
        /// Filled by AddCrateItems and read later in the success callback, so it must outlive the
        /// call that starts the wallet request.
        /// </summary>
        private List <CrateOptionItem>   DropedItems;
        /// <summary>
        /// Set in OnEnable to the crate matching the league's WelcomeReward; AddCrateItems reads
        /// its slot types and options.
        /// </summary>
        private CrateInitSettings        crate;

        

        public override void Close()
        {
            // Only an active popup is hidden and restores the main scene banner, so repeated Close
            // calls do nothing further.
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
                PromoIapManager.Instance.ShowMainSceneBanner();
            }
        }

        public void OnTapToOpen()
        {
            // The wallet request reports back through callbacks, so the popup closes before the
            // grant result arrives; the reward popup is opened from the success callback.
            AddCrateItems();
            Close();
        }

        /// <summary>
        /// Rolls one option per slot type, using the options' Probability values as cumulative
        /// percentages, then sends the collected items to the wallet together with the crate's
        /// ItemID.
        /// </summary>
        private void AddCrateItems ()
        {
			int sumProbabilities = 0;
			int randomValue      = 0;

			DropedItems = new List<CrateOptionItem> ();

            foreach (CratesSlotTypes slot in crate.SlotTypes) {
                
				// Random.Range with int arguments excludes the maximum, so the roll is 0 to 99.
				randomValue = UnityEngine.Random.Range (0, 100);
				sumProbabilities = 0;

                foreach (CrateOption option in crate.Options) {
					
					// The first option whose running total reaches the roll wins. Example:
					// probabilities 30, 50, 20 and a roll of 45 give totals 30 then 80, so the
					// second option is used. If no total reaches the roll, the slot adds nothing.
					sumProbabilities += option.Probability;

					if (sumProbabilities >= randomValue) {
						
						// A winning option with no item for this slot type still ends the search,
						// so the slot adds nothing.
						CrateOptionItem item = option.GetItemByType (slot);
						
						if (item != null) {
							if (item.ItemType == CratesSlotTypes.Blueprint || item.ItemType == CratesSlotTypes.WeaponBlueprint || item.ItemType == CratesSlotTypes.ArmorBlueprint)
							{
                                // The blueprint id comes from the wallet, not from the crate; a
                                // weapon or armour slot takes one of its kind, as the shop's crates
                                // do. An empty id means the slot is skipped.
                                List<string> blueprintList = null;
                                if (item.ItemType == CratesSlotTypes.WeaponBlueprint)
                                {
                                    blueprintList = AppController.Instance.Model.Wallet.GetActualWeaponBlueprintIds();
                                }
                                else if (item.ItemType == CratesSlotTypes.ArmorBlueprint)
                                {
                                    blueprintList = AppController.Instance.Model.Wallet.GetActualBodyPartBlueprintIds();
                                }
                                // A slot without a kind-specific list uses the general blueprint
                                // id; otherwise it takes that list's first entry, or an empty id
                                // when the list is empty.
                                item.ItemID = blueprintList == null ? AppController.Instance.Model.Wallet.GetActualBlueprintId() : blueprintList.FirstOrDefault() ?? String.Empty;

                                if (item.ItemID == String.Empty) {
                                    break;
                                }

                            	// The count is passed through the wallet's cap for that blueprint
                            	// id before the item is kept.
                            	item.ItemCount = AppController.Instance.Model.Wallet.CapBlueprintsCount(item.ItemCount, item.ItemID);
                            }

							DropedItems.Add (item);
						}
						break;
					}
				}
			}

            AppController.Instance.Model.Wallet.AddLeagueCrateItems(crate.ItemID, DropedItems, 
                OnAddItemCrateSuccess, OnAddItemCrateFail
            );
        }

        private void OnAddItemCrateSuccess ()
        {
      		UnityEngine.Debug.Log ("OnAddItemCrateSuccess");
            // Store data is refreshed first, whatever its success flag, and the reward popup is
            // opened only from its callback.
            PlayFabManager.Instance.PlayFabStore.GetCombinedInfo((bool success)=>{
                if (DropedItems != null) {
                    var window = PopupManager.Instance.GetRegisteredPopup<CytaVan.UI.Menu.Shop.PopupYourRewardView>();
                    window.canShowPopupTournamentUnlocked = canShowPopupTournamentUnlocked;
                    window.DropedItems = DropedItems;
                    window.gameObject.SetActive(true);
                }
            });

        }

        private void OnAddItemCrateFail ()
        {
      		UnityEngine.Debug.Log ("OnAddItemCrateFail");
			string localizedText = Localization.GetValue ("alert_add_new_item_fail_title", "Add new item fail");

            AndroidMessage.Create(String.Empty, localizedText);
        }

        /// <summary>
        /// Fills the progress image with the share of the band from the current league's
        /// InitialRating to one below the next league's. Example: current 1000, next 1500, rating
        /// 1250 gives 250 / 499 ≈ 0.50, so fillAmount ≈ 0.38 after the 0.75 scale. The last league
        /// fills fully, a rating below the current start clamps to 0, and missing settings leave 0.
        /// </summary>
        private void UpdateLeagueProgress(LeagueData current, long rating)
        {
			float progress = 0;
            List<List<LeagueData>> RangeOfLeague;
            if (!PlayFabManager.Instance.TryGetItemInitSettings<List<LeagueData>>("RangeOfLeague", out RangeOfLeague)) {
                UnityEngine.Debug.LogWarning("LeaguesController._OnEnable() can't load RangeOfLeague");
            } else if (RangeOfLeague.Count > 0) {
                // Only the first range list is used.
                List<LeagueData> levels = RangeOfLeague[0];
                int devitionIndex = levels.IndexOf(current)+1;
                if (devitionIndex < levels.Count) {
                    long nextLvlRating = levels[devitionIndex].InitialRating - 1;
                    progress = (float)(rating - current.InitialRating) / (nextLvlRating - current.InitialRating);
                    if (progress < 0) progress = 0;
                } else {
                    progress = 1;
                }
            }
			// Full progress maps to three quarters of the image fill.
			progressImage.fillAmount = progress * 0.75f;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            var title = PlayFabManager.Instance.PlayerSettings;
            List<CrateInitSettings> crates;
            if (title != null && PlayFabManager.Instance.TryGetItemInitSettings<CrateInitSettings>("Crates", out crates) ) {
                long Rating = PlayFabManager.Instance.GetStatistics("Rating");
                var currentLeagueData = PlayFabManager.Instance.TryGetLeague(Rating);

                // The popup is shown only for leagues listed in LeagueWasOpened, and that flag is
                // set to true when it is displayed.
                if (title.Progress.LeagueWasOpened.ContainsKey(currentLeagueData.Name)) {
                    title.Progress.LeagueWasOpened[currentLeagueData.Name] = true;
                    var color = bl_ColorHelper.HexToColor(currentLeagueData.Color);

                    foreach (var item in coloredImages) {
                        item.color = new Color(color.r, color.g, color.b, item.color.a);
                    }
                    progressImage.color = color;
                    bigTitle.color = color;
                    
                    // The title text comes from a localization key built from the lower-cased
                    // league name.
                    bigTitle.GetComponent<LocalizationTextUI>().LocalizationKey = "title_league_" + currentLeagueData.Name.ToLower();

                    ratingText.text = Rating.ToString();
                    

                    crate = crates.Find(c => { return c.ItemID == currentLeagueData.WelcomeReward; });
                    // With no matching crate, the preview icon keeps whatever it showed before.
                    if (crate != null) {
                      WelcomeRewardImage.UpdateView( crate.PreviewIcon );
                    }

					UpdateLeagueProgress(currentLeagueData, Rating);   
                } else {
                    Close();
                }
            } else {
                Close();
            } 
        }
        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }
}
