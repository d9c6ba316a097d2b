/*
 * Exposes the panels the sidebar controller opens (options, replay kit and menu HUD) and the
 * replay button it hides. Each button click is passed to its matching Action and does nothing
 * while no handler is attached.
 */
using System;
using EvmeTra.Settings;
using CytaVan.Common.UI;
using CytaVan.Common.Domain.Observer;
using UnityEngine;
using EvmeTra.UI.ReplayKit;
using EvmeTra.UI.Options;
using EvmeTra.UI.Menu.ReplayKit;
using EvmeTra.UI.Menu.MenuHud;

namespace EvmeTra.UI.Menu.Sidebar
{
	public class SidebarMenuView : UIView
	{
		[SerializeField]
		OptionsController optionsController;
		public OptionsController OptionsController
		{
			get { return optionsController; }
		}

		[SerializeField]
		ReplayKitController replayKitController;
		public ReplayKitController ReplayKitController
		{
			get { return replayKitController; }
		}

		[SerializeField]
		MenuHUDController menuHUDController;
		public MenuHUDController MenuHUDController
		{
			get { return menuHUDController; }
		}

		[SerializeField]
		GameObject btnReplayKit;
		/// <summary>
		/// Shown or hidden by the controller on enable, depending on whether the ReplayKit API is
		/// available.
		/// </summary>
		public GameObject BtnReplayKit
		{
			get { return btnReplayKit; }
		}

		#region action events

		/// <summary>
		/// The controller assigns these while it is enabled and removes them on disable.
		/// </summary>
		public Action OnBtnNewsClickEvent;
		public Action OnBtnDailyBonusClickEvent;
		public Action OnBtnSettingsClickEvent;
		public Action OnBtnTutorClickEvent;
		public Action OnBtnReplayKitClickEvent;

		public void OnBtnNewsClick()
		{
			if (OnBtnNewsClickEvent != null)
			{
				OnBtnNewsClickEvent();
			}
		}

		public void OnBtnDailyBonusClick()
		{
			if (OnBtnDailyBonusClickEvent != null)
			{
				OnBtnDailyBonusClickEvent();
			}
		}

		public void OnBtnSettingsClick()
		{
			if (OnBtnSettingsClickEvent != null)
			{
				OnBtnSettingsClickEvent();
			}
		}

		public void OnBtnTutorClick()
		{
			if (OnBtnTutorClickEvent != null)
			{
				OnBtnTutorClickEvent();
			}
		}
		
		public void OnBtnReplayKitClick()
		{
			if (OnBtnReplayKitClickEvent != null)
			{
				OnBtnReplayKitClickEvent();
			}
		}
		#endregion
	}
}
