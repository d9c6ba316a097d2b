/*
 * Holds look sensitivity, aim assists and axis inversion, and notifies observers from each setter.
 * Save and Load persist these values to PlayerPrefs, and Load assigns the fields directly, so it
 * does not notify.
 */
using UnityEngine;
using CytaVan.Common.Domain;

namespace EvmeTra.Settings{
	public class InputSettings : DomainObject {

		float _sensivityX = 30f;
		public float SensivityX {
			get { return _sensivityX; }
			set {
				_sensivityX = value;
				CommitAndNotify ();
			}
		}

		float _sensivityY = 30.0f;
		public float SensivityY {
			get { return _sensivityY; }
			set {
				_sensivityY = value;
				CommitAndNotify ();
			}
		}

		bool _autoAim = true;
		public bool AutoAim {
			get
			{	
				// Tournament mode forces a false read while the player's own choice stays in
				// _autoAim.
				if (isTournament) {
					return false;
				}
				return _autoAim;
			}
			set {
				_autoAim = value;
				CommitAndNotify ();
			}
		}

		bool _autoAttack = true;
		public bool AutoAttack {
			get
			{ 
				if (isTournament) {
					return false;
				}
				return _autoAttack;
			}
			set {
				_autoAttack = value;
				CommitAndNotify ();
			}
		}

		/// <summary>
		/// Starts true, so AutoAim and AutoAttack read false until IsTournament is set to false;
		/// this setter does not notify.
		/// </summary>
		bool isTournament = true;
		public bool IsTournament {
			get
			{ 
				return isTournament;
			}
			set {
				isTournament = value;
			}
		}

		bool _invAxisX = false;
		public bool InvAxisX {
			get { return _invAxisX; }
			set {
				_invAxisX = value;
				CommitAndNotify ();
			}
		}

		bool _invAxisY = false;
		public bool InvAxisY {
			get { return _invAxisY; }
			set {
				_invAxisY = value;
				CommitAndNotify ();
			}
		}

		public void Save () {
			PlayerPrefs.SetFloat ("sensitiveX", SensivityX);
			PlayerPrefs.SetFloat ("sensitiveY", SensivityY);
			// The backing fields are written instead of the properties, so a tournament-forced
			// false is not saved over the player's choice.
			PlayerPrefs.SetInt ("autoAttack", _autoAttack ? 1 : 0);
			PlayerPrefs.SetInt ("autoAim", _autoAim ? 1 : 0);
			PlayerPrefs.SetInt ("invAxisX", InvAxisX ? 1 : 0);
			PlayerPrefs.SetInt ("invAxisY", InvAxisY ? 1 : 0);
		}

		public void Load () {

			bool resetSens = true;
			if (PlayerPrefs.HasKey ("resetSensitive")) {
				resetSens = PlayerPrefs.GetInt ("resetSensitive") == 1;
			}

			// With no flag or a flag of 1, the current sensitivities overwrite the saved ones and
			// the flag becomes 0; on a fresh object this resets both axes to 30 once.
			if (resetSens) {
				PlayerPrefs.SetInt ("resetSensitive", 0);
				PlayerPrefs.SetFloat ("sensitiveX", SensivityX);
				PlayerPrefs.SetFloat ("sensitiveY", SensivityY);

			}

			if (PlayerPrefs.HasKey ("sensitiveX"))
				_sensivityX = PlayerPrefs.GetFloat ("sensitiveX");
			if (PlayerPrefs.HasKey ("sensitiveY"))
				_sensivityY = PlayerPrefs.GetFloat ("sensitiveY");
			if (PlayerPrefs.HasKey ("autoAim"))
				_autoAim = PlayerPrefs.GetInt ("autoAim") == 1? true : false;

			if (PlayerPrefs.HasKey ("autoAttack"))
				_autoAttack = PlayerPrefs.GetInt ("autoAttack") == 1? true : false;

			if (PlayerPrefs.HasKey ("invAxisX"))
				_invAxisX = PlayerPrefs.GetInt ("invAxisX") == 1? true : false;
			
			if (PlayerPrefs.HasKey ("invAxisY"))
				_invAxisY = PlayerPrefs.GetInt ("invAxisY") == 1? true : false;
		}

	}
}
