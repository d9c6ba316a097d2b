/*
 * Shows one rarity effect by index: UpdateView activates the entry at current and deactivates all
 * the others.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Menu.Equipment
{
    public class RarityView : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> rarityFXes = new List<GameObject>();

        public void UpdateView(int current)
        {
            // An out-of-range index such as -1 leaves every effect inactive.
            for (int i = 0; i < rarityFXes.Count; i++)
            {
                rarityFXes[i].SetActive(i == current);
            }
        }
    }
}
