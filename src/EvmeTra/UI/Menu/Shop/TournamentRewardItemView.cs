/*
 * Holds the UI references a TournamentRewardItemController writes into. Data keeps the last filled
 * prize for relocalization, and CatalogItem keeps the last catalog item looked up while a
 * description was being built.
 */
using CytaVan.Common.UI;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class TournamentRewardItemView : UIView
    {
        public string ItemId;
        public CatalogItem CatalogItem;
        public TournamentRewardData Data;
        [SerializeField] private Text _title;
        public Text Title { get { return _title; } }
        [SerializeField] private Image _image;
        public Image Image { get { return _image; } }
        [SerializeField] private Text _description;
        public Text Description { get { return _description; } }
        [SerializeField] private Text _rank;
        public Text Rank { get { return _rank; } }
    }
}
