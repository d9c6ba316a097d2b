/*
 * One entry in the combos stack, exposing its label text as a read-write property.
 */
using EvmeTra;
using EvmeTra.UI.Game;
using UnityEngine;
using UnityEngine.UI;
namespace EvmeTra.UI.Game.Common
{
    public class ComboItem : MonoBehaviour
    {
        [SerializeField]
        private Text title;
        public string TitleText { get => title.text; set => title.text = value; }
    }
}
