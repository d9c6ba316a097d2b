/*
 * Shows the tournament part of the match results: this match's tournament score, the player's
 * leaderboard standing, and a chain of reward items. UpdateView stores the results, queues gold
 * and then credit awards, and asks PlayFabManager to send user data with Reward as the callback.
 * Reward creates the reward items on first use, gives the next queued award to the first item that
 * can still reward, and calls itself again when that item reports completion. This hands out
 * awards one at a time until the queue or the rewardable items run out. While enabled, the
 * controller follows leaderboard updates from the stored results, and it unsubscribes when
 * disabled.
 */
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Amazon.GameOn;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsTournamentController : UIController<MatchResultsTournamentView>
    {
        /// <summary>
        /// Number of reward item instances Reward creates. UpdateView logs a warning when the
        /// queued award types don't match this count.
        /// </summary>
        [SerializeField]
        private int maxItems = 2;

        [SerializeField]
        private TournamentRewardItemController torunamentRewardItemPrefab;

        [SerializeField]
        private Transform torunamentRewardContent;

        private List<TournamentRewardItemController> items = new List<TournamentRewardItemController>();

        /// <summary>
        /// Award types still to hand out, consumed in order by Reward and refilled by each
        /// UpdateView.
        /// </summary>
        private Queue<AwardBox.AwardType> itemTypes = new Queue<AwardBox.AwardType>();

        /// <summary>
        /// Results from the last UpdateView. This is null until then, and _OnEnable checks for that
        /// case.
        /// </summary>
        private MatchResultsInfo mri;

        public void UpdateView(MatchResultsInfo matchResults)
        {
            mri = matchResults;
            // Clearing first stops a repeated UpdateView from leaving types from an earlier call
            // in the queue.
            itemTypes.Clear();
            itemTypes.Enqueue(AwardBox.AwardType.Golds);
            itemTypes.Enqueue(AwardBox.AwardType.Credits);
            if (itemTypes.Count != maxItems)
            {
                Debug.LogWarning("itemTypes.Count != maxItems");
            }
            // Reward runs only as the callback of this send, so the reward chain starts after
            // PlayFabManager reports back.
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SendUserData(Reward);
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            // Without stored results, the current-match text keeps its old value and no event is
            // subscribed.
            if (mri != null)
            {
                View.curMatchScoreText.text = mri.TournamentScore.ToString();
                mri.OnLeaderboardInfoUpdated += OnLeaderboardInfoUpdated;
            }
            // Applies the current leaderboard info at once instead of waiting for the next event.
            // With no results it passes null, which selects the empty display.
            OnLeaderboardInfoUpdated(mri?.LeaderboardInfo);
        }

        private void Reward()
        {
            // Without a prefab there is nothing to show, so no award is dequeued and the chain
            // never starts.
            if (torunamentRewardItemPrefab == null)
            {
                return;
            }
            // Items are created once, hidden, and reused by every later Reward call in the chain.
            if (items.Count == 0)
            {
                for (int i = 0; i < maxItems; i++)
                {
                    TournamentRewardItemController tournamentRewardItemController = Instantiate(torunamentRewardItemPrefab, torunamentRewardContent, false);
                    tournamentRewardItemController.gameObject.SetActive(false);
                    items.Add(tournamentRewardItemController);
                }
            }
            // Only items whose CanReward is true are candidates. An item that has already rewarded
            // presumably drops out, which moves the chain on to the next item.
            List<TournamentRewardItemController> list = items.FindAll((TournamentRewardItemController x) => x.CanReward);
            // The chain ends when no item can reward or no award type remains.
            if (list.Count > 0 && itemTypes.Count > 0)
            {
                TournamentRewardItemController rewardItem = list[0];
                rewardItem.gameObject.SetActive(true);
                // Completion of this item triggers the next Reward, which takes the next
                // rewardable item and the next queued type.
                rewardItem.OnRewardCompleted = delegate
                {
                    Reward();
                };
                AwardBox.AwardType awardBoxType = itemTypes.Dequeue();
                int amount = 0;
                switch (awardBoxType)
                {
                    case AwardBox.AwardType.Golds:
                        // Gold is a tenth of the tournament score, rounded up. For example, a
                        // score of 37 gives ceil(3.7) = 4.
                        amount = Mathf.CeilToInt((float)mri.TournamentScore * 0.1f);
                        break;
                    case AwardBox.AwardType.Credits:
                        // Credits are five times the gold rate. For example, a score of 37 gives
                        // ceil(18.5) = 19.
                        amount = Mathf.CeilToInt((float)mri.TournamentScore * 0.1f * 5f);
                        break;
                }
                // The first argument is true when this is the only rewardable item left, that is,
                // the last in the chain.
                rewardItem.Reward(list.Count == 1, awardBoxType, amount);
            }
        }

        private void OnLeaderboardInfoUpdated(GetMatchLeaderboardResponse info)
        {
            if (info != null && info.currentPlayer != null)
            {
                int playerScore = info.currentPlayer.score;
                int score100 = 0;
                View.tournamentScoreText.text = playerScore.ToString();
                // The score at index 24 (the 25th entry) is the reference that the view uses for
                // the percentage shown to players ranked below 25.
                if (info.leaderboard != null && info.leaderboard.Count >= 25)
                {
                    score100 = info.leaderboard[24].score;
                }
                // Ranked beyond 25 with no positive reference score, both values become 1. The
                // view then shows 100 percent and never divides by zero.
                if (info.currentPlayer.rank > 25 && score100 <= 0)
                {
                    score100 = playerScore = 1;
                }
                View.SetTournamentLeaderboardRank(info.currentPlayer.rank, playerScore, score100);
            }
            else
            {
                // With no usable info the score reads 0, and rank 0 selects the no-rank display.
                View.tournamentScoreText.text = "0";
                View.SetTournamentLeaderboardRank(0);
            }
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            if (mri != null)
            {
                // Matches the subscription in _OnEnable, so a disabled controller stops reacting
                // to leaderboard updates.
                mri.OnLeaderboardInfoUpdated -= OnLeaderboardInfoUpdated;
            }
        }

        public void OnFadeOut()
        {
            base.gameObject.SetActive(false);
        }
    }
}
