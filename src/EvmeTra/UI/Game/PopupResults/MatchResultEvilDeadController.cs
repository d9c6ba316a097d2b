/*
 * Shows the rewards for a match in this mode one at a time after the user data has been sent.
 * UpdateView refills a fixed queue of Golds, Credits, Grenade and MedKit and passes Reward as the
 * SendUserData callback. Each Reward call hands the next queued type, with a value derived from
 * MatchResultsInfo, to the first item whose CanReward is set. Completion of that item calls Reward
 * again, so the items run in a chain until the queue or the rewardable items run out.
 */
using CytaVan.Common.UI;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using System.Collections.Generic;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Game.PopupResults {
    public class MatchResultEvilDeadController : UIController<MatchResultEvilDeadView> {
        [SerializeField]
        TournamentRewardItemController torunamentRewardItemPrefab;
        [SerializeField]
        Transform torunamentRewardContent;

        [SerializeField]
        int maxItems = 4;
        private List<TournamentRewardItemController> items = new List<TournamentRewardItemController>();

        /// <summary>
        /// The dequeue order sets the display order: Golds, Credits, Grenade, then MedKit.
        /// </summary>
        private Queue<AwardBox.AwardType> itemTypes = new Queue<AwardBox.AwardType>();

        private MatchResultsInfo mri;

        public void UpdateView(MatchResultsInfo matchResults) {
            this.mri = matchResults;
            this.itemTypes.Clear();
            this.itemTypes.Enqueue(AwardBox.AwardType.Golds);
            this.itemTypes.Enqueue(AwardBox.AwardType.Credits);
            this.itemTypes.Enqueue(AwardBox.AwardType.Grenade);
            this.itemTypes.Enqueue(AwardBox.AwardType.MedKit);
            // Compares against the items already created. On the first call none exist yet, so the
            // warning is logged then.
            if (this.itemTypes.Count != items.Count) {
                Debug.LogWarning("itemTypes.Count != maxItems");
            }
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SendUserData(Reward);
        }

        private void Reward() {

            if (this.torunamentRewardItemPrefab == null) {
                return;
            }
            // Items are created only once and hidden. Later calls reuse them.
            if (this.items.Count == 0) {
                for (var i = 0; i < this.maxItems && i < this.itemTypes.Count; i++) {
                    var itm = GameObject.Instantiate(this.torunamentRewardItemPrefab, this.torunamentRewardContent, false);
                    itm.gameObject.SetActive(false);
                    this.items.Add(itm);
                }
            }

            var notRewardItems = items.FindAll(x => x.CanReward);
            if (notRewardItems.Count > 0 && this.itemTypes.Count > 0) {
                var torunamentRewardItem = notRewardItems[0];
                torunamentRewardItem.gameObject.SetActive(true);
                // Chains the next reward: when this item finishes, Reward picks the next
                // rewardable item and queued type.
                torunamentRewardItem.OnRewardCompleted = delegate () {
                    this.Reward();
                };
                var item = this.itemTypes.Dequeue();
                int value = 0;
                switch (item) {
                    case AwardBox.AwardType.Golds:
                        // Golds are 5% of EXP rounded down, so EXP 1000 gives 50. Credits below
                        // are five times that, 250.
                        value = Mathf.FloorToInt(this.mri.EXP * 0.05f);
                        break;
                    case AwardBox.AwardType.Grenade:
                        // The integer division already rounds down, so 7 killed waves give 3
                        // grenades and 3 medkits.
                        value = Mathf.FloorToInt(this.mri.KilledWavesDeadites / 2);
                        break;
                    case AwardBox.AwardType.MedKit:
                        value = Mathf.FloorToInt(this.mri.KilledWavesDeadites / 2);
                        break;
                    case AwardBox.AwardType.Credits:
                        value = Mathf.FloorToInt(this.mri.EXP * 0.05f * 5);
                        break;
                }


                // The first argument is true when this is the last rewardable item.
                torunamentRewardItem.Reward(notRewardItems.Count == 1, item, value);
            }
        }
        public void OnFadeOut() {
            this.gameObject.SetActive(false);
        }
    }
}
