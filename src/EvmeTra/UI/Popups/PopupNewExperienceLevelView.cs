/*
 * Shows a level-up popup with the level, the experience progress and cards for the rewards and
 * unlocks gained. OnEnable fills the level texts and progress bar from PlayFabManager's player
 * settings and clears old cards, so ShowCards must run after the popup is enabled. ShowCards
 * creates the cards hidden, and a coroutine reveals them one per second. Callers set vc,
 * NewExperienceLevelCounter and the two follow-up flags beforehand. Close uses them to chain to
 * the next level-up reward, the new-league popup or the tournament-unlocked popup, or else the
 * main-scene banner.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Plugins.PromoIAP;
using System.Collections;
using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter;
using EvmeTra.UI.Menu.Equipment;
using Newtonsoft.Json.Linq;
using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using System;
using EvmeTra.UI.Menu.MatchLobby;

namespace EvmeTra.UI.Popups
{
    public class PopupNewExperienceLevelView : PopupView
    {
        [SerializeField]
        private Text CurLevelText;
        [SerializeField]
        private List<Text> CurLevelTextList = new List<Text>();
        [SerializeField]
        private Text CurTotalProgressText;
        [SerializeField]
        private Text NeededTotalProgressText;
        [SerializeField]
        private Text NextLevelText;
        [SerializeField]
        private Scrollbar progressBar;

        [SerializeField]
        private RectTransform scrollContent;

        [SerializeField]
        private ScrollRect scroll;

        [SerializeField]
        private GameObject maskGradients;

        [SerializeField]
        private ItemCardUnlock itemCardUnlockPrefab;

        [SerializeField]
        private EquipmentUniverseController universeController;

        [NonSerialized]
        public bool ShowNewLeaguePopup = false;

        /// <summary>
        /// Level-ups still queued after this one; OnEnable subtracts it from the current level, and
        /// ShowCards lists unlocked items only when it is 0 or less.
        /// </summary>
        [NonSerialized]
        public int NewExperienceLevelCounter = 0;

        /// <summary>
        /// Handed on to the new-league popup, or used by Close itself to open the
        /// tournament-unlocked popup.
        /// </summary>
        [NonSerialized]
        public bool canShowPopupTournamentUnlocked = false;

        /// <summary>
        /// Currency rewards keyed by currency type; only positive gold and credit amounts become
        /// cards.
        /// </summary>
        public Dictionary<string, int> vc = new Dictionary<string, int>();

        /// <summary>
        /// Invoked by Close to present the next queued level-up.
        /// </summary>
        public Action LevelUpReward;

        public override void Close()
        {
            if (this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(false);

                // The banner appears only when no level-up or league popup follows, though the
                // tournament popup may still open below.
                if (!ShowNewLeaguePopup && NewExperienceLevelCounter == 0)
                    DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowMainSceneBanner();

                // Each close consumes one queued level-up, so a counter of 2 runs LevelUpReward on
                // two closes before the league or tournament step is reached.
                if (NewExperienceLevelCounter > 0 && LevelUpReward != null)
                {
                    NewExperienceLevelCounter--;
                    LevelUpReward();
                }
                else if (ShowNewLeaguePopup)
                {
                    ShowNewLeaguePopup = false;
                    var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNewLeagueView>();
                    if (popup != null)
                    {
                        // The league popup receives the tournament flag instead of this popup
                        // acting on it.
                        popup.canShowPopupTournamentUnlocked = canShowPopupTournamentUnlocked;
                        popup.gameObject.SetActive(true);
                    }
                }
                else if (canShowPopupTournamentUnlocked && (GameOnManager.CurrentTournamentInfo != null && GameOnManager.CurrentTournamentInfo.dateEnd > DateTime.Now))
                {
                    // The tournament popup opens only when allowed, when the current tournament
                    // has not ended, and when it has not been shown before.
                    var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentUnlockedView>();
                    if (popup != null && !popup.Shown)
                    {
                        popup.gameObject.SetActive(true);
                    }
                }
            }
        }

        private void DestroyContentChildren(Transform content)
        {
            // Unity defers Destroy to the end of the frame, so the children stay in place while
            // the loop walks them.
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }

        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value)
        {
            // The size is set while the Scrollbar is enabled; one frame later the component is
            // disabled again, leaving the bar unresponsive to input.
            scroll.enabled = true;
            scroll.size = value;
            yield return null;

            scroll.enabled = false;
        }

        private bool CheckUniverse(string universeName)
        {
            // Without a universe controller, every universe counts as unlocked. With one, the
            // first loadout whose universe name matches decides, and no match or missing settings
            // gives false.
            if (universeController != null)
            {
                PlayerSettingsData settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                if (settings != null)
                {
                    for (int i = 0; i < settings.Loadouts.Count; i++)
                    {
                        string loadoutUniverse = universeController.GetUniverseName2(i);
                        // Loadouts with an empty universe name never match.
                        if (loadoutUniverse != string.Empty && loadoutUniverse == universeName)
                        {
                            return settings.Loadouts[i].Unlocked;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        public void ShowCards()
        {
            PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

            int showedCards = 0;

            // Gold and credit cards come first in the scroll content, in the dictionary's order;
            // other currency keys and zero amounts are skipped.
            if (vc != null)
            {
                foreach (var v in vc)
                {
                    if (v.Value > 0)
                    {
                        if (v.Key == PlayerCurrencyType.Golds)
                        {
                            ItemCardUnlock newCard = Instantiate(itemCardUnlockPrefab, scrollContent, false);
                            newCard.UpdateView(ItemCardUnlock.Type.CurrencyGolds, v.Value, "GOLD");
                            // Every card starts hidden; ShowItemsAnimation reveals them in child
                            // order.
                            newCard.gameObject.SetActive(false);

                            showedCards++;
                        }
                        else if (v.Key == PlayerCurrencyType.Credits)
                        {
                            ItemCardUnlock newCard = Instantiate(itemCardUnlockPrefab, scrollContent, false);
                            newCard.UpdateView(ItemCardUnlock.Type.CurrencyCredits, v.Value, "CREDITS");
                            newCard.gameObject.SetActive(false);

                            showedCards++;
                        }
                    }
                }
            }

            const string characterTid = "Character";
            List<CustomizationCharacter> characters = null;

            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings(characterTid, out characters))
            {
                Debug.LogWarning("PopupNewExperienceLevelView.ShowCards() can't load characters");
            }
            else if (NewExperienceLevelCounter <= 0)
            {
                // Unlocked items are listed only on the last level-up of a chain. Each
                // just-unlocked entry in Items is matched to a character by ItemId here, and to a
                // body part by Uid below.
                foreach (var keyPair in ps.Items)
                {
                    if (keyPair.Value.JustUnlocked)
                    {
                        CustomizationCharacter character = characters.Find(itm => itm.ItemId == keyPair.Key);
                        if (character != null && CheckUniverse(character.UniverseName))
                        {
                            ItemCardUnlock newCard = Instantiate(itemCardUnlockPrefab, scrollContent, false);
                            newCard.UpdateView(ItemCardUnlock.Type.Customization, 0, character.DisplayName, character.PreviewIcon, false, character.Rarity, character.UniverseName);
                            newCard.gameObject.SetActive(false);

                            showedCards++;
                        }
                    }
                }
            }

            const string weaponTid = "Weapon";
            List<GunInitSettings> gunDatas = new List<GunInitSettings>();

            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings(weaponTid, out gunDatas))
            {
                Debug.LogWarning("PopupNewExperienceLevelView.ShowCards() can't load gunData");
            }
            else if (NewExperienceLevelCounter <= 0)
            {
                // Weapons come from ps.Weapons and are matched to their settings by GunID.
                for (int i = 0; i < ps.Weapons.Count; i++)
                {
                    WeaponState st = ps.Weapons[i];
                    if (st.JustUnlocked)
                    {
                        GunInitSettings g = gunDatas.Find(a => a.GunID == st.GunID);
                        if (g != null && CheckUniverse(g.UniverseName))
                        {
                            ItemCardUnlock newCard = Instantiate(itemCardUnlockPrefab, scrollContent, false);
                            newCard.UpdateView(ItemCardUnlock.Type.Weapon, 0, g.GunName, g.PreviewIcon, true, g.Rarity, g.UniverseName);
                            newCard.gameObject.SetActive(false);

                            showedCards++;
                        }
                    }
                }
            }

            const string bodyArmorTid = "BodyPartItem";
            List<BodyPartItem> bodyPartItems = null;

            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings(bodyArmorTid, out bodyPartItems))
            {
                Debug.LogWarning("PopupNewExperienceLevelView.ShowCards() can't load bodyPartItems");
            }
            else if (NewExperienceLevelCounter <= 0)
            {
                foreach (var keyPair in ps.Items)
                {
                    if (keyPair.Value.JustUnlocked)
                    {
                        BodyPartItem bodyPart = bodyPartItems.Find(itm => itm.Uid == keyPair.Key);
                        if (bodyPart != null && CheckUniverse(bodyPart.UniverseName))
                        {
                            // Body parts use the customization card type unless their item type is
                            // BodyArmor or LegsArmor.
                            ItemCardUnlock.Type type = ItemCardUnlock.Type.Customization;
                            if (keyPair.Value.Type == "BodyArmor")
                                type = ItemCardUnlock.Type.BodyArmor;
                            else if (keyPair.Value.Type == "LegsArmor")
                                type = ItemCardUnlock.Type.LegsArmor;

                            ItemCardUnlock newCard = Instantiate(itemCardUnlockPrefab, scrollContent, false);
                            newCard.UpdateView(type, 0, bodyPart.Name, bodyPart.PreviewIcon, false, bodyPart.Rarity, bodyPart.UniverseName);
                            newCard.gameObject.SetActive(false);

                            showedCards++;
                        }
                    }
                }
            }

            // Gradient masks appear only with more than four cards, e.g. five cards show them and
            // four do not.
            maskGradients.SetActive(showedCards > 4);

            if (showedCards > 0)
            {
                // Scrolling stays disabled until ShowItemsAnimation has revealed every card.
                scroll.enabled = false;
                StartCoroutine(ShowItemsAnimation(0));
            }

            // The scroll view is shown only when there are cards; the coroutine keeps
            // running because it belongs to this popup.
            scroll.gameObject.SetActive(showedCards > 0);
        }

        private IEnumerator ShowItemsAnimation(int current)
        {
            // Each card waits one second; with three cards, they appear at about 1, 2 and 3
            // seconds, and scrolling returns after a further second.
            yield return new WaitForSeconds(1f);

            if (current < scrollContent.childCount)
            {
                scrollContent.GetChild(current).gameObject.SetActive(true);
                // Waiting one frame lets the layout include the new card before the view jumps to
                // its right end with horizontalNormalizedPosition 1.
                yield return null;

                scroll.horizontalNormalizedPosition = 1f;

                // Yielding the nested coroutine keeps reveals sequential, one card per call.
                yield return ShowItemsAnimation(current + 1);
            }
            else
            {
                scroll.enabled = true;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (ps != null)
            {
                int CurLevel = ps.Progress.CurrentLevel;

                // Queued level-ups are shown from the oldest: at level 7 with 2 queued, this popup
                // shows 5 going to 6.
                if (NewExperienceLevelCounter > 0)
                    CurLevel -= NewExperienceLevelCounter;

                long xp = ps.Progress.Experience;
                // The next level is capped at 100.
                int NextLevel = Mathf.Min(CurLevel + 1, 100);

                // D2 pads to two digits, e.g. 5 shows as 05.
                CurLevelText.text = CurLevel.ToString("D2");

                foreach (var text in CurLevelTextList)
                {
                    text.text = CurLevel.ToString();
                }

                NextLevelText.text = NextLevel.ToString("D2");

                List<long> xpLevels = new List<long>();

                // Progress is xp placed between the thresholds returned for the two levels: with
                // 1000 and 1500 and 1200 xp, the bar is at 0.4. Values outside the range are
                // clamped, and a failed lookup leaves the bar and the needed text unchanged.
                if (DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetScoresToLevelUp(new int[] { CurLevel, NextLevel }, ref xpLevels))
                {
                    NeededTotalProgressText.text = xpLevels[1].ToString();
                    float progressValue = Mathf.Clamp01((float)(xp - xpLevels[0]) / (xpLevels[1] - xpLevels[0]));
                    StartCoroutine(UpdateProgressScrollValue(progressBar, progressValue));
                }

                CurTotalProgressText.text = xp.ToString();

                // Cards from an earlier showing are cleared here and again on disable, so
                // ShowCards must create its cards after enabling.
                DestroyContentChildren(scrollContent);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Clearing on disable keeps the next showing from inheriting old cards.
            DestroyContentChildren(scrollContent);
        }
    }

}
