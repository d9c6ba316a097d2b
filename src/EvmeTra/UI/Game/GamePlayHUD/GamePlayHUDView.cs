/*
 * Holds the HUD's serialized references (its kill feed, combos controller and recording indicator)
 * and exposes them read-only to the controller and other code.
 */
using EvmeTra.UI.Game.Common;
using EvmeTra.UI.Game.Common.KillFeed;
using CytaVan.Common.UI;
using UnityEngine;

namespace EvmeTra.UI.Game.GamePlayHUD
{
    public class GamePlayHUDView : UIView
    {
        [SerializeField]
        private KillFeedController _killFeedController;
        [SerializeField]
        private CombosController _combosController;
        /// <summary>
        /// Header only groups the following field under an Indicators heading in the Inspector.
        /// </summary>
        [Header("Indicators")]
        [SerializeField]
        private GameObject replayKitIndicator;
        public KillFeedController KillFeedController { get => _killFeedController; }
        public CombosController CombosController { get => _combosController; }
        public GameObject ReplayKitIndicator { get => replayKitIndicator; }
    }
}
