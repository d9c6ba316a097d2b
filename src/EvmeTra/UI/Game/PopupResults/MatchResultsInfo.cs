using System;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Amazon.GameOn;

namespace EvmeTra.UI.Game.PopupResults {
    /// <summary>
    /// Carries one match's results to the result screens. MatchResultEvilDeadController derives
    /// Golds and Credits from EXP, and Grenade and MedKit counts from KilledWavesDeadites. The
    /// leaderboard callbacks let listeners react once leaderboard or best-score data arrives.
    /// </summary>
    public class MatchResultsInfo {
        public int Rating;
        /// <summary>
        /// Defaults to 3 unless the creator sets it.
        /// </summary>
        public int RewardsLogicId = 3;
        public int OldLevel;
        public long OldEXP;
        public int EXP;
        public int BoostEXP;

        public int AdEXP;
        public int BoostExperienceLateActivation;

        /// <summary>
        /// Halved with integer division to give the grenade and medkit counts.
        /// </summary>
        public int KilledWavesDeadites;

        public int TournamentScore;

        public Action<GetMatchLeaderboardResponse> OnLeaderboardInfoUpdated;

        /// <summary>
        /// Данные лидерборда для канала ТЕКУЩЕГО матча
        /// </summary>
        public GetMatchLeaderboardResponse LeaderboardInfo;
        public Action<int> OnGetBestScoreLeaderboard;

        public bool forceFinish;
        public bool NewRecord;

        public bool NewWorldRecord;
    }
}
