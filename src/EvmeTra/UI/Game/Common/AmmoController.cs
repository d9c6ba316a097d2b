/*
 * Drives an ammo HUD block: it shows rounds left and clip size as zero-padded labels, and a fill
 * bar and a scrollbar size in proportion to rounds left. While reloading, it swaps those bars for
 * a reload indicator. Awake puts the block in an empty state before any caller sets real values.
 */
using System.Collections;
using EvmeTra.Game;
using EvmeTra.UI.Game.Common.KillFeed;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.Common
{
	public class AmmoController : MonoBehaviour
	{
		[SerializeField]
		private Text _lblCountTotal;

		[SerializeField]
		private Text _lblCountCurrent;

		[SerializeField]
		private Image _progress;

		[SerializeField]
		private Image _weaponIcon;

		[SerializeField]
		private Scrollbar progressScroll;

		[SerializeField]
		private GameObject rechange;

		private void Awake()
		{
			SetBulletsLeft(0, 1, false);
		}

		public bool SetWeaponIcon(string name)
		{   
            if (!string.IsNullOrEmpty(name))
			{
                Sprite sprite = WeaponFactory.GetPreviewGunSprite(name);
                if (sprite != null)
				{
					_weaponIcon.sprite = sprite;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Enables the scrollbar only for the frame in which its size is set, then disables it
		/// again after one yield.
		/// </summary>
		private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value)
		{
			scroll.enabled = true;
			scroll.size = value;
			yield return null;
			scroll.enabled = false;
		}

		public void SetBulletsLeft(int bulletsLeft, int bulletsPerClip = 50, bool isReloading = false)
		{
			// Clamping to at least 1 guards the division below; a clip size of 0 or less is
			// displayed as 001.
			bulletsPerClip = Mathf.Max(bulletsPerClip, 1);
			_lblCountCurrent.text = bulletsLeft.ToString("D2");
			// Reduces to bulletsLeft / bulletsPerClip: 25 left of 50 gives 1 - 25/50 = 0.5.
			float progressFill = (1.0f - ((float)(bulletsPerClip - bulletsLeft) / bulletsPerClip));

			if (rechange != null)
			    SwitchGO(rechange, isReloading);
			if (_progress != null)
				SwitchGO(_progress.gameObject, !isReloading);
			if (progressScroll != null)
				SwitchGO(progressScroll.gameObject, !isReloading);

			if (!isReloading)
			{
				if (_progress != null)
					_progress.fillAmount = progressFill;
				// Unity cannot start a coroutine on an inactive GameObject, hence the
				// activeInHierarchy check.
				if (progressScroll != null && gameObject.activeInHierarchy)
					StartCoroutine(UpdateProgressScrollValue(progressScroll, progressFill));
			}
			_lblCountTotal.text = bulletsPerClip.ToString("D3");
		}

        void SwitchGO(GameObject go, bool value)
        {
            if (go.activeSelf && !value)
                go.SetActive(false);
            else if (!go.activeSelf && value)
                go.SetActive(true);
        }
    }
}
