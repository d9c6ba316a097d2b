/*
 * Holds the loadout screen's tile references and decides whether the consumable tiles show their
 * available or unavailable variants. It bases that choice on the registered ammo popup's CanBuy
 * flag, checked one frame after the request. The grenade and medkit buttons open the matching
 * get-more popup, whose close handler refreshes the tiles again. The Apply button is passed on
 * through an event that the loadout controller subscribes to while enabled.
 */
using EvmeTra.UI.Common;
using UnityEngine;
using EvmeTra.Game;
using CytaVan.Common.UI;
using CytaVan.Plugins.Analytics;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Popups;
using System.Collections;
using System.Collections.Generic;
using EvmeTra.App;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Game.Pause.Loadouts
{
    public class EquipmentLoadoutView : UIView
    {
        /// <summary>
        /// Subscribed by EquipmentLoadoutController in _OnEnable and removed in _OnDisable.
        /// </summary>
        public System.Action OnLoadoutsBtnApplyClickEvent;

        [Header("Tiles")]
        public EquipmentLoadoutConsumableTile ammoTile;
        public EquipmentLoadoutConsumableTile medkitTile;
        public EquipmentLoadoutConsumableTile unavailableAmmoTile;
        public EquipmentLoadoutConsumableTile unavailableMedkitTile;

        public EquipmentLoadoutTile primaryWeaponTile;
        public EquipmentLoadoutTile meleeTile;

        public EquipmentLoadoutTile chestGearTile;
        public EquipmentLoadoutTile legGearTile;

        public EquipmentLoadoutCharacterTile characterTile;

        public GameObject medikitsGrenadesAvailableState;
        public GameObject medikitsGrenadesUnavailableState;

        /// <summary>
        /// Activates the registered popup of type T and returns it, or returns null when none is
        /// registered.
        /// </summary>
        private T ShowGetMoreConsumablesPopup<T>(List<EquipmentLoadoutConsumableTile> tiles) where T : PopupGetMoreConsumablesView
        {
            T popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<T>();
            if (popup != null)
            {
                popup.gameObject.SetActive(true);
                // Assigning replaces any earlier close handler, so closing the popup refreshes the
                // consumable tiles.
                popup.OnCloseEvent = UpdateConsumableTiles;
                return popup;
            }
            return null;
        }

        public void UpdateConsumableTiles()
        {
            // StartCoroutine needs an active object, so the refresh is skipped while the view is
            // hidden; the controller calls this again when it is enabled.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateConsumableTilesWithDelay());
            }
        }

        private IEnumerator UpdateConsumableTilesWithDelay()
        {
            yield return null;

            // Stays false when no ammo popup is registered, which shows the unavailable layout;
            // the medkit tiles follow the ammo popup's flag too.
            bool canBuy = false;
            PopupGetMoreAmmoView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGetMoreAmmoView>();
            if (popup != null)
            {
                canBuy = popup.CanBuy;
            }
            
            if (!canBuy)
            {
                medikitsGrenadesAvailableState.SetActive(false);
                medikitsGrenadesUnavailableState.SetActive(true);

                unavailableAmmoTile.UpdateView();
                unavailableMedkitTile.UpdateView();
            }
            else
            {
                medikitsGrenadesAvailableState.SetActive(true);
                medikitsGrenadesUnavailableState.SetActive(false);

                ammoTile.UpdateView();
                medkitTile.UpdateView();
            }
        }

        public void OnEquipmentBtnGrenadeClick()
        {
            ShowGetMoreConsumablesPopup<PopupGetMoreAmmoView>(new List<EquipmentLoadoutConsumableTile>() { ammoTile, medkitTile, unavailableAmmoTile, unavailableMedkitTile });
        }

        public void OnEquipmentBtnMedikitClick()
        {
            ShowGetMoreConsumablesPopup<PopupGetMoreMedikitsView>(new List<EquipmentLoadoutConsumableTile>() { ammoTile, medkitTile, unavailableAmmoTile, unavailableMedkitTile });
        }

        public void OnLoadoutsBtnApplyClick()
        {
            // Nothing happens if no controller is subscribed.
            if (OnLoadoutsBtnApplyClickEvent != null)
                OnLoadoutsBtnApplyClickEvent();
        }
    }
}
