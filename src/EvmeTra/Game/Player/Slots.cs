/*
 * Tracks how many uses remain in each consumable slot and spends them. When stored settings load,
 * each slot's count is set to the player's item amount plus, for MedKit and Grenade, the progress
 * counters, capped by the slot's configured maximum. In ED rooms those two slots have no cap.
 * UseSlot lowers the local count and the matching stored amount, saves it to PlayFab and raises
 * UpdateSlotEvent; CanUseSlot only reads the count.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;

namespace EvmeTra.Game.Player
{
    public class Slots : MonoBehaviour
    {
        [SerializeField] private PlayerSettingsStorage playerSettingsStorage;

        /// <summary>
        /// Null until settings load, so every use check fails before that.
        /// </summary>
        private Dictionary<string, int> slots;

        void Start()
        {
            playerSettingsStorage.OnDataLoaded += OnDataLoaded;
        }

        public bool UseSlot(string name)
        {
            int value = 0;
            return UseSlot(name, ref value);
        }

        /// <summary>
        /// value receives the remaining count after a use, or 0 when the slot is empty; an unknown
        /// name returns false and leaves value as passed.
        /// </summary>
        public bool UseSlot(string name, ref int value)
        {
            if (slots != null && slots.ContainsKey(name))
            {
                value = slots[name];

                if (value > 0)
                {
                    value--;

                    var playerSettings = PlayFabManager.Instance.PlayerSettings;

                    var items = playerSettings.Items;
                    // Items are spent first; the Progress counters for MedKit or Grenade are used
                    // only when the item amount is zero. The local count drops either way.
                    if (items.ContainsKey(name) && items[name].Amount > 0)
                    {
                        items[name].Amount--;
                        PlayFabManager.Instance.SetUserData("Items", Newtonsoft.Json.JsonConvert.SerializeObject(items), true);
                    }
                    else if (name == "MedKit" && playerSettings.Progress.MedKits > 0)
                    {
                        playerSettings.Progress.MedKits--;
                        PlayFabManager.Instance.SetUserData("Progress", Newtonsoft.Json.JsonConvert.SerializeObject(playerSettings.Progress), true);
                    }
                    else if (name == "Grenade" && playerSettings.Progress.Grenades > 0)
                    {
                        playerSettings.Progress.Grenades--;
                        PlayFabManager.Instance.SetUserData("Progress", Newtonsoft.Json.JsonConvert.SerializeObject(playerSettings.Progress), true);
                    }

                    slots[name] = value;
                    bl_EventHandler.UpdateSlotEvent(name, value);

                    return true;
                }
            }

            return false;
        }

        public bool CanUseSlot(string name)
        {
            if (slots != null && slots.ContainsKey(name) && slots[name] > 0)
            {
                return true;
            }
            return false;
        }

        private void OnDataLoaded(PlayerSettingsData playerSettings)
        {
            // A copy, so writing counts here never changes the configured maxima in
            // playerSettings.Slots.
            slots = new Dictionary<string, int>(playerSettings.Slots);

            foreach (string k in playerSettings.Slots.Keys)
            {
				if (k == "MedKit" || k == "Grenade")
				{
                    // In an ED room the cap for MedKit and Grenade becomes int.MaxValue, so the
                    // count is limited only by what the player owns.
                    if (PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties.ContainsKey("GameMode"))
                    {
                        string gameMode = (string) PhotonNetwork.room.CustomProperties["GameMode"];
                        if (gameMode == GameMode.ED.ToString())
                        {
                            // Exclude for ED Mode
                            slots[k] = int.MaxValue;
                        }
                    }
					
				}

                int MaxValue = slots[k];

                int value = 0;
                if (playerSettings.Items.ContainsKey(k))
                {
                    value = playerSettings.Items[k].Amount;
                }

                if (k == "MedKit")
                {
                    value += playerSettings.Progress.MedKits;
                }
                else if (k == "Grenade")
                {
                    value += playerSettings.Progress.Grenades;
                }

                // For example, a cap of 3 with 2 items and 4 progress medkits gives min(6, 3) = 3.
                value = Mathf.Min(value, MaxValue);

                bl_EventHandler.UpdateSlotEvent(k, value);
                slots[k] = value;
            }
        }
    }
}
