/*
 * Exposes the menu canvases and the career and tournament backgrounds as read-only properties over
 * inspector-assigned objects, and turns button clicks into Action events for the controller. The
 * equipment, common and home clicks raise the hide-all event before their own event, so the
 * canvases can be cleared before one is shown. The main page click raises only its own event. Each
 * raise is null-checked, so a click with no subscriber does nothing.
 */
using System;
using UnityEngine;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu
{
    public class BackgroundView : UIView 
    {
        public Action OnBtnEquipmentShowClickEvent;
        public Action OnBtnCommonShowClickEvent;
        public Action OnBtnHomeShowClickEvent;
        public Action OnBtnMainPageShowClickEvent;
        public Action OnBtnHideAllEvent;

        public GameObject CanvasHome { get { return _canvasHome; } }
        public GameObject CanvasEquipment { get { return _canvasEquipment; } }
        public GameObject CanvasCommon { get { return _canvasCommon; } }
        public GameObject CanvasMainPage { get { return _canvasMainPage; } }
        public GameObject BgCareer { get { return bgCareer; } }
        public GameObject BgTournament { get { return bgTournament; } }

		[SerializeField]
		private GameObject _canvasHome;
        [SerializeField]
        private GameObject _canvasEquipment;
        [SerializeField]
        private GameObject _canvasCommon;
        [SerializeField]
        private GameObject _canvasMainPage;

		[Header("Tournament")]
		[SerializeField]
		private GameObject bgCareer;
		[SerializeField]
		private GameObject bgTournament;
		
        public void OnEquipmentShowClick()
        {
            // Hide-all runs before show; with the order reversed, the controller would hide the
            // canvas it had just shown.
            if (OnBtnHideAllEvent != null)
            {
                OnBtnHideAllEvent();
            }
            if (OnBtnEquipmentShowClickEvent != null)
            {
                OnBtnEquipmentShowClickEvent();
            }
        }

        public void OnCommonShowClick()
        {
            if (OnBtnHideAllEvent != null)
            {
                OnBtnHideAllEvent();
            }
            if (OnBtnCommonShowClickEvent != null)
            {
                OnBtnCommonShowClickEvent();
            }
        }

        public void OnHomeShowClick()
        {
            if (OnBtnHideAllEvent != null)
            {
                OnBtnHideAllEvent();
            }
            if (OnBtnHomeShowClickEvent != null)
            {
                OnBtnHomeShowClickEvent();
            }
        }

        /// <summary>
        /// Unlike the other show clicks, this one does not raise hide-all; the controller's handler
        /// does the hiding.
        /// </summary>
        public void OnMainPageShowClick()
        {
            if (OnBtnMainPageShowClickEvent != null)
            {
                OnBtnMainPageShowClickEvent();
            }
        }

        public void OnHideAllClick()
        {
            if (OnBtnHideAllEvent != null)
            {
                OnBtnHideAllEvent();
            }
        }
    }
}
