/*
 * Shows the player's count and slot value for one consumable type. UpdateView reads PlayerSettings
 * through the PlayFab manager and does nothing until that singleton exists and the settings are
 * loaded. GetAmount relies on that check because it uses the settings without guarding them.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
	public class EquipmentLoadoutConsumableTile : MonoBehaviour
	{
		[SerializeField]
		private Text amountText;

		[SerializeField]
		private ConsumableItemType type;

		[SerializeField]
		private Text slotsText;

		[SerializeField]
		private GameObject warning;

		[SerializeField]
		private Color emptySlotColor = Color.black;

		[SerializeField]
		private Color fullSlotColor = Color.white;

		[SerializeField]
		private string amountPrefix = "x";

		[SerializeField]
		private string slotsTextFormat = string.Empty;

		/// <summary>
		/// The total is the stored item amount plus the progress counter for med kits or grenades;
		/// for example, 2 stored grenades plus 3 in progress give 5, shown as x5 with the default
		/// prefix.
		/// </summary>
		private int GetAmount(ConsumableItemType type)
		{
			var settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;


			ItemState itemState = null;
			var amount = 0;
			if (settings.Items.TryGetValue(type.ToString(), out itemState))
			{
				amount += itemState.Amount;
			}

			if (type == ConsumableItemType.MedKit)
			{
				amount += settings.Progress.MedKits;
			}
			else if (type == ConsumableItemType.Grenade)
			{
				amount += settings.Progress.Grenades;
			}

			return amount;
		}

		public void UpdateView()
		{
			if (!DontDestroyMonoSingleton<PlayFabManager>.IsAlive || DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings == null)
			{
				return;
			}

			var amount = GetAmount(type);
			amountText.text = amountPrefix + amount;

			if (warning != null)
			{
				// The warning covers grenades and med kits together, whatever this tile's own
				// type, and shows when either count is zero.
				warning.SetActive(GetAmount(ConsumableItemType.Grenade) == 0 || GetAmount(ConsumableItemType.MedKit) == 0);
			}
			
			var settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			// The slot value is looked up by the type's enum name and passed as the single
			// argument to the format string.
			var slots = settings.Slots[type.ToString()];
			if (slotsText != null && !string.IsNullOrEmpty(slotsTextFormat))
			{
				slotsText.text = string.Format(slotsTextFormat, slots);
			}
		}
	}
}
