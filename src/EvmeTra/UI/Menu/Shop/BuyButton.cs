/*
 * View that exposes a Text field for showing a count.
 */
using CytaVan.Common.UI;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BuyButton : UIView
    {
        public Text Count;
    }
}
