/*
 * Holds the store page's scene references and button events: each public button method invokes its
 * matching Action when a handler is attached, and the controller subscribes to these. It also
 * holds the countdown state, TimeRemain and its text. SetContainerTime sets TimeRemain from the
 * expiry of the inventory item named by CurContainerID, and the controller then counts it down. On
 * enable it fills the parts, weapon kits and armor kits counters from the player's progress.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class StoreMainPageView : UIView
	{
        /// <summary>
        /// These are set by the controller while it is enabled; when one is null, the matching
        /// click does nothing.
        /// </summary>
        public Action OnBtnBackClickEvent;
        public Action OnBtnBlackMarketClickEvent;
        public Action OnBtnCurrencyClickEvent;
        public Action OnBtnBoostsClickEvent;
        public Action OnBtnCratesClickEvent;
        public Action OnBtnPacksClickEvent;
        public Action OnBtnGetInPacksClickEvent;
		public Action OnBtnUpdateMenuClickEvent;
        public Action OnBtnBuyClickEvent;

        [SerializeField]
        BackgroundView _backgroundCanvas;
        public BackgroundView BackgroundCanvas
        {
            get { return _backgroundCanvas; }
        }

        [SerializeField]
        HomeController _homeController;
        public HomeController HomeController
        {
            get { return _homeController; }
        }

        [SerializeField]
        MenuHUDController _menuHUDController;
        /// <summary>
        /// When no controller is assigned, searches the scene for the first MenuHUDController and
        /// keeps the result for later calls.
        /// </summary>
        public MenuHUDController MenuHUDController
        {
            get
            {
                if (_menuHUDController == null)
                {
                    _menuHUDController = GameObject.FindObjectOfType<MenuHUDController>();
                }
                return _menuHUDController;
            }
        }

        [SerializeField]
        ShopController _shopController;
        public ShopController ShopController
        {
            get { return _shopController; }
        }

        [SerializeField]
        InFocusController _inFocusController;
        public InFocusController InFocusController
        {
            get { return _inFocusController; }
        }

		public Text TimeTextRemain;
		/// <summary>
		/// Remaining time for the container being shown; SetContainerTime sets it and the
		/// controller's countdown lowers it.
		/// </summary>
		public TimeSpan TimeRemain;

		[Header("Tournament")]
		public GameObject Career;
		public GameObject CareerHint;
		public GameObject Tournament;
		public GameObject TournamentHint;
		

		//контейнер, который показываем в UI, чтобы узнать время жизни
		private string curContainerID = string.Empty;
		/// <summary>
		/// Setting the id at once recomputes TimeRemain and its text through SetContainerTime.
		/// </summary>
		public string CurContainerID
		{
			get { return curContainerID; }
			set {curContainerID = value; SetContainerTime();}
		}

		/// <summary>
		/// Read again from the PlayFab manager singleton on every access rather than stored.
		/// </summary>
		private PlayerSettingsData PlayerSettings
		{
			get { return DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings; }
		}
		

        #region MonoBehaviour
        /// <summary>
        /// Refreshes the progress counters each time the page becomes active.
        /// </summary>
        private void OnEnable()
        {
			//ParamPanel
			UpdateProgressInfo();
		}

        private void OnDisable()
        {
        }
        #endregion MonoBehaviour

        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }

        public void OnBtnShowClick()
        {
            this.gameObject.SetActive(true);
        }
        public void OnBtnHideClick()
        {
            this.gameObject.SetActive(false);
        }

        public void OnBtnBlackMarketClick()
        {
            if (OnBtnBlackMarketClickEvent != null)
            {
                OnBtnBlackMarketClickEvent();
            }
        }
        public void OnBtnCurrencyClick()
        {
            if (OnBtnCurrencyClickEvent != null)
            {
                OnBtnCurrencyClickEvent();
            }
        }
        public void OnBtnBoostsClick()
        {
            if (OnBtnBoostsClickEvent != null)
            {
                OnBtnBoostsClickEvent();
            }
        }
        public void OnBtnCratesClick()
        {
            if (OnBtnCratesClickEvent != null)
            {
                OnBtnCratesClickEvent();
            }
        }
        public void OnBtnPacksClick()
        {
            if (OnBtnPacksClickEvent != null)
            {
                OnBtnPacksClickEvent();
            }
        }
        public void OnBtnGetInPacksClick()
        {
            if (OnBtnGetInPacksClickEvent != null)
            {
                OnBtnGetInPacksClickEvent();
            }
        }
        public void OnBtnBuyClick()
        {
            if (OnBtnBuyClickEvent != null)
            {
                OnBtnBuyClickEvent();
            }
        }
        public void OnBtnUpdateMenuClick()
        {
            if (OnBtnUpdateMenuClickEvent != null)
            {
                OnBtnUpdateMenuClickEvent();
            }
        }

		/// <summary>
		/// Does nothing unless the PlayFab manager is alive, has a store and finds the item in the
		/// inventory. Otherwise the remaining time is the expiry minus local time plus the store's
		/// offset. For example, expiry 12:00, local time 11:00 and an offset of +10 minutes give 50
		/// minutes.
		/// </summary>
		public void SetContainerTime()
		{
			if(DontDestroyMonoSingleton<PlayFabManager>.IsAlive &&
				DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore != null )
			{
				//определяем смещение локального времени
                TimeSpan localDateTimeDiff = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;

				var item = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(CurContainerID);
				//если контейнер в памяти определяем сколько жить осталось
				if(item!=null)
				{
					// Expiration.Value requires the inventory item to have an expiration set.
					TimeRemain = item.Expiration.Value - (DateTime.Now + localDateTimeDiff);
					TimeTextRemain.text = bl_UtilityHelper.GetTimeFormat(TimeRemain);
				}
				

			}
		}

		/// <summary>
		/// Returns without changes while settings are missing. For each of the three counters it
		/// writes the count and shows Available when the count is non-zero, or Unavailable when it
		/// is zero.
		/// </summary>
		public void UpdateProgressInfo()
		{
			if(this.PlayerSettings==null) return;
			
			parts.Text.text = this.PlayerSettings.Progress.Parts.ToString();
			bool noParts = (this.PlayerSettings.Progress.Parts==0);

			parts.Available.SetActive(!noParts);
			parts.Unavailable.SetActive(noParts);

			
			weaponKits.Text.text = this.PlayerSettings.Progress.WeaponKits.ToString();
			bool noWeaponKits = (this.PlayerSettings.Progress.WeaponKits==0);

			weaponKits.Available.SetActive(!noWeaponKits);
			weaponKits.Unavailable.SetActive(noWeaponKits);

			armorKits.Text.text = this.PlayerSettings.Progress.ArmorKits.ToString();
			bool noArmorKits = (this.PlayerSettings.Progress.ArmorKits==0);

			armorKits.Available.SetActive(!noArmorKits);
			armorKits.Unavailable.SetActive(noArmorKits);
		}

		#region Param section

		/// <summary>
		/// Widgets for the three progress counters; each needs its Text, Available and Unavailable
		/// set.
		/// </summary>
		public DataItemInfo parts;
		public DataItemInfo weaponKits;
		public DataItemInfo armorKits;
		#endregion 
	}
}
