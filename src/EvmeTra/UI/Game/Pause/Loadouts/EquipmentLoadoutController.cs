/*
 * Previews loadouts in the pause menu and applies one on request. It tracks two indexes:
 * currentLoadout, the loadout being previewed, and realCurrentLoadout, the one applied. The
 * helpers read the loadout through PlayerSettings.CurrentLoadout, so UpdateLoadoutView writes the
 * preview index there, rebuilds the character, ratios and tiles, then restores the applied index.
 * Apply copies the preview into the applied index and saves it to user data. Disabling restores
 * the applied index so the preview does not outlive the menu.
 */
using UnityEngine.UI; // Required when using UI elements.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvmeTra.Game.Player;
using EvmeTra.UI.Menu.Equipment.Weapon;
using EvmeTra.UI.Common;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Popups;
using EvmeTra.UI.Menu.Equipment;
using CytaVan.Common.UI;
using CytaVan.Plugins.Analytics;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Game.Pause.Loadouts
{
    /// <summary>
    /// Switch sets a trigger on this Animator when a loadout change is animated.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class EquipmentLoadoutController : UIController<EquipmentLoadoutView>
    {
        [SerializeField]
        private Customization previewCustomization;

        [Header("Attack/Defense Ratio")]
        [SerializeField]
        private Text attackRatioText;
        [SerializeField]
        private Text defenseRatioText;
        [Space(10.0f)]
        [SerializeField]
        private CharacterSwipeForRotation characterSwipeForRotation;
        [SerializeField]
        private Transform characterTransform;

        /// <summary>
        /// Reads -1 until the first enable that finds player settings; the universe controller
        /// falls back to the saved loadout in that case.
        /// </summary>
        public int CurrentLoadout
        {
            get { return currentLoadout; }
        }

        /// <summary>
        /// -1 means no preview has been chosen yet; the value survives disable and enable, so
        /// reopening the menu keeps the last preview.
        /// </summary>
        private int currentLoadout = -1;
        /// <summary>
        /// The loadout actually in use; PlayerSettings.CurrentLoadout is set back to it after every
        /// preview refresh and on disable.
        /// </summary>
        private int realCurrentLoadout;

        /// <summary>
        /// Replaced in _OnEnable by the PlayFab lookup's out value; attack ratios come out as 0
        /// when it is null.
        /// </summary>
        List<GunInitSettings> gunData = new List<GunInitSettings>();
        private Animator animator;

        protected override void OnCreate()
        {
            base.OnCreate();
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Sets the animation trigger only; in this path the tiles are not refreshed here, and
        /// UpdateTiles is public so it can be called separately.
        /// </summary>
        private void Switch()
        {
            if (animator.isActiveAndEnabled)
            {
                animator.SetTrigger("Switch");
            }
        }

        public void UpdateTiles()
        {
            if(previewCustomization == null)
            {
                return;
            }
            View.primaryWeaponTile.OnUpdate(gunData, currentLoadout, false, false);
            View.meleeTile.OnUpdate(gunData, currentLoadout, false, false);

            // Uses the set that UpdateCharacter has just applied to the preview character.
            CustomizationSet customizationSet = previewCustomization.Sets[previewCustomization.CurrentSetName];
            View.chestGearTile.OnUpdate(customizationSet, currentLoadout, false, false);
            View.legGearTile.OnUpdate(customizationSet, currentLoadout, false, false);

            View.characterTile.UpdateView(customizationSet, currentLoadout);
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnLoadoutsBtnApplyClickEvent += OnEquipmentApplyBtn;

            // A failed lookup only logs a warning; gunData keeps whatever value the out parameter
            // returned.
            if (!PlayFabManager.Instance.TryGetItemInitSettings("Weapon", out gunData))
            {
                Debug.LogWarning("EquipmentLoadoutController._OnEnable() can't load gunData");
            }

            PlayerSettingsData ps = PlayFabManager.Instance.PlayerSettings;
            if (ps != null)
            {
                // The saved loadout is taken only on the first enable; after that the last preview
                // is kept.
                if(currentLoadout < 0)
                    currentLoadout = ps.CurrentLoadout;
                realCurrentLoadout = ps.CurrentLoadout;

                //set current loadout to preview
                ps.CurrentLoadout = currentLoadout;
            }
            else return;

            if(previewCustomization != null)
            {
                var storage = previewCustomization.GetComponent<PlayerSettingsStorage>();
                if(storage != null)
                {
                    storage.NotifyListeners();
                }
            }

            if (characterTransform != null)
            {
                characterTransform.gameObject.SetActive(true);
                characterSwipeForRotation.Character = characterTransform;
            }

            // The view is rebuilt one frame later through the coroutine below.
            StartCoroutine(UpdateLoadoutView());

            View.UpdateConsumableTiles();
        }

        private IEnumerator UpdateLoadoutView()
        {
            yield return null;
            UpdateLoadoutView(currentLoadout, false);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnLoadoutsBtnApplyClickEvent -= OnEquipmentApplyBtn;
            
            if (characterTransform != null)
            {
                characterTransform.gameObject.SetActive(false);
            }

            // Restores the applied index only if the PlayFab manager is alive and has player
            // settings.
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings != null)
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.CurrentLoadout = realCurrentLoadout;
        }


        private void UpdateAttackDefenseRatio()
        {
            attackRatioText.text = GetAttackRatio().ToString();
            // Defense is rounded to the nearest integer; attack is already an integer sum.
            float def = Armor.GetDefenseRatio();
            defenseRatioText.text = Mathf.RoundToInt(def).ToString();
        }

        /// <summary>
        /// A gun id missing from gunData or from the player's weapons passes a null entry to
        /// CurrentWeaponInfoPanel.GetAttackRatio.
        /// </summary>
        private int GetGetAttackRatioByGunID(int GunID)
        {
            if (gunData == null)
            {
                return 0;
            }
            GunInitSettings initSettings = gunData.Find(g => g.GunID == GunID);
            WeaponState weaponState = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.Weapons.Find(g => g.GunID == GunID);
            return CurrentWeaponInfoPanel.GetAttackRatio(initSettings, weaponState);
        }

        private int GetAttackRatio()
        {
            PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // Indexes by CurrentLoadout, which holds the preview index while UpdateLoadoutView
            // runs.
            PlayerSettingsData.LoadoutData loadout = ps.Loadouts[ps.CurrentLoadout];

            int attackRatio = GetGetAttackRatioByGunID(loadout.PrimaryWeaponID);
            // Attack is the primary weapon's ratio plus the melee weapon's ratio.
            attackRatio += GetGetAttackRatioByGunID(loadout.Melee);

            return attackRatio;
        }


        private void UpdateCharacter()
        {
            if(previewCustomization == null)
            {
                return;
            }

            PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // The loadout's customization set name drives the preview character's setup.
            string customizationSet = ps.Loadouts[ps.CurrentLoadout].CustomizationSet;
            previewCustomization.Setup(customizationSet, true, false, false);
            bl_GunManager gunManager = previewCustomization.GetComponent<bl_GunManager>();
            if (gunManager != null)
            {
                gunManager.TakeCurrentWeapon();
            }
        }

        /// <summary>
        /// Example: with loadout 0 applied, clicking universe 2 writes 2 into the settings,
        /// rebuilds the character and ratios from Loadouts[2], then writes 0 back. With animate
        /// true only the Switch trigger fires; otherwise the tiles refresh immediately.
        /// </summary>
        public void UpdateLoadoutView(int loadoutID, bool animate = false)
        {
            currentLoadout = loadoutID;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.CurrentLoadout = currentLoadout;
            UpdateCharacter();
            UpdateAttackDefenseRatio();
            if (animate)
            {
                Switch();
            }
            else
            {
                UpdateTiles();
            }

            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.CurrentLoadout = realCurrentLoadout;
        }

        private void OnEquipmentApplyBtn()
        {
            // Applies only when a preview exists and differs from the applied loadout; it records
            // an analytics event, updates the settings and saves the index as a string under
            // "CurrentLoadout".
            if (currentLoadout >= 0 && realCurrentLoadout != currentLoadout)
            {
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackChangeLoadoutsAtRespawnPause();
                realCurrentLoadout = currentLoadout;
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.CurrentLoadout = realCurrentLoadout;
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("CurrentLoadout", realCurrentLoadout.ToString());
            }
        }
    }
}
