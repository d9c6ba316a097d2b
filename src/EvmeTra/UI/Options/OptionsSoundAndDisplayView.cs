/*
 * Provides the sound-and-display options screen: audio sliders with their labels, a quality
 * selector and two on/off switches. UI callbacks reach the public On... methods, which invoke the
 * matching Action fields only when a handler is set. OnApplyModel copies an AudioSettings model
 * into the sliders and their labels. Update treats a release of the "SettingsBack" input as a back
 * click. StatesQuality keeps the selected quality level and shows or hides the label, hint icon
 * and arrow buttons that belong to it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using CytaVan.Common.UI;
using CytaVan.Core;
using EvmeTra.Settings;

namespace EvmeTra.UI.Options
{

    /// <summary>
    /// Serializable so its public fields can be assigned in the inspector. typeQuality is private
    /// without SerializeField, so it changes only through Set.
    /// </summary>
    [Serializable]
    public class StatesQuality
    {
        private EvmeTra.UI.Options.TypeQuality typeQuality;      
        public Text Label;
        public GameObject iconHint;
        public EvmeTra.UI.Options.TwoStatesObject Next, Previous;
        
        public EvmeTra.UI.Options.TypeQuality TypeQuality { get { return typeQuality; } }

        /// <summary>
        /// Shows the hint icon for HIGH and ULTRA and sets the label key to "settings_title_" plus
        /// the lowercase level name, so HIGH becomes "settings_title_high". Next is hidden at ULTRA
        /// and Previous at AUTO, so those two levels are the ends of the range.
        /// </summary>
        public void Set(EvmeTra.UI.Options.TypeQuality type)
        {
            typeQuality = type;
            iconHint.SetActive(typeQuality == EvmeTra.UI.Options.TypeQuality.HIGH || typeQuality == EvmeTra.UI.Options.TypeQuality.ULTRA);
            // Label must carry a LocalizationTextUI component.
            Label.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = "settings_title_" + typeQuality.ToString().ToLower();
            Next.SetActive(typeQuality != EvmeTra.UI.Options.TypeQuality.ULTRA);
            Previous.SetActive(typeQuality != EvmeTra.UI.Options.TypeQuality.AUTO);
        }

        /// <summary>
        /// Passing true disables the Button on each arrow's enabled-state object, and false enables
        /// it again. An arrow without a Button is skipped.
        /// </summary>
        public void LockButtons(bool state)
        {
            var nextButton = Next._enableState.GetComponent<Button>();
            if (nextButton!= null)
            {
                nextButton.enabled = !state;
            }
            var previousButton = Previous._enableState.GetComponent<Button>();
            if (previousButton != null)
            {
                previousButton.enabled = !state;
            }
        }
    }

    public class OptionsSoundAndDisplayView : CytaVan.Common.UI.UIView
    {
        [SerializeField]
        private OptionsMainController optionsMainController;
        [SerializeField]
        private Text volumeMusicText;
        [SerializeField]
        private Text volumeSoundsText;
        [SerializeField]
        private Text volumeVoiceText;
        [SerializeField]
        private Text volumeMicText;
        [SerializeField]
        private Text pitchVoiceText;
        [SerializeField]
        private Slider musicVolumeSlider;
        [SerializeField]
        private Slider volumeSoundSlider;
        [SerializeField]
        private Slider volumeVoiceSlider;
        [SerializeField]
        private Slider pitchVoiceSlider;
        [SerializeField]
        private Slider volumeMicSlider;
        [SerializeField]
        private StatesQuality statesQuality;
        [SerializeField]
        private OnOff bloodFX;
        [SerializeField]
        private OnOff postFX;

        /// <summary>
        /// Each of these is invoked by its matching public method. A field with no handler makes
        /// that method do nothing.
        /// </summary>
        public Action OnBtnBackClickEvent;
        public Action OnChangeMusicVolumeEvent;
        public Action OnChangeSoundVolumeEvent;
        public Action OnChangeVoiceVolumeEvent;
        public Action OnChangeVoicePitchEvent;
        public Action OnChangeMicVolumeEvent;
        public Action<bool> OnSwitchPostFxEvent;
        public Action<bool> OnSwitchBloodFxEvent;
        public Action OnDecreaseQualityClickEvent;
        public Action OnIncreaseQualityClickEvent;
        public Action OnBtnDefaultClickEvent;

        public OptionsMainController OptionsMainController { get { return optionsMainController; } }
        public Slider MusicVolumeSlider { get { return musicVolumeSlider; } }
        public Slider VolumeSoundSlider { get { return volumeSoundSlider; } }
        public Slider VolumeVoiceSlider { get { return volumeVoiceSlider; } }
        public Slider PitchVoiceSlider { get { return pitchVoiceSlider; } }
        public Slider VolumeMicSlider { get { return volumeMicSlider; } }

        public StatesQuality StatesQuality { get { return statesQuality; } }
        public OnOff BloodFX { get { return bloodFX; } }
        public OnOff PostFX { get { return postFX; } }

        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }

        public void OnChangeMusicVolume()
        {
            if (OnChangeMusicVolumeEvent != null)
            {
                OnChangeMusicVolumeEvent();
            }
        }

        public void OnChangeSoundVolume()
        {
            if (OnChangeSoundVolumeEvent != null)
            {
                OnChangeSoundVolumeEvent();
            }
        }

        public void OnChangeVoiceVolume()
        {
            if (OnChangeVoiceVolumeEvent != null)
            {
                OnChangeVoiceVolumeEvent();
            }
        }

        public void OnChangeVoicePitch()
        {
            if (OnChangeVoicePitchEvent != null)
            {
                OnChangeVoicePitchEvent();
            }
        }

        public void OnChangeMicVolume()
        {
            if (OnChangeMicVolumeEvent != null)
            {
                OnChangeMicVolumeEvent();
            }
        }
        
        /// <summary>
        /// The two switch methods pass the new on/off state on to their handlers.
        /// </summary>
        public void OnSwitchPostFx(bool state)
        {
            if (OnSwitchPostFxEvent != null)
            {
                OnSwitchPostFxEvent(state);
            }
        }

        public void OnSwitchBloodFx(bool state)
        {
            if (OnSwitchBloodFxEvent != null)
            {
                OnSwitchBloodFxEvent(state);
            }
        }

        public void OnDecreaseQualityClick()
        {
            if (OnDecreaseQualityClickEvent != null)
            {
                OnDecreaseQualityClickEvent();
            }
        }

        public void OnIncreaseQualityClick()
        {
            if (OnIncreaseQualityClickEvent != null)
            {
                OnIncreaseQualityClickEvent();
            }
        }

        public void OnBtnDefaultClick()
        {
            if (OnBtnDefaultClickEvent != null)
            {
                OnBtnDefaultClickEvent();
            }
        }

        /// <summary>
        /// Only an AudioSettings model is applied. Any other model gets only the base handling.
        /// </summary>
        protected override void OnApplyModel(object model)
        {
            base.OnApplyModel(model);

            if (model is EvmeTra.Settings.AudioSettings)
            {
                EvmeTra.Settings.AudioSettings audioSettingsModel = (EvmeTra.Settings.AudioSettings)model;

                // Volumes are scaled by 100 for the slider, and the label uses the slider value
                // with format "00". For example, 0.05 gives 5 and "05%", and 1 gives "100%".
                musicVolumeSlider.value = audioSettingsModel.MusicVolume * 100;
                volumeMusicText.text = musicVolumeSlider.value.ToString("00") + "%";

                volumeSoundSlider.value = audioSettingsModel.SoundsVolume * 100;                
                volumeSoundsText.text = volumeSoundSlider.value.ToString("00") + "%";

                // The voice, pitch and mic controls are optional: each block is skipped unless
                // both its slider and its label are assigned. Music and sound have no such check.
                if (volumeVoiceSlider != null && volumeVoiceText != null)
                {
                    volumeVoiceSlider.value = audioSettingsModel.VoiceVolume * 100;
                    volumeVoiceText.text = volumeVoiceSlider.value.ToString("00") + "%";
                }

                if(pitchVoiceSlider != null && pitchVoiceText != null)
                {
                    var pitch = audioSettingsModel.VoicePitch;
                    // Maps the pitch linearly from the range MinVoicePitch to MaxVoicePitch onto 0
                    // to maxValue. Example: min 0.5, max 1.5, pitch 1.0 and maxValue 100 give 50,
                    // and the label shows "1.00".
                    pitchVoiceSlider.value = ((pitch - audioSettingsModel.MinVoicePitch) / (audioSettingsModel.MaxVoicePitch - audioSettingsModel.MinVoicePitch)) * pitchVoiceSlider.maxValue;
                    pitchVoiceText.text = pitch.ToString("F2");
                }

                if (volumeMicSlider != null && volumeMicText != null)
                {
                    volumeMicSlider.value = audioSettingsModel.MicVolume * 100;
                    volumeMicText.text = volumeMicSlider.value.ToString("00") + "%";
                }
            }
        }

        /// <summary>
        /// Polled every frame. GetButtonUp is true only in the frame the button is released, so one
        /// press gives one back click.
        /// </summary>
        void Update()
        {
            if (CrossPlatformInputManager.GetButtonUp("SettingsBack"))
            {
                OnBtnBackClick();
            }
        }
    }

}
