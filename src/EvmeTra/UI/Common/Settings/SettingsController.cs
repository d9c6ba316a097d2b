/*
 * Drives the settings screen. While enabled, it hides the pause menu if a pause controller exists,
 * by zeroing its alpha and turning off its equipment loadout, and restores both on disable. The
 * back button and Escape both close settings and reactivate the page recorded with
 * SetPreviousPage.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.UI;
using EvmeTra.UI.Options;

namespace EvmeTra.UI.Common.Settings
{
    public class SettingsController : UIController<SettingsView>
    {
        private GameObject _previousPage;

        protected override void _OnEnable()
        {
            base._OnEnable();

            if (View.PauseController != null)
            {
                View.PauseController.View.CanvasGroup.alpha = 0f;
                View.PauseController.View.EquipmentLoadoutController.gameObject.SetActive(false);
            }

            // Subscribing here and unsubscribing in _OnDisable keeps exactly one handler attached
            // per enable.
            View.OnBackBtnClickEvent += OnBtnBack;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            if (View.PauseController != null)
            {
                View.PauseController.View.CanvasGroup.alpha = 1f;
                View.PauseController.View.EquipmentLoadoutController.gameObject.SetActive(true);
            }

            View.OnBackBtnClickEvent -= OnBtnBack;
        }

        /// <summary>
        /// Escape is checked every frame only while this object is active, because disabling it
        /// stops LateUpdate.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBtnBack();
            }
        }

        private void OnBtnBack()
        {
            gameObject.SetActive(false);
            if (_previousPage != null)
            {
                _previousPage.SetActive(true);
                // Cleared after use so a later back press does not reopen a stale page.
                _previousPage = null;
            }
        }

        /// <summary>
        /// Calling it with no argument clears the page, so back then only closes settings.
        /// </summary>
        public void SetPreviousPage(GameObject previousPage = null)
        {
            _previousPage = previousPage;
        }
    }
}
