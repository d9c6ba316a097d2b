/*
 * Decides from the server time and Progress.DailyBonus whether a daily bonus is due, advances the
 * streak day and shows the popup. The result lives in dailyBonusData until a claim saves it to
 * player data, and the send callback then asks the store to grant that day's bonus. UpdateView
 * marks the tiles and scrolls the list toward the current day.
 */
using System;
using System.Collections;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.MenuHud;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Popups.DailyBonus
{
    public class PopupDailyBonusController : UIController<PopupDailyBonusView>
    {
        private int currentTime;
        /// <summary>
        /// Static, so the due check runs at most once per run across all instances; _OnEnable
        /// copies the static isInteractableBtnClaim onto ClaimBtn.
        /// </summary>
        private static bool isInitialize = false;
        private static bool isInteractableBtnClaim;

        private PlayerSettingsData.DailyBonusData dailyBonusData;

        private PlayerSettingsData.PlayerProgress Progress
        {
            get
            {
                PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
                return settings != null ? settings.Progress : null;
            }
        }

        public void Initialize()
        {
            bool tournament = PlayFabManager.Instance.PlayerSettings.Tournament.TournamentMode;
            // In tournament mode the flag stays unset, so a later call can still run the check.
            if (!isInitialize && tournament == false)
            {
                DateTime serverDate = PlayFabManager.Instance.PlayFabStore.ServerDateTime;
                isInitialize = true;
                // Year 1 is the default DateTime and is taken as no server date; the flag is
                // already set, so this run does not retry.
                if (serverDate.Year == 1)
                {
                    return;
                }

                dailyBonusData = new PlayerSettingsData.DailyBonusData();
                // With no saved streak, a fresh record is saved, the claim button is disabled and
                // the popup stays hidden.
                if (Progress.DailyBonus == null)
                {
                    SaveDailyBonusData();
                    View.ClaimBtn.interactable = false;
                    return;
                }

                dailyBonusData.Day = Progress.DailyBonus.Day;
                dailyBonusData.TimeLastRequest = Progress.DailyBonus.TimeLastRequest;

                int currentCredits = PlayFabManager.Instance.PlayFabStore.PlayerSettings.Currency[PlayerCurrencyType.Credits];

                currentTime = (int) serverDate.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

                // A future last-claim time becomes 0, so the gap is huge and the streak restarts.
                if (currentTime < dailyBonusData.TimeLastRequest)
                {
                    dailyBonusData.TimeLastRequest = 0;
                }

                float days = (currentTime - dailyBonusData.TimeLastRequest)/86400f;

                // Elapsed days as a fraction: 30 hours gives 1.25 and 50 hours gives about 2.08.
                // Two days or more set Day to 0 and days to 1, so Day becomes 1 below.
                if (days >= 2)
                {
                    dailyBonusData.Day = 0;
                    days = 1;
                }
                // Between 1 and 2 days, Day advances, wrapping from 15 to 1, and the claim time
                // becomes now; under one day the claim stays disabled.
                if (days >= 1 && days < 2)
                {
                    dailyBonusData.Day++;
                    dailyBonusData.TimeLastRequest = currentTime;
                    if (dailyBonusData.Day > 14)
                    {
                        dailyBonusData.Day = 1;
                    }

                    View.CatchUpBtn.gameObject.SetActive(false);
                    View.ClaimBtn.gameObject.SetActive(true);

                    // Set before activation because _OnEnable copies this flag onto ClaimBtn.
                    isInteractableBtnClaim = true;
                    gameObject.SetActive(true);

                    UpdateView();
                }
                else
                {
                    isInteractableBtnClaim = false;
                }
            }
        }

        protected override void _OnEnable()
        {
            View.OnBtnClaimClickEvent += OnBtnClaim;
            View.OnUpdateViewEvent += UpdateView;
            View.ClaimBtn.interactable = isInteractableBtnClaim;
        }

        protected override void _OnDisable()
        {
            View.OnBtnClaimClickEvent -= OnBtnClaim;
            View.OnUpdateViewEvent -= UpdateView;
            // Refreshes the HUD player info, then fires OnCheckPopups once and clears it so it
            // cannot fire again until it is reassigned.
            View.MenuHUDController.View.UpdatePlayerInfo();
            if (View.OnCheckPopups != null)
            {
                View.OnCheckPopups();
                View.OnCheckPopups = null;
            }
        }

        /// <summary>
        /// Writes dailyBonusData into Progress, stores Progress as JSON under the "Progress" key
        /// and sends it; the grant request runs in the send callback and only when Day is above 0.
        /// </summary>
        private void SaveDailyBonusData()
        {
            if (Progress != null)
            {
                Progress.DailyBonus = dailyBonusData;
                PlayFabManager.Instance.SetUserData("Progress", JsonConvert.SerializeObject(Progress), false);
                PlayFabManager.Instance.SendUserData(() =>
                {
                    if (Progress != null && Progress.DailyBonus != null && Progress.DailyBonus.Day > 0)
                    {
                        PlayFabManager.Instance.PlayFabStore.DailyBonus(Progress.DailyBonus.Day);
                    }
                });
            }
        }

        private void OnBtnClaim()
        {
            if (Progress == null || dailyBonusData == null)
            {
                return;
            }

            // SaveDailyBonusData asks the store for the grant once the streak is saved.
            View.ClaimBtn.interactable = false;
            SaveDailyBonusData();

            View.gameObject.SetActive(false);
            isInteractableBtnClaim = false;
        }

        private void UpdateView()
        {
            if (Progress == null || dailyBonusData == null || dailyBonusData.Day < 1)
            {
                return;
            }

            // Tile i - 1 is marked ready for i below Day and reset for i above Day, and tile Day -
            // 1 gets FX. For Day 3, tiles 0 and 1 are ready, tile 2 is highlighted and tiles 3 to
            // Length - 2 are reset.
            for (int i = 1; i < View.ItemsDailyBonus.Length; i++)
            {
                if (i < dailyBonusData.Day)
                {
                    View.ItemsDailyBonus[i - 1].View.OnReadyStatusActivate();
                }
                else if (i > dailyBonusData.Day)
                {
                    View.ItemsDailyBonus[i - 1].View.OnResetItem();
                }
            }

            View.ItemsDailyBonus[dailyBonusData.Day - 1].View.OnFxActivate();

            StartCoroutine(ScrollToItemDailyBonus(dailyBonusData.Day - 2));
        }

        private IEnumerator ScrollToItemDailyBonus(int day)
        {
            // day is clamped to 1..Length and mapped to 0.1025 per step, capped at 1: Day 5 passes
            // 3 and targets 0.205, while Days 1 and 2 target 0.
            if (day > View.ItemsDailyBonus.Length)
            {
                day = View.ItemsDailyBonus.Length;
            }
            else if (day < 1)
            {
                day = 1;
            }

            float endHorizontalNormalizedPosition = 0.1025f*(day - 1);

            if (endHorizontalNormalizedPosition > 1)
            {
                endHorizontalNormalizedPosition = 1;
            }

            float deltaHorizontalNormalizedPosition =
                Mathf.Abs(endHorizontalNormalizedPosition - View.ItemsScroll.horizontalNormalizedPosition);

            if (deltaHorizontalNormalizedPosition < 0.001f)
            {
                yield break;
            }

            // Disabled while stepping so that the ScrollRect's own drag and inertia handling does
            // not move the content.
            View.ItemsScroll.enabled = false;

            if (endHorizontalNormalizedPosition > View.ItemsScroll.horizontalNormalizedPosition)
            {
                while (View.ItemsScroll.horizontalNormalizedPosition < endHorizontalNormalizedPosition)
                {
                    View.ItemsScroll.horizontalNormalizedPosition += deltaHorizontalNormalizedPosition/50;
                    yield return new WaitForSeconds(0.005f);
                }
            }
            else if (endHorizontalNormalizedPosition < View.ItemsScroll.horizontalNormalizedPosition)
            {
                while (View.ItemsScroll.horizontalNormalizedPosition > endHorizontalNormalizedPosition)
                {
                    View.ItemsScroll.horizontalNormalizedPosition -= deltaHorizontalNormalizedPosition/50;
                    yield return new WaitForSeconds(0.005f);
                }
            }

            // Snaps to the exact target, since the last step can overshoot it.
            View.ItemsScroll.horizontalNormalizedPosition = endHorizontalNormalizedPosition;

            View.ItemsScroll.enabled = true;
        }
    }
}
