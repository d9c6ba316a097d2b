/*
 * Holds references for the league leaderboard screen and keeps a pinned "me" row and the up/down
 * arrows in step with scrolling. OnScrollChanged shows the pinned row only while the player's row
 * in the list, leaderboardOtherItemMe, set by the controller, lies past the bottom edge of the
 * viewport. The arrows are shown only when the content is taller than the viewport and not
 * scrolled to that end. UpdateView resets the scroll to the top and re-runs the check one frame
 * later.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Menu.Home;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Leagues
{
    public class LeaderboardsView : UIView
    {
        public Action OnBtnBackClickEvent;
        public Action OnBtnBattleClickEvent;

        [SerializeField] GameObject upArrow;
        [SerializeField] GameObject downArrow;
        [SerializeField] ScrollRect scrollRect;

        [SerializeField]
        [Space(10f)]
        private LeaguesController _leaguesController;
        public LeaguesController LeaguesController
        {
            get
            {
                return _leaguesController;
            }
        }

        [SerializeField]
        private HomeController _homeController;
        public HomeController HomeController
        {
            get
            {
                return _homeController;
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

        /// <summary>
        /// Fixed row shown over the list; leaderboardOtherItemMe is the player's row inside the
        /// scrolled content, assigned at runtime and so not serialized.
        /// </summary>
        public LeaderboardItem leaderboardItemMe;
        [NonSerialized]
        public LeaderboardItem leaderboardOtherItemMe;

        public void OnScrollChanged(ScrollRect scroll)
        {
            Rect viewportRect = scroll.GetComponent<RectTransform>().rect;

            bool overlapped = false;
            if (leaderboardOtherItemMe != null)
            {
                RectTransform itemMeRect = leaderboardOtherItemMe.GetComponent<RectTransform>();
                // Example: content y 0, viewport height 500, row y -520 and row height 60 give px
                // -20, below 60, so the pinned row is shown. A row at y -300 gives 200 and hides
                // it.
                float px = scroll.content.anchoredPosition.y + viewportRect.height + itemMeRect.anchoredPosition.y;
                overlapped = px < itemMeRect.sizeDelta.y;
            }
            if (overlapped && !leaderboardItemMe.gameObject.activeSelf)
            {
                leaderboardItemMe.gameObject.SetActive(true);
            }
            else if (!overlapped && leaderboardItemMe.gameObject.activeSelf)
            {
                leaderboardItemMe.gameObject.SetActive(false);
            }

            if (upArrow != null && downArrow != null)
            {
                // Content less than 1 unit taller than the viewport counts as not scrollable, so
                // both arrows are hidden.
                if (scroll.content.sizeDelta.y - viewportRect.height < 1f)
                {
                    upArrow.SetActive(false);
                    downArrow.SetActive(false);
                }
                else
                {
                    // A normalized position of 1 is the top and 0 the bottom. The 0.99 and 0.01
                    // margins hide each arrow when the list is practically at that end.
                    upArrow.SetActive(scroll.verticalNormalizedPosition < 0.99f);
                    downArrow.SetActive(scroll.verticalNormalizedPosition > 0.01f);
                }
            }
        }

        /// <summary>
        /// Waiting one frame lets the layout rebuild the content size before it is measured.
        /// </summary>
        private IEnumerator SendScrollChanged()
        {
            yield return null;
            OnScrollChanged(scrollRect);
        }

        public void UpdateView()
        {
            scrollRect.verticalNormalizedPosition = 1f;

            // StartCoroutine needs an active object, so the deferred check is skipped while the
            // screen is inactive.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SendScrollChanged());
            }
        }

        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null) OnBtnBackClickEvent();
        }

        public void OnBtnBattleClick()
        {
            if (OnBtnBattleClickEvent != null) OnBtnBattleClickEvent();
        }
    }
}
