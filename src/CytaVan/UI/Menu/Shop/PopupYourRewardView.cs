/*
 * Runs the popup that lists the rewards a player has received. Each reward gets its own
 * RewardItemController, kept in a dictionary while the popup is open. Close resets the title,
 * hides the popup and its gradient mask, destroys every reward controller and clears the reward
 * data. It can then reopen the tournament-unlocked popup. Disabling the popup fires a one-shot
 * OnCheckPopups callback. Because Close deactivates the object before it does its cleanup, that
 * callback runs before the controllers are destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.Common.UI;
using CytaVan.Core;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Popups;
using CytaVan.Common.Utils.Singleton;


namespace CytaVan.UI.Menu.Shop
{
    public class PopupYourRewardView : PopupView
    {
        public Action OnCheckPopups;

        public Action OnShowClickEvent;

        public Action OnHideClickEvent;

        public GameObject ContentObject;

		[SerializeField]
		private MenuHUDController _menuHUDController;

		/// <summary>
		/// Falls back to a scene search when no controller was assigned; it stays null if the scene
		/// has none, and the search repeats on each later call.
		/// </summary>
		public MenuHUDController MenuHUDController {
			get {
				if (_menuHUDController == null) {
					_menuHUDController = FindObjectOfType <MenuHUDController> ();
				}
				return _menuHUDController;
			}
		}

		[SerializeField]
		private RewardItemController _rewardItemController;

		public RewardItemController RewardItemController {
			get {
				return _rewardItemController;
			}
		}

		public List<RewardItemControllerData> RewardsData = new List<RewardItemControllerData>();

		[SerializeField]
		private Dictionary<string, RewardItemController> _rewardItemControllers;

		/// <summary>
		/// Unity's serializer skips Dictionary types, so this starts null and the getter creates it
		/// on first use.
		/// </summary>
		public Dictionary<string, RewardItemController> RewardItemControllers {
			get {
				if (_rewardItemControllers == null) {
					_rewardItemControllers = new Dictionary<string, RewardItemController>();
				}
				return _rewardItemControllers;
			}
		}

		[SerializeField]
		private List<CrateOptionItem> _dropedItems;

		public List<CrateOptionItem> DropedItems {
			get {
				if (_dropedItems == null) {
					_dropedItems = new List<CrateOptionItem>();
				}
				return _dropedItems;
			}
			set {
				_dropedItems = value;
			}
		}

        public GameObject MaskGradients;

		[SerializeField]
		private Text defaultTitle;
		[SerializeField]
		private Text tournamentSkinTitle;

		public void ActivateDefaultTitle() {
			defaultTitle.gameObject.SetActive(true);
			tournamentSkinTitle.gameObject.SetActive(false);
		}

		public void ActivateTournamentSkinTitle() {
			defaultTitle.gameObject.SetActive(false);
			tournamentSkinTitle.gameObject.SetActive(true);
		}

        public override void Close()
        {
			// Guarded so that closing an already hidden popup does nothing, including the
			// tournament check.
			if (gameObject.activeSelf) {
				ActivateDefaultTitle();
				// Unity calls OnDisable synchronously here, so OnCheckPopups fires before the
				// rewards below are torn down.
				this.gameObject.SetActive (false);
				MaskGradients.gameObject.SetActive(false);

				List<RewardItemController> controllersToDelete = new List<RewardItemController> ();

				// The GameObjects are only destroyed after the loop ends. The dictionary is then
				// cleared so it holds no destroyed controllers when the popup opens again.
				foreach (KeyValuePair<string, RewardItemController> entry in RewardItemControllers) {
					if (entry.Value.gameObject.activeSelf) {
						entry.Value.gameObject.SetActive (false);
					}
					controllersToDelete.Add(entry.Value);
				}

				for (int i = 0; i < controllersToDelete.Count; i++) {
					Destroy (controllersToDelete [i].gameObject);
				}
				RewardItemControllers.Clear ();
				controllersToDelete.Clear ();

				RewardsData.Clear ();

				// The tournament popup is shown only when the flag is set, a current tournament
				// exists, its end time is later than local now, and it is registered and not yet
				// Shown.
				if (canShowPopupTournamentUnlocked) {
					if (GameOnManager.CurrentTournamentInfo != null) {
						if (GameOnManager.CurrentTournamentInfo.dateEnd > DateTime.Now) {
							PopupTournamentUnlockedView popupTournamentUnlockedView = PopupManager.Instance.GetRegisteredPopup<PopupTournamentUnlockedView> ();
							if (popupTournamentUnlockedView != null){
								if (!popupTournamentUnlockedView.Shown) {
									popupTournamentUnlockedView.gameObject.SetActive (true);
								}
							}
						}    
					}
				}
			}
        }

        public void OnShowClick()
        {
            if (this.OnShowClickEvent != null)
            {
                this.OnShowClickEvent();
            }
        }

        public void OnHideClick()
        {
            if (this.OnHideClickEvent != null)
            {
                this.OnHideClickEvent();
            }
        }

        public void OnTest()
        {

        }

		[NonSerialized]
		public bool canShowPopupTournamentUnlocked = false;

        protected override void OnDisable()
        {
            base.OnDisable();
            // The callback is cleared after it runs, so each assignment fires at most once.
            if (this.OnCheckPopups != null)
            {
                this.OnCheckPopups();
				this.OnCheckPopups = null;
            }
        }
    }
}
