/*
 * A confirmation popup for removing a friend. Show stores the delete callback, fills in the
 * nickname, and chooses between a profile picture and a killsign icon. The delete button runs the
 * stored callback and then hides the popup.
 */
using System;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{
	public class PopupDeleteFriendView : PopupView
	{
		[SerializeField] private Text nickNameText;
		[SerializeField] private Image killsignIcon;
		[SerializeField] private Image fbProfilePicture;
		[SerializeField] private GameObject fbProfilePictureMask;

		private Action OnDeleteFunc;

		public void Show(string nickname, Image killsign, Image fbPicture, Action onDeleteFunc)
		{
			this.OnDeleteFunc = onDeleteFunc;
			nickNameText.text = nickname;

			// A non-null fbPicture shows the masked profile picture; otherwise the killsign icon
			// takes its sprite and tint from killsign, which must then be non-null.
			fbProfilePictureMask.SetActive(fbPicture != null);
			killsignIcon.gameObject.SetActive(fbPicture == null);

			if (fbPicture == null)
			{
				killsignIcon.sprite = killsign.sprite;
				killsignIcon.color = killsign.color;
			}

			else { fbProfilePicture.sprite = fbPicture.sprite; }

			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// The callback runs before the popup hides, whereas Close hides the popup without calling
		/// it.
		/// </summary>
		public void OnDeleteButtonClick()
		{
			if (OnDeleteFunc != null)
			{
				OnDeleteFunc();
			}

			this.gameObject.SetActive(false);
		}

		public override void Close() { this.gameObject.SetActive(false); }
	}
}
