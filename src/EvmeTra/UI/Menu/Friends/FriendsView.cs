using System;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Home;
using UnityEngine;

namespace EvmeTra.UI.Menu.Friends
{
    /// <summary>
    /// View of the friends screen; it forwards the back button to its controller.
    /// </summary>
    public class FriendsView : UIView
    {
        public Action OnBtnBackClickEvent;

        [SerializeField]
        private HomeController _homeController;

        public HomeController HomeController { get { return _homeController; } }

        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }
    }
}
