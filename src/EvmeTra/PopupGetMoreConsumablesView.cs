/*
 * Shows how many of one consumable kind the player holds and lets them buy a pack or a second slot
 * with gold. Each time the popup is enabled, UpdateView reads the pack amount, gold price and slot
 * price from that kind's PlayFab catalog entry. It fills the texts, picks the empty or active
 * state, and shows one slot object chosen by the smallest slot count in the player settings.
 * Purchases go through the PlayFab store, with a flag per button that blocks repeat taps until the
 * store callback runs. A successful purchase refreshes the view, and the slot purchase chains a
 * grenade step and then a medkit step. Closing hides the object and raises OnCloseEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using CytaVan.Common;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using CytaVan.Plugins.PromoIAP;
using CytaVan.Plugins.Analytics;

using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.Game;

using CytaVan.UI.Menu.Shop;

using Newtonsoft.Json;

using PlayFab.ClientModels;

namespace EvmeTra
{
    namespace UI.Popups
    {
        /// <summary>
        /// Popup for buying a consumable pack or a second slot with gold, for the item kind set in
        /// the inspector.
        /// </summary>
        public class PopupGetMoreConsumablesView : PopupView
        {
            [SerializeField] private Text amountText;
            [SerializeField] private Text priceText;
            [SerializeField] private Text priceAmountText;
            [SerializeField] private Text slotPriceText;

            /// <summary>
            /// Consumable kind this popup serves. Only MedKit and Grenade map to a catalog pack;
            /// any other value makes GetConsumableData return null, so the view and the buy
            /// handlers do nothing.
            /// </summary>
            [SerializeField] private ConsumableItemType type;

            [HeaderAttribute("States")]
            [SerializeField] private GameObject emptyState;
            [SerializeField] private GameObject activeState;

            /// <summary>
            /// Slot objects by index. SwitchSlots keeps exactly one of them visible, the one at the
            /// index equal to the slot count minus one.
            /// </summary>
            [SerializeField, Tooltip("For slot with index 0 leave as is")]
            private List<GameObject> slots = new List<GameObject>();

            [SerializeField] private Button btnAddSecondSlot;

            /// <summary>
            /// Put in front of the pack amount in priceAmountText, e.g. prefix "+ " and amount 5
            /// read "+ 5".
            /// </summary>
            [SerializeField] private string priceAmountPrefix = "+ ";

            /// <summary>
            /// Pack buy buttons. Their interactable state follows gold against the pack price, and
            /// UpdateView sets it only when no MainSceneConnection is found.
            /// </summary>
            [SerializeField]
            private List<Button> btnGetMore = new List<Button>();        

            /// <summary>
            /// Raised from Close after the object has been hidden.
            /// </summary>
            public Action OnCloseEvent;

            /// <summary>
            /// True from the tap until the pack purchase callback returns.
            /// </summary>
            private bool getMoreButtonPressed;
            /// <summary>
            /// True from the tap until the medkit step finishes or the grenade step fails.
            /// </summary>
            private bool getMoreSlotsButtonPressed;
            /// <summary>
            /// Filled lazily by the MainSceneConnection property and then reused by the purchase
            /// handlers.
            /// </summary>
            private MainSceneConnection _mainSceneConnection;

            protected override void OnEnable()
            {
                base.OnEnable();
                // Runs on every enable, so prices, counts and slots always reflect the current
                // player settings when the popup appears.
                UpdateView();
            }

            /// <summary>
            /// Returns null for types with no pack, a missing store or a missing catalog item;
            /// callers then do nothing.
            /// </summary>
            private CustomizationCharacterData.Consumable GetConsumableData()
            {
                string itemName = string.Empty;

                switch (type)
                {
                    case ConsumableItemType.MedKit:
                        itemName = "medkit_pack_big";
                        break;
                    case ConsumableItemType.Grenade:
                        itemName = "grenade_pack_big";
                        break;
                    default:
                        return null;
                }

                // Built before the store checks and thrown away if any of them returns null.
                CustomizationCharacterData.Consumable consumable = new CustomizationCharacterData.Consumable();

                if (PlayFabManager.Instance.PlayFabStore == null)
                {
                    return null;
                }

                CatalogItem catalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(itemName);
                if (catalogItem == null)
                {
                    return null;
                }

                // The catalog item's CustomData holds JSON that gives the pack item count and the
                // slot price.
                ConsumableInitSettings initSettings = JsonConvert.DeserializeObject<ConsumableInitSettings>(catalogItem.CustomData);

                consumable.Amount = initSettings.packItemCount;
                if (catalogItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Golds))
                {
                    // Price stays at its default when the catalog item has no gold price.
                    consumable.Price = (int)catalogItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds];
                }
                // Taken from the same CustomData as the amount, so a pack and its slot are priced
                // from one catalog entry.
                consumable.SlotPrice = initSettings.slotPrice;

                return consumable;
            }

            private MainSceneConnection MainSceneConnection
            {
                get
                {
                    // transform.Equals(null) also catches a destroyed Unity object that plain C#
                    // null checks miss.
                    if (_mainSceneConnection == null && transform != null && !transform.Equals(null) && transform.root != null)
                    {
                        // Only the root object of this hierarchy is searched. Once a component is
                        // found it stays cached and is not looked up again.
                        _mainSceneConnection = transform.root.GetComponent<MainSceneConnection>();
                    }

                    return _mainSceneConnection;
                }
            }

            /// <summary>
            /// Checks the pack price only, not the slot price.
            /// </summary>
            public bool CanBuy
            {
                get
                {
                    PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
                    if (playerSettings != null && EvmeTra.Game.Player.Customization.CharacterData != null)
                    {
                        var consumableData = GetConsumableData();
                        if (consumableData != null && playerSettings.Currency.ContainsKey(PlayerCurrencyType.Golds))
                        {
                            // Buyable when gold is at least the pack price; missing data or no
                            // gold entry gives false.
                            return playerSettings.Currency[PlayerCurrencyType.Golds] >= consumableData.Price;
                        }
                    }

                    return false;
                }
            }

            private void UpdateView()
            {
                // Needs character data and an object active in the hierarchy; otherwise none of
                // the texts or states change.
                if (EvmeTra.Game.Player.Customization.CharacterData != null && this.gameObject != null && this.gameObject.activeInHierarchy)
                {                    
                    var consumableData = GetConsumableData();
                    if(consumableData == null)
                    {
                        return;
                    }

                    // All three texts come from the catalog data, so they stay blank or stale if
                    // GetConsumableData returns null.
                    priceText.text = consumableData.Price.ToString();
                    slotPriceText.text = consumableData.SlotPrice.ToString();
                    priceAmountText.text = priceAmountPrefix + consumableData.Amount.ToString();

                    // Combined inventory and progress count, read once and used for both the text
                    // and the state choice.
                    int count = CurrentAmount;
                    amountText.text = count.ToString();

                    // A count of 0 shows the empty state; any other count shows the active state.
                    emptyState.SetActive(count == 0);
                    activeState.SetActive(!(count == 0));

                    PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
                    if (playerSettings != null)
                    {
                        // Large start so the loop keeps the smallest slot count; with no slots it
                        // stays huge and SwitchSlots then hides every slot.
                        int minCount = 9999999;

                        // Each value is a slot count for one kind, e.g. Grenade 2 and MedKit 1
                        // give minCount 1, which shows slot index 0.
                        foreach(var v in playerSettings.Slots)
                        {
                            minCount = Mathf.Min(v.Value, minCount);
                        }

                        SwitchSlots(minCount);

                        // Buttons are greyed out by gold only when no MainSceneConnection is found
                        // on the root.
                        if (MainSceneConnection == null)
                        {
                            for (int i = 0; i < btnGetMore.Count; ++i)
                            {
                                // Reads the gold entry by key, e.g. a price of 100 with 80 gold
                                // makes every pack button non-interactable.
                                btnGetMore[i].interactable = (playerSettings.Currency[PlayerCurrencyType.Golds] >= consumableData.Price);
                            }

                            if (btnAddSecondSlot != null)
                            {
                                // Compared with the slot price rather than the pack price.
                                btnAddSecondSlot.interactable = (playerSettings.Currency[PlayerCurrencyType.Golds] >= consumableData.SlotPrice);
                            }
                        }
                    }
                    else
                    {
                        // With no player settings, slot index 0 is shown.
                        SwitchSlots(1); //only first one
                    }
                }
            }

            private int CurrentAmount
            {
                get 
                {
                    // Stays 0 when there are no player settings or no matching inventory item.
                    int result = 0;

                    PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
                    if (playerSettings != null)
                    {
                        // Amount is the inventory item plus the count held in progress, e.g. 2
                        // stored and 1 in progress shows 3.
                        playerSettings.Items.TryGetValue(type.ToString(), out ItemState itemState);
                        if (itemState != null)
                        {
                            result = itemState.Amount;
                        }

                        // Only MedKit and Grenade add a progress count.
                        if (type == ConsumableItemType.MedKit)
                        {
                            result += playerSettings.Progress.MedKits;
                        }
                        else if (type == ConsumableItemType.Grenade)
                        {
                            result += playerSettings.Progress.Grenades;
                        }
                    }

                    return result;
                }
            }

            public void OnGetMoreForFreeButtonClick()
            {
                Debug.Log("TODO OnGetMoreForFreeButtonClick()");
            }

            public void OnGetMoreButtonClick()
            {
                // Used below without a null check, for the gold comparison.
                PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
                
                var consumableData = GetConsumableData();
                if (consumableData == null)
                {
                    return;
                }

                // Example: a price of 100 with 60 gold opens the not-enough-currency popup asking
                // for 40 gold, and nothing is bought.
                if (playerSettings.Currency[PlayerCurrencyType.Golds] < consumableData.Price)
                {
                    PopupNotEnoughCurrencyView notEnoughCurrencyPopup = PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                    if (notEnoughCurrencyPopup != null)
                    {
                        notEnoughCurrencyPopup.CurCurrencyType = CurrencyType.Gold;
                        notEnoughCurrencyPopup.Show(consumableData.Price - playerSettings.Currency[PlayerCurrencyType.Golds]);
                    }
                    else
                    {
                        Debug.LogWarning("OnGetMoreButtonClick() can't get PopupNotEnoughCurrencyView");
                    }

                    return;
                }

                // Ignores repeated taps until the purchase callback resets the flag.
                if (getMoreButtonPressed)
                {
                    return;
                }

                getMoreButtonPressed = true;

                // Uses the cached field, so the pending indicator shows only if
                // MainSceneConnection was read earlier.
                if (_mainSceneConnection != null)
                {
                    _mainSceneConnection.ShowPending(true);
                }

                // The kind name is passed as the item key. The callback's int is treated as
                // success only when it is above zero.
                PlayFabManager.Instance.PlayFabStore.BuyConsumablesPack(type.ToString(), false, (int success) =>
                {
                    // Cleared before the result is checked, so a failed purchase also lets the
                    // button work again.
                    getMoreButtonPressed = false;

                    if (_mainSceneConnection != null)
                    {
                        _mainSceneConnection.ShowPending(false);
                    }

                    // A result of zero or less leaves the view unchanged.
                    if (success > 0)
                    {
                        UpdateView();

                        if (type == ConsumableItemType.MedKit || type == ConsumableItemType.Grenade)
                        {
                            //update slot in playfab room
                            if (PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties.ContainsKey("GameMode"))
                            {
                                // The room's GameMode custom property is compared as a string with
                                // the name of GameMode.ED.
                                string gameModeRoom = (string)PhotonNetwork.room.CustomProperties["GameMode"];

                                // Only game mode ED rooms get the slot update event with the new
                                // amount.
                                if (gameModeRoom == GameMode.ED.ToString())
                                {
                                    // Sends the refreshed combined amount, so other players see
                                    // the count that includes the new pack.
                                    bl_EventHandler.UpdateSlotEvent(type.ToString(), CurrentAmount);
                                }
                            }
                        }
                    }
                }, true);
            }

            /// <summary>
            /// A count of 0, or a count above slots.Count, leaves every slot hidden.
            /// </summary>
            private void SwitchSlots(int count)
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    // Exactly one slot object is shown, the one at index count - 1; count 1 shows
                    // index 0.
                    slots[i].SetActive(i == (count - 1));
                }
            }

            /// <summary>
            /// Buys a second slot for both grenades and medkits, whatever the type field of this
            /// popup is.
            /// </summary>
            public void OnGetMoreSlotsButtonClick()
            {
                PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;

                var consumableData = GetConsumableData();
                if (consumableData == null)
                {
                    return;
                }

                // Example: a slot price of 200 with 150 gold asks for 50 more gold, and no slot
                // purchase starts.
                if (playerSettings.Currency[PlayerCurrencyType.Golds] < consumableData.SlotPrice)
                {
                    PopupNotEnoughCurrencyView notEnoughCurrencyPopup = PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                    if (notEnoughCurrencyPopup != null)
                    {
                        notEnoughCurrencyPopup.CurCurrencyType = CurrencyType.Gold;
                        notEnoughCurrencyPopup.Show(consumableData.SlotPrice - playerSettings.Currency[PlayerCurrencyType.Golds]);
                    }
                    else
                    {
                        Debug.LogWarning("OnGetMoreButtonClick() can't get PopupNotEnoughCurrencyView");
                    }

                    return;
                }

                if (getMoreSlotsButtonPressed)
                {
                    return;
                }

                // Blocks further taps until the chained purchase finishes.
                getMoreSlotsButtonPressed = true;

                if (_mainSceneConnection != null)
                {
                    _mainSceneConnection.ShowPending(true);
                }

                // The grenade slot is bought first and the medkit slot only after it succeeds, so
                // both types get the second slot together.
                PlayFabManager.Instance.PlayFabStore.BuyConsumablesPack("Grenade", true, (int countForGrenade) =>
                {
                    if (countForGrenade > 0)
                    {
                        AnalyticsManager.Instance.Track2ndSlot("Grenade");
                        
                        // Starts only after the grenade step reports a count above zero.
                        PlayFabManager.Instance.PlayFabStore.BuyConsumablesPack("MedKit", true, (int countForMedKit) =>
                        {
                            // Cleared whatever the medkit result is, while the view is refreshed
                            // only when the medkit step succeeds.
                            getMoreSlotsButtonPressed = false;

                            if (_mainSceneConnection != null)
                            {
                                _mainSceneConnection.ShowPending(false);
                            }
                            if (countForMedKit > 0)
                            {
                                AnalyticsManager.Instance.Track2ndSlot("MedKit");

                                UpdateView();
                            }
                        }, true);
                    }
                    else
                    {
                        // On grenade failure the flag is cleared and the pending indicator is
                        // hidden.
                        getMoreSlotsButtonPressed = false;

                        if (_mainSceneConnection != null)
                        {
                            _mainSceneConnection.ShowPending(false);
                        }
                    }
                }, false);
            }

            public override void Close()
            {
                // The check keeps an already hidden popup from being deactivated again, but
                // OnCloseEvent still runs below.
                if (this.gameObject.activeSelf)
                {
                    this.gameObject.SetActive(false);
                }

                // OnCloseEvent is kept, so it runs on every later close as well.
                if (OnCloseEvent != null)
                {
                    OnCloseEvent();
                }
            }
        }
    }
}
