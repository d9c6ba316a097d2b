using UnityEngine;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.InAppPurchases;
using CytaVan.UI.Menu.Shop;
using EvmeTra.App;
using EvmeTra.Common.Data.DataBase;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.Game;
using EvmeTra.Game.Analytics;
using EvmeTra.Game.Data;
using EvmeTra.Game.Data.DTO;
using EvmeTra.Game.Player.Statistics;
using EvmeTra.Game.Raf.Link;
using EvmeTra.Game.Raf.Players;
using EvmeTra.Game.Window;
using EvmeTra.Game.Window.Tabs;
using EvmeTra.Localization;
using EvmeTra.Player;
using EvmeTra.Player.Data;
using EvmeTra.UI.Parameterized;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    /// <summary>
    /// One row in a pack's contents list: highlighted title, description and icon.
    /// </summary>
    public class PacksItemDescView : UIView
    {
        #region Fields

        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _descriptionHighligted;
        [SerializeField]
        private Image _image;

        #endregion

        #region Properties

        public Text Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Spelled "Highligted" as it stands; callers use this exact name.
        /// </summary>
        public Text DescriptionHighligted
        {
            get { return _descriptionHighligted; }
        }

        public Image Image
        {
            get { return _image; }
        }

        #endregion
    }
}
