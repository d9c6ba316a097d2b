/*
 * Shows the blueprint state of an armor item and handles its actions: finding more parts in
 * crates, paying gold to finish at once, and assembling a ready item. UpdateView must run first,
 * because it stores the item, its state and the info panel that the button handlers use. Both
 * assembling and accelerating end by refreshing the current armor info panel. Assembling also
 * writes the player's items to PlayFab user data and sends it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using Newtonsoft.Json;
using CytaVan.UI.Menu.Shop;
using CytaVan.Common.UI;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Popups;

namespace EvmeTra.UI.Menu.Equipment.Armor
{
	public class ArmorGeneralInfoBlueprintsPanel : ArmorGeneralInfoPanel
	{
		[SerializeField]
		private EquipmentArmorController equipmentArmorController;

		[Header("Blueprints Panel Specifics")]
		[SerializeField]
		private GameObject readyState;
		[SerializeField]
		private GameObject notReadyState;
		[SerializeField]
		private Text accelerateNowPriceText;

		private CustomizationCharacter.BodyPart.BodyPartItem bodyPartItem;
		private ItemState itemState;
		private CurrentArmorInfoPanel curInfoPanel;


		public void UpdateView (Sprite preview, int curProgress, int maxProgress, bool ready, 
							CustomizationCharacter.BodyPart.BodyPartItem item, ItemState state, CurrentArmorInfoPanel infoPanel)
		{
			UpdateView (preview, curProgress, maxProgress);
			itemState = state;
			bodyPartItem = item;
			accelerateNowPriceText.text = bodyPartItem.AccelerateNowPrice.ToString ();
			curInfoPanel = infoPanel;
			readyState.SetActive (ready);
			notReadyState.SetActive (!ready);

			// Re-enables the not-ready buttons on every refresh, undoing the lock set while an
			// accelerate purchase is pending.
			LockNotReadyButtons (true);            
        }

        /// <summary>
        /// The argument becomes each button's interactable value, so false locks them; passing true
        /// to GetComponentsInChildren includes inactive children.
        /// </summary>
        void LockNotReadyButtons(bool interactable)
        {
            var buttons = notReadyState.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].interactable = interactable;
            }
        }

		public void OnFindInCratesButtonClick ()
		{
            // Does nothing when the popup is not registered.
            PopupFindMoreConsumesView view = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupFindMoreConsumesView>();
            
			if (view != null) {                                
				view.OnCratesButtonClick (equipmentArmorController.View.gameObject);

				EvmeTra.UI.Menu.Shop.BuyController.IsFindMore = true;

				view.gameObject.SetActive(true);
			}
		}

		public void OnAccelerateNowButtonClick ()
		{
			PlayerSettingsData PlayerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

			// Compares the gold balance with the price; when short, the popup shows the missing
			// amount, so 40 gold against a price of 100 shows 60.
			if (PlayerSettings.Currency [PlayerCurrencyType.Golds] < bodyPartItem.AccelerateNowPrice) {
                PopupNotEnoughCurrencyView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
				if (popup != null) {
					popup.CurCurrencyType = EvmeTra.UI.Menu.Shop.CurrencyType.Gold;
					popup.Show (bodyPartItem.AccelerateNowPrice - PlayerSettings.Currency [PlayerCurrencyType.Golds]);
				} else {
					Debug.LogWarning ("OnAccelerateNowButtonClick() can't get PopupNotEnoughCurrencyView");
				}
			} else {
                // Locks the not-ready buttons so the purchase cannot be started again while the
                // request is pending; they unlock on the next UpdateView.
                LockNotReadyButtons(false);
				DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AccelerateItemNow (bodyPartItem.Uid, () => {

                    // Refreshes the panel with its own current item rather than the stored
                    // bodyPartItem.
                    curInfoPanel.UpdateView(itemState.Type, curInfoPanel.BodyPartItem, false);                    

                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Assemble Now");
				});

                // Tracked as soon as the request is sent, before the callback runs.
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackGoldTap();
            }
		}

        public void OnAssembleButtonClick()
        {
            // Marks the item as assembled and no longer new before saving, so the saved items
            // include the change.
            itemState.Assembled = true;
            itemState.JustUnlocked = false;
            CommitChanges();                        

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackItemAssembled();

            PopupItemAssembledView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupItemAssembledView>();
            if (popup != null)
            {
                popup.UpdateForArmor(itemState, bodyPartItem);
                popup.gameObject.SetActive(true);
            }
        }

		/// <summary>
		/// Serializes the whole Items collection from player settings, stores it under the Items
		/// key, then sends the user data.
		/// </summary>
		void CommitChanges ()
		{
			curInfoPanel.UpdateView (itemState.Type, bodyPartItem, false);

			PlayerSettingsData PlayerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

			DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData ("Items", JsonConvert.SerializeObject (PlayerSettings.Items), false);
			DontDestroyMonoSingleton<PlayFabManager>.Instance.SendUserData (null);
		}
	}
}
