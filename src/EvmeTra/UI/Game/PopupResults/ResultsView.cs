/*
 * Inspector-wired references for the live score panel that ResultsController fills in, plus an
 * Animator-driven switch between gameplay and menu states.
 */
namespace EvmeTra.UI.Game.PopupResults
{
    using EvmeTra.Game;
    using CytaVan.Common.Utils;
    using UnityEngine;
    using UnityEngine.UI;
    using ExitGames.Client.Photon;

	using CytaVan.Common.UI;

    public class ResultsView : UIView
    {
		public GameObject PopupResults;
		public GameObject MatchResults;

        public GameObject ResultsDM;
		public GameObject ResultsTDM;
		public GameObject ResultsED;

        [Header("DM: Your info")]
        public RectTransform YourTransform;
        public Text YourPosition;
        public Text YourNickname;
        public Text YourScore;

        [Header("DM: Other player info")]
        public RectTransform OtherTransform;
        public Text OtherPosition;
        public Text OtherNickname;
        public Text OtherScore;

        [Header("TDM")]
        public Text BlueScore;
        public Text RedScore;

        private Animator animator;

        /// <summary>
        /// Caches the Animator on the same object; SwitchView needs one there, or SetTrigger is
        /// called on null.
        /// </summary>
        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// True fires the StartGameplay trigger and false fires StartMenu.
        /// </summary>
        public void SwitchView(bool gameplayView)
        {
            animator.SetTrigger(gameplayView ? "StartGameplay" : "StartMenu");
        }
	}
}
