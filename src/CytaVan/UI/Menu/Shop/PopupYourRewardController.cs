/*
 * Builds the popup that reveals the items dropped from a crate, one after another. On enable it
 * creates or reuses one RewardItemController per dropped item, keyed by item ID plus item type. It
 * fills a ShopItemsData from the PlayFab catalog entry and that entry's JSON custom data, then
 * queues the pair in View.RewardsData. ShowRewards starts a chain of coroutines: every half second
 * one fills the entry at the head of the queue, removes it and starts the next, and after the
 * fifth reveal the content scrolls left. Hiding deactivates the object, which stops the chain,
 * then clears the queue and hides the controllers, which stay in View.RewardItemControllers for
 * reuse.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Menu.Shop;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CytaVan.UI.Menu.Shop
{
    /// <summary>
    /// Pairs the display data for one reward with the controller that will show it; CreateReward
    /// and CreateRewardItemByName queue one instance per shown reward.
    /// </summary>
    public class RewardItemControllerData
    {
        public ShopItemsData ShopItemsData;
        public RewardItemController RewardItemController;
    }
    public class PopupYourRewardController : UIController<PopupYourRewardView>
    {
        /// <summary>
        /// Counts the rewards revealed since the popup was last enabled; WaitSeconts uses it to
        /// decide when the content starts scrolling.
        /// </summary>
        int curItem = 0;
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// The order matters: curItem is reset before GetLoadedData starts the reveal chain,
        /// CheckRewardsData runs after the chain is started, and the content is snapped back to the
        /// origin last, after GetLoadedData has moved it. _OnDisable removes the handlers again, so
        /// re-enabling does not subscribe them twice.
        /// </summary>
        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnShowClickEvent += OnShow;
            View.OnHideClickEvent += OnHide;
            curItem = 0;
            GetLoadedData();
            CheckRewardsData();

            View.ContentObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnShowClickEvent -= OnShow;
            View.OnHideClickEvent -= OnHide;
        }

        /// <summary>
        /// Closes the popup the same way as the hide button.
        /// </summary>
        void OnFail()
        {
            OnHide();
        }

        void OnShow()
        {
            Debug.Log("TODO PopupYourRewardController.OnShow()");
            gameObject.SetActive(true);
        }

        void OnHide()
        {
            // Deactivating stops the running reveal coroutine. Entries still queued in RewardsData
            // are dropped.
            gameObject.SetActive(false);
            // Clearing the queue keeps leftovers from an interrupted reveal from being shown
            // before the next drop's items.
            View.RewardsData.Clear();
            View.MaskGradients.gameObject.SetActive(false);
            // Controllers are only hidden, not destroyed; CreateReward finds them again by key.
            HideRewardItems();

            View.ContentObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        }

        /// <summary>
        /// Each pass checks only index 0, so only entries with a null controller at the front of
        /// the queue are removed. The index advances while Count shrinks with each removal.
        /// </summary>
        private void CheckRewardsData()
        {
            if (View.RewardsData.Count > 0)
            {
                for (int i = 0; i < View.RewardsData.Count; i++)
                {
                    if (View.RewardsData[0].RewardItemController == null)
                    {
                        View.RewardsData.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the queue from View.DropedItems in their order, refreshes the player info in the
        /// menu HUD, and then starts the reveal.
        /// </summary>
        void GetLoadedData()
        {
            Vector3 originalPosition = View.ContentObject.transform.localPosition;
            View.ContentObject.transform.localPosition = new Vector3(-1200, originalPosition.y, originalPosition.z);
            foreach (CrateOptionItem droppedItem in View.DropedItems)
            {
                CreateReward(droppedItem);
            }

            View.MenuHUDController.View.UpdatePlayerInfo();
            ShowRewards();
        }

        /// <summary>
        /// The key joins ID and type: an ItemID "abc" of type Part gives "abcPart", so the same ID
        /// with another type gets its own controller. A repeated key reuses the stored controller,
        /// so both drops are queued against that one controller.
        /// </summary>
        void CreateReward(CrateOptionItem item)
        {
            GameObject content = View.ContentObject;
            Transform rewardItemControllerTransform = View.RewardItemController.transform;
            RewardItemController rewardItemController;
            string key = item.ItemID + item.ItemType.ToString();
            if (item != null && !View.RewardItemControllers.ContainsKey(key))
            {
                // The clone is parented under the content with the template's scale, and its z is
                // forced to 0.
                rewardItemController = Instantiate(View.RewardItemController);
                rewardItemController.transform.SetParent(content.transform);
                rewardItemController.transform.localScale = rewardItemControllerTransform.localScale;
                rewardItemController.transform.localPosition = new Vector3(rewardItemController.transform.localPosition.x, rewardItemController.transform.localPosition.y, 0);
                View.RewardItemControllers.Add(key, rewardItemController);
            }
            else
            {
                View.RewardItemControllers.TryGetValue(key, out rewardItemController);
            }
            if (rewardItemController != null)
            {
                ShopItemsData rewardData = new ShopItemsData();
                CatalogItem catalogItem = null;
                // Blueprint, part, kit, currency and skin types go through CreateRewardItemByName
                // with a category name. Every other type, Weapon included, is looked up directly
                // by its ItemID.
                if (item.ItemType == CratesSlotTypes.Blueprint || item.ItemType == CratesSlotTypes.ArmorBlueprint || item.ItemType == CratesSlotTypes.WeaponBlueprint)
                {
                    CreateRewardItemByName("blueprints", item, rewardItemController);
                }
                else if (item.ItemType == CratesSlotTypes.Part)
                {
                    CreateRewardItemByName("parts", item, rewardItemController);
                }
                else if (item.ItemType == CratesSlotTypes.WeaponKit)
                {
                    CreateRewardItemByName("weapon_kits", item, rewardItemController);
                }
                else if (item.ItemType == CratesSlotTypes.ArmorKit)
                {
                    CreateRewardItemByName("armor_kits", item, rewardItemController);
                }
                else if (item.ItemType == CratesSlotTypes.Credits)
                {
                    CreateRewardItemByName("Credits", item, rewardItemController);
                }
                else if (item.ItemType == CratesSlotTypes.Golds)
                {
                    CreateRewardItemByName("Golds", item, rewardItemController);
                }
                else if (item.ItemType == CratesSlotTypes.Skin || item.ItemType == CratesSlotTypes.ArmorSkin || item.ItemType == CratesSlotTypes.WeaponSkin)
                {
                    CreateRewardItemByName("Skins", item, rewardItemController);
                }
                else
                {
                    // If the ItemID is not in the catalog, nothing is queued and this drop is not
                    // shown.
                    catalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(item.ItemID);
                    if (catalogItem != null)
                    {
                        // The catalog entry's custom data is read as ConsumableInitSettings for
                        // rarity and preview icon.
                        ConsumableInitSettings SubsettingItems = JsonConvert.DeserializeObject<ConsumableInitSettings>(catalogItem.CustomData);
                        rewardData.itemID = item.ItemID;
                        rewardData.itemName = catalogItem.DisplayName;
                        rewardData.itemDesc = catalogItem.Description;
                        // Weapon drops get the fixed type "Weapon"; other types use the catalog
                        // ItemClass.
                        if (item.ItemType == CratesSlotTypes.Weapon)
                        {
                            rewardData.type = "Weapon";
                        }
                        else
                        {
                            rewardData.type = catalogItem.ItemClass;
                        }
                        rewardData.Rarity = SubsettingItems.Rarity;
                        rewardData.ItemSpriteName = SubsettingItems.PreviewIcon;
                        rewardData.packItemCount = item.ItemCount;

                        RewardItemControllerData rewardEntry = new RewardItemControllerData();
                        rewardEntry.ShopItemsData = rewardData;
                        rewardEntry.RewardItemController = rewardItemController;
                        View.RewardsData.Add(rewardEntry);

                    }
                }
            }
        }

        /// <summary>
        /// The name picks which catalog entries supply icons, description and type. "Credits" and
        /// "Golds" use fixed IDs. "blueprints" combines the generic blueprint entry with the item's
        /// own entry, and "Skins" combines the SkinID entry with the ItemID entry. Any other name
        /// ("parts", "weapon_kits", "armor_kits") is itself used as the catalog ID. Afterwards the
        /// ItemID entry, if it exists, supplies the display name and rarity. Each call queues
        /// exactly one entry.
        /// </summary>
        void CreateRewardItemByName(string name, CrateOptionItem item, RewardItemController rewardItemController)
        {
            ShopItemsData rewardData = new ShopItemsData();
            CatalogItem catalogItem = new CatalogItem();
            BlueprintInitSettings subsettingItems = new BlueprintInitSettings();
            if (name == "Credits")
            {
                catalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog("item_credits");
                subsettingItems = JsonConvert.DeserializeObject<BlueprintInitSettings>(catalogItem.CustomData);
            }
            else if (name == "Golds")
            {
                catalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog("item_gold");
                subsettingItems = JsonConvert.DeserializeObject<BlueprintInitSettings>(catalogItem.CustomData);
            }
            else if (name == "blueprints")
            {
                catalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog("blueprints");
                BlueprintInitSettings subsettingItemsBP = JsonConvert.DeserializeObject<BlueprintInitSettings>(catalogItem.CustomData);
                // With an empty ItemID only the generic blueprint entry is read, subsettingItems
                // keeps its default settings, and no universe name is set.
                if (item.ItemID != string.Empty)
                {
                    CatalogItem itemBP = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(item.ItemID);
                    subsettingItems = JsonConvert.DeserializeObject<BlueprintInitSettings>(itemBP.CustomData);
                    // The blueprint overlay icon comes from the generic entry; the main icon and
                    // universe come from the item's own entry.
                    rewardData.ItemBlueprintSpriteName = subsettingItemsBP.PreviewIcon;
                    rewardData.ItemSpriteName = subsettingItems.PreviewIcon;
                    rewardData.universeName = GetUniverseName(itemBP.Tags);
                }
            }
            else if (name == "Skins")
            {
                // The skin icon and universe come from the SkinID entry; the base icon comes from
                // the ItemID entry.
                catalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(item.SkinID);
                subsettingItems = JsonConvert.DeserializeObject<BlueprintInitSettings>(catalogItem.CustomData);
                CatalogItem itemSkinned = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(item.ItemID);
                BlueprintInitSettings subsettingItemsSkinned = JsonConvert.DeserializeObject<BlueprintInitSettings>(itemSkinned.CustomData);
                rewardData.ItemSkinSpriteName = subsettingItems.PreviewIcon;
                // If assigning the name left no skin sprite, the placeholder name is used instead.
                if (rewardData.itemSkinSprite == null)
                {
                    rewardData.ItemSkinSpriteName = "image_skin_empty";
                }
                rewardData.ItemSpriteName = subsettingItemsSkinned.PreviewIcon;
                rewardData.universeName = GetUniverseName(catalogItem.Tags);
            }
            else
            {
                catalogItem = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(name);
                subsettingItems = JsonConvert.DeserializeObject<BlueprintInitSettings>(catalogItem.CustomData);
            }

            // This is a second lookup by ItemID. When it is found, its display name is used;
            // otherwise the category entry's name is used.
            CatalogItem itemBlueprint = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(item.ItemID);
            ConsumableInitSettings subsettingItemsBlueprint = null;
            if (itemBlueprint != null)
            {
                subsettingItemsBlueprint = JsonConvert.DeserializeObject<ConsumableInitSettings>(itemBlueprint.CustomData);
                rewardData.itemName = itemBlueprint.DisplayName;
            }
            else
            {
                rewardData.itemName = catalogItem.DisplayName;
            }

            rewardData.itemID = item.ItemID;
            // For skins the swap makes the skin's name the title and the base item's name the
            // description, and the base icon set earlier is kept. Other categories take their icon
            // from subsettingItems here.
            if (name == "Skins")
            {
                rewardData.itemDesc = rewardData.itemName;
                rewardData.itemName = catalogItem.DisplayName;
            }
            else
            {
                rewardData.itemDesc = catalogItem.Description;
                rewardData.ItemSpriteName = subsettingItems.PreviewIcon;
            }
            // A colour is copied only when the settings carry ColorArr.
            if (subsettingItems.ColorArr != null)
            {
                rewardData.itemSpriteColor = subsettingItems.Color;
            }

            // Rarity is set only when the ItemID entry exists; otherwise it keeps the
            // ShopItemsData default.
            if (itemBlueprint != null)
            {
                rewardData.Rarity = subsettingItemsBlueprint.Rarity;
            }
            rewardData.packItemCount = item.ItemCount;
            // Without a catalog ItemClass the enum name is used, e.g. CratesSlotTypes.Part gives
            // "Part".
            if (catalogItem.ItemClass == null)
            {
                rewardData.type = item.ItemType.ToString();
            }
            else
            {
                rewardData.type = catalogItem.ItemClass;
            }

            RewardItemControllerData rewardEntry = new RewardItemControllerData();
            rewardEntry.ShopItemsData = rewardData;
            rewardEntry.RewardItemController = rewardItemController;
            View.RewardsData.Add(rewardEntry);
        }

        /// <summary>
        /// Hides every controller created so far, including ones not used by the current drop.
        /// </summary>
        void HideRewardItems()
        {
            foreach (KeyValuePair<string, RewardItemController> pair in View.RewardItemControllers)
            {
                pair.Value.Hide();
            }
        }

        /// <summary>
        /// The gradient mask is turned on for five or more queued rewards. Only the first reveal is
        /// started here; WaitSeconts continues the chain.
        /// </summary>
        void ShowRewards()
        {
            if (View.RewardsData.Count > 4)
            {
                View.MaskGradients.gameObject.SetActive(true);
            }
            if (View.RewardsData.Count > 0)
            {
                RewardItemControllerData rewardData = View.RewardsData[0];
                StartCoroutine(WaitSeconts(0.5f, rewardData.RewardItemController, rewardData.ShopItemsData));
            }
        }

        /// <summary>
        /// The first match in this order wins: tags {"Divergent", "Aved"} give the divergent
        /// string. A list with none of these tags gives an empty string.
        /// </summary>
        string GetUniverseName(List<string> tags)
        {
            if (tags.Contains("Awesome") || tags.Contains("EvmeTra"))
            {
                return "ip_title_awesome";
            }
            else if (tags.Contains("Divergent"))
            {
                return "ip_title_divergent";
            }
            else if (tags.Contains("Aved"))
            {
                return "ip_title_ash_vs_evil_dead";
            }

            return string.Empty;
        }

        /// <summary>
        /// Each run waits, fills the controller it was given, and removes the head entry, the one
        /// it was started with. The chain ends when the queue is empty or the next head has a null
        /// controller. curItem &gt; 4 first holds on the fifth reveal, so each reveal from then on
        /// shifts the content by -324: seven rewards shift it three times, -972 in total.
        /// </summary>
        IEnumerator WaitSeconts(float delay, RewardItemController rewardItemController, ShopItemsData shopItemsData)
        {
            yield return new WaitForSeconds(delay);
            if (rewardItemController != null)
            {
                rewardItemController.OnFillItem(shopItemsData);
            }
            View.RewardsData.RemoveAt(0);

            if (View.RewardsData.Count > 0 && View.RewardsData[0].RewardItemController != null)
            {
                RewardItemControllerData rewardData = View.RewardsData[0];
                StartCoroutine(WaitSeconts(0.5f, rewardData.RewardItemController, rewardData.ShopItemsData));
            }
            curItem++;
            if (curItem > 4)
            {
                View.ContentObject.GetComponent<RectTransform>().anchoredPosition += new Vector2(-324f, 0);
            }
        }
    }
}
