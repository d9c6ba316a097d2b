/*
 * Binds the control-settings page to the shared InputSettings model. On enable it registers as an
 * observer, applies the model to the view, hides the options main page and wires the view's
 * toggles, sliders and buttons. On disable it reverses each step and shows the main page again.
 * Every handler writes straight to the model, and model change notifications reach
 * OnObjectChanged, which applies the model to the view again. Gamepad options can be used only if
 * a gamepad is connected when the page is enabled.
 */
using System;
using EvmeTra.App;
using EvmeTra.Settings;
using CytaVan.Common.Domain.Observer;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using EvmeTra.UI.Options;
using Facebook.Unity;

namespace EvmeTra.UI.Options
{
    public class OptionsControlsController : UIController<OptionsControlsView>, IObserver
    {
        #region UIController

        protected override void _OnEnable()
        {
            base._OnEnable();

            // Registers as an observer before applying the model; on disable the observer is
            // removed only while the AppController singleton still exists.
            DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AddObserver(this);
            View.ApplyModel(DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings);

            if (View.OptionsMainController != null)
            {
                View.OptionsMainController.View.gameObject.SetActive(false);
            }

            View.OnBtnBackClickEvent += OnBtnBackClick;
            View.OnAutoAimSwitchEvent += OnAutoAimSwitch;
            View.OnAutoAttackSwitchEvent += OnAutoAttackSwitch;
            View.OnInvAxisYSwitchEvent += OnInvAxisYSwitch;
            View.OnChangeSensitivityXEvent += OnChangeSensitivityX;
            View.OnChangeSensitivityYEvent += OnChangeSensitivityY;
            View.OnBtnDefaultClickEvent += OnBtnDefaultClick;
            View.OnBtnGamepadPreviewClickEvent += OnBtnGamepadPreviewClick;

            //если подключен геймпад включаем кнопку превью
            if(CrossPlatformInputManager.IsGamePadConnected)
            {
                // The connection is checked once per enable, so a gamepad plugged in while the
                // page is open stays locked; without a gamepad the container is dimmed to alpha
                // 0.51 and the preview button is disabled.
                View.GamepadBtnPreview.interactable = true;
                View.GamepadSettingsContainer.alpha = 1.0f;
            }
            else
            {
                View.GamepadBtnPreview.interactable = false;
                View.GamepadSettingsContainer.alpha = 0.51f;
            }
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            if (View.OptionsMainController != null)
            {
                View.OptionsMainController.View.gameObject.SetActive(true);
            }

            View.OnBtnBackClickEvent -= OnBtnBackClick;
            View.OnAutoAimSwitchEvent -= OnAutoAimSwitch;
            View.OnAutoAttackSwitchEvent -= OnAutoAttackSwitch;
            View.OnInvAxisYSwitchEvent -= OnInvAxisYSwitch;
            View.OnChangeSensitivityXEvent -= OnChangeSensitivityX;
            View.OnChangeSensitivityYEvent -= OnChangeSensitivityY;
            View.OnBtnDefaultClickEvent -= OnBtnDefaultClick;
            View.OnBtnGamepadPreviewClickEvent -= OnBtnGamepadPreviewClick;

            // Skips removing the observer once the AppController singleton is gone.
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.RemoveObserver(this);
            }
        }
        #endregion UIController

        #region action events

        /// <summary>
        /// Each switch handler writes the new state to the model only while the AppController
        /// singleton is alive; otherwise the change is lost.
        /// </summary>
        private void OnAutoAimSwitch(bool state)
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAim = state;
            }
        }
        private void OnAutoAttackSwitch(bool state)
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAttack = state;
            }
        }
        private void OnInvAxisYSwitch(bool state)
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.InvAxisY = state;
            }
        }
        /// <summary>
        /// The slider events carry no value, so the handler reads the slider's current value when
        /// the event fires.
        /// </summary>
        private void OnChangeSensitivityX()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.SensivityX = View.SensitiveXSlider.value;
            }
        }
        private void OnChangeSensitivityY()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.SensivityY = View.SensitiveYSlider.value;
            }
        }
        private void OnBtnBackClick()
        {
            Close();
        }
        /// <summary>
        /// Sets both sensitivities to 50, turns Y inversion off and turns auto aim and auto attack
        /// on, again only while the singleton is alive.
        /// </summary>
        private void OnBtnDefaultClick()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.SensivityX = 50f;
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.SensivityY = 50f;
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.InvAxisY = false;
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAim = true;
                DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAttack = true;

            }
        }
       private void OnBtnGamepadPreviewClick()
        {
            // Does nothing if the gamepad popup was not registered with the popup manager.
            PopupGamepadControls popupGamepadControls = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGamepadControls>();
            if(popupGamepadControls!=null)
            {
                popupGamepadControls.gameObject.SetActive(true);
            }
        }
        #endregion action events

        #region IObserver impl

        /// <summary>
        /// Ignores notifications from anything other than InputSettings and applies the changed
        /// model to the view again.
        /// </summary>
        public void OnObjectChanged(object observable)
        {
            if (observable is InputSettings)
            {
                View.ApplyModel(observable);
            }
        }
        #endregion IObserver impl

        private void Close()
        {
            this.gameObject.SetActive(false);
        }
    }
}
