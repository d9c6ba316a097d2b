/*
 * Holds the serialized references of the tournament leaderboard screen for its controller: scroll
 * rect, background canvas, home controller, the player's own row and the list of row items. The
 * three public click methods forward to Action fields that the controller adds and removes
 * handlers on. Each click method does nothing when no handler is attached.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.Home;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.LeaderboardsTournament
{
    public class LeaderboardsTournamentView : UIView
    {
        public Action OnBtnBackClickEvent;
        public Action OnBattleNowBtnClickEvent;
        public Action OnTournamentRewardsBtnClickEvent;

        [SerializeField] ScrollRect scrollRect;
        public ScrollRect ScrollRect
        {
            get
            {
                return scrollRect;
            }
        }

        [SerializeField]
        private BackgroundView _backgroundCanvas;
        public BackgroundView BackgroundCanvas
        {
            get
            {
                return _backgroundCanvas;
            }
        }
        
        [SerializeField]
        private HomeController homeController;
        public HomeController HomeController
        {
            get
            {
                return homeController;
            }
        }

        [SerializeField] LeaderboardTournamentItem leaderboardItemMe;
        public LeaderboardTournamentItem LeaderboardItemMe
        {
            get
            {
                return leaderboardItemMe;
            }
        }

        /// <summary>
        /// Row slots are filled by index in list order. The list's count caps how many entries are
        /// shown and selects which entry's score becomes the percentile reference.
        /// </summary>
        public List<LeaderboardTournamentItem> LeaderboardItems;

        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null) OnBtnBackClickEvent();
        }

        public void OnBattleNowBtnClick()
        {
            if (OnBattleNowBtnClickEvent != null) OnBattleNowBtnClickEvent();
        }

        public void OnTournamentRewardsBtnClick()
        {
            if (OnTournamentRewardsBtnClickEvent != null) OnTournamentRewardsBtnClickEvent();
        }
    }
}
