/*
 * Shows a blueprint weapon's assembly state on the equipment screen and handles its actions.
 * UpdateView must run first: it stores the weapon state, gun settings and info panel that every
 * handler but the crates one reads, and switches between the ready and not-ready layouts. From the
 * not-ready layout the player can open crates or pay gold to finish the item at once through the
 * PlayFab store. From the ready layout, the assemble button marks the weapon assembled, saves the
 * weapon list to PlayFab user data and opens the assembled popup.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.Analytics;
using CytaVan.Plugins.PromoIAP;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Popups;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    public class WeaponGeneralInfoBlueprintsPanel : WeaponGeneralInfoPanel
    {
        /// <summary>
        /// Gun id of the last weapon assembled from this panel; stays null until set, as
        /// OnAssembleButtonClick does.
        /// </summary>
        public int? LastAssembledWeaponGunId;

        [SerializeField]
        private EquipmentWeaponController equipmentWeaponController;

        [Header("Blueprints Panel Specifics")]
        [SerializeField]
        private GameObject readyState;

        [SerializeField]
        private GameObject notReadyState;

        [SerializeField]
        private Text accelerateNowPriceText;

        private WeaponState weaponState;

        private GunInitSettings gunSettings;
        private CurrentWeaponInfoPanel curInfoPanel;

        public void UpdateView(Sprite preview, int curProgress, int maxProgress, bool ready, WeaponState state, GunInitSettings sett, CurrentWeaponInfoPanel infoPanel)
        {
            UpdateView(preview, curProgress, maxProgress);
            weaponState = state;
            gunSettings = sett;
            curInfoPanel = infoPanel;

            accelerateNowPriceText.text = gunSettings.AccelerateNowPrice.ToString();

            readyState.SetActive(ready);
            notReadyState.SetActive(!ready);
            // Passing true re-enables the not-ready buttons, which OnAccelerateNowButtonClick
            // disables while its purchase is pending.
            LockNotReadyButtons(true);
        }

        /// <summary>
        /// Assigns the given value to interactable on every Button under the not-ready layout,
        /// inactive ones included, so true enables them and false disables them.
        /// </summary>
        void LockNotReadyButtons(bool interactable)
        {
            Button[] btns = notReadyState.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < btns.Length; i++)
            {
                btns[i].interactable = interactable;
            }
        }

        /// <summary>
        /// Opens the crates screen through the find-more popup, passing the equipment view's
        /// GameObject; nothing happens if that popup is not registered.
        /// </summary>
        public void OnFindInCratesButtonClick()
        {
            var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupFindMoreConsumesView>();
            if (popup != null)
            {
                popup.OnCratesButtonClick(equipmentWeaponController.View.gameObject);

                //lock back button
                BuyController.IsFindMore = true;
            }
        }

        /// <summary>
        /// When gold is short, the popup is shown the missing amount and nothing is bought: a price
        /// of 50 with 30 gold shows 20. Otherwise the buttons are disabled to stop repeat taps, and
        /// the success callback refreshes the info panel and records the purchase. The gold-tap
        /// event is tracked at once, before the store answers.
        /// </summary>
        public void OnAccelerateNowButtonClick()
        {
            PlayerSettingsData playerSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSettingsData.Currency[PlayerCurrencyType.Golds] < gunSettings.AccelerateNowPrice)
            {
                var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                if (popup != null)
                {
                    popup.CurCurrencyType = CurrencyType.Gold;
                    popup.Show(gunSettings.AccelerateNowPrice - playerSettingsData.Currency[PlayerCurrencyType.Golds]);
                }
                else
                {
                    Debug.LogWarning("OnAccelerateNowButtonClick() can't get PopupNotEnoughCurrencyView");
                }
                return;
            }

            LockNotReadyButtons(false);

            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AccelerateItemNow(gunSettings.ItemID,
                delegate
                {
                    curInfoPanel.UpdateView(curInfoPanel.GunSettings, null, false);

                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Assemble Now");
                });

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackGoldTap();
        }

        /// <summary>
        /// Records the gun id, flags the stored WeaponState as assembled and no longer just
        /// unlocked, and saves before the popup opens. The weapon skin banner is shown only when
        /// loadout 2 is current.
        /// </summary>
        public void OnAssembleButtonClick()
        {
            LastAssembledWeaponGunId = weaponState.GunID;

            weaponState.Assembled = true;
            weaponState.JustUnlocked = false;
            CommitChanges();

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackItemAssembled();

            var playerSetting = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSetting.CurrentLoadout == 2)
            {
                DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowBannerSkinWeapon(weaponState.GunID, false);
            }

            var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupItemAssembledView>();
            if (popup != null)
            {
                popup.UpdateForWeapon(weaponState, gunSettings);
                popup.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Refreshes the info panel, then writes the player's entire Weapons list as JSON under the
        /// "Weapons" user-data key and sends it with no callback.
        /// </summary>
        void CommitChanges()
        {
            curInfoPanel.UpdateView(gunSettings, null, false);

            PlayerSettingsData playerSettingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(playerSettingsData.Weapons), false);
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SendUserData(null);
        }
    }
}
