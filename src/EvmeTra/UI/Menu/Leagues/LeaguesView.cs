/*
 * Holds the scene references for a screen showing an icon, a name, minimum and maximum text, a
 * match bonus, a welcome reward, a rating and previous/next buttons, and forwards four button
 * clicks to Action fields that other code assigns. Each click method invokes its Action only when
 * one is set, so a button with no handler does nothing.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.Home;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Leagues
{
    public class LeaguesView : UIView
    {
        /// <summary>
        /// Each is a single delegate field: assigning with = replaces any earlier handler, while +=
        /// adds one.
        /// </summary>
        public Action OnBtnBackClickEvent, OnBtnBattleClickEvent, OnBtnPreviosClickEvent, OnBtnNextClickEvent;

        public Image CurrentLeagueIcon;
        public Text CurrentLeagueName;
        public Text CurrentMin;
        public Text CurrentMax;

        public GameObject MatchBonusAvailable;
        public GameObject MatchBonusUnavailable;
        public Text MatchBonusValue;

        public GameObject WelcomeReward;
        public PreviewIcon WelcomeRewardImage;
        public Text WelcomeRewardText;

        [Space(10)]
        public Text CurrentRating;

        [Space(10)]
        public NavButton NextButton;
        public NavButton PreviousButton;

        public LeagueInfoUpdater LeagueInfoUpdater;

        [Space(10)]
        [SerializeField]
        HomeController _homeController;

        /// <summary>
        /// Read-only access to the controller that Unity serialization fills in.
        /// </summary>
        public HomeController HomeController { get { return _homeController; } }

        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }

        public void OnBtnBattleClick()
        {
            if (OnBtnBattleClickEvent != null)
            {
                OnBtnBattleClickEvent();
            }
        }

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
    }
}
