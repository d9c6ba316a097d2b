/*
 * Holds the RectTransform that combo entries are parented under and exposes it read-only.
 */
using CytaVan.Common.UI;
using UnityEngine;
namespace EvmeTra.UI.Game.Common
{
    public class CombosView : UIView
    {
        [SerializeField]
        private RectTransform stackPanel;
        public RectTransform StackPanel { get => stackPanel; }
    }
}
