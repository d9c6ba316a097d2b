/*
 * Handles the sidebar menu's buttons: it subscribes to the view's events while enabled and shows
 * the replay button only when the ReplayKit manager reports that its API is available. The daily
 * bonus, settings and replay-kit handlers open their panel and then close the sidebar. The
 * tutorial handler shows loading, then disconnects from Photon if connected and loads the tutorial
 * scene once loading is done.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Game.SplashScreen;
using EvmeTra.UI.Menu.Popups.DailyBonus;
using EvmeTra.UI.ReplayKit;
using UnityEngine;

namespace EvmeTra.UI.Menu.Sidebar
{
	public class SidebarMenuController : UIController<SidebarMenuView>
	{
		#region UIController

		protected override void _OnEnable()
        {
			base._OnEnable();
			View.OnBtnNewsClickEvent += OnBtnNewsClick;
			View.OnBtnDailyBonusClickEvent += OnBtnDailyBonusClick;
			View.OnBtnSettingsClickEvent += OnBtnSettingsClick;
			View.OnBtnTutorClickEvent += OnBtnTutorClick;
			View.OnBtnReplayKitClickEvent += OnBtnReplayKitClick;
			View.BtnReplayKit.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.APIAvailable);
		}

		protected override void _OnDisable()
		{
			base._OnDisable();
        	View.OnBtnNewsClickEvent -= OnBtnNewsClick;
			View.OnBtnDailyBonusClickEvent -= OnBtnDailyBonusClick;
			View.OnBtnSettingsClickEvent -= OnBtnSettingsClick;
			View.OnBtnTutorClickEvent -= OnBtnTutorClick;
			View.OnBtnReplayKitClickEvent -= OnBtnReplayKitClick;
		}

		private void OnBtnNewsClick()
		{
			Debug.Log("SidebarMenuController.OnBtnNewsClick()");
		}

		private void OnBtnDailyBonusClick()
		{
			// Shows the popup only if it was registered with the popup manager; the sidebar closes
			// either way.
			PopupDailyBonusView popupDailyBonusView = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupDailyBonusView>();
			if(popupDailyBonusView != null)
			{
				popupDailyBonusView.gameObject.SetActive(true);
				popupDailyBonusView.OnUpdateView();
			}
			//не забываем закрыть окно
			Close();
		}

		private void OnBtnSettingsClick()
		{
			//для переключения с HomeController на OptionsController отключение панелей произойдет при закрытии SidebarMenuController
			View.MenuHUDController.OnHomeBtn();
			View.OptionsController.View.gameObject.SetActive(true);

			//не забываем закрыть окно
			Close();
		}

		private void OnBtnTutorClick()
		{
			MainSceneConnection connection = View.OptionsController.View.OptionsMainController.View.MainSceneConnection;
			// The disconnect and scene load are put in the WaitLoading callback, so they run after
			// the loading screen's wait rather than right away.
			connection.ShowLoading(1);
			//после заявки отсоединяемся и загружаем сцену обучения
			connection.WaitLoading(()=>
			{
				if(PhotonNetwork.connected)
				{
					PhotonNetwork.Disconnect();
				}

				bl_UtilityHelper.LoadLevel(SplashController.TutorSceneName);
			});
		}

		private void OnBtnReplayKitClick()
		{
			//для переключения с HomeController на ReplayKitController отключение панелей произойдет при закрытии SidebarMenuController
			View.MenuHUDController.OnHomeBtn();
			View.ReplayKitController.View.gameObject.SetActive(true);

			//не забываем закрыть окно
			Close();

		}

		public void Close()
		{
			this.gameObject.SetActive(false);
		}

		#endregion
		
	}
}
