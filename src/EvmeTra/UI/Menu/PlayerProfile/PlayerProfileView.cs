/*
 * Holds the profile screen's widget references and turns button clicks into calls on public Action
 * fields that the controller subscribes to on enable and unsubscribes on disable. It also draws
 * the rank for two boards, career and tournament, from a rank and a score pair, and sets the
 * experience bar through a one-frame coroutine. Rank, score and progress values arrive already
 * computed from the controller; this class only decides which objects show and what their text
 * says.
 */
using System;
using System.Collections;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Home;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.PlayerProfile
{
    /// <summary>
    /// Holds the profile screen widgets and forwards button clicks to the controller's callbacks.
    /// </summary>
    public class PlayerProfileView : UIView
    {
        #region Callbacks
        /// <summary>
        /// Plain delegate fields, so the controller attaches with += and detaches with -=, and each
        /// one stays null while nothing is attached.
        /// </summary>
        public Action OnBtnBackClickEvent;
        public Action OnBtnCopyNicknameClickEvent;
        public Action OnBtnChangeNicknameClickEvent;
        public Action OnBtnChooseClickEvent;
        public Action OnBtnGetInPackClickEvent;
        public Action OnBtnGetInCratesClickEvent;
        public Action OnBtnPremiumUnlockClickEvent;
        #endregion

        /// <summary>
        /// The controller calls into this background when the screen opens and again when it
        /// closes, to switch between the profile and home backgrounds.
        /// </summary>
        [SerializeField]
        private BackgroundView _backgroundCanvas;
        /// <summary>
        /// Hidden while the profile is open and shown again by the controller on back or disable.
        /// </summary>
        [SerializeField]
        private HomeController _homeController;

        /// <summary>
        /// The controller turns all six of these off and then turns on only the ones the current
        /// tab and selected item need.
        /// </summary>
        [Header("Bottom buttons")]
        public GameObject btnFBConnect;
        public GameObject btnReady;
        public GameObject btnChoose;
        public GameObject btnGetNow;
        public GameObject btnPacks;
        public GameObject btnCrates;
        /// <summary>
        /// Receives the item's gold price whenever the buy button is shown.
        /// </summary>
        public Text GetNowPrice;

        [Header("Nickname")]
        public Image CurrentKillsign;
        public Image fbImage;
        public GameObject fbMask;
        public Text Nickname;
        public Text SystemTag;
        public Text Country;

        [Header("EXP")]
        public Text CurTotalProgressText;
        public Text NeededTotalProgressText;
        public Text CurLevelText;
        public Text NextLevelText;
        /// <summary>
        /// Its size is used as a fill fraction, so 0 is empty and 1 is full.
        /// </summary>
        public Scrollbar progressBar;

        /// <summary>
        /// For any rank, exactly one of the six objects below is active: a badge for 1 to 3, the
        /// numbered badge for 4 to 25, the percentage above 25, or none for 0 and below.
        /// </summary>
        [Header("Rank")]
        public GameObject rankNone;
        public GameObject rank1;
        public GameObject rank2;
        public GameObject rank3;
        public GameObject rank4_100;
        public GameObject rankPercent;
        public Text rank1_100Text;
        public Text rankPercentText;

        [Header("Tournament")]
        public GameObject careerState;
        /// <summary>
        /// The controller activates either this block or careerState, based on the tournament mode
        /// in the player settings.
        /// </summary>
        public GameObject tournamentState;
        public Text tournamentScoreText;
        public GameObject leaderboardRankNone;
        public GameObject leaderboardRank1;
        public GameObject leaderboardRank2;
        public GameObject leaderboardRank3;
        public GameObject leaderboardRank4_100;
        public GameObject leaderboardRankPercent;
        public Text leaderboardRank1_100Text;
        public Text leaderboardRankPercentText;

        public BackgroundView BackgroundCanvas
        {
            get { return _backgroundCanvas; }
        }

        public HomeController HomeController
        {
            get { return _homeController; }
        }

	    /// <summary>
	    /// Ranks 1 to 3 have their own badges, 4 to 25 show the number, above 25 a percentage of
	    /// the reference score, and 0 or less shows none.
	    /// </summary>
	    public void SetLeaderboardRank (long rank, long score = 1, long score100 = 1)
	    {
		    // The three badges are set before the branches, so each branch only handles the none,
		    // numbered and percent objects.
		    rank1.SetActive (rank == 1);
		    rank2.SetActive (rank == 2);
		    rank3.SetActive (rank == 3);
			if (rank > 25)
			{
                rankNone.SetActive (false);
			    rank4_100.SetActive (false);
				rankPercent.SetActive (true);
				// Score relative to the reference, e.g. 30 over 120 gives 25 %. A zero reference
				// makes the float division infinite or NaN.
				int percents = Mathf.RoundToInt((float) score / score100 * 100f);
			    rankPercentText.text = percents + " %";
			}
			else if (rank > 0)
			{
				rankNone.SetActive (false);
				// Ranks 1 to 3 use their own badge, so the numbered badge shows only from 4.
				rank4_100.SetActive (rank > 3);
				rankPercent.SetActive (false);
			    // Set for ranks 1 to 3 as well, even though the numbered badge that holds it stays
			    // hidden.
			    rank1_100Text.text = rank.ToString ();
			}
		    else
		    {
			    rankNone.SetActive (true);
			    rank4_100.SetActive (false);
				rankPercent.SetActive (false);
		    }
	    }

        /// <summary>
        /// Same layout as SetLeaderboardRank for the tournament board, but the percentage text has
        /// no "%" sign.
        /// </summary>
        public void SetTournamentLeaderboardRank (int rank, int score = 1, int score100 = 1)
        {
            leaderboardRank1.SetActive (rank == 1);
            leaderboardRank2.SetActive (rank == 2);
            leaderboardRank3.SetActive (rank == 3);
            if (rank > 25)
            {
                leaderboardRankNone.SetActive (false);
                leaderboardRank4_100.SetActive (false);
                leaderboardRankPercent.SetActive (true);
                // When the controller falls back to 1 for both score and score100, this gives 100.
                int percents = Mathf.RoundToInt((float) score / score100 * 100f);
                leaderboardRankPercentText.text = percents.ToString ();
            }
            else if (rank > 0)
            {
                leaderboardRankNone.SetActive (false);
                leaderboardRank4_100.SetActive (rank > 3);
                leaderboardRankPercent.SetActive (false);
                leaderboardRank1_100Text.text = rank.ToString ();
            }
            else
            {
                leaderboardRankNone.SetActive (true);
                leaderboardRank4_100.SetActive (false);
                leaderboardRankPercent.SetActive (false);
            }
        }

        /// <summary>
        /// The scrollbar is enabled only for one frame to apply the size, then disabled again so it
        /// does not take input.
        /// </summary>
        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value)
        {
            scroll.enabled = true;
            // A value of 0.5 fills half of the track.
            scroll.size = value;
            yield return null;
            scroll.enabled = false;
        }

        public void UpdateProgressValue(float value)
        {
            // A coroutine can only start on an active object; the controller calls this from
            // UpdateEXP, which runs inside its enable handler.
            StartCoroutine(UpdateProgressScrollValue(progressBar, value));
        }

        public void OnBtnBackClick()
        {
            // Null checks keep a click with no subscriber from throwing.
            if (OnBtnBackClickEvent != null) OnBtnBackClickEvent.Invoke();
        }

        public void OnBtnCopyNicknameClick()
        {
            if (OnBtnCopyNicknameClickEvent != null) OnBtnCopyNicknameClickEvent.Invoke();
        }

        public void OnBtnChangeNicknameClick()
        {
            if (OnBtnChangeNicknameClickEvent != null) OnBtnChangeNicknameClickEvent.Invoke();
        }

        public void OnBtnChooseClick()
        {
            if (OnBtnChooseClickEvent != null) OnBtnChooseClickEvent.Invoke();
        }

        public void OnBtnGetInPackClick()
        {
            if (OnBtnGetInPackClickEvent != null) OnBtnGetInPackClickEvent.Invoke();
        }

        public void OnBtnGetInCratesClick()
        {
            if (OnBtnGetInCratesClickEvent != null) OnBtnGetInCratesClickEvent.Invoke();
        }

        public void OnBtnPremiumUnlockClick()
        {
            if (OnBtnPremiumUnlockClickEvent != null) OnBtnPremiumUnlockClickEvent.Invoke();
        }
    }
}
