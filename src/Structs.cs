/*
 * Plain data holders describing blueprints, boosts, bots, consumables, containers and crates, with
 * no behavior beyond a color conversion and a lookup by slot type. Unset fields default to empty
 * strings, zero, false or empty lists, while the price dictionaries and ColorArr default to null,
 * so readers must check those before use. A crate holds weighted options, and each option holds
 * items tagged with a slot type that GetItemByType matches against.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlueprintInitSettings
{
    public string ItemID = string.Empty;

    public string DisplayName = string.Empty;

    public string Description = string.Empty;

    public bool FindInCrates = false;

    public string PreviewIcon = string.Empty;

    public int Rarity = 0;

    /// <summary>
    /// Expected to hold at least four channel values from 0 to 255 in red, green, blue, alpha
    /// order.
    /// </summary>
    public float[] ColorArr = null;

    public List<string> ItemIDs = new List<string>();

    public Color Color
    {
        get
        {
            Color resColor = new Color();

            // A null array leaves the default all-zero color, which is transparent black.
            if (ColorArr != null)
            {
                // Each channel is divided by 255, so {255, 128, 0, 255} becomes about (1, 0.502,
                // 0, 1).
                resColor = new Color(ColorArr[0] / 255f, ColorArr[1] / 255f, ColorArr[2] / 255f, ColorArr[3] / 255f);
            }

            return resColor;
        }
    }
}

public class BoostInitSettings
{
    public string ItemID = string.Empty;

    public string DisplayName = string.Empty;

    public string Description = string.Empty;

    public string PreviewIcon = string.Empty;

    public string PurchaseId = string.Empty;

    public BoostTypes BoostType = BoostTypes.None;

    /// <summary>
    /// Nullable, but starts at 0 rather than null.
    /// </summary>
    public uint? UsagePeriod = 0;

    public Dictionary<string, uint> VirtualCurrencyPrices = null;

    public List<string> Items = new List<string>();
}

public class BotSettingsData
{
    public int Version;
    public List<BotsData> Bots;
    public List<BotsData> Deadites;

    public class BotsData
    {
        public string Name = string.Empty;
        public string CustomizationSet = string.Empty;
    }
}

public class ConsumableInitSettings
{
    public string ItemID = string.Empty;

    public string DisplayName = string.Empty;

    public string PreviewIcon = string.Empty;

    public Dictionary<string, uint> VirtualCurrencyPrices = null;

    public bool FindInCrates = false;

    public int Rarity = 0;

    public bool isPack = false;

    public int packItemCount = 0;

    public string packItemID = string.Empty;

    public int slotPrice;
}

public class ContainerInitSettings
{
    public string ItemId = string.Empty;

    public string DisplayName = string.Empty;

    public string Description = string.Empty;

    public bool takeDescFromItems = true;

    public string PreviewIcon = string.Empty;

    public List<string> Items = new List<string>();

    public bool isBlackMarket = false;
}

public class CrateOptionItem
{
    public CratesSlotTypes ItemType = CratesSlotTypes.None;
    public string ItemID = string.Empty;
    public string SkinID = string.Empty;
    public int ItemCount = 0;
}

public class CrateOption
{
    public int Probability = 0;

    public List<CrateOptionItem> Items = new List<CrateOptionItem>();

    /// <summary>
    /// Returns the first item in list order whose type matches, or null when none matches.
    /// </summary>
    public CrateOptionItem GetItemByType(CratesSlotTypes itemType)
    {
        // None is always rejected here, even if an item is tagged None.
        if (itemType == CratesSlotTypes.None)
            return null;

        if (HasItemInInventoty(itemType))
        {
            foreach (CrateOptionItem item in Items)
            {
                if (item.ItemType == itemType)
                {
                    return item;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike GetItemByType, this returns true for None when some item carries that type.
    /// </summary>
    public bool HasItemInInventoty(CratesSlotTypes itemType)
    {
        return Items.Exists(itm => itm.ItemType == itemType);
    }
}

public class CrateInitSettings
{
    public string ItemID = string.Empty;

    public string DisplayName = string.Empty;

    public string Description = string.Empty;

    /// <summary>
    /// Defaults to four unless the settings set another count.
    /// </summary>
    public int DropItemsCount = 4;

    public string PreviewIcon = string.Empty;

    public CratesContainerType ContainerType;

    public int Rank = 0;

    public Dictionary<string, uint> VirtualCurrencyPrices = null;

    public List<CratesSlotTypes> SlotTypes = new List<CratesSlotTypes>();

    public List<CrateOption> Options = new List<CrateOption>();
}
