/*
 * Shows a player's tournament result and lets them claim any awarded prizes. Leaderboard data
 * comes in through OnLeaderboardInfoUpdated, which fills the score and picks one rank badge
 * through SetTournamentLeaderboardRank. OnEnable shows either the claim or the acknowledge button
 * depending on matchDetailsResponse, which the caller must assign before the popup is enabled.
 * Claiming sends every awarded prize id to the store. On success, each prize is matched to a
 * container definition and turned into reward items plus gold for items already owned, and the
 * result is handed to the reward popup. Either result callback clears matchDetailsResponse.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.UI.Menu.Shop;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using EvmeTra.UI.Menu.Home;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentCompletedView : PopupView
    {
        [SerializeField]
        private HomeController _homeController;

        public Text playerScore;
        public GameObject ClaimButton;
        public GameObject GotItButton;

        [Header("Leaderboard Rank")]
        public GameObject leaderboardRankNone;
        public GameObject leaderboardRank1;
        public GameObject leaderboardRank2;
        public GameObject leaderboardRank3;
        public GameObject leaderboardRank4_100;
        public GameObject leaderboardRankPercent;
        public Text leaderboardRank1_100Text;
        public Text leaderboardRankPercentText;

        [SerializeField]
        private Dictionary<string, List<object>> _itemInitSettings;
        /// <summary>
        /// Fetched lazily from the store and fetched again whenever the cached dictionary is null
        /// or empty, so an empty store result is retried on the next read.
        /// </summary>
        public Dictionary<string, List<object>> ItemInitSettings
        {
            get
            {
                if(_itemInitSettings == null || _itemInitSettings.Count == 0)
                {
                    _itemInitSettings = PlayFabManager.Instance.PlayFabStore.ItemInitSettings;
                }
                return _itemInitSettings;
            }   
        }

        [SerializeField]
        private List<ContainerInitSettings> _containers;
        /// <summary>
        /// Rebuilt from scratch on every read. The "GameOnContainers" key must be present, and
        /// every entry under it must be a ContainerInitSettings, because the foreach casts each
        /// object.
        /// </summary>
        public List<ContainerInitSettings> Containers
        {
            get
            {
                _containers = new List<ContainerInitSettings>();
                if (ItemInitSettings != null)
                {
                    foreach (ContainerInitSettings cinitset in ItemInitSettings["GameOnContainers"])
                    {
                        _containers.Add(cinitset);
                    }
                }
                return _containers;
            }
        }

        [SerializeField]
        private List<ItemInstance> _userInventory;
        /// <summary>
        /// The getter always re-reads the store's list. The setter writes only to the store, and
        /// the next get copies that value back into the field.
        /// </summary>
        public List<ItemInstance> UserInventory
        {
            get
            {
                _userInventory = PlayFabManager.Instance.PlayFabStore.UserInventory;
                return _userInventory;
            }
            set
            {
                PlayFabManager.Instance.PlayFabStore.UserInventory = value;
            }
        }

        public GetMatchDetailsResponse matchDetailsResponse;


        /// <summary>
        /// Ranks 1 to 3 turn on their own badge, ranks 4 to 25 show the numbered badge, ranks above
        /// 25 show a percentage, and 0 or below shows the none badge. The percentage is score
        /// divided by score100, times 100, rounded. For example, 450 / 900 gives 50, and the
        /// defaults of 1 and 1 give 100.
        /// </summary>
        public void SetTournamentLeaderboardRank(int rank, int score = 1, int score100 = 1)
        {
            leaderboardRank1.SetActive(rank == 1);
            leaderboardRank2.SetActive(rank == 2);
            leaderboardRank3.SetActive(rank == 3);

            if (rank > 25)//Percent
            {
                leaderboardRankNone.SetActive(false);
                leaderboardRank4_100.SetActive(false);
                leaderboardRankPercent.SetActive(true);

                // score100 must not be 0 here. OnLeaderboardInfoUpdated makes both values 1 when
                // the reference score is not positive.
                int percent = Mathf.RoundToInt(((float)score / score100) * 100f);
                leaderboardRankPercentText.text = percent.ToString();
            }
            else
            if (rank > 0)//Done
            {
                leaderboardRankNone.SetActive(false);
                leaderboardRank4_100.SetActive(rank > 3);
                leaderboardRankPercent.SetActive(false);

                leaderboardRank1_100Text.text = rank.ToString();
            }
            else                //Not detected
            {
                leaderboardRankNone.SetActive(true);
                leaderboardRank4_100.SetActive(false);
                leaderboardRankPercent.SetActive(false);
            }
        }

        public void OnLeaderboardInfoUpdated(GetMatchLeaderboardResponse info)
        {
            if (info != null && info.currentPlayer != null)//we received info from server correctly.
            {
                int playerscore = info.currentPlayer.score;
                int scoreto100 = 0;

                playerScore.text = playerscore.ToString();
                // Entry 24 is the 25th place, which is the last rank shown as a number, so its
                // score becomes the 100 percent reference for players ranked below it.
                if (info.leaderboard != null && info.leaderboard.Count >= 25)
                {
                    scoreto100 = info.leaderboard[24].score;
                }

                // Without a usable 25th score, both values become 1, which avoids dividing by zero
                // and shows 100.
                if (info.currentPlayer.rank > 25 && scoreto100 <= 0)
                {
                    scoreto100 = playerscore = 1;
                }

                SetTournamentLeaderboardRank(info.currentPlayer.rank, playerscore, scoreto100);

                PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
                // Once results are shown, the pending lastTournament marker set by the finished
                // popup is cleared and persisted, so the results are not requested again.
                if (settings != null && !string.IsNullOrEmpty(settings.Tournament.lastTournament))
                {
                    settings.Tournament.lastTournament = string.Empty;
                    PlayFabManager.Instance.SetUserData("Tournament", JsonConvert.SerializeObject(settings.Tournament), true);
                }
            }
            else
            {
                // A null response or a missing current player is shown as a score of 0 with the
                // none badge.
                playerScore.text = "0";
                SetTournamentLeaderboardRank(0);
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The claim button appears only when there is at least one awarded prize; otherwise
            // only the acknowledge button shows.
            if (matchDetailsResponse != null && matchDetailsResponse.awardedPrizes != null && matchDetailsResponse.awardedPrizes.Count > 0)
            {
                ClaimButton.SetActive(true);
                GotItButton.SetActive(false);            
            }
            else
            {
                ClaimButton.SetActive(false);
                GotItButton.SetActive(true);
            }
            // Ends the results-pending state that PopupTournamentFinishedView sets before it
            // reloads the scene.
            GameOnManager.resultsInProcess = false;            
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// The popup closes right after the claim request whatever its outcome. The result
        /// callbacks read matchDetailsResponse, so it must stay set until one of them runs.
        /// </summary>
        public void OnBtnClaimClick()
        {
            if (matchDetailsResponse != null && _homeController != null && matchDetailsResponse.awardedPrizes != null)
            {
                List<string> awardedPrizeIds = new List<string>();

                foreach(AwardedPrize awardedPrize in matchDetailsResponse.awardedPrizes)
                {
                    awardedPrizeIds.Add(awardedPrize.awardedPrizeId);
                }

                PlayFabManager.Instance.PlayFabStore.ClaimPrizes(awardedPrizeIds, OnClaimPrizesSuccess, OnClaimPrizesFail);
            }
            
            Close();
        }

        /// <summary>
        /// For each prize, only the first container whose ItemId equals the prize title is used.
        /// Items the user already owns are each replaced by 1500 gold. Other items become single
        /// drops, typed as Weapon when their catalog tags say so. For example, a container of 3
        /// items with 2 already owned yields 1 item drop plus one "GD" entry of 3000.
        /// </summary>
        public void OnClaimPrizesSuccess()
        {
            Debug.Log("OnClaimPrizesSuccess");
            List<CrateOptionItem> DropedItems = new List<CrateOptionItem>();
            CrateOptionItem drop;
            bool owned = false;
            // This total is reset for each prize, so each gold entry only counts that prize's
            // owned items.
            int golds = 0;
            foreach (AwardedPrize awardedPrize in matchDetailsResponse.awardedPrizes)
            {
                golds = 0;

                foreach (ContainerInitSettings cinitset in Containers)
                {
                    if (cinitset.ItemId == awardedPrize.prizeTitle)
                    {
                        foreach (string itemId in cinitset.Items)
                        {
                            var catalogitem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(itemId);

                            foreach (ItemInstance Item in UserInventory)
                            {
                                if (Item.ItemId == itemId)
                                {
                                    golds += 1500;
                                    owned = true;
                                    break;
                                }
                            }

                            // The flag is reset here so the next item in the container starts out
                            // as not owned.
                            if(owned)                            
                            {
                                owned = false;
                            }
                            else
                            {
                                drop = new CrateOptionItem();
                                drop.ItemID = itemId;
                                drop.ItemCount = 1;
                                if (catalogitem != null && catalogitem.Tags.Contains("Weapon"))
                                {
                                    drop.ItemType = CratesSlotTypes.Weapon;
                                }
                                DropedItems.Add(drop);
                            }
                        }
                        if (golds > 0)
                        {
                            drop = new CrateOptionItem();
                            drop.ItemID = "GD";
                            drop.ItemCount = golds;
                            drop.ItemType = CratesSlotTypes.Golds;
                            DropedItems.Add(drop);
                        }
                        break;
                    }
                }
            }
            

            // The rewards are shown only if a reward popup is registered and not already active.
            // Otherwise this list is not shown.
            PopupYourRewardView PopRew = PopupManager.Instance.GetRegisteredPopup<PopupYourRewardView>();
            if (PopRew != null && !PopRew.gameObject.activeInHierarchy)
            {
                PopRew.DropedItems = DropedItems;
                PopRew.gameObject.SetActive(true);
            }

            // Clearing the response makes a repeated claim click do nothing, because
            // OnBtnClaimClick checks it for null.
            matchDetailsResponse = null;
        }

        public void OnClaimPrizesFail()
        {
            Debug.Log("OnClaimPrizesFail");
            // The second argument is the text used when the localization key has no value.
            string msg = Localization.GetValue("alert_claim_prizes_fail_title", "Claim prizes fail");
            AndroidMessage.Create(string.Empty, msg);

            matchDetailsResponse = null;
        }


        public void OnBtnGotItClick()
        {
            Close();
        }
    }
}
