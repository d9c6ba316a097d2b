/*
 * Application settings model that owns the input settings, audio settings and wallet, and observes
 * all three. The constructor registers the model as observer and loads both settings objects.
 * Apply commits them, and any change reported to OnObjectChanged saves the settings object that
 * reported it.
 */
using CytaVan.Common.Domain;
using CytaVan.Common.Domain.App;
using CytaVan.Common.Domain.Observer;
using EvmeTra.Settings;
using AudioSettings = EvmeTra.Settings.AudioSettings;
using InputSettings = EvmeTra.Settings.InputSettings;

namespace EvmeTra.App
{
	public class AppModel : DomainObject, IObserver
	{
		private Version _version;
		private InputSettings _inputSetting;
		private AudioSettings _audioSettings;

		public AppModel()
		{
			// There is no setter, so the version stays V0_0_0.
			_version = Version.V0_0_0;
			_inputSetting = new InputSettings();
			_inputSetting.AddObserver(this);
			_audioSettings = new AudioSettings();
			_audioSettings.AddObserver(this);

			Wallet = new Wallet();
			Wallet.AddObserver(this);

			Initialize();
		}

		public Version Version
		{
			get { return _version; }
		}
		public Wallet Wallet { get; private set; }
		public InputSettings InputSettings
		{
			get { return _inputSetting; }
		}

		public AudioSettings AudioSettings
		{
			get { return _audioSettings; }
		}

		public void Apply()
		{
			// AppController.Start calls Apply after the model is built.
			_inputSetting.CommitAndNotify();
			_audioSettings.CommitAndNotify();
		}

		private void Initialize()
		{
			_inputSetting.Load();
			_audioSettings.Load();
		}

		// Saves settings when they change
		public void OnObjectChanged(object observable)
		{
			// Wallet changes match neither type, so they are not saved here.
			if (observable is InputSettings)
			{
				(observable as InputSettings).Save();
			}
			if (observable is AudioSettings)
			{
				(observable as AudioSettings).Save();
			}
		}
	} // class
} //namespace
