/*
 * Shows the player's gold or credit balance in a Text, read from the PlayFab player settings. On
 * enable it subscribes to the store's currency-changed event when a store exists and refreshes
 * once at once. On disable it unsubscribes, but only while the manager singleton is still alive.
 * Updates for the other currency leave the stored number unchanged.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Menu.Shop;

namespace EvmeTra.UI.Common
{
    public class CurrencyValueView : MonoBehaviour
    {
        [SerializeField] private CurrencyType type;
        [SerializeField] private Text currencyValueText;

        /// <summary>
        /// Last balance read. It stays at its previous value, 0 at first, when the currency
        /// dictionary has no entry.
        /// </summary>
        private int value;

        public int Value
        {
            get
            {
                return value;
            }
        }

        private void OnEnable()
        {
            // If the store is null at enable time, the view never subscribes and shows only the
            // balance read at enable.
            if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore != null)
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnVirtualCurrencyChanged += OnVirtualCurrencyChanged;
            if (type == CurrencyType.Golds)
                OnVirtualCurrencyChanged(PlayerCurrencyType.Golds);
            else
            if (type == CurrencyType.Credits)
                OnVirtualCurrencyChanged(PlayerCurrencyType.Credits);
        }

        private void OnDisable()
        {
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore != null)
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnVirtualCurrencyChanged -= OnVirtualCurrencyChanged;
        }

        /// <summary>
        /// Does nothing when player settings are not loaded. Otherwise it updates value only when
        /// the event's currency matches this view's type and the key is present.
        /// </summary>
        private void OnVirtualCurrencyChanged(string currency)
        {
            PlayerSettingsData playerSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSettingsData != null)
            {
                if (type == CurrencyType.Golds && currency == PlayerCurrencyType.Golds)
                {
                    if (playerSettingsData.Currency.ContainsKey(PlayerCurrencyType.Golds))
                        value = playerSettingsData.Currency[PlayerCurrencyType.Golds];
                }
                else
                if (type == CurrencyType.Credits && currency == PlayerCurrencyType.Credits)
                {
                    if (playerSettingsData.Currency.ContainsKey(PlayerCurrencyType.Credits))
                        value = playerSettingsData.Currency[PlayerCurrencyType.Credits];
                }

                // Runs even for a non-matching currency. A Golds view that gets a Credits event
                // rewrites the same gold number.
                currencyValueText.text = value.ToString();
            }
        }
    }
}
