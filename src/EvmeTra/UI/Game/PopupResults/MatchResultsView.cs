/*
 * Holds the inspector references for the match results screen: backgrounds, navigation and bottom
 * buttons, section animators, paginator and big titles. It forwards four button clicks to Action
 * fields that a controller assigns. Each click method invokes its Action only when one is
 * assigned, so clicks before wiring do nothing.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using EvmeTra.UI.Common;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.PopupResults
{
    public class MatchResultsView : UIView
    {
        #region Bg
        
        /// <summary>
        /// Background and title objects for each outcome (win, lose, no one, the end), plus the
        /// notice that all players left.
        /// </summary>
        [Header("Bg")]
        public GameObject BgWin;
        public GameObject BgLose;
        public GameObject BgNoOne;
        public GameObject BgTheEnd;
        public GameObject TitleBgWin;
        public GameObject TitleBgLose;
        public GameObject TitleBgTheEnd;
        public GameObject AllPlayersLeft;
        #endregion

        #region Buttons

        [Header("Buttons")]
        public NavButton PreviosNavButton;

        public NavButton NextNavButton;

        #endregion

        #region Animators

        /// <summary>
        /// One animator for each results section: scoreboard, experience, rewards, tournament and
        /// the ED (EvilDead) section.
        /// </summary>
        [Header("Animators")]
        public Animator ScoreboardAnimator;
        public Animator ExperienceAnimator;

        public Animator RewardsAnimator;

        public Animator TournamentAnimator;

        public Animator EvilDeadAnimator;

        #endregion

        #region Bottom Buttons

        [Header("Bottom Buttons")]
        public GameObject QuitButton;

        public GameObject GreenQuitButton;

        public GameObject PrevButton;

        public GameObject NextButton;

        public GameObject ShareButton;

        #endregion

        #region Paginator

        /// <summary>
        /// PaginatorOffset defaults to 60 and can be changed in the inspector.
        /// </summary>
        [Header("Paginator")]
        public RectTransform PaginatorParent;

        public RectTransform PaginatorPage;

        public float PaginatorOffset = 60f;

        #endregion

        #region Big Title

        [Header("Big Title")]
        public Text BigTitleText;

        public List<Text> BigTitles;

        #endregion

        /// <summary>
        /// Invoked by OnBtnPreviosClick. While it is null, that click has no effect.
        /// </summary>
        public Action OnBtnPreviosClickEvent;

        public Action OnBtnNextClickEvent;

        public Action OnBtnQuitClickEvent;

        public Action OnBtnNextMatchClickEvent;

        /// <summary>
        /// The null check stops a click that arrives before any handler is assigned from throwing a
        /// NullReferenceException.
        /// </summary>
        public void OnBtnPreviosClick()
        {
            if (OnBtnPreviosClickEvent != null)
            {
                OnBtnPreviosClickEvent();
            }
        }

        public void OnBtnNextClick()
        {
            if (OnBtnNextClickEvent != null)
            {
                OnBtnNextClickEvent();
            }
        }

        public void OnBtnQuitClick()
        {
            if (OnBtnQuitClickEvent != null)
            {
                OnBtnQuitClickEvent();
            }
        }

        public void OnBtnNextMatchClick()
        {
            if (OnBtnNextMatchClickEvent != null)
            {
                OnBtnNextMatchClickEvent();
            }
        }
    }
}
