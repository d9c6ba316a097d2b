/*
 * Fills the end-of-match scoreboard popup from the room menu's player lists and returns the local
 * player's outcome. UpdateView finds the bl_RoomMenu and reads the game mode. For FFA, TDM or ED
 * it then works out status, place badges, team scores and record badges, and sets the room menu's
 * RewardsLogicId. The row views are cloned from template items on the first call and reused
 * afterwards. Each refresh first blanks every row, then writes each list's players into the rows
 * of their team in list order. UpdateView runs on enable and, when MatchResults is set, again
 * whenever the room menu reports a best-score leaderboard.
 */
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Facebook;
using EvmeTra.UI.ReplayKit;
using UnityEngine;

namespace EvmeTra.UI.Game.PopupResults
{
    public class PopupResultsController : UIController<PopupResultsView>
    {
        /// <summary>
        /// Outcome that UpdateView returns. It depends on the mode and on MatchResults, as set in
        /// the branches below.
        /// </summary>
        public enum PlayerStatus
        {
            Boss,
            Loser,
            Man
        }

        [SerializeField]
        private bool MatchResults;

        /// <summary>
        /// Found lazily with FindObjectOfType. While it is null, the mode and lists stay unchanged
        /// and the rows are refreshed from the previous data.
        /// </summary>
        private bl_RoomMenu _roomMenu;

        /// <summary>
        /// Rows created by SetPlayersList. In TDM the first half are the blue team-1 rows and the
        /// second half the red team-2 rows, which UpdateItems depends on.
        /// </summary>
        private List<PopupResultsItemView> _itemsPopup = new List<PopupResultsItemView>();

        /// <summary>
        /// Player list for FFA and ED. Index 0 is treated as the leader for bestScore and first
        /// place.
        /// </summary>
        private List<PhotonPlayer> _sortedPlayerlist = new List<PhotonPlayer>();

        /// <summary>
        /// Team 1 list for TDM, shown in the blue rows.
        /// </summary>
        private List<PhotonPlayer> _sortedPlayerlist1 = new List<PhotonPlayer>();

        /// <summary>
        /// Team 2 list for TDM, shown in the red rows.
        /// </summary>
        private List<PhotonPlayer> _sortedPlayerlist2 = new List<PhotonPlayer>();

        /// <summary>
        /// Vertical distance, in local units, between consecutive cloned rows.
        /// </summary>
        private int posYdY = 120;

        private GameMode mode = GameMode.FFA;

        /// <summary>
        /// Total rows for FFA. TDM uses half per team and ED uses half in total.
        /// </summary>
        private int maxPlayers = 8;

        /// <summary>
        /// Keeps its last value between calls, because TDM and ED leave it unchanged when
        /// MatchResults is clear.
        /// </summary>
        private PlayerStatus playerStatus = PlayerStatus.Man;

        private int bestScore;

        /// <summary>
        /// Stops an automatic replay recording and opens its preview before hiding. A recording
        /// started without auto-record keeps running.
        /// </summary>
        public void OnFadeOut()
        {
            if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsAutoRecord && DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording)
            {
                DontDestroyMonoSingleton<ReplayKitManager>.Instance.StopRecording();
                DontDestroyMonoSingleton<ReplayKitManager>.Instance.Preview();
            }
            base.gameObject.SetActive(false);
        }

        public PlayerStatus UpdateView()
        {
            if (_roomMenu == null)
            {
                _roomMenu = Object.FindObjectOfType<bl_RoomMenu>();
            }
            if (_roomMenu != null)
            {
                mode = _roomMenu.GetGameMode;
                View.SwitchView(mode);
                // Starts at 3 on every call and becomes 1 below only for an FFA first place or a
                // TDM team 1 lead with match results.
                _roomMenu.MatchResults.RewardsLogicId = 3;
                if (mode == GameMode.FFA)
                {
                    // In FFA the status is always Boss. Only the place badges and RewardsLogicId
                    // depend on where the local player finished.
                    playerStatus = PlayerStatus.Boss;
                    _sortedPlayerlist = _roomMenu.Playerlist;
                    if (_sortedPlayerlist.Count > 0)
                    {
                        bestScore = PlayerProperties.GetPlayerScore(_sortedPlayerlist[0], false);
                    }
                    int place = 0;
                    object value;
                    // Place is only computed for match results, when the local player has a Score
                    // property and the list is not empty. Otherwise it stays 0 and every place
                    // badge hides.
                    if (MatchResults && PhotonNetwork.player.CustomProperties.TryGetValue("Score", out value) && _sortedPlayerlist.Count > 0)
                    {
                        // First place needs the leader's nickname to match the local player and
                        // either a positive leader score or a single-player list. So several
                        // players tied at 0 produce no first place.
                        if (_sortedPlayerlist[0].NickName == PhotonNetwork.player.NickName && (bestScore > 0 || _sortedPlayerlist.Count == 1))
                        {
                            playerStatus = PlayerStatus.Boss;
                            _roomMenu.MatchResults.RewardsLogicId = 1;
                            place = 1;
                        }
                        if (_sortedPlayerlist.Count > 1 && _sortedPlayerlist[1].NickName == PhotonNetwork.player.NickName)
                        {
                            place = 2;
                        }
                        if (_sortedPlayerlist.Count > 2 && _sortedPlayerlist[2].NickName == PhotonNetwork.player.NickName)
                        {
                            place = 3;
                        }
                    }
                    if (View.firstPlace_DM != null)
                    {
                        View.firstPlace_DM.SetActive(place == 1);
                    }
                    if (View.secondPlace_DM != null)
                    {
                        View.secondPlace_DM.SetActive(place == 2);
                    }
                    if (View.thirdPlace_DM != null)
                    {
                        View.thirdPlace_DM.SetActive(place == 3);
                    }
                }
                else if (mode == GameMode.TDM)
                {
                    _sortedPlayerlist1 = _roomMenu.Playerlist1;
                    _sortedPlayerlist2 = _roomMenu.Playerlist2;
                    if (_sortedPlayerlist1.Count > 0)
                    {
                        bestScore = PlayerProperties.GetPlayerScore(_sortedPlayerlist1[0], false);
                    }
                    if (_sortedPlayerlist2.Count > 0)
                    {
                        // bestScore becomes the higher of the two team leaders' scores. An empty
                        // team list leaves out that team.
                        bestScore = Mathf.Max(PlayerProperties.GetPlayerScore(_sortedPlayerlist2[0], false), bestScore);
                    }
                    if (View.blueScoreText != null)
                    {
                        View.blueScoreText.text = _roomMenu.Team_1_Score.ToString();
                    }
                    if (View.redScoreText != null)
                    {
                        View.redScoreText.text = _roomMenu.Team_2_Score.ToString();
                    }
                    if (MatchResults)
                    {
                        // Examples: 5–5 gives Man, 0–0 gives Loser because team 1 is not ahead,
                        // 6–4 gives Boss with RewardsLogicId 1, and 4–6 gives Loser.
                        if (_roomMenu.Team_1_Score == _roomMenu.Team_2_Score && _roomMenu.Team_1_Score > 0)
                        {
                            playerStatus = PlayerStatus.Man;
                        }
                        else if (_roomMenu.Team_1_Score > _roomMenu.Team_2_Score)
                        {
                            playerStatus = PlayerStatus.Boss;
                            _roomMenu.MatchResults.RewardsLogicId = 1;
                        }
                        else
                        {
                            playerStatus = PlayerStatus.Loser;
                        }
                    }
                }
                else if (mode == GameMode.ED)
                {
                    _sortedPlayerlist = _roomMenu.Playerlist;
                    if (_sortedPlayerlist.Count > 0)
                    {
                        bestScore = PlayerProperties.GetPlayerScore(_sortedPlayerlist[0], false);
                    }
                    if (View.playersScoreText != null)
                    {
                        View.playersScoreText.text = _roomMenu.Team_1_Score.ToString();
                    }
                    if (View.deaditesScoreText != null)
                    {
                        View.deaditesScoreText.text = _roomMenu.Team_2_Score.ToString();
                    }
                    if (MatchResults)
                    {
                        // ED match results always report Loser. Only the record badges below vary.
                        playerStatus = PlayerStatus.Loser;
                    }
                }
                // A world record takes precedence over a personal record. When neither flag is
                // set, both objects keep whatever state they already had.
                if (mode == GameMode.ED && MatchResults)
                {
                    if (_roomMenu.MatchResults.NewWorldRecord)
                    {
                        View.EdRecordWorld.SetActive(true);
                        View.EdRecordPersonal.SetActive(false);
                    }
                    else if (_roomMenu.MatchResults.NewRecord)
                    {
                        View.EdRecordPersonal.SetActive(true);
                        View.EdRecordWorld.SetActive(false);
                    }
                }
            }
            // The rows are built for the mode seen on the first call. Later calls only refresh
            // those same rows.
            if (_itemsPopup.Count == 0)
            {
                SetPlayersList();
            }
            else
            {
                UpdatePlayersList();
            }
            return playerStatus;
        }

        /// <summary>
        /// Each time the popup is enabled, scores, badges and rows are recomputed from the room
        /// menu's current data.
        /// </summary>
        private void OnEnable()
        {
            UpdateView();
        }

        /// <summary>
        /// Subscribes once for the object's lifetime. The matching removal in OnDestroy checks the
        /// same MatchResults and _roomMenu conditions.
        /// </summary>
        private void Awake()
        {
            if (_roomMenu == null)
            {
                _roomMenu = Object.FindObjectOfType<bl_RoomMenu>();
            }
            if (MatchResults && _roomMenu != null)
            {
                _roomMenu.MatchResults.OnGetBestScoreLeaderboard += OnGetBestScoreLeaderboard;
            }
        }

        private void OnDestroy()
        {
            if (MatchResults && _roomMenu != null)
            {
                _roomMenu.MatchResults.OnGetBestScoreLeaderboard -= OnGetBestScoreLeaderboard;
            }
        }

        /// <summary>
        /// Any best-score result triggers a full refresh of the popup. The received value is not
        /// used here.
        /// </summary>
        private void OnGetBestScoreLeaderboard(int bestScore)
        {
            UpdateView();
        }

        /// <summary>
        /// Clones rows numbered from 1 with a placeholder player: 8 team-0 rows for FFA, 4 blue
        /// team-1 rows followed by 4 red team-2 rows for TDM, and 4 team-1 rows for ED. Any other
        /// mode creates none. It then fills the new rows.
        /// </summary>
        public void SetPlayersList()
        {
            PhotonPlayer player = new PhotonPlayer(true, 0, "noname");
            if (mode == GameMode.FFA)
            {
                for (int i = 0; i < maxPlayers; i++)
                {
                    _itemsPopup.Add(CreateNewItem(View.itemView, i + 1, player));
                }
            }
            else if (mode == GameMode.TDM)
            {
                int playersPerTeam = maxPlayers / 2;
                for (int j = 0; j < playersPerTeam; j++)
                {
                    _itemsPopup.Add(CreateNewItem(View.blueItemView, j + 1, player, 1));
                }
                for (int k = 0; k < playersPerTeam; k++)
                {
                    _itemsPopup.Add(CreateNewItem(View.redItemView, k + 1, player, 2));
                }
            }
            else if (mode == GameMode.ED)
            {
                int rowCount = maxPlayers / 2;
                for (int l = 0; l < rowCount; l++)
                {
                    _itemsPopup.Add(CreateNewItem(View.itemViewEvilDead, l + 1, player, 1));
                }
            }
            UpdatePlayersList();
        }

        /// <summary>
        /// Team 0 starts at row 0, and team t starts at (t-1) times half the row count. For
        /// example, TDM with 8 rows puts team 2 at row 4. A row whose Team differs is skipped but
        /// still uses up a list entry. Players beyond the available rows are not shown.
        /// </summary>
        private void UpdateItems(int team, List<PhotonPlayer> list)
        {
            int row = 0;
            if (team > 0)
            {
                row = (team - 1) * (_itemsPopup.Count / 2);
            }
            for (int i = 0; i < list.Count && row < _itemsPopup.Count; i++, row++)
            {
                PopupResultsItemView popupResultsItemView = _itemsPopup[row];
                if (popupResultsItemView.Team == team)
                {
                    UpdateItem(popupResultsItemView, list[i]);
                }
            }
        }

        /// <summary>
        /// Blanking first hides rows left over from players who have since left the list. A null
        /// list leaves the rows as they were.
        /// </summary>
        public void UpdatePlayersList()
        {
            if (mode == GameMode.FFA)
            {
                if (_sortedPlayerlist != null)
                {
                    CleanPlayersList();
                    UpdateItems(0, _sortedPlayerlist);
                }
            }
            else if (mode == GameMode.TDM)
            {
                if (_sortedPlayerlist1 != null && _sortedPlayerlist2 != null)
                {
                    CleanPlayersList();
                    UpdateItems(1, _sortedPlayerlist1);
                    UpdateItems(2, _sortedPlayerlist2);
                }
            }
            else if (mode == GameMode.ED && _sortedPlayerlist != null)
            {
                CleanPlayersList();
                UpdateItems(1, _sortedPlayerlist);
            }
        }

        /// <summary>
        /// Gives every row the placeholder name and hides it. The filled rows are activated again
        /// by UpdateItems.
        /// </summary>
        public void CleanPlayersList()
        {
            PhotonPlayer player = new PhotonPlayer(true, 0, "noname");
            for (int i = 0; i < _itemsPopup.Count; i++)
            {
                UpdateItem(_itemsPopup[i], player, false);
            }
        }

        /// <summary>
        /// The clone sits under the template's parent, moved up by posNumber times posYdY. For
        /// example, row 3 sits 360 units above the template, with z zeroed and scale reset to one.
        /// The number is shown with two digits, such as "03". The row starts inactive unless active
        /// is passed.
        /// </summary>
        private PopupResultsItemView CreateNewItem(PopupResultsItemView view, int posNumber, PhotonPlayer player, int team = 0, bool active = false)
        {
            PopupResultsItemView popupResultsItemView = Object.Instantiate(view);
            popupResultsItemView.transform.SetParent(view.transform.parent);
            Vector3 localPosition = view.gameObject.transform.localPosition;
            localPosition.y += posNumber * posYdY;
            localPosition.z = 0f;
            popupResultsItemView.gameObject.transform.localPosition = localPosition;
            popupResultsItemView.gameObject.transform.localScale = Vector3.one;
            popupResultsItemView.transform.localRotation = view.transform.localRotation;
            popupResultsItemView.PosNumber = posNumber.ToString("D2");
            popupResultsItemView.Name = player.NickName;
            popupResultsItemView.Team = team;
            popupResultsItemView.gameObject.SetActive(active);
            return popupResultsItemView;
        }

        /// <summary>
        /// True only when a room exists and its Tournament property is present and true. The cast
        /// assumes the property holds a bool.
        /// </summary>
        private bool IsTournament
        {
            get
            {
                object value = false;
                return PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties.TryGetValue("Tournament", out value) && (bool)value;
            }
        }

        /// <summary>
        /// A null player leaves the row untouched. A player with no custom properties only updates
        /// the name and visibility, and the other fields keep their previous text. A missing key
        /// falls back to "0", 0 or "--:--".
        /// </summary>
        private PopupResultsItemView UpdateItem(PopupResultsItemView itemView, PhotonPlayer player, bool active = true)
        {
            if (player == null)
            {
                return itemView;
            }
            itemView.Name = player.NickName;
            itemView.gameObject.SetActive(active);
            if (player.CustomProperties.Count == 0)
            {
                return itemView;
            }
            if (player.CustomProperties.ContainsKey("Deaths"))
            {
                itemView.Deaths = player.CustomProperties["Deaths"].ToString();
            }
            else
            {
                itemView.Deaths = "0";
            }
            if (player.CustomProperties.ContainsKey("Time"))
            {
                // Example: 125.7 seconds gives floor(5.7) = 5 seconds and floor(2.095) = 2
                // minutes. Whole hours are dropped by the % 60, so 3725 seconds also shows 2
                // minutes and 5 seconds.
                float totalSeconds = (float)player.CustomProperties["Time"];
                if (totalSeconds > 0f)
                {
                    int seconds = Mathf.FloorToInt(totalSeconds % 60f);
                    int minutes = Mathf.FloorToInt(totalSeconds / 60f % 60f);
                    itemView.Time = bl_UtilityHelper.GetTimeFormat(minutes, seconds);
                }
                else
                {
                    itemView.Time = "--:--";
                }
            }
            else
            {
                itemView.Time = "--:--";
            }
            if (player.CustomProperties.ContainsKey("Wave"))
            {
                itemView.Wave = player.CustomProperties["Wave"].ToString();
            }
            else
            {
                itemView.Wave = "0";
            }
            if (player.CustomProperties.ContainsKey("Kills"))
            {
                itemView.Kills = (int)player.CustomProperties["Kills"];
            }
            else
            {
                itemView.Kills = 0;
            }
            if (player.CustomProperties.ContainsKey("Score"))
            {
                int score = (int)player.CustomProperties["Score"];
                itemView.Score = score.ToString();
            }
            else
            {
                itemView.Score = "0";
            }
            if (player.CustomProperties.ContainsKey("AssistScore"))
            {
                itemView.AssistScore = player.CustomProperties["AssistScore"].ToString();
            }
            else
            {
                itemView.AssistScore = "0";
            }
            // The local player's row is found by nickname comparison.
            itemView.You = player.NickName == PhotonNetwork.player.NickName;
            int level = 0;
            string killSign = string.Empty;
            string killSignColor = string.Empty;
            string avatarUrl = string.Empty;
            string playFabId = string.Empty;
            if (player.CustomProperties.ContainsKey("Level"))
            {
                level = (int)player.CustomProperties["Level"];
            }
            if (player.CustomProperties.ContainsKey("KillSign"))
            {
                killSign = player.CustomProperties["KillSign"].ToString();
            }
            if (player.CustomProperties.ContainsKey("KillSignColor"))
            {
                killSignColor = player.CustomProperties["KillSignColor"].ToString();
            }
            if (player.CustomProperties.ContainsKey("AvatarUrl"))
            {
                avatarUrl = player.CustomProperties["AvatarUrl"].ToString();
            }
            if (player.CustomProperties.ContainsKey("PlayFabId"))
            {
                playFabId = player.CustomProperties["PlayFabId"].ToString();
            }
            // In tournaments the level is set to -1, which hides the level text in the row.
            itemView.CurLevel = (IsTournament ? (-1) : level);
            // Sends the kill sign, its color, the avatar URL and the PlayFab id to the row, which
            // loads the images and stores the id for the profile button.
            itemView.UpdateView(killSign, killSignColor, avatarUrl, playFabId);
            return itemView;
        }
    }
}
