/*
 * Holds the featured-item panel's scene references and the state that InFocusController writes
 * while choosing an item. The controller fills CatalogItem, CatalogSkinItem, ItemId, SkinId and
 * CurrentItem, then calls HideAllButtons before turning on one action button. The UI click handler
 * raises OnItemClickEvent, and the controller forwards that to BuyController.
 */
using System;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Menu.Equipment.Weapon;

namespace EvmeTra.UI.Menu.Shop
{
    public class InFocusView : UIView
    {
        public Action OnItemClickEvent;

        [SerializeField] private Text _title;
        public Text Title
        {
            get
            {
                return _title;
            }
        }
        [SerializeField] private Text _name;
        public Text Name
        {
            get
            {
                return _name;
            }
        }
        [SerializeField] private Text _desc;
        public Text Desc
        {
            get
            {
                return _desc;
            }
        }
        [SerializeField] private GameObject _previewContainer;
        public GameObject PreviewContainer
        {
            get
            {
                return _previewContainer;
            }
        }
        /// <summary>
        /// Receives the spawned model through SetPreview and hands back its GunPreview so the
        /// controller can apply a skin.
        /// </summary>
        public DragWeaponPreview DragWeaponPreview;
        /// <summary>
        /// The model instance parented under PreviewContainer. The controller destroys the old
        /// instance before it assigns a new one.
        /// </summary>
        [SerializeField] private GameObject _currentItem;
        public GameObject CurrentItem
        {
            get
            {
                return _currentItem;
            }
            set
            {
                _currentItem = value;
            }
        }
        /// <summary>
        /// The controller leaves the weapon or plain item entry here. CatalogSkinItem holds the
        /// skin entry, or null for non-skins.
        /// </summary>
        public PlayFab.ClientModels.CatalogItem CatalogItem;
        public PlayFab.ClientModels.CatalogItem CatalogSkinItem;
        [SerializeField] private GameObject _btnBought;
        public GameObject BtnBought
        {
            get
            {
                return _btnBought;
            }
        }
        [SerializeField] private GameObject _btnGetInCrates;
        public GameObject BtnGetInCrates
        {
            get
            {
                return _btnGetInCrates;
            }
        }
        [SerializeField] private GameObject _btnGetInPack;
        public GameObject BtnGetInPack
        {
            get
            {
                return _btnGetInPack;
            }
        }
        [SerializeField] private GameObject _btnUnlock;
        public GameObject BtnUnlock
        {
            get
            {
                return _btnUnlock;
            }
        }
        [SerializeField] private BuyController _buyController;
        public BuyController BuyController
        {
            get
            {
                return _buyController;
            }
        }

        public string ItemId;
        /// <summary>
        /// Empty for non-skin items. For skins, ItemId holds the weapon ID that the wallet maps the
        /// skin to.
        /// </summary>
        public string SkinId;

        public void OnItemClick()
        {
            // The event is raised only when a handler is attached, so a click while the controller
            // is disabled does nothing.
            if (OnItemClickEvent != null)
            {
                OnItemClickEvent();
            }
        }

        /// <summary>
        /// Each button is null-checked, so a panel that lacks one of them still works.
        /// </summary>
        public void HideAllButtons()
        {
            if (BtnGetInCrates != null)
            {
                BtnGetInCrates.SetActive(false);
            }

            if (BtnGetInPack != null)
            {
                BtnGetInPack.SetActive(false);
            }

            if (BtnUnlock != null)
            {
                BtnUnlock.SetActive(false);
            }

            if (BtnBought != null)
            {
                BtnBought.SetActive(false);
            }
        }
    }
}
