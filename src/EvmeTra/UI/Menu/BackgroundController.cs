/*
 * Switches which menu canvas is visible in response to the background view's button events, and
 * toggles between the career and tournament backgrounds. Handlers are attached on enable and
 * removed on disable. The common, equipment and home handlers only turn one canvas on, because the
 * view raises hide-all before them. The main page handler hides all canvases itself.
 */
using UnityEngine;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu
{
    public class BackgroundController : UIController<BackgroundView> 
    {
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
        
        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnBtnEquipmentShowClickEvent += OnEquipmentShowBtn;
            View.OnBtnCommonShowClickEvent += OnCommonShowBtn;
            View.OnBtnHomeShowClickEvent += OnHomeShowBtn;
            View.OnBtnMainPageShowClickEvent += OnMainPageShowBtn;
            View.OnBtnHideAllEvent += OnHideAllBtn;
        }
		/// <summary>
		/// Exactly one of the two backgrounds is active after each call.
		/// </summary>
		public void SwitchTournamentBG(bool tournament){
			View.BgTournament.SetActive(tournament);
			View.BgCareer.SetActive(!tournament);
		}
        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnEquipmentShowClickEvent -= OnEquipmentShowBtn;
            View.OnBtnCommonShowClickEvent -= OnCommonShowBtn;
            View.OnBtnHomeShowClickEvent -= OnHomeShowBtn;
            View.OnBtnMainPageShowClickEvent -= OnMainPageShowBtn;
            View.OnBtnHideAllEvent -= OnHideAllBtn;
        }

        private void OnCommonShowBtn()
        {
            View.CanvasCommon.gameObject.SetActive(true);
        }

        private void OnEquipmentShowBtn()
        {
            View.CanvasEquipment.gameObject.SetActive(true);
        }

        private void OnHomeShowBtn()
        {
            View.CanvasHome.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides everything first, because the view's main page click does not raise the hide-all
        /// event.
        /// </summary>
        private void OnMainPageShowBtn()
        {
            OnHideAllBtn();
            View.CanvasMainPage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Leaves every canvas inactive; the show handlers run after this to turn one back on.
        /// </summary>
        private void OnHideAllBtn()
        {
            View.CanvasHome.gameObject.SetActive(false);
            View.CanvasCommon.gameObject.SetActive(false);
            View.CanvasEquipment.gameObject.SetActive(false);
            View.CanvasMainPage.gameObject.SetActive(false);
        }
    }
}
