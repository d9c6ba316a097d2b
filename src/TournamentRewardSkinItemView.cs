/*
 * Shows progress through the tournament skin prize set: its display name, how many of its skins
 * the player owns, and how many it contains. The counts are recomputed on each enable only.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

public class TournamentRewardSkinItemView : MonoBehaviour
{
    [SerializeField] LocalizationTextUI itemName;
    [SerializeField] Text openSkins;
    [SerializeField] Text maxSkins;

    void OnEnable()
    {
        var item = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog("TournamentRewardsPrizesSkins");
        // If the catalog entry is missing or its container is empty, nothing is set and the texts
        // keep their previous values.
        if (item != null && item.Container != null && item.Container.ItemContents.Count > 0)
        {
            itemName.LocalizationKey = item.DisplayName;
            maxSkins.text = item.Container.ItemContents.Count.ToString();
            int openSkinsCount = 0;
            // Each listed skin found in the inventory counts once per listing: five contents with
            // two owned show "2" and "5".
            foreach (string itemContent in item.Container.ItemContents)
            {
                if (PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(itemContent))
                {
                    openSkinsCount++;
                }
            }
            openSkins.text = openSkinsCount.ToString();
        }
    }
}
