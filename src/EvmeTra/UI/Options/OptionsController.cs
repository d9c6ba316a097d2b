/*
 * Opens the options screen on its main page. Enabling hides home, sets the background to its
 * common state, hides the four sub-pages and shows the main page; disabling shows home and its
 * background again. Back closes whichever sub-page is active, checked in a fixed order, and closes
 * the whole options screen only when the main page is the one showing.
 */
using EvmeTra.UI.Menu.Popups;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using Facebook.Unity;

namespace EvmeTra.UI.Options
{
    public class OptionsController : UIController<OptionsView>
    {
        #region UIController
        protected override void _OnEnable()
        {
            base._OnEnable();

            if (View.HomeController != null)
            {
                View.HomeController.gameObject.SetActive(false);
            }

            if (View.BackgroundCanvas != null)
            {
                View.BackgroundCanvas.OnCommonShowClick();
            }

            View.OptionsControlsController.View.gameObject.SetActive(false);
            View.OptionsInfoController.View.gameObject.SetActive(false);
            View.OptionsLanguageController.View.gameObject.SetActive(false);
            View.OptionsSoundAndDisplayController.View.gameObject.SetActive(false);

            View.OptionsMainController.View.gameObject.SetActive(true);

            View.OnBtnBackClickEvent += OnBtnBackClick;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            
            if (View.HomeController != null)
            {
                View.HomeController.gameObject.SetActive(true);
            }

            if (View.BackgroundCanvas != null)
            {
                View.BackgroundCanvas.OnHomeShowClick();
            }

            View.OnBtnBackClickEvent -= OnBtnBackClick;
        }
        #endregion UIController

        #region action events

        private void OnBtnBackClick()
        {
			// The first active page wins, checked in this order: controls, info, sound and
			// display, language, then replay kit; each is closed through its own view's back
			// handler.
			if(View.OptionsControlsController.gameObject.activeInHierarchy)
			{
				View.OptionsControlsController.View.OnBtnBackClick();
			}
			else if(View.OptionsInfoController.gameObject.activeInHierarchy)
			{
                View.OptionsInfoController.View.OnBtnBackClick();
			}
            else if(View.OptionsSoundAndDisplayController.gameObject.activeInHierarchy)
			{
                View.OptionsSoundAndDisplayController.View.OnBtnBackClick();
			}
            else if(View.OptionsLanguageController.gameObject.activeInHierarchy)
			{
                View.OptionsLanguageController.View.OnBtnBackClick();
			}
            else if (View.ReplayKitController.gameObject.activeInHierarchy)
            {
                View.ReplayKitController.View.OnBtnBackClick();
            }
            else
			{
				//в любом случае закрываем окно
				if(View.OptionsMainController.gameObject.activeInHierarchy)
				{
            		// If neither a sub-page nor the main page is active, back does nothing.
            		View.gameObject.SetActive(false);
				}
			}
        }
        #endregion action events
    }
}
