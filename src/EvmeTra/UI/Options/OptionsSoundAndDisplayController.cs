/*
 * Controller for the sound and display page. While enabled it observes the app's AudioSettings, so
 * each change reported to it is pushed back into the view, and it hides the main options panel
 * when one is linked. Slider events write 0–100 slider values into AudioSettings as 0–1 fractions.
 * Voice pitch is mapped into the settings' pitch range and shared with the Photon room. Blood,
 * post-effects and quality controls write straight to the QualityController singleton. Disable
 * restores the main panel and drops the subscriptions and the observer registration.
 */
using CytaVan.Common.Domain.Observer;
using CytaVan.Common.UI;
using EvmeTra.App;
using EvmeTra.Settings;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;

namespace EvmeTra.UI.Options
{
    public class OptionsSoundAndDisplayController : UIController<OptionsSoundAndDisplayView>, IObserver
    {
        protected override void _OnEnable()
        {
            base._OnEnable();

            // Registering as observer and then applying the model once fills the sliders with the
            // current values right away, before any change notification arrives.
            DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.AddObserver(this);
            this.View.ApplyModel(DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings);

            // The main panel link is optional here; with none set, the page opens and closes
            // without touching that panel.
            if (this.View.OptionsMainController != null)
            {
                this.View.OptionsMainController.View.gameObject.SetActive(false);
            }

            View.OnBtnBackClickEvent += OnBtnBackClick;
            View.OnChangeMusicVolumeEvent += OnChangeMusicVolume;
            View.OnChangeSoundVolumeEvent += OnChangeSoundVolume;
            View.OnChangeVoiceVolumeEvent += OnChangeVoiceVolume;
            View.OnChangeVoicePitchEvent += OnChangeVoicePitch;
            View.OnChangeMicVolumeEvent += OnChangeMicVolume;
            View.OnSwitchBloodFxEvent += OnSwitchBloodFx;
            View.OnSwitchPostFxEvent += OnSwitchPostFx;
            View.OnIncreaseQualityClickEvent += OnIncreaseQualityClick;
            View.OnDecreaseQualityClickEvent += OnDecreaseQualityClick;
            View.OnBtnDefaultClickEvent += OnBtnDefaultClick;

            // The switch and quality widgets are reloaded from QualityController on every enable,
            // so they show the current global values rather than the view's last state.
            View.BloodFX.SetActive(DontDestroyMonoSingleton<QualityController>.Instance.UseGlobalBlood);
            View.PostFX.SetActive(DontDestroyMonoSingleton<QualityController>.Instance.UseGlobalPostFx);
            View.StatesQuality.Set((TypeQuality)DontDestroyMonoSingleton<QualityController>.Instance.DeviceQualitySettings);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            if (this.View.OptionsMainController != null)
            {
                this.View.OptionsMainController.View.gameObject.SetActive(true);
            }
            View.OnBtnBackClickEvent -= OnBtnBackClick;
            View.OnChangeMusicVolumeEvent -= OnChangeMusicVolume;
            View.OnChangeSoundVolumeEvent -= OnChangeSoundVolume;
            View.OnChangeVoiceVolumeEvent -= OnChangeVoiceVolume;
            View.OnChangeVoicePitchEvent -= OnChangeVoicePitch;
            View.OnChangeMicVolumeEvent -= OnChangeMicVolume;
            View.OnSwitchBloodFxEvent -= OnSwitchBloodFx;
            View.OnSwitchPostFxEvent -= OnSwitchPostFx;
            View.OnIncreaseQualityClickEvent -= OnIncreaseQualityClick;
            View.OnDecreaseQualityClickEvent -= OnDecreaseQualityClick;
            View.OnBtnDefaultClickEvent -= OnBtnDefaultClick;

            // Observer removal is skipped when the AppController singleton is no longer alive.
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.RemoveObserver(this);
            }
        }

        public void OnChangeMusicVolume()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                // Sliders run 0–100 while settings store a 0–1 fraction, so a slider value of 75
                // becomes 0.75.
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.MusicVolume = View.MusicVolumeSlider.value / 100f;
            }
        }

        public void OnChangeSoundVolume()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.SoundsVolume = View.VolumeSoundSlider.value / 100f;
            }
        }

        public void OnChangeVoiceVolume()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.VoiceVolume = View.VolumeVoiceSlider.value / 100f;
            }
        }

        public void OnChangeVoicePitch()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                // Maps the slider position into MinVoicePitch..MaxVoicePitch. With maxValue 100
                // and value 25, normalized is 0.25, and a range of 0.5 to 1.5 gives 0.75. The
                // division treats the slider as starting at 0, and Mathf.Lerp clamps normalized to
                // 0..1.
                float normalized = View.PitchVoiceSlider.value / View.PitchVoiceSlider.maxValue;
                EvmeTra.Settings.AudioSettings settings = DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings;
                settings.VoicePitch = Mathf.Lerp(settings.MinVoicePitch, settings.MaxVoicePitch, normalized);

                // notify others about our voice pitch
                if (PhotonNetwork.inRoom && PhotonNetwork.player != null)
                {
                    // This runs only while in a room with a local player. The pitch goes into the
                    // player's Photon custom properties under "VoicePitch", where other clients
                    // can read it.
                    ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                    props.Add("VoicePitch", settings.VoicePitch);

                    PhotonNetwork.player.SetCustomProperties(props, null, false);
                }
            }
        }

        public void OnChangeMicVolume()
        {
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.MicVolume = View.VolumeMicSlider.value / 100f;
            }
        }

        private void OnBtnBackClick()
        {
            this.Close();
        }

        /// <summary>
        /// Observer callback: only AudioSettings notifications refresh the view, and any other
        /// observable is ignored.
        /// </summary>
        public void OnObjectChanged(object observable)
        {
            if (observable is EvmeTra.Settings.AudioSettings)
            {
                this.View.ApplyModel(observable);
            }
        }

        /// <summary>
        /// Writes the global setting and mirrors it on the switch; the defaults button reuses this.
        /// </summary>
        private void OnSwitchBloodFx(bool state)
        {
            DontDestroyMonoSingleton<QualityController>.Instance.UseGlobalBlood = state;
            View.BloodFX.SetActive(state);
        }

        private void OnSwitchPostFx(bool state)
        {
            DontDestroyMonoSingleton<QualityController>.Instance.UseGlobalPostFx = state;
            View.PostFX.SetActive(state);
        }

        /// <summary>
        /// Steps up one level at a time and stops at ULTRA, so level 1 becomes 2. The decrease
        /// handler stops at 0, which keeps the level within 0 to ULTRA.
        /// </summary>
        private void OnIncreaseQualityClick()
        {
            if (View.StatesQuality.TypeQuality == TypeQuality.ULTRA)
            {
                return;
            }

            var newStatesQuality = (int)View.StatesQuality.TypeQuality + 1;
            this.SetStateQuality(newStatesQuality);
        }

        private void OnDecreaseQualityClick()
        {
            if ((int)View.StatesQuality.TypeQuality == 0)
            {
                return;
            }

            var newStatesQuality = (int)View.StatesQuality.TypeQuality - 1;
            this.SetStateQuality(newStatesQuality);
        }

        /// <summary>
        /// Defaults are the lowest quality level, post effects off, blood on, sound, music and
        /// voice at full volume, mic at DefMicVolume and pitch 1. Quality and effects are reset
        /// even when AppController is not alive, but audio values only when it is.
        /// </summary>
        private void OnBtnDefaultClick()
        {
            this.SetStateQuality(0);
            this.OnSwitchPostFx(false);
            this.OnSwitchBloodFx(true);

            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.SoundsVolume = 1f;
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.MusicVolume = 1f;
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.VoiceVolume = 1f;
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.MicVolume = DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.DefMicVolume;
                DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings.VoicePitch = 1f;
            }
        }

        /// <summary>
        /// The stepper is updated first. Its buttons then stay locked while the level is written to
        /// DeviceQualitySettings as a byte, and are unlocked once that write returns.
        /// </summary>
        private void SetStateQuality(int newStatesQuality)
        {
            View.StatesQuality.Set((TypeQuality)newStatesQuality);
            View.StatesQuality.LockButtons(true);
             DontDestroyMonoSingleton<QualityController>.Instance.DeviceQualitySettings = (byte)newStatesQuality;
            View.StatesQuality.LockButtons(false);
        }

        /// <summary>
        /// Close only deactivates this GameObject; nothing in this method shows the main panel
        /// again.
        /// </summary>
        private void Close()
        {
            this.gameObject.SetActive(false);
        }
    }
}
