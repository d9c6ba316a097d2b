/*
 * Adds combo and new-wave entries to the view's stack panel by cloning prefabs. Each new entry
 * becomes the panel's first child, so the newest sits first in layout order.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using EvmeTra;
using EvmeTra.UI.Game;
using UnityEngine;
namespace EvmeTra.UI.Game.Common
{ 
    public class CombosController : UIController<CombosView>
    {
        [SerializeField]
        private ComboItem ComboItemPrefab;
        [SerializeField]
        private ComboItem ComboNewWaveItemPrefab;

        public void AddComboItem(string text)
        {
            ComboItem item = Instantiate(ComboItemPrefab, View.StackPanel, false);
            item.transform.SetAsFirstSibling();
            item.TitleText = text;
        }

        public void AddComboNewWaveItem(int waveNumber)
        {
            ComboItem item = Instantiate(ComboNewWaveItemPrefab, View.StackPanel, false);
            item.transform.SetAsFirstSibling();
            // The localized "title_wave_number" string is used as a format pattern, with the wave
            // number as argument {0}.
            item.TitleText = string.Format(MonoSingleton<Localization>.Instance.GetValueByKey("title_wave_number"), waveNumber);
        }
    }
}
