/*
 * Pairs an item ID and item type with a count.
 */
namespace EvmeTra.UI.Menu.Shop
{
    public class ItemsTypeCount
    {
        public int itemCount;
        public string itemId = string.Empty;
        public string itemType = string.Empty;
    }
}
