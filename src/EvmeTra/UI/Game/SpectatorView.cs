/*
 * Inspector-wired references for the spectator panel, plus two button handlers that forward UI
 * clicks to Action fields a controller can subscribe to.
 */
namespace EvmeTra.UI.Game
{
    using UnityEngine;
    using UnityEngine.UI;
    using CytaVan.Common.UI;
    using EvmeTra.UI.Menu.Equipment;
    using System;

    public class SpectatorView : UIView
    {
        /// <summary>
        /// Plain delegate fields that listeners assign with += and the click methods below invoke.
        /// </summary>
        public Action OnBtnSwitchClickEvent;
        public Action OnBtnContinueClickEvent;

        public RectTransform Panels;
        public Text Score;
        public GameObject bottomMenuButtons;
        public GameObject leftPanelMenuButtonGO;
        public Image greyscaleFX;
        public GameObject eliminatedGO;
        public GameObject watchingGO;
        public Button switchButton;

        [Header("Killer Info")]
        public Text KillerName;
        public Text KillerLevel;
        public Image KillerIcon;
        public Image fbImage;
        public GameObject fbMask;
        public Text LeagueName;
        public Image LeagueIcon;

        [Header("Weapon Info")]
        public Image WeaponIcon;
        public RarityView WeaponRarity;
        public Text WeaponLevel;

        [Header("Indicators")]
        [SerializeField]
        private GameObject replayKitIndicator;
        /// <summary>
        /// Read-only access to the serialized indicator, which SpectatorController shows while
        /// recording or broadcasting.
        /// </summary>
        public GameObject ReplayKitIndicator
        {
            get
            {
                return replayKitIndicator;
            }
        }

        [Header("Tournament")]
        public GameObject careerGO;
        public GameObject tournamentGO;

        [Header("Suicide")]
        public GameObject suicideGO;
        public GameObject playerGO;

        /// <summary>
        /// Raises OnBtnSwitchClickEvent; with no subscriber the click does nothing.
        /// </summary>
        public void OnBtnSwitchClick()
        {
            if(OnBtnSwitchClickEvent != null)
            {
                OnBtnSwitchClickEvent();
            }
        }

        /// <summary>
        /// Raises OnBtnContinueClickEvent, which SpectatorController subscribes to while enabled;
        /// with no subscriber the click is ignored.
        /// </summary>
        public void OnBtnContinueClick()
        {
            if (OnBtnContinueClickEvent != null)
            {
                OnBtnContinueClickEvent();
            }
        }
    }
}
