/*
 * Options page view for control settings. It holds the sensitivity sliders and texts, the
 * auto-aim, auto-attack and inverted-Y switches and the gamepad preview widgets, and exposes them
 * read-only. UI actions reach it through the public On... methods, each of which raises a matching
 * event for whatever controller has subscribed; the view itself changes no settings. When handed
 * an InputSettings model it fills in its widgets. Each frame it turns a release of the
 * "SettingsBack" input into the same back event the back button raises.
 */
using CytaVan.Common.UI;
using EvmeTra.App;
using EvmeTra.Settings;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace EvmeTra.UI.Options
{
    public class OptionsControlsView : UIView
    {
        [SerializeField]
        private Text sensitivityTextX;

        [SerializeField]
        private Text sensitivityTextY;

        [SerializeField]
        private Slider sensitiveXSlider;

        [SerializeField]
        private Slider sensitiveYSlider;

        [SerializeField]
        private OnOff autoAim;

        [SerializeField]
        private OnOff autoAttack;

        [SerializeField]
        private OnOff invAxisY;

        [SerializeField]
        private OptionsMainController optionsMainController;

        [SerializeField]
        private CanvasGroup gamepadSettingsContainer;

        [SerializeField]
        private Button gamepadBtnPreview;

        /// <summary>
        /// Exposed read-only so a controller can read slider values and drive the widgets while the
        /// fields themselves are only assigned in the Inspector.
        /// </summary>
        public Slider SensitiveXSlider
        {
            get
            {
                return sensitiveXSlider;
            }
        }

        public Slider SensitiveYSlider
        {
            get
            {
                return sensitiveYSlider;
            }
        }

        public OnOff AutoAim
        {
            get
            {
                return autoAim;
            }
        }

        public OnOff AutoAttack
        {
            get
            {
                return autoAttack;
            }
        }

        public OnOff InvAxisY
        {
            get
            {
                return invAxisY;
            }
        }

        public OptionsMainController OptionsMainController
        {
            get
            {
                return optionsMainController;
            }

        }

        public CanvasGroup GamepadSettingsContainer
        {
            get
            {
                return gamepadSettingsContainer;
            }
        }

        public Button GamepadBtnPreview
        {
            get
            {
                return gamepadBtnPreview;
            }
        }

        public System.Action OnBtnBackClickEvent;
        /// <summary>
        /// Every On... method below follows one pattern: raise the matching event if a handler is
        /// attached, otherwise do nothing. The Switch variants pass the new on/off state through
        /// unchanged.
        /// </summary>
        public void OnBtnBackClick()
        {
            if (this.OnBtnBackClickEvent != null)
            {
                this.OnBtnBackClickEvent();
            }
        }

        public System.Action<bool> OnAutoAimSwitchEvent;
        public void OnAutoAimSwitch(bool state)
        {
            if (this.OnAutoAimSwitchEvent != null)
            {
                this.OnAutoAimSwitchEvent(state);
            }
        }

        public System.Action<bool> OnAutoAttackSwitchEvent;
        public void OnAutoAttackSwitch(bool state)
        {
            if (this.OnAutoAttackSwitchEvent != null)
            {
                this.OnAutoAttackSwitchEvent(state);
            }
        }

        public System.Action<bool> OnInvAxisYSwitchEvent;
        public void OnInvAxisYSwitch(bool state)
        {
            if (this.OnInvAxisYSwitchEvent != null)
            {
                this.OnInvAxisYSwitchEvent(state);
            }
        }

        public System.Action OnChangeSensitivityXEvent;
        /// <summary>
        /// The sensitivity events carry no value, so a handler has to read the current value from
        /// SensitiveXSlider or SensitiveYSlider itself.
        /// </summary>
        public void OnChangeSensitivityX()
        {
            if (this.OnChangeSensitivityXEvent != null)
            {
                this.OnChangeSensitivityXEvent();
            }
        }

        public System.Action OnChangeSensitivityYEvent;
        public void OnChangeSensitivityY()
        {
            if (this.OnChangeSensitivityYEvent != null)
            {
                this.OnChangeSensitivityYEvent();
            }
        }

        public System.Action OnBtnDefaultClickEvent;
        public void OnBtnDefaultClick()
        {
            if (this.OnBtnDefaultClickEvent != null)
            {
                this.OnBtnDefaultClickEvent();
            }
        }

        public System.Action OnBtnGamepadPreviewClickEvent;
        public void OnBtnGamepadPreviewClick()
        {
            if (this.OnBtnGamepadPreviewClickEvent != null)
            {
                this.OnBtnGamepadPreviewClickEvent();
            }
        }

        protected override void OnApplyModel(object model)
        {
            base.OnApplyModel(model);

            if (model is InputSettings)
            {
                // The type check only picks this branch: the values shown are read from the
                // app-wide InputSettings held by AppController, not from the object passed in.
                InputSettings settings = DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings;
                // Format "00" pads to at least two digits, so a value of 7 shows as "07%" and 100
                // as "100%".
                this.sensitivityTextX.text = settings.SensivityX.ToString("00") + "%";
                this.sensitivityTextY.text = settings.SensivityY.ToString("00") + "%";
                // Setting Slider.value raises the slider's onValueChanged in Unity, so any handler
                // wired to it also runs during this apply.
                this.sensitiveYSlider.value = settings.SensivityY;
                this.sensitiveXSlider.value = settings.SensivityX;
                this.autoAttack.SetActive(settings.AutoAttack);
                this.autoAim.SetActive(settings.AutoAim);

                // In tournament mode the Next, Previous and Label parts of the auto-attack and
                // auto-aim switches are hidden, while the on/off state set above still applies.
                if (settings.IsTournament)
                {
                    this.autoAttack.Next.SetActive(false);
                    this.autoAttack.Previous.SetActive(false);
                    this.autoAttack.Label.SetActive(false);

                    this.autoAim.Next.SetActive(false);
                    this.autoAim.Previous.SetActive(false);
                    this.autoAim.Label.SetActive(false);
                }

                this.invAxisY.SetActive(settings.InvAxisY);
            }
        }

        private void Update()
        {
            // Polled every frame; releasing this cross-platform input button takes the same path
            // as clicking back, so it does nothing when no back handler is subscribed.
            if (CrossPlatformInputManager.GetButtonUp("SettingsBack"))
            {
                this.OnBtnBackClick();
            }
        }
    }
}
