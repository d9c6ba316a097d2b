/*
 * Shows whether a damage or experience boost is running and counts down its remaining time. On
 * every physics step, FixedUpdate fetches the boost's saved state from the player settings, keyed
 * by the enum name, and looks for a matching boost item in the PlayFab inventory. The item's
 * expiration sets the end time, or the saved timestamp does when no item is found. The Activated
 * setter keeps the active and inactive objects in step, and when the countdown runs out the saved
 * timestamp is cleared and the tile goes inactive.
 */
using System;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
	public class EquipmentLoadoutBoostTile : MonoBehaviour
	{
		[Serializable]
		public enum Type
		{
			BoostDamage,
			BoostExperience
		}

		[SerializeField]
		private GameObject activeState;

		[SerializeField]
		private GameObject inactiveState;

		[SerializeField]
		private Text countdown;

		[SerializeField]
		private Type type;

		/// <summary>
		/// Maps the tile's Type to the cached inventory boost; each property loads lazily and stays
		/// null until the inventory holds a matching item.
		/// </summary>
		private ItemInstance BoostActivated(Type boostType)
		{
			if (boostType == Type.BoostDamage)
			{
				return BoostDmgInInventory;
			}
			if (boostType == Type.BoostExperience)
			{
				return BoostExpInInventory;
			}
			return null;
		}

		private ItemInstance boostDmgInInventory;
	
		private ItemInstance BoostDmgInInventory
		{
			get
			{
				if (boostDmgInInventory == null)
				{
					GetItemsFromInventory();
				}
				return boostDmgInInventory;
			}
		}

		private ItemInstance boostExpInInventory;

		private ItemInstance BoostExpInInventory
		{
			get
			{
				if (boostExpInInventory == null)
				{
					GetItemsFromInventory();
				}
				return boostExpInInventory;
			}
		}

		/// <summary>
		/// Scans the inventory for items of class Boost and matches each one to its settings entry
		/// by item ID. It caches the item under that entry's boost type, so a later matching item
		/// overwrites an earlier one. If the inventory is not loaded, it returns early and the
		/// caches stay null.
		/// </summary>
		private void GetItemsFromInventory()
		{
			var inventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory;
			if (inventory == null)
			{
				return;
			}

			foreach (var item in DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory)
			{
				if (item.ItemClass == "Boost")
				{
					foreach (BoostInitSettings boost in DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings["Boosts"])
					{
						if (boost.ItemID == item.ItemId)
						{
							if (boost.BoostType == BoostTypes.Exp)
							{
								boostExpInInventory = item;
								break;
							}
							if (boost.BoostType == BoostTypes.Damage)
							{
								boostDmgInInventory = item;
								break;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Filled in Awake from the serialized type and used as the key into the player settings
		/// item map.
		/// </summary>
		private string boostKey = string.Empty;
		private bool activated = false;
		private ItemState boostState = null;

		private DateTime timestamp = default(DateTime);
		private TimeSpan timeSpan = default (TimeSpan);

		/// <summary>
		/// Calling the setter with the current false value puts the active and inactive objects
		/// into a consistent starting state.
		/// </summary>
		private void Awake()
		{
			boostKey = type.ToString();
			Activated = activated;
		}

		private bool Activated
		{
			set
			{
				activated = value;
				activeState.SetActive(activated);
				inactiveState.SetActive(!activated);
			}
		}

		private bool GetCountdown(out TimeSpan timeSpan)
		{
			// Positive remaining seconds mean the boost is still running; for example, an end time
			// 90 s after UtcNow yields 90 seconds and true, and once that time is reached the
			// result is false.
			timeSpan = timestamp.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
			return timeSpan.TotalSeconds > 0;
		}

		private void FixedUpdate()
		{
			PlayerSettingsData Settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

			// The state is fetched only once; after that the same ItemState object is reused and
			// changed below.
			if (Settings != null && boostState == null)
			{
				Settings.Items.TryGetValue(boostKey, out boostState);
			}

			ItemInstance itemInstance = BoostActivated(type);

			if (boostState != null)
			{
				if (!activated && (boostState.Timestamp > 0 || itemInstance != null))
				{
					if (itemInstance != null)
					{
						// Remaining time is measured against server time but anchored to UtcNow,
						// so it uses the same clock as GetCountdown; for example, an expiration 10
						// min after ServerDateTime puts the end 10 min after UtcNow.
						DateTime now = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime;
						timeSpan = itemInstance.Expiration.Value - now;
						timestamp = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow.AddSeconds(timeSpan.TotalSeconds);
					}
					else
					{
						timestamp = bl_UtilityHelper.GetDateTime(boostState.Timestamp);
					}
					Activated = true;
				}
				else if (activated && boostState.Timestamp == 0 && itemInstance == null)
				{
					Activated = false;
				}

				if(activated)
				{
					if (GetCountdown(out timeSpan))
					{
						countdown.text = bl_UtilityHelper.GetTimeFormat(timeSpan);
					}
					else
					{
						// Zeroing the timestamp in the shared state object keeps the activation
						// branch from restarting the tile, unless an inventory boost item is still
						// cached.
						countdown.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
						boostState.Timestamp = 0;
						Activated = false;
					}
				}
			}
		}
	}
}
