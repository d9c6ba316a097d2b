/*
 * Exposes the equipment customization screen's widgets and turns its button presses into
 * callbacks. Each click method takes no arguments and only invokes the matching public Action when
 * one has been assigned. Code outside this class sets those Actions, reads the tone sliders and
 * texts through the read-only properties, and shows or hides the bottom-button objects, which this
 * class never touches.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.Core;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
	public class EquipmentCustomizationView : UIView
	{
		/// <summary>
		/// Callbacks are plain public fields, so assigning one replaces any earlier handler; use +=
		/// to keep several.
		/// </summary>
		public Action OnBtnBackClickEvent;

		public Action OnBtnChooseClickEvent;

		public Action OnBtnGetNowClickEvent;

		public Action OnBtnPacksClickEvent;

		public Action OnBtnCratesClickEvent;

		public Action OnBtnUnlockClickEvent;

		public Action OnBtnMoreInfoClickEvent;

		[SerializeField]
		private EquipmentLoadoutController _loadOutController;

		[SerializeField]
		private NotificationPanel _notificationPanel;

		[Header("Tone Sliders")]
		[SerializeField]
		private Slider hairSlider;

		[SerializeField]
		private Text hairSliderText;

		[SerializeField]
		private Slider beardSlider;

		[SerializeField]
		private Text beardSliderText;

		/// <summary>
		/// Which bottom buttons are visible is decided by the view's owner; nothing in this class
		/// toggles these objects.
		/// </summary>
		[Header("Bottom buttons")]
		public GameObject btnReady;

		public GameObject btnChoose;

		public GameObject btnGetNow;

		public GameObject btnGetNowCredits;

		public GameObject btnPacks;

		public GameObject btnCrates;

		public GameObject btnLocked;

		public GameObject btnMoreInfo;

		public Text GetNowPrice;

		public Text GetNowCreditsPrice;

		public EquipmentLoadoutController EquipmentLoadoutController
		{
			get { return _loadOutController; }
		}

		public NotificationPanel NotificationPanel
		{
			get { return _notificationPanel; }
		}

		public Text HairSliderText
		{
			get { return hairSliderText; }
		}

		public Text BeardSliderText
		{
			get { return beardSliderText; }
		}

		public Slider HairSlider
		{
			get { return hairSlider; }
		}

		public Slider BeardSlider
		{
			get { return beardSlider; }
		}

		public void OnBtnBackClick()
		{
			// The null check makes a click do nothing when no handler has been attached yet.
			if (OnBtnBackClickEvent != null)
			{
				OnBtnBackClickEvent();
			}
		}

		public void OnBtnChooseClick()
		{
			if (OnBtnChooseClickEvent != null)
			{
				OnBtnChooseClickEvent();
			}
		}

		public void OnBtnGetNowClick()
		{
			if (OnBtnGetNowClickEvent != null)
			{
				OnBtnGetNowClickEvent();
			}
		}

		public void OnBtnPacksClick()
		{
			if (OnBtnPacksClickEvent != null)
			{
				OnBtnPacksClickEvent();
			}
		}

		public void OnBtnCratesClick()
		{
			if (OnBtnCratesClickEvent != null)
			{
				OnBtnCratesClickEvent();
			}
		}

		public void OnBtnUnlockClick()
		{
			if (OnBtnUnlockClickEvent != null)
			{
				OnBtnUnlockClickEvent();
			}
		}

		public void OnBtnMoreInfoClick()
		{
			if (OnBtnMoreInfoClickEvent != null)
			{
				OnBtnMoreInfoClickEvent();
			}
		}

		/// <summary>
		/// Hiding deactivates the view's own GameObject directly instead of raising a callback, so
		/// no listener hears about it.
		/// </summary>
		public void OnBtnHideClick()
		{
			gameObject.SetActive(false);
		}
	}
}
