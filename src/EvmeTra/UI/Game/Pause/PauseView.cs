/*
 * Holds the pause screen's references and exposes them to PauseController: the record and
 * broadcast ReplayKitInfo buttons, the in-game SettingsController, the equipment loadout, the
 * countdown texts and the mode title. It raises OnSettingsBtnClickEvent when the "Settings"
 * cross-platform button is released and OnBtnRecordClickEvent from OnBtnRecordClick, leaving the
 * response to subscribers. It also switches between the career and tournament panels and shows the
 * player's tournament rank from GameOnManager's leaderboard data.
 */
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.Core.Amazon.GameOn;
using EvmeTra.UI.Common.Settings;
using EvmeTra.UI.Game.Pause.Loadouts;
using EvmeTra.UI.Menu.ReplayKit;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Game.Pause
{
    public class PauseView : UIView
    {
        public Action OnSettingsBtnClickEvent;
        public Action OnBtnRecordClickEvent;
        private CanvasGroup canvasGroup;
        [SerializeField] private EquipmentLoadoutController equipmentLoadoutController;
        [SerializeField] private ReplayKitInfo btnReplayKitRecord;
        [SerializeField] private ReplayKitInfo btnReplayKitBroadcast;
        [SerializeField] private Text _deployCountdownText;
        private string deployCountdown;
        [SerializeField] private Text _respawnInCountdownText;
        private string respawnInCountdown;
        public Text ModeName;

        [SerializeField, Space(5)] private SettingsController _inGameSettingsController;
        /// <summary>
        /// Fetched with GetComponent on first access and cached afterwards; it stays null if the
        /// object has no CanvasGroup.
        /// </summary>
        public CanvasGroup CanvasGroup {
            get {
                if (canvasGroup == null) {
                    canvasGroup = GetComponent<CanvasGroup>();
                }
                return canvasGroup;
            }
        }

        public EquipmentLoadoutController EquipmentLoadoutController {
            get {
                return equipmentLoadoutController;
            }
        }
        public ReplayKitInfo BtnReplayKitRecord {
            get {
                return btnReplayKitRecord;
            }
        }
        public ReplayKitInfo BtnReplayKitBroadcast {
            get {
                return btnReplayKitBroadcast;
            }
        }
        /// <summary>
        /// The setter stores the raw value and passes it as the LocalizationTextUI parameter, which
        /// fills it into the localized countdown text. The getter returns the last value set, or
        /// null before any set.
        /// </summary>
        public string DeployCountdown {
            set {
                deployCountdown = value;
                _deployCountdownText.GetComponent<LocalizationTextUI>().SetParameters(value);
            }
            get {
                return deployCountdown;
            }
        }
        public string RespawnInCountdown {
            set {
                respawnInCountdown = value;
                _respawnInCountdownText.GetComponent<LocalizationTextUI>().SetParameters(value);
            }
            get {
                return respawnInCountdown;
            }
        }

        [SerializeField, Space(5)] private GameObject deployButton;
        [SerializeField] private GameObject resumeButton;
        [SerializeField] private GameObject respawnInButton;
        public enum BottomButton {
            Deploy,
            Resume,
            Respawn
        }
        /// <summary>
        /// Leaves exactly one of the three bottom buttons active, the one matching btn.
        /// </summary>
        public void ToggleResumeButton(BottomButton btn) {
            deployButton.SetActive(btn == BottomButton.Deploy);
            resumeButton.SetActive(btn == BottomButton.Resume);
            respawnInButton.SetActive(btn == BottomButton.Respawn);
        }

        #region TournamentInfo
        [SerializeField, Header("Tournament")] GameObject careerGO;
        [SerializeField] GameObject tournamentGO;
        [SerializeField] Text tournamentPlayerScore;
        [SerializeField, Header("Leaderboard Rank")] GameObject leaderboardRankNone;
        [SerializeField] GameObject leaderboardRank1;
        [SerializeField] GameObject leaderboardRank2;
        [SerializeField] GameObject leaderboardRank3;
        [SerializeField] GameObject leaderboardRank4_100;
        [SerializeField] GameObject leaderboardRankPercent;
        [SerializeField] Text leaderboardRank1_100Text;
        [SerializeField] Text leaderboardRankPercentText;

        /// <summary>
        /// Example: rank 30, score 40 and a 25th-place score of 200 give a percent of round(40 /
        /// 200 * 100) = 20. With no leaderboard data or no current player, the score shows "0" and
        /// rank 0 selects the "none" badge.
        /// </summary>
        public void UpdateTournamentInfo()
        {
            var playerSetting = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // A null PlayerSettings is treated as career mode.
            bool isTournament = playerSetting != null && playerSetting.Tournament.TournamentMode;
            careerGO.SetActive(!isTournament);
            tournamentGO.SetActive(isTournament);
            if (!isTournament) return;
            // tournament info
            GetMatchLeaderboardResponse mbLeaderboardInfo = GameOnManager.LeaderboardInfo;
            if (mbLeaderboardInfo != null && mbLeaderboardInfo.currentPlayer != null)
            {
                var playerScore = mbLeaderboardInfo.currentPlayer.score;
                var score100 = 0;

                tournamentPlayerScore.text = playerScore.ToString();
                if (mbLeaderboardInfo.leaderboard != null && mbLeaderboardInfo.leaderboard.Count >= 25)
                {
                    // Index 24 is the 25th entry, whose score is the base for the percentage shown
                    // to players ranked below 25.
                    score100 = mbLeaderboardInfo.leaderboard[24].score;
                }
                // Rank above 25 with fewer than 25 entries, or a non-positive 25th score, would
                // make the base zero. Setting both values to 1 shows 100 instead of dividing by
                // zero. The score text was already set, so it still shows the real score.
                if (mbLeaderboardInfo.currentPlayer.rank > 25 && score100 <= 0)
                {
                    score100 = playerScore = 1;
                }
                SetTournamentLeaderboardRank(mbLeaderboardInfo.currentPlayer.rank, playerScore, score100);
                return;
            }
            tournamentPlayerScore.text ="0";
            SetTournamentLeaderboardRank(0, 1, 1);
        }



        /// <summary>
        /// Ranks 1 to 3 show their medal objects; ranks 4 to 25 also show leaderboardRank4_100 with
        /// the number. Ranks above 25 show a percentage, and 0 or less shows the "none" badge. The
        /// medal objects are set before any branch, so ranks outside 1 to 3 always hide them.
        /// </summary>
        private void SetTournamentLeaderboardRank(int rank, int score = 1, int score100 = 1)
        {
            leaderboardRank1.SetActive(rank == 1);
            leaderboardRank2.SetActive(rank == 2);
            leaderboardRank3.SetActive(rank == 3);
            if (rank > 25)
            {
                leaderboardRankNone.SetActive(false);
                leaderboardRank4_100.SetActive(false);
                leaderboardRankPercent.SetActive(true);
                // Casting to float avoids integer division. For example, score 1 and base 3 give
                // 33, where integer division would give 0.
                int percent = Mathf.RoundToInt(score / (float)score100 * 100);
                leaderboardRankPercentText.text = percent.ToString();
                return;
            }
            if (rank > 0)
            {
                leaderboardRankNone.SetActive(false);
                leaderboardRank4_100.SetActive(rank > 3);
                leaderboardRankPercent.SetActive(false);
                leaderboardRank1_100Text.text = rank.ToString();
                return;
            }
            leaderboardRankNone.SetActive(true);
            leaderboardRank4_100.SetActive(false);
            leaderboardRankPercent.SetActive(false);
        }

        #endregion

        public SettingsController SettingsController {
            get {
                return _inGameSettingsController;
            }
        }
        /// <summary>
        /// GetButtonUp is true only on the frame the button is released, so one press raises the
        /// event once.
        /// </summary>
        void Update()
        {
            if (CrossPlatformInputManager.GetButtonUp("Settings"))
            {
                if (OnSettingsBtnClickEvent != null)
                {
                    OnSettingsBtnClickEvent();
                }
            }
        }
        /// <summary>
        /// Does nothing when there is no subscriber; PauseController subscribes only while it is
        /// enabled.
        /// </summary>
        public void OnBtnRecordClick()
        {
            if (OnBtnRecordClickEvent != null)
            {
                OnBtnRecordClickEvent();
            }
        }
    }
}
