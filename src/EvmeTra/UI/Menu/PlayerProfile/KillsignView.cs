/*
 * Drives the profile's killsign panel, which has a preview image that a Facebook avatar can
 * replace, a tone slider, and a scrollable list with up and down arrows. UpdateView is the full
 * refresh: it loads the sprite and colour, sets the slider, resets the list to the top and swaps
 * in the avatar. ScrollTo and SendScrollChanged are coroutines that wait one frame before reading
 * layout, so they must be run through StartCoroutine; calling them directly does nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI.Extensions;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Facebook;

namespace EvmeTra.UI.Menu.PlayerProfile
{
    using UI = UnityEngine.UI;

    public class KillsignView : UIView
    {
        #region Editor

        [SerializeField]
        private UI.Image currentSign;
        [SerializeField]
        private UI.Image fbPicture;
        [SerializeField]
        private GameObject fbMask;
        [Header("Tone Slider")]
        [SerializeField]
        private UI.Slider slider;
        [SerializeField]
        private UI.Text sliderText;
        [Space(10f)]
        [SerializeField]
        private GameObject upArrow;
        [SerializeField]
        private GameObject downArrow;
        [SerializeField]
        private UI.ScrollRect scrollRect;

        #endregion

        public UI.Text SliderText
        {
            get { return sliderText; }
        }

        public UI.Slider Slider
        {
            get { return slider; }
        }

		public void UpdateCurrent (string killSign, string killSignColor)
		{
			// An empty name, or a name with no matching sprite under Resources, leaves both sprite
			// and colour as they were; the colour is applied only together with a found sprite.
			if (!string.IsNullOrEmpty (killSign))
			{
				Sprite sprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + killSign);
				if (sprite != null)
				{
					currentSign.sprite = sprite;
					if (!string.IsNullOrEmpty (killSignColor))
					{
						currentSign.color = bl_ColorHelper.HexToColor(killSignColor);
					}
				}
			}
		}

        /// <summary>
        /// A non-null picture shows the avatar mask and hides the preview; null does the reverse
        /// and leaves fbPicture's old sprite in place.
        /// </summary>
        public void UpdateFBAvatar(Sprite pic)
        {
            fbMask.SetActive(pic != null);
            currentSign.gameObject.SetActive(pic == null);
            if (pic != null)
            {
                fbPicture.sprite = pic;
            }
        }

        public void UpdateCurrent(Color color)
        {
            currentSign.color = color;
        }

        public IEnumerator ScrollTo(RectTransform elem)
        {
            yield return null;

            var snap = scrollRect.GetComponent<ScrollSnap>();
            if (snap != null)
            {
                // Example: sibling index 7 with 3 items visible gives page 5; index 1 gives -1,
                // which is clamped to 0.
                int page = elem.GetSiblingIndex() - snap.itemsVisibleAtOnce + 1;
                if (page < 0) page = 0;
                snap.ChangePage(page);
            }
            else
            {
                var viewportSize = scrollRect.GetComponent<RectTransform>().rect.size;
                var contentSize = scrollRect.content.rect.size;

                // Converts the element's anchored position from its parent's space into the
                // content's local space.
                var relativePoint = scrollRect.content.transform.InverseTransformPoint(elem.parent.TransformPoint(elem.anchoredPosition));

                // Example: x 350 and width 100 give 300; with content 1000 and viewport 400 that
                // maps to 300/600 = 0.5.
                var pointX = relativePoint.x - elem.rect.size.x * 0.5f;

                // Maps the element's left edge onto 0..1 of the scrollable range. If content and
                // viewport are the same width there is nothing to scroll and the position is 0.
                var relativeX = contentSize.x == viewportSize.x ? 0f : Mathf.Clamp01(pointX / (contentSize.x - viewportSize.x));

                relativeX = Mathf.Clamp01(relativeX);
                scrollRect.horizontalNormalizedPosition = relativeX;
            }
        }

		public void UpdateView(string killSign, string killSignColor, float killSignColorFactor)
		{
			UpdateCurrent(killSign, killSignColor);

			// A factor of 0.35 sets the slider to 35.
			slider.value = killSignColorFactor * 100f;

            scrollRect.verticalNormalizedPosition = 1;
            // StartCoroutine cannot run on an inactive object, so while the panel is hidden the
            // arrows keep their previous state.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SendScrollChanged());
            }
            var pic = DontDestroyMonoSingleton<FacebookController>.Instance.GetMyProfilePicture();
            UpdateFBAvatar(pic);
		}

        IEnumerator SendScrollChanged()
        {
            yield return null;
            OnScrollChanged(scrollRect);
        }

        public void OnScrollChanged(UI.ScrollRect scroll)
        {
            if (upArrow != null && downArrow != null)
            {
                // Both arrows hide when the content is less than one unit taller than the
                // viewport; otherwise up shows unless the list is at the top (0.99 or more) and
                // down unless it is at the bottom (0.01 or less).
                if (scroll.content.sizeDelta.y - scroll.GetComponent<RectTransform>().rect.height < 1f)
                {
                    upArrow.SetActive(false);
                    downArrow.SetActive(false);
                }
                else
                {
                    upArrow.SetActive(scroll.verticalNormalizedPosition < 0.99f);
                    downArrow.SetActive(scroll.verticalNormalizedPosition > 0.01f);
                }
            }
        }
    }

}
