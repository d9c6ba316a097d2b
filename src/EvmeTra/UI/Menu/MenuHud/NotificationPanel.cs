/*
 * Shows one notification panel at a time (warning, upgrade, trial or system) and hides it again
 * after a delay. While enabled, it also polls the player's weapon and item states once per second
 * for finished upgrade timers and expired trials. CheckStatus feeds each state to CheckState.
 * CheckState compares the stored timestamp with the store clock, asks for the time again and
 * re-checks in the callback, then changes the state, saves it through SetUserData and calls
 * ShowUpgrade or ShowTrial. When a trial expires it also puts back the loadout's previous gear and
 * rebuilds the character previews. Disabling stops the polling and the timers and hides every
 * panel.
 */
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;

namespace EvmeTra.UI.Menu.MenuHud
{
    public class NotificationPanel : MonoBehaviour
    {
        [SerializeField]
        [Header("Warning")]
        private GameObject warning;

        [SerializeField]
        private UnityEngine.UI.Text warningDesc;

        [SerializeField]
        [Header("Upgrade")]
        private GameObject upgrade;

        [SerializeField]
        private UnityEngine.UI.Text upgradeDesc;

        [SerializeField]
        private PreviewIcon upgradeItemIcon;

        [SerializeField]
        private UnityEngine.UI.Text upgradeItemName;

        [SerializeField]
        private UnityEngine.UI.Text curLevelText;

        [SerializeField]
        [Header("Trial")]
        private GameObject trial;

        [SerializeField]
        private UnityEngine.UI.Text trialDesc;

        [SerializeField]
        private PreviewIcon trialItemIcon;

        [SerializeField]
        private UnityEngine.UI.Text trialItemName;

        /// <summary>
        /// Used only to reach the menu and level customization previews that are rebuilt after a
        /// trial expires.
        /// </summary>
        [SerializeField]
        private MenuHUDController menuHUD;

        [SerializeField]
        [Header("System")]
        private GameObject system;

        [SerializeField]
        private UnityEngine.UI.Text systemDesc;

        /// <summary>
        /// Delay in seconds that HidePanel waits before hiding; with 7, a notification shown at t=0
        /// disappears at t=7.
        /// </summary>
        private float hideAfterTime = 7f;

        /// <summary>
        /// None matches no panel, so Switch(None) hides them all.
        /// </summary>
        enum Type
        {
            None,
            Warning,
            Upgrade,
            Trial,
            System,
        }

        /// <summary>
        /// Activates a panel only when its type matches and deactivates every other one, so at most
        /// one is visible. Unassigned panel references are skipped instead of throwing.
        /// </summary>
        private void Switch(Type type)
        {
            if (warning != null)
            {
                warning.SetActive(type == Type.Warning);
            }
            if (upgrade != null)
            {
                upgrade.SetActive(type == Type.Upgrade);
            }
            if (trial != null)
            {
                trial.SetActive(type == Type.Trial);
            }
            if(system != null)
            {
                system.SetActive(type == Type.System);
            }
        }

        /// <summary>
        /// Hides whichever panel is showing when the wait ends. Each Show call starts its own timer
        /// and earlier timers keep running, so an older timer can hide a newer notification before
        /// its full delay.
        /// </summary>
        private System.Collections.IEnumerator HidePanel()
        {
            yield return new WaitForSeconds(hideAfterTime);
            Switch(Type.None);
        }

        public void ShowWarning(string desc)
        {
            // StartCoroutine cannot run on an inactive GameObject, so the call is dropped with a
            // log instead.
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("NotificationPanel.ShowWarning() the the game object 'PanelNotification' is inactive!");
                return;
            }
            Switch(Type.Warning);
            // desc is a localization key handed to LocalizationTextUI, not display text. Unlike
            // ShowUpgrade, warningDesc is used without a null check.
            warningDesc.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = desc;
            StartCoroutine(HidePanel());
        }

        /// <summary>
        /// Every string here is a localization key or an icon name. Only level is written as
        /// literal text, and each optional field is null-checked on its own.
        /// </summary>
        public void ShowUpgrade(string desc, string itemName, string iconName, int level, bool weapon)
        {
            // Unity's overloaded == reports a destroyed object as null. CheckState calls this from
            // a time-request callback that can run later, so a destroyed panel returns quietly.
            if(gameObject == null)
            {
                return;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("NotificationPanel.ShowUpgrade() the the game object 'PanelNotification' is inactive!");
                return;
            }
            Switch(Type.Upgrade);
            if(upgradeDesc != null)
            {
                upgradeDesc.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = desc;
            }
            if(upgradeItemIcon != null)
            {
                upgradeItemIcon.UpdateView(iconName, weapon);
            }
            if (upgradeItemName != null)
            {
                upgradeItemName.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = itemName;
            }
            if(curLevelText != null)
            {
                curLevelText.text = level.ToString();
            }
            StartCoroutine(HidePanel());
        }

        /// <summary>
        /// Same pattern as ShowUpgrade, without a level field.
        /// </summary>
        public void ShowTrial(string desc, string itemName, string iconName, bool weapon)
        {
            if (gameObject == null)
            {
                return;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("NotificationPanel.ShowTrial() the the game object 'PanelNotification' is inactive!");
                return;
            }
            Switch(Type.Trial);
            if (trialDesc != null)
            {
                trialDesc.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = desc;
            }
            if (trialItemIcon != null)
            {
                trialItemIcon.UpdateView(iconName, weapon);
            }
            if (trialItemName != null)
            {
                trialItemName.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = itemName;
            }
            StartCoroutine(HidePanel());
        }

        /// <summary>
        /// Uses the same active check and auto-hide as ShowWarning, for the system panel.
        /// </summary>
        public void ShowSystem(string desc)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("NotificationPanel.ShowSystem() the the game object 'PanelNotification' is inactive!");
                return;
            }
            Switch(Type.System);
            systemDesc.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = desc;
            StartCoroutine(HidePanel());
        }

        /// <summary>
        /// Returns null when no gun has this id. When the catalog cannot be loaded, the code logs
        /// and returns null.
        /// </summary>
        private GunInitSettings GetGunInitSettings(int gunID)
        {
            System.Collections.Generic.List<GunInitSettings> gunsData;
            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out gunsData))
            {
                Debug.LogWarning("NotificationPanel.CheckState() can't load gunData");
                return null;
            }
            GunInitSettings gunInitData = gunsData.Find((GunInitSettings g) => g.GunID == gunID);
            return gunInitData;
        }

        /// <summary>
        /// Walks every character's body armor, legs armor, hair, beard and accessory lists in that
        /// order. It returns the first item whose Uid matches, or null when none does.
        /// </summary>
        private CustomizationCharacter.BodyPart.BodyPartItem GetBodyPartItem(string itemId)
        {
            CustomizationCharacter.BodyPart.BodyPartItem item = null;

            System.Collections.Generic.List<CustomizationCharacter> characters = EvmeTra.Game.Player.Customization.CharacterData.Characters;
            foreach (CustomizationCharacter character in characters)
            {
                System.Collections.Generic.List<CustomizationCharacter.BodyPart> parts = new System.Collections.Generic.List<CustomizationCharacter.BodyPart>()
                {
                    character.BodyArmor, character.LegsArmor, character.Hair, character.Beard, character.Accessories
                };
                string Uid = itemId;

                foreach (CustomizationCharacter.BodyPart part in parts)
                {
                    item = part.Items.Find((CustomizationCharacter.BodyPart.BodyPartItem itm) => itm.Uid == Uid);
                    if(item != null)
                    {
                        return item;
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// The upgrade timer wins. The trial timer is examined only while Timestamp is 0. itemId is
        /// a boxed int GunID for weapon states and a string key for item states, matching how
        /// CheckStatus calls it, and the casts below depend on that pairing.
        /// </summary>
        private void CheckState(BaseItemState state, object itemId)
        {
            if(state.Timestamp != 0)
            {
                System.DateTime dt = bl_UtilityHelper.GetDateTime(state.Timestamp);
                // A difference of 0 or less means the moment has passed; for example, a timestamp
                // 5 seconds older than UtcNow gives -5 and counts as finished.
                if((dt - DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow).TotalSeconds <= 0)
                {
                    // The clock is compared again inside the GetTime callback before anything
                    // changes. If callbacks from several one-second polls are pending, the
                    // Timestamp != 0 check lets only the first one apply the upgrade.
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(() => 
                    {
                        if (state.Timestamp != 0)
                        {
                            if ((dt - DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow).TotalSeconds <= 0)
                            {
                                // Finishing an upgrade clears the timer, raises the level by one
                                // and sets CanAccelerateForFree back to true.
                                state.Timestamp = 0;
                                state.UpgradeLevel += 1;
                                state.CanAccelerateForFree = true;
                                PlayerSettingsData settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                                bool isWeapon = state is WeaponState;

                                string title = string.Empty;
                                string iconName = string.Empty;

                                if (isWeapon)
                                {
                                    GunInitSettings gunInitData = GetGunInitSettings((int)itemId);
                                    if (gunInitData != null)
                                    {
                                        title = gunInitData.GunName;
                                        iconName = gunInitData.PreviewIcon;

                                        ((WeaponState)state).MasteryScore = 0;
                                        // Caps the level at the number of upgrade entries; level 5
                                        // with 4 entries becomes 4. Weapons also get their mastery
                                        // score reset here.
                                        state.UpgradeLevel = Mathf.Min(state.UpgradeLevel, gunInitData.Upgrade.Count);
                                    }

                                    // state is an element of settings.Weapons, so serializing that
                                    // list stores the new level. This save happens even when the
                                    // catalog entry was not found.
                                    DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", Newtonsoft.Json.JsonConvert.SerializeObject(settings.Weapons));
                                }
                                else
                                {
                                    CustomizationCharacter.BodyPart.BodyPartItem item = GetBodyPartItem((string)itemId);
                                    if (item != null)
                                    {
                                        title = item.Name;
                                        iconName = item.PreviewIcon;

                                        // Applies the same cap as for weapons, using the item's
                                        // own upgrade list.
                                        state.UpgradeLevel = Mathf.Min(state.UpgradeLevel, item.Upgrade.Count);
                                    }
                                    // Items are saved as one JSON blob of settings.Items, which
                                    // contains the changed state.
                                    DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", Newtonsoft.Json.JsonConvert.SerializeObject(settings.Items));
                                }

                                string text = "title_notification_ugrade";
                                // The level shown is the value after capping.
                                ShowUpgrade(text, title, iconName, state.UpgradeLevel, isWeapon);
                            }
                        }
                    });
                }
            }
            else if(state.TrialTimestamp != 0)
            {
                // Trial expiry follows the same two-step check as the upgrade timer and, inside
                // the callback, only clears TrialTimestamp, leaving the level as it is.
                System.DateTime dt = bl_UtilityHelper.GetDateTime(state.TrialTimestamp);
                if ((dt - DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow).TotalSeconds <= 0)
                {
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(() => 
                    {
                        if (state.TrialTimestamp != 0)
                        {
                            if ((dt - DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow).TotalSeconds <= 0)
                            {
                                state.TrialTimestamp = 0;
                                PlayerSettingsData settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                                bool isWeapon = state is WeaponState;
                                string title = string.Empty;
                                string iconName = string.Empty;
                                if (isWeapon)
                                {
                                    GunInitSettings gunInitData = GetGunInitSettings((int)itemId);
                                    if (gunInitData != null)
                                    {
                                        title = gunInitData.GunName;
                                        iconName = gunInitData.PreviewIcon;
                                    }
                                    DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", Newtonsoft.Json.JsonConvert.SerializeObject(settings.Weapons), false);
                                    // In each loadout, a primary or melee slot holding the expired
                                    // gun gets its previous weapon back, but only when a previous
                                    // id of 0 or more was stored. Because of the else-if, at most
                                    // one slot per loadout is restored.
                                    foreach (PlayerSettingsData.LoadoutData loadoutData in settings.Loadouts)
                                    {
                                        if (loadoutData.PrimaryWeaponID == gunInitData.GunID && loadoutData.PreviosPrimaryWeaponID >= 0)
                                        {
                                            loadoutData.PrimaryWeaponID = loadoutData.PreviosPrimaryWeaponID;
                                        }
                                        else if (loadoutData.Melee == gunInitData.GunID && loadoutData.PreviosMelee >= 0)
                                        {
                                            loadoutData.Melee = loadoutData.PreviosMelee;
                                        }
                                    }
                                    // The gun is removed from the equipment cache with true first
                                    // and, if that returns false, with false.
                                    if (!EquipmentCustomizationController.RemoveCachedGunById(gunInitData.GunID, true))
                                    {
                                        EquipmentCustomizationController.RemoveCachedGunById(gunInitData.GunID, false);
                                    }
                                }
                                else
                                {
                                    CustomizationCharacter.BodyPart.BodyPartItem item = GetBodyPartItem((string)itemId);
                                    // For a non-weapon trial, the cache removal, item save and
                                    // loadout restore all run only when the item is found.
                                    if (item != null)
                                    {
                                        title = item.Name;
                                        iconName = item.PreviewIcon;

                                        EquipmentCustomizationController.RemoveCachedItemById(item.Uid);
                                        DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", Newtonsoft.Json.JsonConvert.SerializeObject(settings.Items), false);
                                        foreach (PlayerSettingsData.LoadoutData loadoutData in settings.Loadouts)
                                        {
                                            // Only the BodyArmor and LegsArmor slots are compared;
                                            // any other part type on trial is left in the
                                            // loadouts.
                                            if (item.Uid == loadoutData.ArmorSet["BodyArmor"] && loadoutData.PreviosArmorSet.ContainsKey("BodyArmor"))
                                            {
                                                loadoutData.ArmorSet["BodyArmor"] = loadoutData.PreviosArmorSet["BodyArmor"];
                                            }
                                            else if (item.Uid == loadoutData.ArmorSet["LegsArmor"] && loadoutData.PreviosArmorSet.ContainsKey("LegsArmor"))
                                            {
                                                loadoutData.ArmorSet["LegsArmor"] = loadoutData.PreviosArmorSet["LegsArmor"];
                                            }
                                        }
                                    }
                                }

                                // Loadouts are saved after both branches, since either branch may
                                // have put previous gear back.
                                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Loadouts", Newtonsoft.Json.JsonConvert.SerializeObject(settings.Loadouts));

                                string desc = "title_notification_trial";
                                ShowTrial(desc, title, iconName, isWeapon);

                                // The 3D previews are rebuilt with the restored loadout except in
                                // tournament mode.
                                if(!settings.Tournament.TournamentMode)
                                {
                                    UpdateCharacter(menuHUD.View.Customization, menuHUD.View.CustomizationOnLevel);
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Looks for bl_GunManager on the same GameObject as the customization and does nothing
        /// when there is none.
        /// </summary>
        public void PresentGunAnimation(EvmeTra.Game.Player.Customization customization)
        {
            bl_GunManager gunManager = customization.GetComponent<bl_GunManager>();
            if (gunManager != null)
            {
                gunManager.PresentGunAnimation();
            }
        }

        /// <summary>
        /// Returns the gun manager, or null when the customization has none, after making it take
        /// its current weapon.
        /// </summary>
        public bl_GunManager TakeWeapon(EvmeTra.Game.Player.Customization customization)
        {
            bl_GunManager gunManager = customization.GetComponent<bl_GunManager>();
            if (gunManager != null)
            {
                gunManager.TakeCurrentWeapon();
            }
            return gunManager;
        }

        /// <summary>
        /// Reads the customization set of the loadout at index CurrentLoadout and applies it to
        /// both previews. Only the menu preview also plays the present-gun animation.
        /// </summary>
        private void UpdateCharacter(EvmeTra.Game.Player.Customization customization, EvmeTra.Game.Player.Customization customizationOnLevel)
        {
            PlayerSettingsData settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            string Loadout = settings.Loadouts[settings.CurrentLoadout].CustomizationSet;
            if (customization != null)
            {
                customization.Setup(Loadout, true);
                TakeWeapon(customization);
                PresentGunAnimation(customization);
            }

            if (customizationOnLevel != null)
            {
                customizationOnLevel.Setup(Loadout, true);
                TakeWeapon(customizationOnLevel);
            }
        }

        private void CheckStatus()
        {
            PlayerSettingsData settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            
            // Settings may be null before player data is available, and then the poll does
            // nothing.
            if (settings != null)
            {
                if (!settings.Tournament.TournamentMode)
                {
                    foreach (WeaponState weapon in settings.Weapons)
                    {
                        // GunID is boxed into object here; CheckState casts it back to int.
                        CheckState(weapon, weapon.GunID);
                    }
                    foreach (System.Collections.Generic.KeyValuePair<string, ItemState> item in settings.Items)
                    {
                        CheckState(item.Value, item.Key);
                    }
                }
            }
        }

        /// <summary>
        /// The first check runs 1 second after enabling and then every second. The string must
        /// match the CheckStatus method name, or the repeat finds nothing to call.
        /// </summary>
        private void OnEnable()
        {
            InvokeRepeating("CheckStatus", 1, 1);
        }

        /// <summary>
        /// Stops polling and pending hide timers and hides every panel, so the next enable starts
        /// with nothing shown.
        /// </summary>
        private void OnDisable()
        {
            if (IsInvoking("CheckStatus"))
            {
                CancelInvoke("CheckStatus");
            }
            StopAllCoroutines();
            Switch(Type.None);
        }
    }
}
