/*
 * Shows a locked armor item: its required and current progress values and which unlock path
 * applies. The pack button shows only when the item is offered in a pack and current progress has
 * reached the requirement. Otherwise the need-more-experience hint shows, unless the item is a
 * tournament reward.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Core;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu.Equipment.Armor
{
	public class ArmorGeneralInfoLockedPanel : ArmorGeneralInfoPanel
	{
		[Header("Locked Panel Specifics")]
		[SerializeField]
		private Text RequiredText;
		[SerializeField]
		private Text CurrentLevelText;
		[SerializeField]
		private GameObject GetInPackButton;
		[SerializeField]
		private GameObject NeedMoreEXP;

		[SerializeField]
		private GameObject TournamentReward;

		public void UpdateView (Sprite preview, int curProgress, int maxProgress, bool inPack, bool tournamentReward) {
			UpdateView (preview, curProgress, maxProgress);

			// When the text has a LocalizationTextUI, the number is passed as a parameter;
			// otherwise the raw number is written.
			LocalizationTextUI localizationText = RequiredText.GetComponent<LocalizationTextUI> ();
			if (localizationText != null) {
				localizationText.SetParameters (new object[] { maxProgress });
			} else {
				RequiredText.text = maxProgress.ToString ();
			}

			if (CurrentLevelText != null) {
				localizationText = CurrentLevelText.GetComponent<LocalizationTextUI> ();
				if (localizationText != null) {
					localizationText.SetParameters (new object[] { curProgress });
				} else {
					CurrentLevelText.text = curProgress.ToString ();
				}
			}

			// For example, inPack true with progress 3 of 5 becomes false, so NeedMoreEXP shows
			// instead unless the item is a tournament reward.
			if (inPack && curProgress < maxProgress) {
				inPack = false;
			}

			NeedMoreEXP.SetActive (!inPack && !tournamentReward);
			GetInPackButton.SetActive (inPack);

			if (TournamentReward != null) {
				TournamentReward.SetActive (tournamentReward);
			}
		}

		public void OnGetInPackButtonClick () {
			Debug.Log ("TODO ArmorGeneralInfoLockedPanel.OnGetInPackButtonClick()");
		}
	}
}
