using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Friends;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.Leagues;
using EvmeTra.UI.Menu.Leaderboards;
using EvmeTra.UI.Menu.MatchLobby;
using EvmeTra.UI.Menu.OwnGame;
using EvmeTra.UI.Menu.PlayerProfile;
using EvmeTra.UI.Menu.ReplayKit;
using EvmeTra.UI.Menu.Shop;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Popups;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Menu.MenuHud
{
    /// <summary>
    /// Text with paired available/unavailable markers, meant to be toggled opposite to each other.
    /// </summary>
    [System.Serializable]
    public class DataItemInfo
    {
        public Text Text;
        public GameObject Available;
        public GameObject Unavailable;
    }

    [System.Serializable]
    public class PlayerInfo
    {
        public Text playerName;
        public Image killsignImage;
        public Image fbImage;
        public GameObject fbMask;

        [Header("Progress")]
        public Text playerXPLevel;
        public Scrollbar playerProgress;

        [Header("Currency")]
        public Text goldsText;
        public Text creditsText;

        [Header("Store HUD")]
        public Text goldsStoreText;
        public Text creditsStoreText;

        [Header("Tournament")]
        public Text tournamentPlayerName;
        public GameObject tournamentInfo;
        public GameObject careerInfo;

        /// <summary>
        /// Write-only; sets both the top bar and the store HUD label, so the two always show the
        /// same amount.
        /// </summary>
        public string GoldsText
        {
            set
            {
                goldsText.text = value;
                goldsStoreText.text = value;
            }
        }

        /// <summary>
        /// Same as GoldsText: the store HUD credits label is kept equal to the top bar one.
        /// </summary>
        public string CreditsText
        {
            set
            {
                creditsText.text = value;
                creditsStoreText.text = value;
            }
        }
    }
}
