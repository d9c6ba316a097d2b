/*
 * Serializable helpers for toggle-style UI: TwoStatesObject shows one of two objects for a flag,
 * and OnOff drives three such pairs from one flag.
 */
using System;
using EvmeTra.Settings;
using CytaVan.Common.UI;
using CytaVan.Common.Domain.Observer;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;

namespace EvmeTra.UI.Options
{
    [Serializable]
    public class TwoStatesObject
    {
        public GameObject _enableState;
        public GameObject _disableState;

        /// <summary>
        /// Turns both objects off, then turns on the enabled object for true or the disabled one
        /// for false; the disabled object is optional, so false with none assigned leaves nothing
        /// shown.
        /// </summary>
        public void SetActive(bool state)
        {
            _enableState.SetActive(false);
            if (_disableState != null)
            {
                _disableState.SetActive(false);
            }

            if (state)
            {
                _enableState.SetActive(true);
            }

            if (!state && _disableState != null)
            {
                _disableState.SetActive(true);
            }
        }
    }

    [Serializable]
    public class OnOff
    {
        public TwoStatesObject Next;
        public TwoStatesObject Previous;
        public TwoStatesObject Label;

        public void SetActive(bool state)
        {
            // Next gets the opposite flag: for true, Previous and Label show their enabled objects
            // and Next shows its disabled one.
            Next.SetActive(!state);
            Previous.SetActive(state);
            Label.SetActive(state);
        }
    }
}
