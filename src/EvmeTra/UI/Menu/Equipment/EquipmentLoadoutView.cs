/*
 * Relays button presses on the equipment loadout screen to whoever subscribes, and exposes the
 * sub-controllers wired to it in the scene. Most buttons invoke a public Action field when one is
 * assigned, so the code that sets those fields decides what each button does. The ammo and medkit
 * buttons instead open a registered get-more popup of the matching type. When that popup closes,
 * both consumable tiles are refreshed, so counts bought in either popup show up.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.Equipment.Armor;
using CytaVan.Common.UI;

#pragma warning disable 0649

namespace EvmeTra.UI.Menu.Equipment
{

    using Weapon;
    using Popups;

    public class EquipmentLoadoutView : UIView
    {
        [SerializeField]
        private EquipmentUniverseController _universeController;
        [SerializeField]
        private HomeController _homeController;
        [SerializeField]
        private EquipmentWeaponController _weaponController;
        [SerializeField]
        private EquipmentArmorController _armorController;
        /// <summary>
        /// Shoes reuse the armor controller type as a separate instance wired in the inspector.
        /// </summary>
        [SerializeField]
        private EquipmentArmorController _shoesController;
        [SerializeField]
        private EquipmentCustomizationController _customizationController;
        /// <summary>
        /// Melee reuses the weapon controller type as a separate instance.
        /// </summary>
        [SerializeField]
        private EquipmentWeaponController _meleeController;

        [Header("Consumable Tiles")]
        public EquipmentLoadoutConsumableTile ammoTile;
        public EquipmentLoadoutConsumableTile medkitTile;

        [Space(10)]
        public EquipmentLoadoutCharacterTile characterTile;

        public EquipmentUniverseController UniverseController { get { return _universeController; } }
        public HomeController HomeController { get { return _homeController; } }
        public EquipmentWeaponController WeaponController { get { return _weaponController; } }
        public EquipmentArmorController ArmorController { get { return _armorController; } }
        public EquipmentArmorController ShoesController { get { return _shoesController; } }
        public EquipmentCustomizationController CustomizationController { get { return _customizationController; } }
        public EquipmentWeaponController MeleeController { get { return _meleeController; } }

        /// <summary>
        /// Invoked by OnEquipmentBtnBackClick; while it is null, a back press does nothing.
        /// </summary>
        public System.Action OnEquipmentBtnBackClickEvent;

        public void OnEquipmentBtnBackClick()
        {
            if (OnEquipmentBtnBackClickEvent != null)
            {
                OnEquipmentBtnBackClickEvent();                
            }            
        }

        public void OnEquipmentBtnHideClick()
        {
            // Hides only this view's GameObject and raises no event, unlike the back button.
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Looks up the popup of type T in PopupManager, activates it, and sets its OnCloseEvent so
        /// that closing refreshes every tile passed in. Returns null and shows nothing when no
        /// popup of that type is registered. The close handler is assigned rather than added, so
        /// each call replaces the handler set by the previous one.
        /// </summary>
        private T ShowGetMoreConsumablesPopup<T>(List<EquipmentLoadoutConsumableTile> tiles) where T : EvmeTra.UI.Popups.PopupGetMoreConsumablesView
        {
            T popupAlert = PopupManager.Instance.GetRegisteredPopup<T>();
            if (popupAlert != null)
            {
                popupAlert.gameObject.SetActive(true);
                popupAlert.OnCloseEvent = () =>
                {
                    foreach (EquipmentLoadoutConsumableTile tile in tiles)
                    {
                        tile.UpdateView();
                    }
                };
                
                return popupAlert;
            }

            return null;
        }

        /// <summary>
        /// Refreshes both consumable tiles on demand, the same work the popups' close handler does.
        /// </summary>
        public void UpdateConsumableTiles()
        {
            ammoTile.UpdateView();
            medkitTile.UpdateView();
        }

        public void OnEquipmentBtnGrenadeClick()
        {
            // Both tiles are refreshed on close, not only the ammo tile.
            ShowGetMoreConsumablesPopup<EvmeTra.UI.Popups.PopupGetMoreAmmoView>(new List<EquipmentLoadoutConsumableTile>() { ammoTile, medkitTile });
        }

        public void OnEquipmentBtnMedikitClick()
        {
            ShowGetMoreConsumablesPopup<EvmeTra.UI.Popups.PopupGetMoreMedikitsView>(new List<EquipmentLoadoutConsumableTile>() { ammoTile, medkitTile });
        }

        /// <summary>
        /// Same pattern as the back button: this and the Action fields below are invoked only when
        /// assigned.
        /// </summary>
        public System.Action OnEquipmentBtnWeaponClickEvent;

        public void OnEquipmentBtnWeaponClick()
        {
            if (OnEquipmentBtnWeaponClickEvent != null)
            {
                OnEquipmentBtnWeaponClickEvent();
            }
        }

        public System.Action OnEquipmentBtnArmorClickEvent;
        
        public void OnEquipmentBtnArmorClick()
        {
            if (OnEquipmentBtnArmorClickEvent != null)
            {
                OnEquipmentBtnArmorClickEvent();
            }
        }

        public System.Action OnEquipmentBtnShoesClickEvent;
        
        public void OnEquipmentBtnShoesClick()
        {
            if (OnEquipmentBtnShoesClickEvent != null)
            {
                OnEquipmentBtnShoesClickEvent();
            }
        }

        public System.Action OnEquipmentBtnCustomizationClickEvent;
        
        public void OnEquipmentBtnCustomizationClick()
        {
            if (OnEquipmentBtnCustomizationClickEvent != null)
            {
                OnEquipmentBtnCustomizationClickEvent();
            }
        }

        public System.Action OnEquipmentBtnMeleeClickEvent;
        
        public void OnEquipmentBtnMeleeClick()
        {
            if (OnEquipmentBtnMeleeClickEvent != null)
            {
                OnEquipmentBtnMeleeClickEvent();
            }
        }
    }
}
