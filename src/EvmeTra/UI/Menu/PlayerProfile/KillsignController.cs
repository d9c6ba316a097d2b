/*
 * Runs the kill-sign tab of the player profile: it lists the available signs, tracks the clicked
 * one, applies the chosen sign and its colour, and manages the Facebook avatar toggle. Enabling
 * subscribes to the profile's bottom buttons, item clicks and Facebook picture loads, then
 * rebuilds the list in a coroutine. Each built item adds itself to the OnReadyChanged delegate, so
 * choosing broadcasts the new sign to every item. Changes to the sign or colour set
 * saveStatesNeeded. Disabling unsubscribes everything and, when that flag is set, writes Progress
 * to the player data once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.Core.Facebook;
using EvmeTra.UI.Menu.Shop;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using CytaVan.UI.Menu.Shop;

namespace EvmeTra.UI.Menu.PlayerProfile
{
	public class KillsignController : UIController<KillsignView>
	{
		[SerializeField] private Texture2D gradient;
		[SerializeField] private RectTransform content;
		[SerializeField] private PlayerProfileController playerProfileController;
		[SerializeField] private KillsignItem killsignItemPrefab;
		[SerializeField] private ToggleButton facebookAvatarButton;

		/// <summary>
		/// The item last clicked; it is the target of the choose, pack and premium-unlock actions.
		/// </summary>
		KillsignItem activeItem;
		/// <summary>
		/// A multicast delegate built up by KillsignItem.UpdateView through a ref parameter, with
		/// one handler per listed item; it is cleared on disable because the items are rebuilt on
		/// the next enable.
		/// </summary>
		Action<KillsignItem> OnReadyChanged;
		/// <summary>
		/// Defers saving so that many slider moves or choices produce a single write when the panel
		/// closes.
		/// </summary>
		bool saveStatesNeeded = false;

		private MainSceneConnection photonConnection;
		protected override void OnCreate()
		{
			base.OnCreate();
			photonConnection = transform.root.GetComponent<MainSceneConnection>();
		}

		private Color GetColorFromGradient(float value)
		{
			// Maps a 0..1 factor to a column of the gradient's first row; with a width of 256, 0.5
			// gives floor(255 * 0.5) = 127. The clamp pins out-of-range factors to the end
			// columns.
			int index = Mathf.Clamp(Mathf.FloorToInt((gradient.width - 1) * value), 0, gradient.width - 1);
			return gradient.GetPixel(index, 0);
		}

		public void OnToneValueChanged()
		{
			if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
			{
				var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
				if (ps != null)
				{
					// A slider value of 50 stores a factor of 0.5, which then picks the gradient
					// colour saved as KillSignColor.
					ps.Progress.KillSignColorFactor = View.Slider.value / 100.0f;
					var colorFromGradient = GetColorFromGradient(ps.Progress.KillSignColorFactor);
					ps.Progress.KillSignColor = bl_ColorHelper.ColorToHex(colorFromGradient);
					if(View.SliderText != null){
						View.SliderText.text = ps.Progress.KillSignColor + " .";
					}
					View.UpdateCurrent(colorFromGradient);
					saveStatesNeeded = true;
				}
			}
		}

		private void OnKillsignItemClick(KillsignItem sender)
		{
			activeItem = sender;
			playerProfileController.SwitchBottomButtons(activeItem);
			var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			if (ps != null)
			{
				View.UpdateCurrent(activeItem.DataItem.PreviewIcon, ps.Progress.KillSignColor);
			}
		}

		private void DestroyContentChildren(Transform content)
		{
			foreach (Transform child in content)
			{
				Destroy(child.gameObject);
			}
		}

		private IEnumerator FillContentWithItems()
		{
			DestroyContentChildren(this.content);
			// Destroy takes effect at the end of the frame, so waiting one frame removes the old
			// items before the new ones are added.
			yield return null;
			var killsignData = new List<KillsignInitSettings>();
			if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings("Killsign", out killsignData))
			{
				Debug.LogWarning("KillsignController::FillContentWithItems can't load killsignData");
			}
			RectTransform ready = null;
			var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			// Without player settings the list stays empty.
			if (ps == null)
			{
				yield break;
			}
			string readyKillsign = ps.Progress.KillSign;

			foreach (var item in killsignData)
			{
				if (item == null)
				{
					continue;
				}

				var killsign = Instantiate(killsignItemPrefab, content);
				// For example, a player at level 5 sees an item that unlocks at level 7 as locked.
				var locked = ps.Progress.CurrentLevel < item.LevelToUnlock;
				// The item matching the equipped sign is passed as both selected and ready; every
				// item also adds its handler to OnReadyChanged here.
				killsign.UpdateView(item, item.PreviewIcon == readyKillsign, item.PreviewIcon == readyKillsign, locked, ref OnReadyChanged);
				if (item.PreviewIcon == readyKillsign)
				{
					ready = killsign.GetComponent<RectTransform>();
				}
			}

			// If several items share the equipped icon, the last one is scrolled into view.
			if (ready != null)
			{
				StartCoroutine(View.ScrollTo(ready));
			}
		}

		private void OnFBProfilePictureLoaded(string url, Sprite pic)
		{
			// Ignores pictures for any URL other than the current avatar URL, so an earlier or
			// unrelated load cannot replace the avatar.
			if (this.gameObject == null || string.IsNullOrEmpty(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL) ||
				DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL != url)
			{
				return;
			}
			View.UpdateFBAvatar(pic);
			if (photonConnection != null)
			{
				photonConnection._menuHUDController.View.UpdatePlayerInfo();
			}
		}

		private void OnToggleFBButtonClick(bool isOn, GameObject activeState)
		{
			var btn = facebookAvatarButton.GetComponent<Button>();

			// The button stays disabled while UpdateAvatarUrl reports that work is in progress,
			// and the callback turns it back on.
			btn.interactable = !DontDestroyMonoSingleton<PlayFabManager>.Instance.UpdateAvatarUrl(!isOn, () =>
			{
				// A destroyed button compares equal to null in Unity, so a callback that arrives
				// after teardown does nothing.
				if (btn == null)
				{
					return;
				}
				btn.interactable = true;
				// When an avatar URL is now set its picture is requested; otherwise the avatar is
				// cleared and the HUD refreshed at once.
				if (!string.IsNullOrEmpty(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL))
				{
					DontDestroyMonoSingleton<FacebookController>.Instance.LoadFacebookProfilePicture(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL, true, false);
				}
				else
				{
					View.UpdateFBAvatar(null);
					if (photonConnection != null)
					{
						photonConnection._menuHUDController.View.UpdatePlayerInfo();
					}
				}
			});


		}

		protected override void _OnEnable()
		{
			base._OnEnable();
			playerProfileController.View.OnBtnChooseClickEvent += OnChooseBtn;
			playerProfileController.View.OnBtnGetInPackClickEvent += OnGetInPackBtn;
			playerProfileController.View.OnBtnGetInCratesClickEvent += OnGetInCratesBtn;
			playerProfileController.View.OnBtnPremiumUnlockClickEvent += OnPremiumUnlockBtn;
			KillsignItem.OnItemClick += OnKillsignItemClick;
			FacebookController.OnProfilePictureLoaded += OnFBProfilePictureLoaded;

			if (facebookAvatarButton != null)
			{
				facebookAvatarButton.GetComponent<Button>().interactable = true;
				facebookAvatarButton.OnToggleButtonClick += OnToggleFBButtonClick;
				facebookAvatarButton.IsOn = !string.IsNullOrEmpty(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AvatarURL);
				// Records the starting state as InitialValue.
				facebookAvatarButton.InitialValue = facebookAvatarButton.IsOn;
				// The avatar toggle is shown only when a Facebook user id is available.
				facebookAvatarButton.gameObject.SetActive(!string.IsNullOrEmpty(DontDestroyMonoSingleton<FacebookController>.Instance.GetUserID()));
			}
			var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			if (ps != null)
			{
				View.UpdateView(ps.Progress.KillSign, ps.Progress.KillSignColor, ps.Progress.KillSignColorFactor);
			}
			StartCoroutine(FillContentWithItems());
		}

		protected override void _OnDisable()
		{
			base._OnDisable();
			playerProfileController.View.OnBtnChooseClickEvent -= OnChooseBtn;
			playerProfileController.View.OnBtnGetInPackClickEvent -= OnGetInPackBtn;
			playerProfileController.View.OnBtnGetInCratesClickEvent -= OnGetInCratesBtn;
			playerProfileController.View.OnBtnPremiumUnlockClickEvent -= OnPremiumUnlockBtn;
			// Refreshes the profile's player info whenever the panel closes, whether or not
			// anything changed.
			playerProfileController.UpdatePlayerInfo();
			KillsignItem.OnItemClick -= OnKillsignItemClick;
			FacebookController.OnProfilePictureLoaded -= OnFBProfilePictureLoaded;
			OnReadyChanged = null;
			if (facebookAvatarButton != null)
			{
				facebookAvatarButton.OnToggleButtonClick -= OnToggleFBButtonClick;
			}
			if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && saveStatesNeeded)
			{
				var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			}
			if (saveStatesNeeded)
			{
				// The flag is cleared before saving, so the next session starts clean.
				saveStatesNeeded = false;
				if (photonConnection != null)
				{
					photonConnection._menuHUDController.View.UpdatePlayerInfo();
				}

				if(DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
				{
					var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
					if(ps != null)
					{
						// The whole Progress object, which holds the sign, colour and colour
						// factor, is serialized to JSON under the "Progress" key.
						DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Progress", JsonConvert.SerializeObject(ps.Progress), true);
					}
				}
			}
		}

		private void ApplyChanges()
		{
			var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			ps.Progress.KillSign = activeItem.DataItem.PreviewIcon;
			saveStatesNeeded = true;
			if (photonConnection != null)
			{
				photonConnection._menuHUDController.View.UpdatePlayerInfo();
			}
		}

		private void OnChooseBtn()
		{
			// OnReadyChanged is null when no items were built, so choosing then only logs a
			// warning.
			if (activeItem != null && OnReadyChanged != null)
			{
				// The broadcast comes first so every item's ready tick is right before the bottom
				// buttons are switched for the active item.
				OnReadyChanged(activeItem);
				ApplyChanges();
				playerProfileController.SwitchBottomButtons(activeItem);
				// When the Facebook avatar toggle is on, choosing a kill sign toggles it.
				if (facebookAvatarButton != null && facebookAvatarButton.IsOn)
				{
					facebookAvatarButton.Toggle();
				}
			}
			else
			{
				Debug.LogWarning("KillsignController.OnChooseBtn() activeItem or onReadyChanged is null");
			}
		}

		private void OnBuyPack(){
			gameObject.SetActive(false);	
			gameObject.SetActive(true);
		}

		private void OnGetInPackBtn()
		{
			MainSceneConnection connect = transform.root.GetComponent<MainSceneConnection>();
			if (connect != null && activeItem != null)
			{
				MainSaleController mainSaleController = connect._menuHUDController.View.ShopController.View.PacksController.View.MainSaleController;
				MainSaleView mainSaleView = mainSaleController.View;
				// When no sale items are listed yet, it asks the sale controller to load them
				// before searching.
				if (mainSaleView.MainSaleItemControllers.Count == 0)
				{
					mainSaleController.GetLoadedDataNoParamTrnament();
				}
				PopupPackInfoView popupPackInfo = mainSaleView.PopupPackInfo;
				if (popupPackInfo != null)
				{
					// Opens the popup for the first pack whose contents include the active item's
					// ID; if no pack matches, nothing is shown.
					foreach (KeyValuePair<string, MainSaleItemController> mainSaleItemController in mainSaleView.MainSaleItemControllers)
					{
						List<ItemsTypeCount> itemsType = mainSaleItemController.Value.View.ShopItemsData.itemsType;
						if (itemsType != null && itemsType.Exists(x => x.itemId == activeItem.DataItem.ItemID))
						{
							popupPackInfo.ShopItemsData = mainSaleItemController.Value.View.ShopItemsData;
							popupPackInfo.BuyController = mainSaleItemController.Value.View.BuyController;
							popupPackInfo.BuyController.View.Button = mainSaleView.Button;
							popupPackInfo.gameObject.SetActive(true);
							break;
						}
					}
				}
			}
		}

		private void OnGetInCratesBtn()
		{
			return;
		}

		private void OnPremiumUnlockBtn()
		{
			if (activeItem != null)
			{
				var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

				// The gold price is cast to int for comparison and purchase.
				var neededGold = (int)activeItem.DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds];

				if (ps.Currency[PlayerCurrencyType.Golds] < neededGold)
				{
					var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
					if (popup != null)
					{
						popup.CurCurrencyType = CurrencyType.Gold;
						// The popup shows the shortfall; a price of 150 against a balance of 100
						// shows 50.
						popup.Show(neededGold - ps.Currency[PlayerCurrencyType.Golds]);
					}
					else
					{
						Debug.LogWarning("OnPremiumUnlockBtn() can't get PopupNotEnoughCurrencyView");
					}
					return;
				}

				// After a successful purchase the item is chosen right away, which marks it ready
				// and applies it.
				DontDestroyMonoSingleton<PlayFabManager>.Instance.BuyItem(activeItem.DataItem.ItemID, PlayerCurrencyType.Golds, neededGold, () =>
				{
					playerProfileController.SwitchBottomButtons(activeItem);
					OnChooseBtn();
				}, null);
			}
			else
			{
				Debug.LogWarning("EquipmentCustomizationController.OnGetNowBtn() activeItem is null");
			}
		}
	}
}
