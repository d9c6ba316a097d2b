/*
 * Drives one selectable skin tile in a list. It holds the SkinDataItem, mirrors the item's active
 * flag on the attached ToggleButton, and shows locked or unlocked child objects depending on
 * inventory and price. UpdateView binds the data and subscribes the tile once to a shared onReady
 * callback. When any tile raises that callback, each subscribed tile marks itself ready only if it
 * carries the same Uid. Clicks go to the static OnItemClick handler shared by all tiles and also
 * feed analytics and a counter that can trigger a promo banner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using UnityEngine;
using CytaVan.Plugins.PromoIAP;

namespace EvmeTra.UI.Menu.Equipment
{
    [RequireComponent(typeof(ToggleButton))]
    public class SkinItem : MonoBehaviour
    {
        /// <summary>
        /// Static, so one handler serves every tile; it receives the clicked or auto-selected tile.
        /// </summary>
        public static Action<SkinItem> OnItemClick = null;
        [NonSerialized]
        public int DataId = -1;

        [SerializeField]
        private GameObject readyTick;
        [SerializeField]
        private List<GameObject> notReadyTick;
        [SerializeField]
        private GameObject notification;

        private ToggleButton toggleButton;
        private bool initialized;
        private bool withNotification = false;
        public bool WithNotification
        {
            get { return withNotification; }
        }

        public SkinDataItem DataItem;

        private void Awake()
        {
            toggleButton = GetComponent<ToggleButton>();
            // While DataItem is still null this does nothing and returns false; UpdateView repeats
            // the call after binding.
            ToggleSelected();
        }

        public bool ToggleSelected()
        {
            // Resets the toggle and turns it on only for the active item; it returns false when
            // the button or the data is missing, so the caller can react.
            if (toggleButton != null && DataItem != null)
            {
                toggleButton.IsOn = false;
                if (DataItem.IsActive)
                {
                    toggleButton.Toggle();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// These subscriptions are paired with the ones in OnDisable, so a disabled tile stops
        /// reacting to its button.
        /// </summary>
        private void OnEnable()
        {
            toggleButton.OnToggleButtonClick += OnToggleButtonClick;
            toggleButton.OnToggleButtonChanged += OnToggleButtonChanged;
        }

        private void OnDisable()
        {
            toggleButton.OnToggleButtonClick -= OnToggleButtonClick;
            toggleButton.OnToggleButtonChanged -= OnToggleButtonChanged;
        }

        private void OnReadyChanged(SkinItem item)
        {
            // Unity's Equals(null) is true for a destroyed object, so a destroyed tile still
            // subscribed to onReady ignores the callback.
            if (this.Equals(null)) return;
            Ready = item.DataItem.Uid == DataItem.Uid;
            UpdateIcons();
            if (Ready)
            {
                SwitchLocked(toggleButton.ActiveState.transform);
            }
        }

        public bool IsActive
        {
            get { return toggleButton != null ? toggleButton.IsOn : false; }
        }

        public bool Locked
        {
            get
            {
                bool isInInventoryList = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(DataItem.Uid);
                // The && binds before ||, so a skin counts as paid when it has a positive gold
                // price or is tournament-only.
                bool isPurchased =
                    DataItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Golds) && DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds] > 0 || DataItem.TournamentOnly;

                // Locked means paid yet not owned; for example, a 500-gold skin missing from the
                // inventory is locked, while a free skin that is not tournament-only never is.
                return !isInInventoryList && isPurchased;
            }
        }

        public void UpdateIcons()
        {
            notReadyTick.ForEach(go => { go.SetActive(!Ready); });
        }

        /// <summary>
        /// The ready state lives only in the tick object's active flag; the setter skips redundant
        /// SetActive calls.
        /// </summary>
        public bool Ready
        {
            get { return readyTick.activeSelf; } 
            private set
            {
                if(readyTick.activeSelf != value)
                { 
                    readyTick.SetActive(value);
                }
            }
        }

        public void UpdateView(SkinDataItem dataItem, int dataId, ref Action<SkinItem> onReady, bool isReady)
        {
            DataItem = dataItem;
            // These stay shown whatever isReady is, until UpdateIcons runs from OnReadyChanged.
            notReadyTick.ForEach(go => { go.SetActive(true); });

            DataId = dataId;
            Ready = isReady;
            // The initialized flag keeps repeated UpdateView calls from subscribing the same tile
            // to onReady more than once.
            if (!initialized)
            {
                onReady += OnReadyChanged;
            }
            var previewIcons = GetComponentsInChildren<PreviewIcon>(true);
            foreach (var item in previewIcons)
            {
                item.UpdateView(DataItem.PreviewIcon);
            }

            // If toggling failed but the item is active, the click handler is raised directly so
            // the selection is still reported.
            if (!ToggleSelected() && DataItem.IsActive && OnItemClick != null)
            {
                OnItemClick(this);
            }
            if (toggleButton == null)
            {
                toggleButton = GetComponent<ToggleButton>();
            }
            if (toggleButton != null)
            {
                SwitchLocked(toggleButton.ActiveState.transform);
            }
            initialized = true;
        }

        private void SwitchLocked(Transform parent)
        {
            // Children are matched by name, ignoring case: "locked" shows when Locked is true,
            // "unlocked" shows otherwise, and other children are left alone.
            foreach (Transform child in parent)
            {
                if (child.name.ToLower() == "locked")
                {
                    child.gameObject.SetActive(Locked);
                }
                else if (child.name.ToLower() == "unlocked")
                {
                    child.gameObject.SetActive(!Locked);
                }
            }
        }

        private void OnToggleButtonChanged(bool isOn, GameObject activeObject)
        {
            SwitchLocked(activeObject.transform);
        }

        private void OnToggleButtonClick(bool isOn, GameObject activeObject)
        {
            SwitchLocked(activeObject.transform);
            if (OnItemClick != null)
                OnItemClick(this);
            // Taps that arrive before UpdateView has run are tracked with the Tab action instead
            // of Tap.
            if (initialized)
            {
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackActionSkin(DataItem.Uid,
                    SkinActionType.Tap);
                // Gun skins outside loadout 2 raise a shared counter, and the banner shows when
                // the count is a multiple of 10, 15 or 20; for example, at 10, 15, 20, 30 and 40
                // but not at 25.
                if (DataItem.Uid.Contains("GunID") && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.PlayerSettings.CurrentLoadout != 2)
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.CheckGunSkinCount++;
                    if (DontDestroyMonoSingleton<AnalyticsManager>.Instance.CheckGunSkinCount % 10 == 0 || DontDestroyMonoSingleton<AnalyticsManager>.Instance.CheckGunSkinCount % 15 == 0 || DontDestroyMonoSingleton<AnalyticsManager>.Instance.CheckGunSkinCount % 20 == 0)
                    {
                        DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowBannerSkinCurrentEquippedWeapons();
                    }
                }
            }
            else
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackActionSkin(DataItem.Uid,
                    SkinActionType.Tab);
        }
    }
}
