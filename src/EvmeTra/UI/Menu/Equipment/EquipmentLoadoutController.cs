/*
 * Drives the equipment loadout menu: it tracks which loadout is selected and treats that loadout
 * index as a universe index. It writes the choice into the PlayFab player settings, rebuilds both
 * preview characters from the loadout's customization set and shows attack and defense ratios.
 * Selection flows from UpdateCurrentLoadoutValue or the enable coroutine through UpdateLoadoutView
 * and ChangeLoadout into UpdateCharacter and UpdateAttackDefenseRatio, all of which read
 * PlayerSettings.CurrentLoadout. The two panel updaters are refreshed after a one-frame delay.
 * View button events hand control to sibling sub-screens by deactivating this object.
 */
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using UnityEngine.UI;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.Game.Player;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Menu.Equipment.Weapon;
using EvmeTra.UI.Common;


namespace EvmeTra.UI.Menu.Equipment {
    public class EquipmentLoadoutController : UIController<EquipmentLoadoutView> {

        [SerializeField] private EquipmentLoadoutUpdater leftPanelUpdater;
        [SerializeField] private EquipmentLoadoutUpdater rightPanelUpdater;
        /// <summary>
        /// Main menu preview character; CurrentSet, UpdateCharacter and the back button all act on
        /// it.
        /// </summary>
        [SerializeField] private Customization Customization;
        /// <summary>
        /// Second character that mirrors the same customization set but never plays the gun
        /// presentation animation.
        /// </summary>
        [SerializeField] private Customization CustomizationOnLevel;
        [Space(10), SerializeField] private CharacterSwipeForRotation characterSwipeForRotation;
        [Header ("Attack/Defense Ratio"), SerializeField] private Text attackRatioText;
        [SerializeField] private Text defenseRatioText;
        [SerializeField] private Text lockedAttackRatioText;
        [SerializeField] private Text lockedDefenseRatioText;

        /// <summary>
        /// Index shared by loadouts and universes; it is only accepted by UpdateLoadoutView when it
        /// lies within the available universes range.
        /// </summary>
        private int currentLoadout;

        public int CurrentLoadout {
            get { return currentLoadout; }
        }

        /// <summary>
        /// Weapon init settings loaded on enable; attack ratio lookups search this list by GunID.
        /// </summary>
        List<GunInitSettings> gunData = new List<GunInitSettings>();

        /// <summary>
        /// With the default loadoutID of -1, currentLoadout is taken from settings, but
        /// UpdateLoadoutView receives -1 and its range check skips the update. Animation runs when
        /// the requested ID differs from the stored one; for example, stored 1 and requested 2
        /// gives animate true.
        /// </summary>
        public void UpdateCurrentLoadoutValue(int loadoutID = -1, string universeName = "", bool network = false)
        {
            PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;

            if (playerSettings == null)
            {
                return;
            }

            if (loadoutID >= 0)
            {
                currentLoadout = loadoutID;
            }
            else
            {
                currentLoadout = playerSettings.CurrentLoadout;
            }


            // Clears the static customization selection so sub-screens open without a stale item.
            CustomizationItem.CurrentDataId = null;

            UpdateLoadoutView(loadoutID, playerSettings.CurrentLoadout != loadoutID, network);

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackUserMoreThanOneIP();
            // Reads the universe name after UpdateLoadoutView has set it, so it reports the newly
            // chosen universe.
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackIPSelected
                (View.CustomizationController.CurrentUniverseName);
        }

        protected override void _OnEnable() {
            base._OnEnable();

            View.OnEquipmentBtnBackClickEvent += OnEquipmentBackBtn;
            View.OnEquipmentBtnWeaponClickEvent += OnEquipmentWeaponBtn;
            View.OnEquipmentBtnArmorClickEvent += OnEquipmentArmorBtn;
            View.OnEquipmentBtnShoesClickEvent += OnEquipmentShoesBtn;
            View.OnEquipmentBtnCustomizationClickEvent += OnEquipmentCustomizationBtn;
            View.OnEquipmentBtnMeleeClickEvent += OnEquipmentMeleeBtn;



            // Both the parent and grandparent of the home character are activated here; _OnDisable
            // turns off only the parent.
            GameObject characterMain = View.HomeController.View.CharacterMain;

            if (characterMain != null)
            {
                characterMain.transform.parent.parent.gameObject.SetActive(true);
                characterMain.transform.parent.gameObject.SetActive(true);

                PreviewCharacterPositionSwitcher switcher = characterMain.transform.root.GetComponent<PreviewCharacterPositionSwitcher>();
                // Points the swipe-rotation target at whatever object the switcher returns for the
                // loadout menu position.
                characterSwipeForRotation.Character = switcher.Switch("CharacterLoadoutMenu").transform;
            }

            // On failure only a warning is logged, and gunData holds whatever the out parameter
            // returned.
            if (!PlayFabManager.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out gunData))
            {
                Debug.LogWarning("EquipmentLoadoutController._OnEnable() can't load gunData");
            }

            // The coroutine waits a frame, so the left updater handler below is already subscribed
            // when DoUpdate runs.
            StartCoroutine(UpdateLoadoutView());

            leftPanelUpdater.OnUpdateEvent += OnPanelUpdaterUpdate;
        }

        void OnPanelUpdaterUpdate()
        {
            // Rebuilds the character tile from the main preview's active set whenever the left
            // panel reports an update.
            View.characterTile.UpdateView(CurrentSet);
        }

        public List<GunInitSettings> GunData {
            get { return gunData; }
        }

        public CustomizationSet CurrentSet {
            // Dictionary-style lookup keyed by the main customization's current set name.
            get { return Customization.Sets[Customization.CurrentSetName]; }
        }

        IEnumerator UpdateLoadoutView()
        {
            // Waits one frame before applying the stored loadout and refreshing both panels.
            yield return null;
            UpdateLoadoutView(currentLoadout);
            rightPanelUpdater.DoUpdate();
            leftPanelUpdater.DoUpdate();
        }



        void ChangeLoadout(int lout, bool network)
        {
            PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;

            if (playerSettings == null)
            {
                return;
            }

            // Stored first, because UpdateCharacter and GetAttackRatio both index Loadouts by
            // PlayerSettings.CurrentLoadout.
            playerSettings.CurrentLoadout = lout;
            if (network)
            {
                // Only when network is true is the value also sent to PlayFab user data as a
                // string, e.g. "2".
                PlayFabManager.Instance.SetUserData("CurrentLoadout", lout.ToString(), true);
            }
            
            UpdateCharacter();
            UpdateAttackDefenseRatio();
        }

        void UpdateAttackDefenseRatio()
        {
            attackRatioText.text = GetAttackRatio().ToString();

            // Defense comes from a static Armor helper and is rounded, so 42.6 is shown as 43.
            float defenseRatio = EvmeTra.Game.Player.Armor.GetDefenseRatio();
            defenseRatioText.text = Mathf.RoundToInt(defenseRatio).ToString();
        }

        int GetGetAttackRatioByGunID(int GunID)
        {
            // Find returns null when no entry matches, and that null is passed straight to
            // GetAttackRatio.
            GunInitSettings gunInitSettings = gunData.Find((GunInitSettings g) => g.GunID == GunID);
            WeaponState weaponState = PlayFabManager.Instance.PlayerSettings.Weapons.Find((WeaponState g) => g.GunID == GunID);

            return CurrentWeaponInfoPanel.GetAttackRatio(gunInitSettings, weaponState, null);
        }

        int GetAttackRatio()
        {
            PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
            // Sums the ratios of the loadout's primary weapon and melee weapon, e.g. 30 + 12 shows
            // 42.
            PlayerSettingsData.LoadoutData _LoadoutData = playerSettings.Loadouts[playerSettings.CurrentLoadout];
            int ratio = GetGetAttackRatioByGunID(_LoadoutData.PrimaryWeaponID);
            ratio += GetGetAttackRatioByGunID(_LoadoutData.Melee);
            return ratio;
        }

        public void PresentGunAnimation(Customization customization)
        {
            // Characters without a bl_GunManager component are silently skipped.
            bl_GunManager gunManager = customization.GetComponent<bl_GunManager>();
            if (gunManager != null)
            {
                gunManager.PresentGunAnimation();
            }
        }

        public bl_GunManager TakeWeapon(Customization customization)
        {
            bl_GunManager gunManager = customization.GetComponent<bl_GunManager>();
            if (gunManager != null)
            {
                gunManager.TakeCurrentWeapon();
            }

            // May return null when the component is missing.
            return gunManager;
        }




        public void UpdateCharacter()
        {
            PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;

            // The loadout's customization set name drives both preview characters.
            string set = playerSettings.Loadouts[playerSettings.CurrentLoadout].CustomizationSet;
            Customization.Setup(set, true, false, false);
            TakeWeapon(Customization);
            PresentGunAnimation(Customization);

            CustomizationOnLevel.Setup(set, true, false, false);
            TakeWeapon(CustomizationOnLevel);
        }

        void ToggleRatio(bool locked)
        {
            // Shows either the plain or the locked pair of ratio texts, never both.
            attackRatioText.gameObject.SetActive(!locked);
            defenseRatioText.gameObject.SetActive(!locked);
            lockedAttackRatioText.gameObject.SetActive(locked);
            lockedDefenseRatioText.gameObject.SetActive(locked);
        }



        void UpdateLoadoutView(int loadoutID, bool animate = false, bool network = false) {

            // With 3 available universes, only IDs 0 to 2 pass; anything else leaves the view
            // unchanged.
            if (loadoutID >= 0 && loadoutID < View.UniverseController.AvailableUniversesNumber) {


                // Set before ChangeLoadout so analytics and sub-screens see the matching universe.
                View.CustomizationController.CurrentUniverseName = View.UniverseController.GetUniverseName(loadoutID);

                currentLoadout = loadoutID;

                ToggleRatio(false);
                ChangeLoadout(currentLoadout, network);

                if (animate) {
                    StartCoroutine(UpdatersSwitch());
                }

                // Consumable tiles are refreshed on every accepted loadout change, animated or
                // not.
                View.UpdateConsumableTiles();
            }
        }

        IEnumerator UpdatersSwitch() {
            // Panels switch 0.1 seconds after the loadout change has been applied.
            yield return new WaitForSeconds(0.1f);
            rightPanelUpdater.Switch();
            leftPanelUpdater.Switch();
        }
        
        protected override void _OnDisable() {
            base._OnDisable();

            // Mirrors the subscriptions in _OnEnable so handlers are not added twice on re-enable.
            View.OnEquipmentBtnBackClickEvent -= OnEquipmentBackBtn;
            View.OnEquipmentBtnWeaponClickEvent -= OnEquipmentWeaponBtn;
            View.OnEquipmentBtnArmorClickEvent -= OnEquipmentArmorBtn;
            View.OnEquipmentBtnShoesClickEvent -= OnEquipmentShoesBtn;
            View.OnEquipmentBtnCustomizationClickEvent -= OnEquipmentCustomizationBtn;
            View.OnEquipmentBtnMeleeClickEvent -= OnEquipmentMeleeBtn;

            GameObject characterMain = View.HomeController.View.CharacterMain;

            if (characterMain != null) {
                characterMain.transform.parent.gameObject.SetActive(false);
            }

            leftPanelUpdater.OnUpdateEvent -= OnPanelUpdaterUpdate;
        }

        private void OnEquipmentBackBtn() {
            // Restores the main preview character before returning to the home screen.
            Customization.gameObject.SetActive(true);
            gameObject.SetActive(false);
            View.HomeController.gameObject.SetActive(true);
        }

        private void OnEquipmentWeaponBtn() {
            // Weapon screens clear the static weapon selection; armor, shoes and customization
            // clear the customization selection instead.
            WeaponItem.CurrentDataId = null;
            gameObject.SetActive(false);
            View.WeaponController.gameObject.SetActive(true);
        }

        private void OnEquipmentArmorBtn() {
            CustomizationItem.CurrentDataId = null;
            gameObject.SetActive(false);
            View.ArmorController.gameObject.SetActive(true);
        }

        private void OnEquipmentShoesBtn() {
            CustomizationItem.CurrentDataId = null;
            gameObject.SetActive(false);
            View.ShoesController.gameObject.SetActive(true);
        }

        private void OnEquipmentCustomizationBtn() {
            CustomizationItem.CurrentDataId = null;
            gameObject.SetActive(false);
            View.CustomizationController.gameObject.SetActive(true);
        }

        // On Melee Button CLicked;
        private void OnEquipmentMeleeBtn()
        {
            WeaponItem.CurrentDataId = null;
            gameObject.SetActive(false);
            View.MeleeController.gameObject.SetActive(true);
        }

        [Header ("Tutoril UI")]
        public CutScene_TutorUI RootTutorUI;




    }
}
