/*
 * Holds the inspector-assigned parts of the end-of-match results popup and chooses which per-mode
 * results panel is visible. These parts are the per-mode panels, item views, team and side score
 * texts, and placement and record objects. OnStart deactivates the four item views. SwitchView
 * maps a GameMode to exactly one of three panel components.
 */
namespace EvmeTra.UI.Game.PopupResults
{
	using CytaVan.Core.Facebook;
	using EvmeTra.Game;
	using CytaVan.Common.Utils;
	using UnityEngine;
	using UnityEngine.UI;
	using ExitGames.Client.Photon;
	using CytaVan.Common.UI;
	using CytaVan.Common.Utils.PlayFab;

    public class PopupResultsView : UIView
    {

        /// <summary>
        /// The three panel fields are private but serialized, so they are assigned in the inspector
        /// and reached only through SwitchView.
        /// </summary>
        [SerializeField]
        private DeathMatchResults _deathMatchResults;

        [SerializeField]
        private TeamDeathMatchResults _teamDeathMatchResults;

        [SerializeField]
        private EvilDeadMatchResults _evilDeadMatchResults;

        public PopupResultsItemView itemView;

        public PopupResultsItemView redItemView;

        public PopupResultsItemView blueItemView;

		public PopupResultsItemView itemViewEvilDead;

        public Text redScoreText, blueScoreText;

		public Text playersScoreText;

		public Text deaditesScoreText;

		public GameObject firstPlace_DM;

		public GameObject secondPlace_DM;

		public GameObject thirdPlace_DM;

		public GameObject EdRecordWorld;
		public GameObject EdRecordPersonal;

        /// <summary>
        /// All four item views start hidden, and nothing in this class turns them back on.
        /// </summary>
        protected  override void OnStart()
        {
            itemView.gameObject.SetActive(false);
            blueItemView.gameObject.SetActive(false);
            redItemView.gameObject.SetActive(false);
			itemViewEvilDead.gameObject.SetActive(false);
        }

        /// <summary>
        /// FFA, TDM and ED each leave one panel active and the other two inactive. Any other
        /// GameMode value falls through every branch and leaves the panels as they were.
        /// </summary>
        public void SwitchView(GameMode mode)
        {
            if (mode == GameMode.FFA)
            {
                _deathMatchResults.gameObject.SetActive(true);
                _teamDeathMatchResults.gameObject.SetActive(false);
                _evilDeadMatchResults.gameObject.SetActive(false);
            }
			else if(mode == GameMode.TDM)
            {
                _deathMatchResults.gameObject.SetActive(false);
                _teamDeathMatchResults.gameObject.SetActive(true);
                _evilDeadMatchResults.gameObject.SetActive(false);
            }
            else if (mode == GameMode.ED)
            {
                _deathMatchResults.gameObject.SetActive(false);
                _teamDeathMatchResults.gameObject.SetActive(false);
                _evilDeadMatchResults.gameObject.SetActive(true);
            }

        }

    }
}
