/*
 * Toggles the rank badges and texts of the tournament leaderboard panel from a rank and two scores
 * that MatchResultsTournamentController passes in.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsTournamentView : UIView
    {
        public Text curMatchScoreText;

        public Text tournamentScoreText;

        public GameObject leaderboardRankNone;

        public GameObject leaderboardRank1;

        public GameObject leaderboardRank2;

        public GameObject leaderboardRank3;

        public GameObject leaderboardRank4_100;

        public GameObject leaderboardRankPercent;

        public Text leaderboardRank1_100Text;

        public Text leaderboardRankPercentText;

        /// <summary>
        /// Ranks 1, 2 and 3 each have their own object. Ranks 1 to 25 write the rank number, but
        /// its object is shown only for ranks above 3. Ranks above 25 show the score as a
        /// percentage of score100, and rank 0 or below shows the no-rank object. The defaults of 1
        /// mean a call without scores would show 100.
        /// </summary>
        public void SetTournamentLeaderboardRank(int rank, int score = 1, int score100 = 1)
        {
            leaderboardRank1.SetActive(rank == 1);
            leaderboardRank2.SetActive(rank == 2);
            leaderboardRank3.SetActive(rank == 3);
            if (rank > 25)
            {
                leaderboardRankNone.SetActive(false);
                leaderboardRank4_100.SetActive(false);
                leaderboardRankPercent.SetActive(true);
                // Example: a score of 30 against a score100 of 40 gives round(75.0) = 75. The
                // controller replaces a non-positive score100 with 1 on this path, so the divisor
                // is positive.
                int percent = Mathf.RoundToInt((float)score / score100 * 100f);
                leaderboardRankPercentText.text = percent.ToString();
            }
            else if (rank > 0)
            {
                leaderboardRankNone.SetActive(false);
                leaderboardRank4_100.SetActive(rank > 3);
                leaderboardRankPercent.SetActive(false);
                leaderboardRank1_100Text.text = rank.ToString();
            }
            else
            {
                leaderboardRankNone.SetActive(true);
                leaderboardRank4_100.SetActive(false);
                leaderboardRankPercent.SetActive(false);
            }
        }
    }
}
