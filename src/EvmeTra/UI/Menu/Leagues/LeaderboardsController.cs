/*
 * Builds the league leaderboard list from PlayFab "Rating" leaderboard loads. On enable it
 * subscribes to the game service's list-loaded event and requests the top list. If the player is
 * not in that list, it requests a window around the player and adds those rows below, framed by
 * two extra prefab instances. Once the player's row exists, CheckPlayers runs every two seconds
 * and lets at most one waiting row start its data request per tick. On disable the rows are
 * destroyed, the repeating call is cancelled and the event subscription is removed.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Menu.Leagues
{
    public class LeaderboardsController : UIController<LeaderboardsView>
    {
        [SerializeField]
        private LeaderboardItem leaderboardItemPrefab;
        [SerializeField]
        private Transform content;

        /// <summary>
        /// Used with Invoke, IsInvoking and CancelInvoke, so it must match the CheckPlayers method
        /// name exactly.
        /// </summary>
        private string invokeMethodName = "CheckPlayers";
        /// <summary>
        /// Snapshot of the row components under content, refreshed after each load; empty until the
        /// first load.
        /// </summary>
        private LeaderboardItem[] leaderboardItems = new LeaderboardItem[0];

        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnBattleClickEvent += OnBattleBtn;

            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabGameService.OnLeaderboardListLoaded += OnLeaderboardListLoaded;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabGameService.GetLeaderboard("Rating", 0, 25, true);

            View.UpdateView();
            View.BackgroundCanvas.OnBtnCommonShowClickEvent();
        }

        /// <summary>
        /// At most one row starts a request per call, because count blocks further rows after
        /// RequestData first returns true. A row whose RequestData returns false does not count, so
        /// the next waiting row is tried in the same call.
        /// </summary>
        private void CheckPlayers()
        {
            int count = 0;
            for (int i = 0; i < leaderboardItems.Length; i++)
            {
                LeaderboardItem item = leaderboardItems[i];
                if (item.CurrentStatus == LeaderboardItem.Status.Waiting && count < 1)
                {
                    if (item.RequestData()) count++;
                }
            }
        }

        private void OnLeaderboardListLoaded(string statName, List<PlayerLeaderboardEntry> list, bool aroundPlayer, bool isFriends)
        {
            // An empty list adds no rows and starts neither the around-player request nor the
            // checks.
            if (list.Count == 0) return;

            // Row count before this load, used to skip around-player entries that are already
            // shown. Example: after a top list of positions 0 to 24 this is 25, so an entry at
            // Position 23 is skipped and one at 27 is added.
            int childCount = content.childCount;
            if (aroundPlayer)
            {
                // This extra instance gets no SetData call; a second one is added after the
                // around-player rows.
                Instantiate(leaderboardItemPrefab, content, false);
            }

            // Stays true only when no entry in this list is the current player.
            bool actived = true;
            for (int i = 0; i < list.Count; i++)
            {
                PlayerLeaderboardEntry entry = list[i];
                if (aroundPlayer && entry.Position < childCount) continue;

                LeaderboardItem item = Instantiate(leaderboardItemPrefab, content, false);
                item.SetData(entry.Position, entry.PlayFabId, entry.DisplayName, entry.StatValue);

                // The list row is kept for the view's scroll check, and its data is copied into
                // the fixed "me" row.
                if (item.IsMe)
                {
                    actived = false;
                    View.leaderboardOtherItemMe = item;
                    View.leaderboardItemMe.SetData(entry.Position, entry.PlayFabId, entry.DisplayName, entry.StatValue);
                }
            }

            if (aroundPlayer)
            {
                Instantiate(leaderboardItemPrefab, content, false);
            }

            leaderboardItems = content.GetComponentsInChildren<LeaderboardItem>();

            // A top list without the player requests the around-player list, and the checks wait
            // for that second load. A top list containing the player, or any around-player list,
            // starts the checks.
            bool doCheck = false;
            if (!aroundPlayer)
            {
                if (actived)
                {
                    string playFabId = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo.PlayFabId;
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabGameService.GetLeaderboardAroundPlayer("Rating", playFabId, 5, true);
                }
                else
                {
                    doCheck = true;
                }

            }
            else
            {
                doCheck = true;
            }

            if (doCheck)
            {
                // Cancelling first keeps repeated loads from stacking repeating calls. The new one
                // runs at once and then every 2 seconds.
                if (IsInvoking(invokeMethodName)) CancelInvoke(invokeMethodName);
                InvokeRepeating(invokeMethodName, 0f, 2f);
            }
        }

        private void DestroyContentChildren(Transform content)
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnBattleClickEvent -= OnBattleBtn;

            View.BackgroundCanvas.OnHomeShowClick();

            // Rows are rebuilt from scratch on every enable, so all of them are removed here.
            DestroyContentChildren(content);
            if (IsInvoking(invokeMethodName)) CancelInvoke(invokeMethodName);
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabGameService.OnLeaderboardListLoaded -= OnLeaderboardListLoaded;
        }

        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            View.LeaguesController.gameObject.SetActive(true);
        }

        private void OnBattleBtn()
        {
            MainSceneConnection photonConnection = transform.root.GetComponent<MainSceneConnection>();
            photonConnection.BattleNow();
        }
    }
}
