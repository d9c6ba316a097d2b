/*
 * Renders one tournament leaderboard row: a rank badge or a percentile, the score, the nickname
 * and an optional kill-sign image. SetData shows a percentile through RankInfo.SetPercentile for
 * ranks above 25 and a position badge through RankInfo.SetRank otherwise. It then decodes the
 * playerName field with GameOnManager.TournamentNicknameData to get the nickname and the kill-sign
 * settings. RankInfo keeps at most one of its six badge objects active, because every show call
 * goes through ActiveRankItem.
 */
using CytaVan.Core.Amazon.GameOn;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.LeaderboardsTournament
{
    public class LeaderboardTournamentItem : MonoBehaviour
    {
        [Serializable]
        public class RankInfoItem
        {
            public GameObject GameObject;
            public Text Text;
        }

        [Serializable]
        public class RankInfo
        {
            public RankInfoItem Position1;
            public RankInfoItem Position2;
            public RankInfoItem Position3;
            public RankInfoItem Position4_100;
            public RankInfoItem Percentile;
            public RankInfoItem None;

            /// <summary>
            /// Compares each of the six badge objects with the given one by reference, activating
            /// the match and deactivating the rest. An object that is none of the six hides all of
            /// them.
            /// </summary>
            private void ActiveRankItem(GameObject item)
            {
                Position1.GameObject.SetActive(Position1.GameObject == item);
                Position2.GameObject.SetActive(Position2.GameObject == item);
                Position3.GameObject.SetActive(Position3.GameObject == item);
                Position4_100.GameObject.SetActive(Position4_100.GameObject == item);
                Percentile.GameObject.SetActive(Percentile.GameObject == item);
                None.GameObject.SetActive(None.GameObject == item);
            }

            /// <summary>
            /// Rank 0 shows the None badge, ranks 1, 2 and 3 each have their own badge, and ranks 4
            /// to 100 share one. For a negative rank or one above 100 no branch runs, so the
            /// previously active badge keeps its old text.
            /// </summary>
            public void SetRank(int rank)
            {
                if (rank == 0)
                {
                    ActiveRankItem(None.GameObject);
                }
                else if (rank == 1)
                {
                    Position1.Text.text = rank.ToString();
                    ActiveRankItem(Position1.GameObject);
                }
                else if (rank == 2)
                {
                    Position2.Text.text = rank.ToString();
                    ActiveRankItem(Position2.GameObject);
                }
                else if (rank == 3)
                {
                    Position3.Text.text = rank.ToString();
                    ActiveRankItem(Position3.GameObject);
                }
                else if (rank >= 4 && rank <= 100)
                {
                    Position4_100.Text.text = rank.ToString();
                    ActiveRankItem(Position4_100.GameObject);
                }
            }

            /// <summary>
            /// Writes the number as-is; any percent sign or suffix must come from the Percentile
            /// badge's own layout.
            /// </summary>
            public void SetPercentile(int percent)
            {
                Percentile.Text.text = percent.ToString();
                ActiveRankItem(Percentile.GameObject);
            }
        }

        [SerializeField]
        RankInfo _RankInfo;

        [SerializeField] Image killsign;
        [SerializeField] Text nickname;
        [SerializeField] Text rating;
        [SerializeField] GameObject bgMe;

        /// <summary>
        /// score100 is the reference score used to turn this row's score into a percentage; 0 means
        /// no reference, which yields 100.
        /// </summary>
        public void SetData(LeaderboardItem leaderboardItem, int score100 = 0)
        {
            bool isMe = leaderboardItem.isCurrentPlayer.HasValue && leaderboardItem.isCurrentPlayer.Value;

            rating.text = leaderboardItem.score.ToString();

            if (leaderboardItem.rank > 25)
            {
                int percent = 100;
                if (score100 != 0)
                {
                    // The float cast comes before the division so it is not integer division.
                    // Example: score 150 and score100 175 give 150 / 175 * 100 = 85.71, rounded to
                    // 86.
                    percent = Mathf.RoundToInt((float)leaderboardItem.score / score100 * 100f);
                }
                _RankInfo.SetPercentile(percent);
            }
            else
            {
                _RankInfo.SetRank(leaderboardItem.rank);
            }

            // If decoding returns null, the nickname, the bgMe highlight and the kill sign keep
            // whatever an earlier SetData call put there.
            GameOnManager.TournamentNicknameData tournamentNicknameData = GameOnManager.TournamentNicknameData.DeserializeJson(leaderboardItem.playerName);
            if (tournamentNicknameData != null)
            {
                if (bgMe != null)
                {
                    if (bgMe != null)
                    {
                        bgMe.SetActive(isMe);
                    }
                }
                // For the current player the local Photon player name is shown rather than the
                // nickname stored in the leaderboard entry.
                nickname.text = (isMe ? PhotonNetwork.playerName : tournamentNicknameData.NickName);
                if (!string.IsNullOrEmpty(tournamentNicknameData.KillSignImgName))
                {
                    // If no sprite exists under this name, the kill sign keeps its previous sprite
                    // and enabled state.
                    Sprite sprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + tournamentNicknameData.KillSignImgName);
                    if (sprite != null)
                    {
                        killsign.sprite = sprite;
                        killsign.enabled = true;
                        if (!string.IsNullOrEmpty(tournamentNicknameData.KillSignColor))
                        {
                            // The colour is applied only when a hex string is present; otherwise
                            // the previous tint stays.
                            killsign.color = bl_ColorHelper.HexToColor(tournamentNicknameData.KillSignColor);
                        }
                    }
                }
                else
                {
                    killsign.enabled = false;
                }
            }
        }
    }
}
