/*
 * Offers routes to more consumables. The battle route starts a match through the
 * MainSceneConnection on the root. The crate and black-market routes close every open popup, open
 * the shop, then switch it to the requested tab, handing over an optional previous page. The
 * connection is cached in Awake, and the shop buttons look it up again if it is still null; each
 * route does nothing without it.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;

namespace EvmeTra.UI.Popups
{
	public class PopupFindMoreConsumesView : PopupView
	{
		private MainSceneConnection photonConnection;

		private void Awake()
		{
			photonConnection = this.transform.root.GetComponent<MainSceneConnection>();
		}

		public override void Close()
		{
			if (this.gameObject.activeSelf)
			{
				this.gameObject.SetActive(false);
			}
		}

		public void OnBattlesButtonClick()
		{
			if (photonConnection != null)
			{
				photonConnection.BattleNow();
			}
		}

		private void ShowShop(Action onSuccess)
		{
			if (photonConnection != null)
			{
				// Popups close one at a time until PopupManager reports none showing; the loop
				// relies on each CloseCurrentPopup call eventually clearing IsShowing.
				while (DontDestroyMonoSingleton<PopupManager>.Instance.IsShowing)
				{
					DontDestroyMonoSingleton<PopupManager>.Instance.CloseCurrentPopup();
				}

				photonConnection._menuHUDController.View.OnBtnShopClick();

				// onSuccess runs only after the shop is opened, so its tab switch targets the shop
				// that was just shown.
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
		}

		public void OnCratesButtonClick(GameObject previousPage = null)
		{
			if (photonConnection == null)
			{
				photonConnection = this.transform.root.GetComponent<MainSceneConnection>();
			}

			// The previous page is hidden before the shop opens and is passed to the shop
			// controller as PreviousPage.
			if (previousPage != null)
			{
				previousPage.SetActive(false);
			}

			ShowShop(() =>
			{
				photonConnection._menuHUDController.View.ShopController.PreviousPage = previousPage;
				photonConnection._menuHUDController.View.ShopController.View.OnShopBtnCratesClick();
			});
		}

		public void OnBlackMarketButtonClick(GameObject previousPage = null)
		{
			if (photonConnection == null)
			{
				photonConnection = this.transform.root.GetComponent<MainSceneConnection>();
			}

			if (previousPage != null)
			{
				previousPage.SetActive(false);
			}
			
			ShowShop(() =>
			{
				photonConnection._menuHUDController.View.ShopController.PreviousPage = previousPage;
				photonConnection._menuHUDController.View.ShopController.View.OnShopBtnBlackMarketClick();
			});
		}

		public void OnTrialButtonClick()
		{
			Debug.Log("TODO PopupFindMoreConsumesView.OnTrialButtonClick()");
		}
	}
}
