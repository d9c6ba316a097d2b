/*
 * Holds quality and anisotropic values that notify observers on every change; Save and Load have
 * empty bodies, so neither value is stored.
 */
using UnityEngine;
using CytaVan.Common.Domain;

namespace EvmeTra.Settings{
	public class GraphicSettings : DomainObject {

		int _quality = 1;
		public int Quality {
			get { return _quality; }
			set {
				_quality = value;
				CommitAndNotify ();
			}
		}

		int _anisotropic = 0;
		public int Anisotropic {
			get { return _anisotropic; }
			set {
				_anisotropic = value;
				CommitAndNotify ();
			}
		}

		public void Save () {
		}

		public void Load () {
		}

	}
}
