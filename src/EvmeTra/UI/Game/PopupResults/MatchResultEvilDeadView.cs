/*
 * Empty view that MatchResultEvilDeadController binds to through its UIController type parameter.
 */
using CytaVan.Common.UI;
using UnityEngine;

namespace EvmeTra.UI.Game.PopupResults {
    public class MatchResultEvilDeadView : UIView {
    }
}
