using System;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;

namespace EvmeTra.Game.Player
{
    /// <summary>
    /// Hands the player's settings to the components that show them. PlayFabStore marks freshly
    /// loaded settings with updateNeeded; the first storage to see the mark counts a new load, and
    /// every storage tells its listeners once per load (a storage enabled later catches up on its
    /// first frame).
    /// </summary>
    public class PlayerSettingsStorage : MonoBehaviour
    {
        private static int _loads;
        private int _seenLoads;

        public event Action<PlayerSettingsData> OnDataLoaded;

        /// <summary>
        /// The loaded settings, or null before the first load.
        /// </summary>
        public PlayerSettingsData Settings
        {
            get
            {
                return DontDestroyMonoSingleton<PlayFabManager>.IsAlive ? DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings : null;
            }
        }

        /// <summary>
        /// Sends the current settings to the listeners now, e.g. after the code changed them.
        /// </summary>
        public void NotifyListeners()
        {
            if (OnDataLoaded != null)
            {
                OnDataLoaded(Settings);
            }
        }

        private void Update()
        {
            var settings = Settings;
            if (settings == null)
            {
                return;
            }
            if (settings.updateNeeded)
            {
                settings.updateNeeded = false;
                _loads++;
            }
            if (_seenLoads != _loads)
            {
                _seenLoads = _loads;
                NotifyListeners();
            }
        }
    }
}
