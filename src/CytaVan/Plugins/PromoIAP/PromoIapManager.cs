/*
 * Decides when and which promotional in-app-purchase ad placement to show, and turns a purchase
 * made from such an ad into a reward popup. ShowMainSceneBanner picks a placement from launch
 * counts, match results, supplies, boost expiry and win or loss statistics, then starts the
 * ShowBanner or ShowBanners coroutines. Those coroutines gate on shared flags, optionally wait for
 * the placement to load, and show it through Unity Ads. When an ad is shown, its success callback
 * registers OnSuccessBannerPurchase with the purchase context, and that method builds the reward
 * list in ShowReward. Scene changes, purchase failures and ad results clear the
 * AdsManager.IsShowing flag so that later ads can start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.InAppPurchases;
using CytaVan.Plugins.Analytics;
using CytaVan.UI.Menu.Shop;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.App;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Popups;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

namespace CytaVan.Plugins.PromoIAP
{
    public class PromoIapManager : DontDestroyMonoSingleton<PromoIapManager>
    {
        /// <summary>
        /// Per-session cap on shown promo ads, compared with adImpressionsCount; the RemoteSettings
        /// handler registered in Init overwrites it.
        /// </summary>
        int maxAdImpressionsCount = 2;
        /// <summary>
        /// Counts ads actually shown in this session. It is not persisted, so the cap resets on
        /// every launch.
        /// </summary>
        int adImpressionsCount;
        /// <summary>
        /// The value -1 marks "not yet read from PlayerPrefs" for
        /// TotalAdImpressionsInMainSceneCount.
        /// </summary>
        int totalAdImpressionsCount = -1;
        /// <summary>
        /// Set once a main-scene decision has been made. It is cleared only when OnSceneChanged
        /// sees a different scene, so repeated calls within one visit return early.
        /// </summary>
        bool isShowMainSceneBanner;
        /// <summary>
        /// False until the first ShowMainSceneBanner that passes its gates. That first call uses
        /// the launch-count rules and later calls use the match-result rules.
        /// </summary>
        bool isShowBannerOnlyGameLaunch;
        /// <summary>
        /// True while a ShowBanner coroutine is between its start and its show attempt. It blocks
        /// overlapping attempts through IsCanStartShowingAd.
        /// </summary>
        bool isStartCoroutineShowBanner;

        MenuHUDController menuHUDController;

        /// <summary>
        /// Looks up the HUD lazily and caches it. While no MainSceneConnection exists, every access
        /// searches the scene again and returns null.
        /// </summary>
        MenuHUDController MenuHUDController
        {
            get
            {
                if (menuHUDController == null)
                {
                    var menuController = FindObjectOfType<MainSceneConnection>();
                    if (menuController != null) menuHUDController = menuController._menuHUDController;
                }
                return menuHUDController;
            }
        }

        /// <summary>
        /// A new ad may start only when no banner coroutine is running, no ad is showing, no
        /// purchase is in progress and the session cap has not been reached.
        /// </summary>
        bool IsCanStartShowingAd
        {
            get
            {
                return !isStartCoroutineShowBanner &&
                    !DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing &&
                    !DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.IsPurchasing() &&
                    (adImpressionsCount < maxAdImpressionsCount);
            }
        }

        /// <summary>
        /// Lifetime count of main-scene banner decisions, cached after the first read.
        /// PlayerPrefs.GetInt yields 0 when the key is absent. The setter persists on every write,
        /// so the ++ in ShowMainSceneBanner reads, then writes back.
        /// </summary>
        public int TotalAdImpressionsInMainSceneCount
        {
            get
            {
                if (totalAdImpressionsCount == -1) totalAdImpressionsCount = PlayerPrefs.GetInt("TotalAdImpressionsCount");
                return totalAdImpressionsCount;
            }
            set
            {
                totalAdImpressionsCount = value;
                PlayerPrefs.SetInt("TotalAdImpressionsCount", totalAdImpressionsCount);
            }
        }

        /// <summary>
        /// Temp acts as the "not loaded" marker. On first access the value comes from PlayerPrefs
        /// JSON or, if the key is missing, defaults to Dmg through the setter, which also persists
        /// it.
        /// </summary>
        public BoostTypes LastBoostBannerType
        {
            get
            {
                if (lastBoostBannerType == BoostTypes.Temp)
                {
                    if (PlayerPrefs.HasKey("LastBoostBannerType")) lastBoostBannerType = JsonConvert.DeserializeObject<BoostTypes>(PlayerPrefs.GetString("LastBoostBannerType"));
                    else LastBoostBannerType = BoostTypes.Dmg;
                }
                return lastBoostBannerType;
            }
            set
            {
                lastBoostBannerType = value;
                PlayerPrefs.SetString("LastBoostBannerType", JsonConvert.SerializeObject(lastBoostBannerType));
            }
        }

        /// <summary>
        /// Treats any open popup, or a visible match lobby, as blocking a banner.
        /// </summary>
        bool IsPopupActivated
        {
            get
            {
                return PopupManager.Instance.GetUpper() != null || (MenuHUDController != null && MenuHUDController.View.MatchLobbyController.gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Runs automatically when the game loads and wires scene, purchase-failure and
        /// remote-settings events to the singleton instance.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            SceneManager.activeSceneChanged += DontDestroyMonoSingleton<PromoIapManager>.Instance.OnSceneChanged;

            // On a failed purchase, hides the pending popup, releases the showing flag and cancels
            // the purchase wait, so that a later ad is not blocked.
            DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.OnFailPurchase += (productId) =>
            {
                PopupPending popupPending = PopupManager.Instance.GetRegisteredPopup<PopupPending>();
                if (popupPending != null && popupPending.gameObject.activeSelf) popupPending.gameObject.SetActive(false);
                DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing = false;
                DontDestroyMonoSingleton<PromoIapManager>.Instance.StopWaitPurchase();
            };

            // With the default of 2, two promo ads can be shown per session until remote settings
            // supply another number.
            RemoteSettings.Updated += () =>
            {
                DontDestroyMonoSingleton<PromoIapManager>.Instance.maxAdImpressionsCount = RemoteSettings.GetInt("MaxPromoIapImpressionsCount");
            };
        }

        /// <summary>
        /// Clears per-scene state, and only when the scene actually changes; the showing flag is
        /// always cleared.
        /// </summary>
        void OnSceneChanged(Scene previous, Scene current)
        {
            if (previous != current)
            {
                isShowMainSceneBanner = false;
                previousSceneName = previous.name;
            }

            DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing = false;
            // Cancels any banner coroutine mid-wait. Such a coroutine never reaches its own reset
            // of isStartCoroutineShowBanner, hence the explicit reset that follows.
            StopAllCoroutines();
            isStartCoroutineShowBanner = false;
        }

        public void ShowMainSceneBanner()
        {
            // Only one decision per scene visit, and only when nothing blocks it. The counter
            // below is incremented only after these gates pass.
            if (isShowMainSceneBanner || IsPopupActivated || !IsCanStartShowingAd)
            {
                return;
            }
            isShowMainSceneBanner = true;

            TotalAdImpressionsInMainSceneCount++;
            bool isTournamentMode = PlayFabManager.Instance.PlayerSettings.Tournament.TournamentMode;
            PlayFabManager pfManager = PlayFabManager.Instance;
            int playerWins = pfManager.GetStatistics("NumOfWins");
            int playerLesions = pfManager.GetStatistics("NumOfLesions");

            // First decision of the session. A boost banner takes priority on every third counted
            // decision, then launch parity picks packs or weapon skins.
            if (!isShowBannerOnlyGameLaunch)
            {
                isShowBannerOnlyGameLaunch = true;
                int launchCount = AnalyticsManager.Instance.LaunchCount;

                // Example: when the counter reaches 3, 6 or 9, and outside tournament mode, a
                // boost banner is tried if either boost is not active.
                if (!isTournamentMode && TotalAdImpressionsInMainSceneCount % 3 == 0 && (!IsBoostUsed(BoostTypes.Exp) || !IsBoostUsed(BoostTypes.Dmg)))
                {
                    ShowRandomBoostBanner(true);
                }
                else if (launchCount >= 3 && ((launchCount - 2) % 2) == 0)
                {
                    var placements = new List<string>() { Placements.avedPacks01.ToString(), Placements.otherPacks01.ToString() };

                    // In tournament mode only avedPacks01 is tried.
                    if (isTournamentMode) placements.Remove(Placements.otherPacks01.ToString());

                    StartCoroutine(ShowBanners(placements, true, (placementId) =>
                    {
                        DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                        {
                            OnSuccessBannerPurchase(productId);
                        });
                    }));
                }
                else if (launchCount >= 3 && ((launchCount - 2) % 2) != 0)
                {
                    ShowBannerSkinCurrentEquippedWeapons(true);
                }
            }
            else if (previousSceneName != "SplashScenes")
            {
                int liveAshCount = AnalyticsManager.Instance.LaunchAshCount;
                int medKits = PlayFabManager.Instance.PlayerSettings.Progress.MedKits;
                int greandes = PlayFabManager.Instance.PlayerSettings.Progress.Grenades;

                // After at least two launches of that mode with no recorded match result, a supply
                // banner is shown and the launch count is reset.
                if (AnalyticsManager.Instance.LaunchDeaditeModeCountForPromoIap >= 2 && AnalyticsManager.Instance.LastMatchResult == MatchResultState.None)
                {
                    AnalyticsManager.Instance.LaunchDeaditeModeCountForPromoIap = 0;
                    ShowSupplyBanner(false, false, true);
                }
                else if ((medKits < 5 || greandes < 5) && AnalyticsManager.Instance.LastMatchResult == MatchResultState.None)
                {
                    ShowSupplyBanner(false, false, false);
                }
                else if ((medKits < 5 || greandes < 5) && AnalyticsManager.Instance.LastMatchResult == MatchResultState.Lose)
                {
                    ShowSupplyBanner(false, true, false);
                }
                else if (!isTournamentMode && TotalAdImpressionsInMainSceneCount % 3 == 0 && (!IsBoostUsed(BoostTypes.Exp) || !IsBoostUsed(BoostTypes.Dmg)))
                {
                    ShowRandomBoostBanner(false);
                }
                else if (!PlacementsManager.PlacementIsBlackList(Placements.avedPacks01) && AnalyticsManager.Instance.LastLaunchCharactersName.Contains("Ash") && liveAshCount != 0
                    && (liveAshCount % 3 == 0 || liveAshCount % 10 == 0))
                {
                    StartCoroutine(ShowBanner(Placements.avedPacks01.ToString(), false, () =>
                    {
                        DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                        {
                            OnSuccessBannerPurchase(productId);
                        });
                    }));
                }
                else if (PlacementsManager.PlacementsSkinsCurrentEquippedWeapons != null &&
                     PlacementsManager.PlacementsSkinsCurrentEquippedWeapons.Count > 0 &&
                     ((AnalyticsManager.Instance.LastMatchResult == MatchResultState.None && playerWins % 3 == 0) || playerWins % 7 == 0 || playerWins % 10 == 0 ||
                     (AnalyticsManager.Instance.LastMatchResult == MatchResultState.Lose && playerLesions % 3 == 0) || playerLesions % 7 == 0 || playerLesions % 10 == 0))
                {
                    ShowBannerSkinCurrentEquippedWeapons();
                }
                else if (AnalyticsManager.Instance.LosesInRowCount == 3)
                {
                    AnalyticsManager.Instance.LosesInRowCount = 0;
                }
                
            }
        }

        /// <summary>
        /// Attempts one placement. When isWait is set, it first polls each frame for up to 10
        /// real-time seconds while the placement is still Waiting or NotAvailable. OnSuccess fires
        /// right after Advertisement.Show is called, not after a purchase.
        /// </summary>
        IEnumerator ShowBanner(string placementId, bool isWait, Action OnSuccess = null)
        {
            if (!IsCanStartShowingAd)
            {
                yield break;
            }
            if (PlacementsManager.PlacementIsBlackList(placementId))
            {
                Debug.LogWarning("IAP Promo: Placement in BlackList: " + placementId);
                yield break;
            }
            Debug.Log("IAP Promo: Start Placement: " + placementId + " " + Time.realtimeSinceStartup);
            isStartCoroutineShowBanner = true;

            // Tracked for every attempt that passes the gates, including attempts that end without
            // showing.
            AnalyticsManager.Instance.TrackStartShowPromoIAP();
            if (isWait)
            {
                float startWaitTime = Time.realtimeSinceStartup;
                while (Time.realtimeSinceStartup - startWaitTime < 10 && (Advertisement.GetPlacementState(placementId) == PlacementState.Waiting ||
                    Advertisement.GetPlacementState(placementId) == PlacementState.NotAvailable))
                {
                    yield return null;
                }
            }
            // Conditions are checked again after the wait, because an ad or popup may have
            // appeared meanwhile.
            if (Advertisement.IsReady(placementId)
                && !DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing && !IsPopupActivated
                )
            {
                Debug.Log("IAP Promo: Show Placement: " + placementId + " " + Time.realtimeSinceStartup);
                // Counts toward the session cap as soon as the ad is shown, whatever its result.
                adImpressionsCount++;
                ShowOptions showOptions = new ShowOptions { resultCallback = HandleShowResult };
                // Stays true until HandleShowResult, a purchase outcome or a scene change clears
                // it.
                DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing = true;
                Advertisement.Show(placementId, showOptions);
                if (OnSuccess != null) OnSuccess();
            }
            else
            {
                Debug.LogWarning("IAP Promo: " + placementId + " PlacementState: " + Advertisement.GetPlacementState(placementId) + " " + Time.realtimeSinceStartup);
            }
            isStartCoroutineShowBanner = false;
            yield return null;
        }

        /// <summary>
        /// Tries placements in list order, each one fully awaited, and stops at the first that
        /// shows. OnSuccess receives that placement's id. If none shows, nothing is called.
        /// </summary>
        IEnumerator ShowBanners(List<string> placements, bool isWait, Action<string> OnSuccess = null)
        {
            if (!IsCanStartShowingAd)
            {
                yield break;
            }
            bool isSuccess = false;
            foreach (var placement in placements)
            {
                yield return StartCoroutine(ShowBanner(placement, isWait, () => isSuccess = true));
                if (isSuccess)
                {
                    if (OnSuccess != null) OnSuccess(placement);
                    break;
                }
            }
        }

        public void ShowBannerSkinCurrentEquippedWeapons(bool isWait = false)
        {
            if (PlacementsManager.PlacementsSkinsCurrentEquippedWeapons != null &&
                PlacementsManager.PlacementsSkinsCurrentEquippedWeapons.Count > 0
                )
            {
                StartCoroutine(ShowBanners(PlacementsManager.PlacementsSkinsCurrentEquippedWeapons, isWait, (placementId) =>
                {
                   DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                   {
                       OnSuccessBannerPurchase(productId);
                    });
                 })
                );
            }
        }

        /// <summary>
        /// Alternates boost types: after a Dmg banner it prefers Exp, otherwise it prefers Dmg, and
        /// it falls back to the other type if the preferred boost is still active.
        /// </summary>
        void ShowRandomBoostBanner(bool isWait = false)
        {
            if (LastBoostBannerType == BoostTypes.Dmg)
            {
                if (!IsBoostUsed(BoostTypes.Exp)) ShowBoostBanner(BoostTypes.Exp, isWait);
                else if (!IsBoostUsed(BoostTypes.Dmg)) ShowBoostBanner(BoostTypes.Dmg, isWait);
            }
            else if (!IsBoostUsed(BoostTypes.Dmg)) ShowBoostBanner(BoostTypes.Dmg, isWait);
            else if (!IsBoostUsed(BoostTypes.Exp)) ShowBoostBanner(BoostTypes.Exp, isWait);
        }

        /// <summary>
        /// Does nothing while that boost is active. The type is recorded before the coroutine runs,
        /// so an attempt counts for alternation even when no ad ends up shown.
        /// </summary>
        public void ShowBoostBanner(BoostTypes boostType, bool isWait = false, Action success = null)
        {
            if (IsBoostUsed(boostType)) return;
            LastBoostBannerType = boostType;

            switch (boostType)
            {
                case BoostTypes.Dmg:
                    StartCoroutine(ShowBanner(Placements.ddBoostPacks01.ToString(), isWait, success));
                    break;
                case BoostTypes.Exp:
                    StartCoroutine(ShowBanner(Placements.dexpBoostPacks01.ToString(), isWait, success));
                    break;
            }
        }

        /// <summary>
        /// "Used" means the boost is currently active. Types other than Exp and Dmg report true, so
        /// no banner is ever offered for them.
        /// </summary>
        bool IsBoostUsed(BoostTypes boostType)
        {
            switch (boostType)
            {
                case BoostTypes.Exp:
                    return BoostExpInInventory;
                case BoostTypes.Dmg:
                    return BoostDmgInInventory;
            }
            return true;
        }

        ItemInstance boostDmgInInventory;
        /// <summary>
        /// True only if a Dmg boost item was found and its expiration lies after the server time.
        /// With no item, the zero TimeSpan makes the result false.
        /// </summary>
        bool BoostDmgInInventory
        {
            get
            {
                var differenceTime = new TimeSpan();
                // Rescans the inventory only while no item is cached. A cached item is kept, and
                // its expiry is checked against the server time on each access.
                if (boostDmgInInventory == null) GetBoostsFromInventory();
                if (boostDmgInInventory != null)
                {
                    DateTime serverDateTime = PlayFabManager.Instance.PlayFabStore.ServerDateTime;
                    differenceTime = (DateTime)boostDmgInInventory.Expiration - serverDateTime;
                }
                return differenceTime.TotalSeconds > 0;
            }
        }

        ItemInstance boostExpInInventory;
        /// <summary>
        /// Same rule as the Dmg property, applied to the Exp boost item.
        /// </summary>
        bool BoostExpInInventory
        {
            get
            {
                var differenceTime = new TimeSpan();
                if (boostExpInInventory == null) GetBoostsFromInventory();
                if (boostExpInInventory != null)
                {
                    DateTime serverDateTime = PlayFabManager.Instance.PlayFabStore.ServerDateTime;
                    differenceTime = (DateTime)boostExpInInventory.Expiration - serverDateTime;
                }
                return differenceTime.TotalSeconds > 0;
            }
        }

        /// <summary>
        /// Fills the two boost caches by matching each inventory item of class "Boost" to the
        /// "Boosts" init settings by item id. A later matching item overwrites an earlier one of
        /// the same type.
        /// </summary>
        void GetBoostsFromInventory()
        {
            if (PlayFabManager.Instance.PlayFabStore.UserInventory == null) return;
            foreach (ItemInstance item in PlayFabManager.Instance.PlayFabStore.UserInventory)
            {
                if (item.ItemClass == "Boost")
                {
                    foreach (BoostInitSettings boostInit in PlayFabManager.Instance.PlayFabStore.ItemInitSettings["Boosts"])
                    {
                        if (boostInit.ItemID == item.ItemId)
                        {
                            if (boostInit.BoostType == BoostTypes.Exp)
                            {
                                boostExpInInventory = item;
                                break;
                            }
                            else if (boostInit.BoostType == BoostTypes.Dmg)
                            {
                                boostDmgInInventory = item;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the placements manager lazily as a child of this object, so that it shares this
        /// object's lifetime across scenes.
        /// </summary>
        public PlacementsManager PlacementsManager
        {
            get
            {
                if (placementsManager == null)
                {
                    var placemnetsManagerGo = new GameObject("PlacementManager", new[] { typeof(PlacementsManager) });
                    placemnetsManagerGo.transform.parent = transform;
                    placemnetsManagerGo.transform.position = Vector3.zero;
                    placementsManager = placemnetsManagerGo.GetComponent<PlacementsManager>();
                }
                return placementsManager;
            }
        }

        [SerializeField]
        PlacementsManager placementsManager;

        /// <summary>
        /// Chooses the supply placement with the Deadite case first, then the loss case, then the
        /// default. When both flags are set, Deadite wins.
        /// </summary>
        public void ShowSupplyBanner(bool isWait = false, bool isLoose = false, bool isDeadite = false)
        {
            if (isDeadite)
            {
                StartCoroutine(ShowBanner(Placements.bannerInappSupplyDead.ToString(), isWait, () =>
                {
                    DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                    {
                        OnSuccessBannerPurchase(productId);
                    });
                }));
            }
            else if (isLoose)
            {
                StartCoroutine(ShowBanner(Placements.bannerInappSupplyLoose.ToString(), isWait, () =>
                {
                    DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                    {
                        OnSuccessBannerPurchase(productId);
                    });
                }));
            }
            else
            {
                StartCoroutine(ShowBanner(Placements.bannerInappSupply.ToString(), isWait, () =>
                {
                    DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                    {
                        OnSuccessBannerPurchase(productId);
                    });
                }));
            }
        }

        public void ShowBannerAvedPacks012(bool isWait = false)
        {
            StartCoroutine(ShowBanner(Placements.avedPacks012.ToString(), isWait, () =>
            {
                DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                {
                    OnSuccessBannerPurchase(productId);
                });
            }));
        }

        /// <summary>
        /// Maps the gun to its placement; when there is no mapping (null), no banner is attempted.
        /// </summary>
        public void ShowBannerSkinWeapon(int gunId, bool isWait = false)
        {
            string placeId = PlacementsManager.GunIdToPlacementId(gunId);
            if (placeId != null)
            {
                StartCoroutine(ShowBanner(placeId, isWait, () =>
                {
                    DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.SetOnSuccessPromoPurchaseEvent((productId) =>
                    {
                        OnSuccessBannerPurchase(productId);
                    });
                }));
            }
        }

        /// <summary>
        /// Called by Unity Ads whatever the outcome (finished, skipped or failed); it records the
        /// impression and releases the showing flag.
        /// </summary>
        private void HandleShowResult(ShowResult result)
        {
            AnalyticsManager.Instance.TrackShowPromoIAP();
            DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing = false;
        }

        /// <summary>
        /// Completes a purchase made from a promo ad: shows the reward, refreshes player info,
        /// releases the showing flag, hides the pending popup and cancels the wait.
        /// </summary>
        private void OnSuccessBannerPurchase(string productId)
        {
            ShowReward(productId);
            if (MenuHUDController != null)
            {
                MenuHUDController.View.UpdatePlayerInfo();
            }
            DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing = false;
            PopupPending popupPending = PopupManager.Instance.GetRegisteredPopup<PopupPending>();
            popupPending.gameObject.SetActive(false);
            StopWaitPurchase();
        }

        /// <summary>
        /// Expands the purchased catalog item into prize entries. Bundle contents are used first,
        /// then container contents, else the item itself. Gold and credit amounts come from the
        /// virtual currency tables.
        /// </summary>
        public void ShowReward(string productId)
        {
            CrateOptionItem prize;
            List<CrateOptionItem> prizes = new List<CrateOptionItem>();

            CatalogItem purchasruItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(productId);
            List<string> CatalogItemDescriptionList = null;
            Dictionary<string, uint> CatalogItemVirtualCurrencyContents = null;
            if (purchasruItem.Bundle != null)
            {
                CatalogItemDescriptionList = purchasruItem.Bundle.BundledItems;
                CatalogItemVirtualCurrencyContents = purchasruItem.Bundle.BundledVirtualCurrencies;
            }
            else if (purchasruItem.Container != null)
            {
                CatalogItemDescriptionList = purchasruItem.Container.ItemContents;
                CatalogItemVirtualCurrencyContents = purchasruItem.Container.VirtualCurrencyContents;
            }
            else
            {
                CatalogItemDescriptionList = new List<string>() { productId };
            }

            foreach (string itemId in CatalogItemDescriptionList)
            {
                // These item ids are skipped because currency is added from the virtual currency
                // amounts below.
                if (itemId == "item_gold" || itemId == "item_credits") continue;
                bool isExistItem = false;
                // Merges duplicates. Example: contents ["a", "a", "b"] yield a with count 2 and b
                // with count 1.
                foreach (var item in prizes)
                {
                    if (item.ItemID == itemId)
                    {
                        isExistItem = true;
                        item.ItemCount++;
                        break;
                    }
                }
                if (isExistItem) continue;

                CatalogItem catalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(itemId);

                prize = new CrateOptionItem();
                prize.ItemID = itemId;
                prize.ItemCount = 1;
                prize.ItemType = CratesSlotTypes.None;

                if (catalogItem.Tags.Contains("Weapon"))
                {
                    prize.ItemType = CratesSlotTypes.Weapon;
                }
                // A Skin tag overrides Weapon. The displayed item id becomes the owning item
                // resolved through the wallet, and the skin id is kept separately.
                if (catalogItem.Tags.Contains("Skin"))
                {
                    prize.ItemType = CratesSlotTypes.Skin;
                    prize.SkinID = itemId;
                    prize.ItemID = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetItemIdBySkinId(itemId);
                }
                prizes.Add(prize);
            }
            if (CatalogItemVirtualCurrencyContents != null)
            {
                int goldsCount = 0;
                // Only the "GD" and "CS" currency codes become prizes, each added only when its
                // amount is positive.
                if (CatalogItemVirtualCurrencyContents.ContainsKey("GD")) goldsCount = (int)CatalogItemVirtualCurrencyContents["GD"];
                int creditsCount = 0;
                if (CatalogItemVirtualCurrencyContents.ContainsKey("CS")) creditsCount = (int)CatalogItemVirtualCurrencyContents["CS"];

                if (goldsCount > 0)
                {
                    prize = new CrateOptionItem();
                    prize.ItemID = "GD";
                    prize.ItemCount = goldsCount;
                    prize.ItemType = CratesSlotTypes.Golds;
                    prizes.Add(prize);
                }
                if (creditsCount > 0)
                {
                    prize = new CrateOptionItem();
                    prize.ItemID = "CS";
                    prize.ItemCount = creditsCount;
                    prize.ItemType = CratesSlotTypes.Credits;
                    prizes.Add(prize);
                }
        }

            PopupYourRewardView popupYourRewardView = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
            popupYourRewardView.DropedItems = prizes;
            popupYourRewardView.gameObject.SetActive(true);
        }

        /// <summary>
        /// Pausing during a purchase wait, for example for a store dialog, resets the remaining
        /// countdown to 10 seconds.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause && isStartCoroutineWaitPurchase)
            {
                purchaseWaitTimer = 10;
            }
        }

        /// <summary>
        /// Guards StopWaitPurchase and the pause handler; true only while WaitPurchase runs.
        /// </summary>
        bool isStartCoroutineWaitPurchase;
        const int waitPurchaseTime = 5;
        int purchaseWaitTimer;

        /// <summary>
        /// Shows the pending popup only while an ad is showing and the popup is not yet active. It
        /// counts the timer down in one-second steps, so the default wait is about 5 seconds. The
        /// popup is hidden afterwards unless a purchase is still in progress.
        /// </summary>
        IEnumerator WaitPurchase()
        {
            isStartCoroutineWaitPurchase = true;
            purchaseWaitTimer = waitPurchaseTime;
            var popupPending = PopupManager.Instance.GetRegisteredPopup<PopupPending>();

            if (popupPending != null && DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing && !popupPending.gameObject.activeSelf)
            {
                popupPending.gameObject.SetActive(true);
                while (purchaseWaitTimer > 0)
                {
                    purchaseWaitTimer--;
                    yield return new WaitForSeconds(1);
                }
                if (!DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.IsPurchasing() && popupPending.gameObject.activeSelf)
                {
                    popupPending.gameObject.SetActive(false);
                }
            }
            // Runs on every path that finishes the coroutine, releasing the showing flag even when
            // the popup was never shown.
            DontDestroyMonoSingleton<AdsManager>.Instance.IsShowing = false;
            isStartCoroutineWaitPurchase = false;
        }

        /// <summary>
        /// Stops the coroutine by its method name and clears the flag first, so the pause handler
        /// no longer extends the timer.
        /// </summary>
        void StopWaitPurchase()
        {
            if (isStartCoroutineWaitPurchase)
            {
                isStartCoroutineWaitPurchase = false;
                StopCoroutine("WaitPurchase");
            }
        }

        /// <summary>
        /// Name of the scene left at the last change; ShowMainSceneBanner compares it with
        /// "SplashScenes".
        /// </summary>
        string previousSceneName;
        /// <summary>
        /// Temp is the "not yet loaded" marker read by LastBoostBannerType.
        /// </summary>
        BoostTypes lastBoostBannerType = BoostTypes.Temp;
    }
}
