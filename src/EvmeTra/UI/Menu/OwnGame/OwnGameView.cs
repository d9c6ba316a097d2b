/*
 * Drives the game-mode selection screen, forwarding button clicks to whichever controller has
 * subscribed to its public Action fields. The previous and next handlers fire an animator trigger
 * on the game-mode display before raising their events. UpdateGameModeView greys out the nav
 * button at either end of the mode range, and Unlock swaps between the start and unlock states.
 * Scroll arrows are shown only when there is more content to reveal in that direction.
 */
using System;
using System.Collections;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.Core.Facebook;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu.Home;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.OwnGame
{
	public class OwnGameView : UIView
	{
		[Header("Nav buttons")] public NavButton btnPrevios;
		public NavButton btnNext;

		[Header("Bottom buttons")] [SerializeField]
		private GameObject btnStart;

		[SerializeField] GameObject btnUnlock;

		[Space(10)] [SerializeField] private ScrollRect scrollRect;

		[Header("Arrows")] [SerializeField] GameObject leftArrow;
		[SerializeField] GameObject rightArrow;

		[Header("Game Mode")] [SerializeField] private OwnGameGameMode gameMode;

		[Header("Locked States")] [SerializeField]
		private GameObject LockedState;

		[SerializeField] private GameObject UnlockedState;
		[SerializeField] private Text RequiredText;

		[Space(10)] [SerializeField] private HomeController _homeController;
		[SerializeField] private LocalizationTextUI lobbyButtonLocTextUI;

		/// <summary>
		/// Each event stays null until a subscriber is added, so every click handler checks for
		/// null before invoking it.
		/// </summary>
		public Action OnBtnBackClickEvent;
		public Action OnBtnStartClickEvent;
		public Action OnBtnUnlockClickEvent;
		public Action OnBtnPreviosClickEvent;
		public Action OnBtnNextClickEvent;

		public HomeController HomeController
		{
			get { return _homeController; }
		}

		public LocalizationTextUI LobbyButtonLocTextUI
		{
			get { return lobbyButtonLocTextUI; }
		}

		private void OnEnable()
		{
			// Sets the arrows correctly as soon as the view appears, before the user has scrolled.
			OnScrollChanged(scrollRect);
		}

		public void UpdateGameModeView(GameMode mode)
		{
			gameMode.CurrentMode = mode;
			// FFA is the first mode and TDM the last, so selecting either disables the button that
			// would step past it.
			btnPrevios.Enabled = GameMode.FFA != mode;
			btnNext.Enabled = GameMode.TDM != mode;
		}

		public void OnScrollChanged(ScrollRect scroll)
		{
			if (rightArrow != null && leftArrow != null)
			{
				// With zero or one child there is nothing to scroll to, so both arrows are hidden
				// whatever the position.
				if (scroll.content.childCount < 2)
				{
					rightArrow.SetActive(false);
					leftArrow.SetActive(false);
				}
				else
				{
					// The 0.01 margins keep an arrow from flickering on near an edge; at position
					// 0 only the right arrow shows, and at 1 only the left.
					rightArrow.SetActive(scroll.horizontalNormalizedPosition < 0.99f);
					leftArrow.SetActive(scroll.horizontalNormalizedPosition > 0.01f);
				}
			}
		}

		public IEnumerator ScrollTo(RectTransform elem)
		{
			// Waiting one frame lets a layout group that has just been filled work out its
			// children's positions before they are read.
			yield return null;
			var viewportSize = scrollRect.GetComponent<RectTransform>().rect.size;
			var contentSize = scrollRect.content.rect.size;
			var paddingLeft = scrollRect.content.GetComponent<HorizontalLayoutGroup>().padding.left;
			// Converts the element's anchored position into the content's local space, giving its
			// centre x.
			var targetRelativePosition = scrollRect.content.InverseTransformPoint(elem.parent.TransformPoint(elem.anchoredPosition)).x;
			// Moves from the element's centre to its left edge, less the left padding; for a
			// centre at 350, a width of 100 and padding of 10 this gives 290.
			targetRelativePosition -= elem.rect.size.x * 0.5f + paddingLeft;
			// When content and viewport are the same width there is no scroll range, so the
			// divisor would be zero and 0 is used. Otherwise, with content 1000 and viewport 400,
			// 290 / 600 gives about 0.48.
			var normalizedPosition = contentSize.x == viewportSize.x ? 0f : Mathf.Clamp01(targetRelativePosition / (contentSize.x - viewportSize.x));
			normalizedPosition = Mathf.Clamp01(normalizedPosition);
			scrollRect.horizontalNormalizedPosition = normalizedPosition;
		}

		public void Unlock(bool unlocked, int levelNeeded)
		{
			btnStart.SetActive(unlocked);
			btnUnlock.SetActive(!unlocked);
			UnlockedState.SetActive(unlocked);
			LockedState.SetActive(!unlocked);
			// Passes the required level to the localized text as its format parameter.
			RequiredText.GetComponent<LocalizationTextUI>().SetParameters(levelNeeded);
		}

		public void OnBtnBackClick()
		{
			if (OnBtnBackClickEvent != null)
			{
				OnBtnBackClickEvent();
			}
		}

		public void OnBtnStartClick()
		{
			if (OnBtnStartClickEvent != null)
			{
				OnBtnStartClickEvent();
			}
		}

		public void OnBtnUnlockClick()
		{
			if (OnBtnUnlockClickEvent != null)
			{
				OnBtnUnlockClickEvent();
			}
		}

		public void OnBtnPreviosClick()
		{
			// The previous button fires the "Right" trigger and the next button fires "Left", so
			// the display slides opposite to the direction of travel.
			gameMode.Animator.SetTrigger("Right");
			if (OnBtnPreviosClickEvent != null)
			{
				OnBtnPreviosClickEvent();
			}
		}

		public void OnBtnNextClick()
		{
			gameMode.Animator.SetTrigger("Left");
			if (OnBtnNextClickEvent != null)
			{
				OnBtnNextClickEvent();
			}
		}
	}
}
