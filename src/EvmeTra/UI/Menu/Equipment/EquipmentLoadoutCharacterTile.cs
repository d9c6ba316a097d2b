/*
 * Fills the loadout's character tile from a customization set. The first character whose Uid is
 * among the set's active items supplies the preview sprite and the localized name key. Through the
 * universe controller and the player's current loadout, it also supplies the universe title key.
 * Nothing changes when no such character exists or its preview icon name is empty.
 */
using System;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.Game.Player;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
	public class EquipmentLoadoutCharacterTile : MonoBehaviour
	{
		[SerializeField]
		private Image previewIcon;

		[SerializeField]
		private Text universeTitle;

		[SerializeField]
		private Text characterName;

		[SerializeField]
		private EquipmentUniverseController universeController;

		public void UpdateView(CustomizationSet curSet)
		{
			var character = Customization.CharacterData.Characters.Find(c => curSet.ActiveItems.Contains(c.Uid));
			if (character != null && !string.IsNullOrEmpty(character.PreviewIcon))
			{
				// The sprite is loaded by name from Resources; a missing asset leaves the previous
				// sprite in place.
				var previewIconAsset = Resources.Load<Sprite>
                    ("Textures/GUI/Images_Items/" + character.PreviewIcon);
				if (previewIconAsset != null)
				{
					previewIcon.sprite = previewIconAsset;
				}
				
				if (characterName != null)
				{
					characterName.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = character.DisplayName;
				}
				
				if (universeTitle != null && universeController != null && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings != null)
				{
					var universeName = universeController.GetUniverseName(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.CurrentLoadout);
					universeTitle.GetComponent<CytaVan.Core.LocalizationTextUI> ().LocalizationKey = "ip_title_" + universeName.ToLower();
				}
			}
		}
	}
}
