/*
 * Drives the tournament leaderboard screen. On enable it hides the home view, subscribes to
 * GameOnManager's leaderboard update event, renders the cached leaderboard info and requests a
 * fresh list; on disable it undoes those steps. OnLeaderboardInfoUpdated fills the view's fixed
 * row items in order and hides unused rows. It also fills the separate "me" row and passes every
 * row the score in the last row slot as the percentile reference. Clicks raised by the view lead
 * to closing the screen, starting a battle or opening the tournament rewards popup.
 */
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using CytaVan.Core.Amazon.GameOn;
using EvmeTra.UI.Popups;
using PlayFab.ClientModels;
using EvmeTra.UI.Menu.Home;

namespace EvmeTra.UI.LeaderboardsTournament
{
    public class LeaderboardsTournamentController : UIController<LeaderboardsTournamentView>
    {
        [SerializeField]
        GameObject content;

        GameOnManager gameOnManager;
        MainSceneConnection photonConnection;

        List<LeaderboardItem> testItems;

        protected override void OnCreate()
        {
            base.OnCreate();

            gameOnManager = transform.root.GetComponent<GameOnManager>();
            photonConnection = gameOnManager.GetComponent<MainSceneConnection>();

            // Builds 100 sample entries with ranks 1 to 100 and score 200 minus the rank, so rank
            // 1 has 199 and rank 100 has 100.
            testItems = new List<LeaderboardItem>();
            for (int i = 1; i <= 100; i++)
            {
                testItems.Add(new LeaderboardItem()
                {
                    playerName = "Cheburek" + i.ToString("000"),
                    rank = i,
                    score = 200 - i
                });
            }
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            // A vertical normalized position of 1 is the top, so the list always opens scrolled to
            // the first entry.
            View.ScrollRect.verticalNormalizedPosition = 1f;
            View.HomeController.View.gameObject.SetActive(false);
            if (gameOnManager != null)
            {
                // Subscribed here and removed in _OnDisable, so enabling the screen repeatedly
                // does not stack handlers.
                gameOnManager.OnLeaderboardInfoUpdated += OnLeaderboardInfoUpdated;
            }
            // Rendering the cached info at once fills the screen before the new request answers. A
            // null argument still fills the "me" row with a zero placeholder.
            OnLeaderboardInfoUpdated(gameOnManager != null ? gameOnManager.leaderboardInfo : null);
            // Issued after the subscription above, so an update event raised for this request
            // reaches OnLeaderboardInfoUpdated.
            gameOnManager.GetLeaderboard(null, 0, 25);

            View.BackgroundCanvas.OnBtnCommonShowClickEvent();
            // The same three view events are removed in _OnDisable, keeping the subscriptions
            // paired.
            View.OnBtnBackClickEvent += OnBackBtnClick;
            View.OnBattleNowBtnClickEvent += OnBattleNowClick;
            View.OnTournamentRewardsBtnClickEvent += OnTournamentRewardsBtnClick;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.HomeController.View.gameObject.SetActive(true);
            if (gameOnManager != null)
            {
                gameOnManager.OnLeaderboardInfoUpdated -= OnLeaderboardInfoUpdated;
            }
            View.BackgroundCanvas.OnHomeShowClick();
            View.OnBtnBackClickEvent -= OnBackBtnClick;
            View.OnBattleNowBtnClickEvent -= OnBattleNowClick;
            View.OnTournamentRewardsBtnClickEvent -= OnTournamentRewardsBtnClick;
        }

        private void OnLeaderboardInfoUpdated(GetMatchLeaderboardResponse info)
        {
            int rating100 = 0;
            // The reference score is taken from the entry at the last row slot, and only when the
            // response has at least as many entries as there are rows. Example: with 25 rows and
            // 30 entries it is the score of entry index 24; with 10 entries it stays 0 and rows
            // above rank 25 show 100.
            if (info != null && info.leaderboard != null && info.leaderboard.Count >= View.LeaderboardItems.Count)
            {
                rating100 = info.leaderboard[View.LeaderboardItems.Count - 1].score;
            }

            // Without a current player a placeholder with rank 0 and score 0 is used, so the "me"
            // row shows the None badge and a score of 0.
            if (info == null || info.currentPlayer == null)
            {
                LeaderboardItem currentPlayer = new LeaderboardItem()
                {
                    score = 0,
                    rank = 0,
                    playerName = gameOnManager.NickName,
                    isCurrentPlayer = true
                };
                View.LeaderboardItemMe.SetData(currentPlayer, rating100);
            }
            else
            {
                View.LeaderboardItemMe.SetData(info.currentPlayer, rating100);
            }
            if (info != null && info.leaderboard != null)
            {
                // Bounded by both counts, so entries beyond the number of row slots are not shown.
                for (int i = 0; i < info.leaderboard.Count && i < View.LeaderboardItems.Count; i++)
                {
                    LeaderboardItem item = info.leaderboard[i];
                    LeaderboardTournamentItem itemView = View.LeaderboardItems[i];
                    if (!itemView.gameObject.activeSelf)
                    {
                        itemView.gameObject.SetActive(true);
                    }
                    itemView.SetData(item, rating100);
                }

                // Hides rows past the last entry; when there are at least as many entries as rows
                // the loop does not run.
                for (int i = info.leaderboard.Count; i < View.LeaderboardItems.Count; i++)
                {
                    if (View.LeaderboardItems[i].gameObject.activeSelf)
                    {
                        View.LeaderboardItems[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        private void OnBackBtnClick()
        {
            View.gameObject.SetActive(false);
        }

        private void OnBattleNowClick()
        {
            photonConnection.BattleNow();
        }

        private void OnTournamentRewardsBtnClick()
        {
            // The popup opens only if it is registered and not already active in the hierarchy, so
            // repeated clicks do not re-enable it.
            PopupTournamentRewardsView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentRewardsView>();
            if (popup != null && !popup.gameObject.activeInHierarchy)
            {
                popup.gameObject.SetActive(true);
            }
        }
    }
}
