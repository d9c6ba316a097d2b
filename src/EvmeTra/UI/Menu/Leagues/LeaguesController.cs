/*
 * Drives the leagues screen. On enable it reads the player's current league and Rating statistic,
 * plus the crate and league-range settings, from PlayFabManager. It then colours each LeagueItem
 * child, sets the player's progress through that league and toggles the current league's item.
 * Arrow clicks and item taps go through DoLeagueUpdate, which clamps the index, sets a Left or
 * Right animator trigger and switches currentLeagueData. OnLeagueUpdate writes the details panel
 * from currentLeagueData, once at the end of enabling and again whenever LeagueInfoUpdater raises
 * its event.
 */
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu.Leagues
{
	public class LeaguesController : UIController<LeaguesView>
	{
        /// <summary>
        /// The first table of the RangeOfLeague settings, ordered by index; currentItemID and
        /// LeagueItem.ItemID both index into it.
        /// </summary>
        List<LeagueData> LeaguesData = new List<LeagueData>();
        [SerializeField]
        private string infKey = "title_infinity";

		protected override void OnCreate()
		{
			base.OnCreate();
		}

        /// <summary>
        /// Crate settings used to show the welcome reward's name and icon; when null, the reward
        /// text and image are not updated.
        /// </summary>
        private List<CrateInitSettings> Crates;

        private long rating;

		LeagueData currentLeagueData;

		int currentItemID;

		List<LeagueItem> leagueItems = new List<LeagueItem>();

		private void OnLeagueUpdate()
		{
			if (currentLeagueData != null)
			{
				var localText = View.CurrentLeagueName.GetComponent<CytaVan.Core.LocalizationTextUI>();
				// Example: a league named "Gold" gives the key "title_league_gold".
				localText.LocalizationKey = "title_league_" + currentLeagueData.Name.ToLower();
                View.CurrentLeagueIcon.color = bl_ColorHelper.HexToColor(currentLeagueData.Color);
                View.CurrentMin.text = currentLeagueData.InitialRating.ToString();

                // The range ends one below the next league's start. Example: InitialRating 1000
                // with the next league at 1500 shows 1000 to 1499.
                var max = currentLeagueData.InitialRating;

                var nextItemID = currentItemID + 1;
                if (nextItemID > 0 && nextItemID < LeaguesData.Count)
                {
                    LeagueData nextLeagueData = LeaguesData[nextItemID];
                    max = nextLeagueData.InitialRating - 1;
                    // The number is assigned as a localization key, so it is shown through the
                    // same localized text component as the infinity key.
                    View.CurrentMax.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = max.ToString();
                }
                else
                {
                    View.CurrentMax.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = infKey;
                }

				View.MatchBonusAvailable.SetActive(currentLeagueData.MatchBonus > 0);
				View.MatchBonusUnavailable.SetActive(currentLeagueData.MatchBonus <= 0);
				View.MatchBonusValue.text = currentLeagueData.MatchBonus.ToString();

				View.NextButton.Enabled = currentItemID < LeaguesData.Count - 1;
				View.PreviousButton.Enabled = currentItemID > 0;

                bool bWelcomeRewardActived = !string.IsNullOrEmpty(currentLeagueData.WelcomeReward);
				View.WelcomeReward.SetActive(bWelcomeRewardActived);
                if (Crates != null && bWelcomeRewardActived && View.WelcomeRewardText != null)
                {
                    // The welcome reward string is matched against crate ItemIDs; with no match
                    // the previous text and image stay.
                    CrateInitSettings crateInitSettings = Crates.Find(c => c.ItemID == currentLeagueData.WelcomeReward);
                    if (crateInitSettings != null)
                    {
                        View.WelcomeRewardText.text = MonoSingleton<CytaVan.Core.Localization>.Instance.GetValueByKey(crateInitSettings.DisplayName).ToUpper();
                        View.WelcomeRewardImage.UpdateView(crateInitSettings.PreviewIcon, false);
                    }
                }
			}
		}

		private void OnPreviosBtn()
		{
			DoLeagueUpdate(currentItemID - 1, true);
		}

		private void OnNextBtn()
		{
			DoLeagueUpdate(currentItemID + 1, true);
		}

		/// <summary>
		/// arrowBtn is true only for the arrow buttons, and then the matching item's ToggleButton
		/// is toggled so the list selection follows. Taps from OnLeagueBtn pass false. When the
		/// clamped index equals the current one nothing happens.
		/// </summary>
		private void DoLeagueUpdate(int itemID, bool arrowBtn = false)
		{
			int target = Mathf.Clamp(itemID, 0, LeaguesData.Count - 1);
			if (target != currentItemID)
			{
				// Moving to a higher index sets "Left" and a lower one "Right". The details panel
				// is not written here; OnLeagueUpdate reads the new currentLeagueData when the
				// update event fires.
				View.LeagueInfoUpdater.Animator.SetTrigger((target > currentItemID) ? "Left" : "Right");
				currentItemID = target;
				currentLeagueData = LeaguesData[currentItemID];
			
				View.NextButton.Enabled = currentItemID < LeaguesData.Count - 1;
				View.PreviousButton.Enabled = currentItemID > 0;

                if (arrowBtn)
				{
					LeagueItem leagueItem = leagueItems.Find(li => li.ItemID == itemID);
					leagueItem.GetComponent<ToggleButton>().Toggle();
				}
			}
		}

		protected override void _OnEnable()
		{
			base._OnEnable();

			View.OnBtnBackClickEvent += OnBackBtn;
			View.OnBtnBattleClickEvent += OnBattleBtn;


			View.OnBtnNextClickEvent += OnNextBtn;
			View.OnBtnPreviosClickEvent += OnPreviosBtn;
			View.LeagueInfoUpdater.OnUpdateEvent += OnLeagueUpdate;
			// If no league is returned, the item setup below is skipped and OnLeagueUpdate draws
			// nothing.
			currentLeagueData = DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetLeague(-1);
            rating = DontDestroyMonoSingleton<PlayFabManager>.Instance.GetStatistics("Rating");
			View.CurrentRating.text = rating.ToString();

            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<CrateInitSettings>("Crates", out Crates))
            {
                Debug.LogWarning("LeaguesController._OnEnable() can't load Crates");
            }

            List<List<LeagueData>> RangeOfLeague = null;
            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<List<LeagueData>>("RangeOfLeague", out RangeOfLeague))
            {
                Debug.LogWarning("LeaguesController._OnEnable() can't load RangeOfLeague");
            }
            else if (currentLeagueData != null && RangeOfLeague.Count > 0)
            {
                // Only the first range table is used.
                LeaguesData = RangeOfLeague[0];

                leagueItems = new List<LeagueItem>(GetComponentsInChildren<LeagueItem>());

                foreach (LeagueItem item in leagueItems)
                {
                    // Items whose ItemID lies outside the table are left unchanged.
                    if (item.ItemID < LeaguesData.Count)
                    {
                        LeagueData leagueRangeTemplate = LeaguesData[item.ItemID];

                        int nextItemID = item.ItemID + 1;
                        if (nextItemID > 0 && nextItemID < LeaguesData.Count)
                        {
                            LeagueData nextLeagueData = LeaguesData[nextItemID];

                            long leagueMax = nextLeagueData.InitialRating - 1;

                            // Fraction of the way through this league. Example: rating 1200,
                            // InitialRating 1000 and next league at 1500 give max 1499 and 200 /
                            // 499 ≈ 0.40. Negative values are raised to 0; values above 1 are
                            // passed on as they are.
                            float progressValue = (float)(rating - leagueRangeTemplate.InitialRating) / (leagueMax - leagueRangeTemplate.InitialRating);
                            if (progressValue < 0f)
                            {
                                progressValue = 0f;
                            }

                            item.UpdateView(leagueRangeTemplate.Color, progressValue);
                        }
                        else
                        {
                            // The last league has no upper bound, so its bar shows 0.
                            item.UpdateView(leagueRangeTemplate.Color, 0f);
                        }

                        // The current league is found by name; currentItemID is set directly,
                        // without an animation trigger.
                        if (leagueRangeTemplate.Name == currentLeagueData.Name)
                        {
                            currentItemID = item.ItemID;
                            item.GetComponent<ToggleButton>().Toggle();
                        }
                    }
                }
            }

			// Runs even when the settings failed to load, drawing the details of currentLeagueData
			// if it is not null.
			OnLeagueUpdate();
		}

		protected override void _OnDisable()
		{
			base._OnDisable();

			View.OnBtnBackClickEvent -= OnBackBtn;
			View.OnBtnBattleClickEvent -= OnBattleBtn;
			View.OnBtnNextClickEvent -= OnNextBtn;
			View.OnBtnPreviosClickEvent -= OnPreviosBtn;
			View.LeagueInfoUpdater.OnUpdateEvent -= OnLeagueUpdate;
		}

		/// <summary>
		/// Public handler for item taps; arrowBtn stays false, so no toggle is triggered from here.
		/// </summary>
		public void OnLeagueBtn(LeagueItem item)
		{
			DoLeagueUpdate(item.ItemID);
		}

		private void OnBackBtn()
		{
			gameObject.SetActive(false);
			View.HomeController.gameObject.SetActive(true);
		}

		private void OnBattleBtn()
		{
			var photonConnection = transform.root.GetComponent<MainSceneConnection>();
			photonConnection.BattleNow();
		}
	}
}
