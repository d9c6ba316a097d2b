/*
 * Holds the leaderboard screen's serialized references and turns button clicks into Action
 * callbacks, which LeaderboardsController subscribes to while it is enabled. Read-only properties
 * expose the panels the controller toggles, and UpdateView resets both scroll lists.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Leaderboards
{
    public class LeaderboardsView : UIView
    {
        /// <summary>
        /// Multicast delegates that the controller attaches with += and detaches with -=. Each
        /// OnBtn...Click method raises its own delegate and does nothing when none is attached.
        /// </summary>
        public Action OnBtnBackClickEvent;
        public Action OnBtnBattleClickEvent;
        public Action OnBtnDeaditeBattleClickEvent;
        public Action OnBtnGlobalTabClickEvent;
        public Action OnBtnFriendsTabClickEvent;
        public Action OnBtnFacebookConnectClickEvent;
        /// <summary>
        /// Statistic name used for every leaderboard request; the controller also drops callbacks
        /// for any other statistic.
        /// </summary>
        public string StatName;
        [SerializeField] private Home.HomeController _homeController;
        [SerializeField] private BackgroundView _backgroundCanvas;
        /// <summary>
        /// Fixed rows for the player's own global and friends entries, filled separately from the
        /// scrolling lists.
        /// </summary>
        public LeaderboardItem leaderboardItemMe;
        public LeaderboardItem leaderboardItemMeFriends;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private ScrollRect scrollRectFriends;
        [SerializeField] private LocalizationTextUI lobbyButtonLocTextUI;
        /// <summary>
        /// Loading indicator; the controller also reads its activeSelf to decide whether tab clicks
        /// may switch tabs yet.
        /// </summary>
        [SerializeField] private GameObject loading;
        [SerializeField] private GameObject globalTab;
        [SerializeField] private GameObject friendsTab;
        [SerializeField] private GameObject friendsEmpty;
        [SerializeField] private GameObject friendsInvite;
        [SerializeField] private GameObject friendsFacebookConnect;
        [SerializeField] private GameObject friendsList;

        /// <summary>
        /// Home screen controller, hidden while the leaderboard is open and shown again by Back
        /// when no previous page is set.
        /// </summary>
        public Home.HomeController HomeController
        {
            get
            {
                return _homeController;
            }
        }
        public BackgroundView BackgroundCanvas
        {
            get
            {
                return _backgroundCanvas;
            }
        }
        public LocalizationTextUI LobbyButtonLocTextUI {get {return lobbyButtonLocTextUI;}}
        public GameObject Loading
        {
            get { return loading; }
        }
        public GameObject GlobalTab
        {
            get { return globalTab; }
        }
        public GameObject FriendsTab
        {
            get { return friendsTab; }
        }
        public GameObject FriendsEmpty
        {
            get { return friendsEmpty; }
        }
        public GameObject FriendsInvite
        {
            get { return friendsInvite; }
        }
        public GameObject FriendsFacebookConnect
        {
            get { return friendsFacebookConnect; }
        }
        public GameObject FriendsList
        {
            get { return friendsList; }
        }

        /// <summary>
        /// Scrolls both lists to the top; in a ScrollRect, a vertical normalized position of 1 is
        /// the top edge.
        /// </summary>
        public void UpdateView()
        {
            scrollRect.verticalNormalizedPosition = 1.0f;
            scrollRectFriends.verticalNormalizedPosition = 1.0f;

        }

        /// <summary>
        /// Public methods that UI button events can call; each forwards to its event only if a
        /// handler is attached.
        /// </summary>
        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }
        public void OnBtnDeaditeBattleClick()
        {
            if (OnBtnDeaditeBattleClickEvent != null)
            {
                OnBtnDeaditeBattleClickEvent();
            }
        }
        public void OnBtnBattleClick()
        {
            if (OnBtnBattleClickEvent != null)
            {
                OnBtnBattleClickEvent();
            }
        }

        public void OnBtnGlobalTabClick()
        {
            if (OnBtnGlobalTabClickEvent != null)
            {
                OnBtnGlobalTabClickEvent();
            }
        }

        public void OnBtnFriendsTabClick()
        {
            if (OnBtnFriendsTabClickEvent != null)
            {
                OnBtnFriendsTabClickEvent();
            }
        }
        public void OnBtnFacebookConnectClick()
        {
            if (OnBtnFacebookConnectClickEvent != null)
            {
               OnBtnFacebookConnectClickEvent();
            }
        }
    }

}
