/*
 * Sets the sprite of the Image on this GameObject from an icon name: weapon icons come from
 * WeaponFactory, and other icons are loaded from Resources under a folder picked from the name,
 * with a Customization subfolder tried next.
 */
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.Analytics;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
    [RequireComponent(typeof(Image))]
    public class PreviewIcon : MonoBehaviour
    {
        public void UpdateView(string icon, bool weapon = true)
        {
            if (weapon)
            {
                // The weapon branch assigns whatever the factory returns, with no check for an
                // empty name.
                GetComponent<Image>().sprite = EvmeTra.Game.WeaponFactory.GetPreviewGunSprite(icon);
            }
            else
            {
                if (string.IsNullOrEmpty(icon))
                {
                    Debug.LogWarning("PreviewIcon.UpdateView() icon can not be null");
                    return;
                }
                icon = bl_UtilityHelper.CheckIconFormat(icon);
                // Folder trace: a formatted name image_skin_a tries
                // Textures/GUI/Images_Items/Skins/image_skin_a, then
                // Textures/GUI/Images_Items/Skins/Customization/image_skin_a if the first is not
                // found.
                string path = icon.Contains("killsign") ? "Images_Killsigns/" : "Images_Items/";
                if (icon.StartsWith("image_skin"))
                {
                    path += "Skins/";
                }
                if (icon.StartsWith("image_feature"))
                {
                    path += "Features/";
                }
                Sprite sprite = Resources.Load<Sprite>("Textures/GUI/" + path + icon);
                if (sprite == null)
                {
                    path += "Customization/";
                    sprite = Resources.Load<Sprite>("Textures/GUI/" + path + icon);
                }
                // If neither path loads, the previous sprite stays.
                if (sprite != null)
                {
                    GetComponent<Image>().sprite = sprite;
                }
            }
        }
    }
}
