/*
 * Turns game actions into named analytics events and hands every event to
 * UnityAnalyticsEventManager through LogEventParams, which also saves the last event name in
 * PlayerPrefs. LogEventParamsOnce adds a PlayerPrefs flag per event text, so milestone and
 * first-time events go out once per PlayerPrefs store. Several counters and the last match result
 * are cached in fields and written to PlayerPrefs on every set. At startup Initialize counts the
 * launch, restores counters, sends the first-launch event, reports churn when the previous session
 * stopped right after a deploy event, and subscribes to successful purchases. Milestone methods
 * (kills, deploys, battles, levels) send every threshold the given number has reached, so a
 * skipped call leaves no gap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.Game.Player;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Debug = UnityEngine.Debug;
using CytaVan.Common.Utils;
using CytaVan.InAppPurchases;
using CytaVan.Core;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.PromoIAP;
using Facebook.Unity;

namespace CytaVan.Plugins.Analytics
{
    /// <summary>
    /// Long-lived singleton that owns all analytics state; Initialize must run once before the
    /// tracking methods, since it restores counters and wires the purchase listener.
    /// </summary>
    [AppSingleton]
    /// <summary>
    /// Класс для отправки аналитики.
    /// </summary>
    public class AnalyticsManager : DontDestroyMonoSingleton<AnalyticsManager>
    {
        /// <summary>
        /// Launch count including the current launch, set only in Initialize; for example a stored
        /// 4 becomes 5 and 5 is written back.
        /// </summary>
        private int launchCount;
        /// <summary>
        /// Restored from PlayerPrefs in Initialize; the property setter writes each new value
        /// through.
        /// </summary>
        private int checkGunSkinCount;
        /// <summary>
        /// Restored in Initialize and written through by the setter; TrackBuySkinInPack resets it
        /// to 0 for three of the pack ids.
        /// </summary>
        private int checkAEDLuxuryPackCount;
        /// <summary>
        /// Pending failure callback, shared statically with _validateSuccess; both are cleared
        /// after either billing callback runs.
        /// </summary>
        private static Action<string> _validateFailed;

        /// <summary>
        /// None means not loaded yet: the getter then reads the saved value from PlayerPrefs.
        /// </summary>
        private MatchResultState lastMatchResult = MatchResultState.None;
        /// <summary>
        /// -1 here and in the next two fields means not read yet; PlayerPrefs.GetInt returns 0 for
        /// a missing key, so the first read on a fresh install gives 0 and replaces the sentinel.
        /// </summary>
        private int losesInRowCount = -1;
        private int launchAshCount = -1;
        private int launchDeaditeModeCountForPromoIap = -1;

        /// <summary>
        /// Characters deployed in the current battle; TrackBattleStart replaces the list and
        /// TrackIPDeployed appends to it, so the Ash check there counts at most once per battle.
        /// </summary>
        public List<string> LastLaunchCharactersName = new List<string>();

        public AnalyticsManager()
        {
        }

        /// <summary>
        /// Saved as a JSON string of the enum and read back with Newtonsoft.Json; the cached field
        /// is only refreshed from PlayerPrefs while it still holds None.
        /// </summary>
        public MatchResultState LastMatchResult
        {
            get
            {
                if (lastMatchResult == MatchResultState.None && PlayerPrefs.HasKey("LastMatchResult"))
                {
                    lastMatchResult = JsonConvert.DeserializeObject<MatchResultState>(PlayerPrefs.GetString("LastMatchResult"));
                }
                return lastMatchResult;
            }
            set
            {
                lastMatchResult = value;
                PlayerPrefs.SetString("LastMatchResult", JsonConvert.SerializeObject(lastMatchResult));
            }
        }

        /// <summary>
        /// Consecutive losses after the first one: TrackWins sets it to 0 and TrackLose adds 1 only
        /// when the previous result was already Lose, so Win, Lose gives 0 and a second Lose gives
        /// 1.
        /// </summary>
        public int LosesInRowCount
        {
            get
            {
                if (losesInRowCount == -1)
                {
                    losesInRowCount = PlayerPrefs.GetInt("LosesInRowCount");
                }
                return losesInRowCount;
            }
            set
            {
                losesInRowCount = value;
                PlayerPrefs.SetInt("LosesInRowCount", losesInRowCount);
            }
        }

        /// <summary>
        /// Number of battles in which Ash was deployed, raised by TrackIPDeployed and kept across
        /// launches.
        /// </summary>
        public int LaunchAshCount
        {
            get
            {
                if (launchAshCount == -1)
                {
                    launchAshCount = PlayerPrefs.GetInt("LaunchAshCount");
                }
                return launchAshCount;
            }
            set
            {
                launchAshCount = value;
                PlayerPrefs.SetInt("LaunchAshCount", launchAshCount);
            }
        }

        /// <summary>
        /// Cached like the counters above, but stored under the key "LaunchDeaditeModeCount", not
        /// under the property name.
        /// </summary>
        public int LaunchDeaditeModeCountForPromoIap
        {
            get
            {
                if (launchDeaditeModeCountForPromoIap == -1)
                {
                    launchDeaditeModeCountForPromoIap = PlayerPrefs.GetInt("LaunchDeaditeModeCount");
                }
                return launchDeaditeModeCountForPromoIap;
            }
            set
            {
                launchDeaditeModeCountForPromoIap = value;
                PlayerPrefs.SetInt("LaunchDeaditeModeCount", launchDeaditeModeCountForPromoIap);
            }
        }

        /// <summary>
        /// Valid only after Initialize has run; before that it is 0.
        /// </summary>
        public int LaunchCount
        {
            get
            {
                return launchCount;
            }
        }

        /// <summary>
        /// Every assignment is saved immediately; TrackSkinUnlock resets it to 0 on any skin
        /// unlock.
        /// </summary>
        public int CheckGunSkinCount
        {
            get
            {
                return checkGunSkinCount;
            }
            set
            {
                checkGunSkinCount = value;
                PlayerPrefs.SetInt("CheckGunSkinCount", checkGunSkinCount);
            }
        }

        public int CheckAEDLuxuryPackCount
        {
            get
            {
                return checkAEDLuxuryPackCount;
            }
            set
            {
                checkAEDLuxuryPackCount = value;
                PlayerPrefs.SetInt("CheckAEDLuxuryPackCount", checkAEDLuxuryPackCount);
            }
        }

        /// <summary>
        /// Unity calls this static method automatically after the first scene loads, which makes it
        /// the startup entry point for the singleton.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            AnalyticsManager.Instance.Initialize();
        }

        /// <summary>
        /// Each call counts another launch and adds another OnSuccessPurchase handler, so it is
        /// meant to run once per session.
        /// </summary>
        public void Initialize()
        {
            // For example, a stored 4 becomes 5 and 5 is saved at once, so the count survives a
            // crash later in the session.
            launchCount = PlayerPrefs.GetInt("LaunchCount") + 1;
            PlayerPrefs.SetInt("LaunchCount", launchCount);

            // CheckGunSkinCount and CheckAEDLuxuryPackCount are restored here from the values
            // their setters persist.
            checkGunSkinCount = PlayerPrefs.GetInt("CheckGunSkinCount");
            checkAEDLuxuryPackCount = PlayerPrefs.GetInt("CheckAEDLuxuryPackCount");

            // On a first launch this overwrites LastSentEvent with "First Launch", so the churn
            // check below cannot fire on a fresh install.
            TrackFirstLaunch();

            // Holds the last event name sent in the previous session, because every LogEventParams
            // call overwrites it; "IP Deployed" comes from TrackIPDeployed and "Deploy" from the
            // TrackBattleStart milestones.
            string lastEvent = PlayerPrefs.GetString("LastSentEvent");
            if (lastEvent == "IP Deployed" || lastEvent == "Deploy")
            {
                //The user didn't complete the first battle and exited
                TrackChurn();
            }

            // The handler receives the product id of each successful purchase and maps pack ids to
            // events.
            CytaVanPurchaseContext.Instance.OnSuccessPurchase += TrackBuySkinInPack;
        }

        public void TrackFirstLaunch()
        {
            LogEventParamsOnce("First Launch");
        }

        /// <summary>
        /// Sends only when the flag saved under "TutorialComplete" is 1; otherwise no once-flag is
        /// written, so a later call can still send the event.
        /// </summary>
        public void TrackTutorialComplete()
        {
            if (PlayerPrefs.GetInt("TutorialComplete") == 1)
            {
                LogEventParamsOnce("Tutor Completed");
            }
        }

        /// <summary>
        /// Only "MedKit" and "Grenade" are recognised; any other type sends nothing.
        /// </summary>
        public void Track2ndSlot(string type)
        {
            if (type == "MedKit")
            {
                LogEventParamsOnce("2nd slot for medikits");
            }
            else if (type == "Grenade")
            {
                LogEventParamsOnce("2nd slot for grenades");
            }
        }

        public void TrackAdWatch(string value)
        {
            LogEventParams("Ad Watch", value);
        }

        /// <summary>
        /// The value is part of the once-key, so each distinct value is sent once: "IP Selected: A"
        /// and "IP Selected: B" both go out.
        /// </summary>
        public void TrackIPSelected(string value)
        {
            LogEventParamsOnce("IP Selected", value);
        }

        /// <summary>
        /// Does nothing when PlayFab player settings are not loaded. Otherwise it reads the active
        /// character number from the current loadout and sends a family event. Numbers 1–2 map to
        /// DD, 3–12 to Divergent, and 13–16 and 21–22 to the AED group. "IP Deployed" is always
        /// sent last.
        /// </summary>
        public void TrackIPDeployed()
        {
            PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings == null)
            {
                return;
            }

            BaseCustomizationSet charData = Customization.DeserializeSet(playerSettings.Loadouts[playerSettings.CurrentLoadout].CustomizationSet);
            int activeCharacterIndex = 0;
            // Only the first item whose id contains "Character" is used; the loop stops there even
            // if its number fails to parse.
            foreach (string itemId in charData.ActiveItems)
            {
                if (itemId.Contains("Character"))
                {
                    // On a failed parse TryParse sets the index to 0, for example "Character_13"
                    // gives 13 but "Character_X" gives 0, and 0 matches no range below.
                    Int32.TryParse(itemId.Replace("Character_", string.Empty), out activeCharacterIndex);
                    break;
                }
            }

            if (activeCharacterIndex >= 1 && activeCharacterIndex <= 2)
            {
                // Sends the numbered event first, for example "DD 2", and then the family total
                // "DD".
                LogEventParams("DD " + activeCharacterIndex);
                LogEventParams("DD");

                LastLaunchCharactersName.Add("DD");
            }
            else if (activeCharacterIndex >= 3 && activeCharacterIndex <= 12)
            {
                // Divergent numbers are shifted to start at 1, for example index 5 sends
                // "Divergent 3".
                LogEventParams("Divergent " + (activeCharacterIndex - 2));
                LogEventParams("Divergent");

                LastLaunchCharactersName.Add("Divergent");
            }
            else if (activeCharacterIndex >= 13 && activeCharacterIndex <= 16 || activeCharacterIndex >= 21 && activeCharacterIndex <= 22)
            {
                if (activeCharacterIndex == 13 || activeCharacterIndex == 14)
                {
                    LogEventParams("AED Ash");
                    // The check against this battle's list stops a second Ash deploy in the same
                    // battle from raising the saved count again.
                    if (!LastLaunchCharactersName.Contains("Ash"))
                    {
                        LaunchAshCount += 1;
                    }
                    LastLaunchCharactersName.Add("Ash");
                }
                else if (activeCharacterIndex == 15 || activeCharacterIndex == 16)
                {
                    LogEventParams("AED Kelly");
                    LastLaunchCharactersName.Add("Kelly");
                }
                else if (activeCharacterIndex >= 21 && activeCharacterIndex <= 22)
                {
                    // Pablo is not added to LastLaunchCharactersName, unlike Ash and Kelly.
                    LogEventParams("AED Pablo");
                }

                LogEventParams("AED");
            }

            // Sent after the character events so LastSentEvent ends as "IP Deployed", the value
            // Initialize treats as churn on the next launch.
            LogEventParams("IP Deployed");
        }

        /// <summary>
        /// Sends "&lt;character&gt; &lt;n&gt; Gun", where n is the 1-based position of the primary
        /// weapon in that character's weapon list; for example the second gun in Ash's list gives
        /// "Ash 2 Gun". Characters 21–22 replace the name with "Pablo". Returns early when player
        /// settings are not loaded.
        /// </summary>
        public void TrackGunDeployed()
        {
            PlayerSettingsData playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings == null)
            {
                return;
            }

            int primaryWeaponId = playerSettings.Loadouts[playerSettings.CurrentLoadout].PrimaryWeaponID;
            int meleeId = playerSettings.Loadouts[playerSettings.CurrentLoadout].Melee;

            // Looks the gun up by its id as a string across all named characters, not only the
            // deployed one.
            KeyValuePair<string, int> ordinalNumberAndCharacterName = GetOrdinalNumberPrimaryWeaponAndCharacterName(primaryWeaponId.ToString());
            BaseCustomizationSet charData = Customization.DeserializeSet(playerSettings.Loadouts[playerSettings.CurrentLoadout].CustomizationSet);
            int activeCharacterIndex = 0;
            foreach (string itemId in charData.ActiveItems)
            {
                if (itemId.Contains("Character"))
                {
                    Int32.TryParse(itemId.Replace("Character_", string.Empty), out activeCharacterIndex);
                    break;
                }
            }

            if (activeCharacterIndex >= 21 && activeCharacterIndex <= 22)
            {
                LogEventParams("{0} {1} Gun".Format("Pablo", ordinalNumberAndCharacterName.Value));
            }
            else
            {
                LogEventParams("{0} {1} Gun".Format(ordinalNumberAndCharacterName.Key, ordinalNumberAndCharacterName.Value));
            }

            // Melee ids 25–27 are numbered from 1, for example 26 sends "Ash 2 Chainsaw"; other
            // melee ids send nothing.
            if (meleeId >= 25 && meleeId <= 27)
            {
                LogEventParams("Ash {0} Chainsaw".Format(meleeId - 24));
            }
        }

        /// <summary>
        /// Counts calls in PlayerPrefs and sends its event on the second call. Trace: 0→1 sends
        /// nothing, 1→2 sends, 2→3 sends nothing, and from then on the count is above 2 and the
        /// method returns without writing.
        /// </summary>
        public void TrackUserMoreThanOneIP()
        {
            int count = PlayerPrefs.GetInt("CountUseIP");
            if (count > 2)
            {
                return;
            }
            PlayerPrefs.SetInt("CountUseIP", ++count);
            if (count == 2)
            {
                LogEventParamsOnce("User more than one IP");
            }
        }

        public void TrackItemAssembled()
        {
            LogEventParamsOnce("Item Assembled");
        }

        /// <summary>
        /// Also sends the zero milestones, "Battle 0 Complete" and "Player level 0", so a new
        /// account starts the milestone series at 0.
        /// </summary>
        public void TrackAccountCreationSuccess()
        {
            LogEventParamsOnce("Account Creation Success");
            TrackBattle(0);
            TrackPlayerLevel(0);
        }

        public void TrackFacebookLogin()
        {
            LogEventParamsOnce("Facebook Login");
        }

        public void TrackPurchase(string value)
        {
            LogEventParams("Purchase", value);
        }

        public void TrackFindMoreTap()
        {
            LogEventParams("Find More Tap");
        }

        public void TrackGoldTap()
        {
            LogEventParams("gold tap");
        }

        public void TrackTrialArmor()
        {
            LogEventParams("Trial Armor");
        }

        public void TrackTrialWeapon()
        {
            LogEventParams("Trial Weapon");
        }

        public void TrackChangeLoadoutsAtRespawnPause()
        {
            LogEventParams("Change Loadouts at Respawn Pause");
        }

        /// <summary>
        /// Maps each listed weapon id to a readable gun name, sent once per name; ids not listed
        /// send nothing. The first rifle of either set also sends "First Rifle Equip", which is
        /// itself sent only once.
        /// </summary>
        public void TrackGuns(string value)
        {
            switch (value)
            {
                case "evmeTra_weapon_1":
                    LogEventParamsOnce("Guns", "Awesome Rifle 1");
                    TrackFirstRifleEquip();
                    break;
                case "evmeTra_weapon_2":
                    LogEventParamsOnce("Guns", "Awesome Shotgun 1");
                    break;
                case "evmeTra_weapon_15":
                    LogEventParamsOnce("Guns", "Awesome Pistols 2");
                    break;
                case "evmeTra_weapon_16":
                    LogEventParamsOnce("Guns", "Awesome Rifle 2");
                    break;
                case "evmeTra_weapon_17":
                    LogEventParamsOnce("Guns", "Awesome Shotgun 3");
                    break;
                case "divergent_weapon_7":
                    LogEventParamsOnce("Guns", "Divergent Rifle 1");
                    TrackFirstRifleEquip();
                    break;
                case "divergent_weapon_5":
                    LogEventParamsOnce("Guns", "Divergent Pistols 2");
                    break;
                case "divergent_weapon_6":
                    LogEventParamsOnce("Guns", "Divergent Rifle 2");
                    break;
                case "divergent_weapon_9":
                    LogEventParamsOnce("Guns", "Divergent Pistols 3");
                    break;
                case "divergent_weapon_10":
                    LogEventParamsOnce("Guns", "Divergent Rifle 3");
                    break;
            }
        }

        public void TrackFirstRifleEquip()
        {
            LogEventParamsOnce("First Rifle Equip");
        }

        public void TrackCharacterChanged()
        {
            LogEventParamsOnce("Character Changed");
        }

        /// <summary>
        /// The four explicit pairs map two item ids each to one shared label; any other id falls
        /// through to the generic parse below.
        /// </summary>
        public void TrackArmor(string value)
        {
            if (value == "Awesome::BodyArmor::Armor2" || value == "Divergent::BodyArmor::Armor1")
            {
                LogEventParamsOnce("Armor", "BodyArmor 1");
            }
            else if (value == "Awesome::BodyArmor::Armor3" || value == "Divergent::BodyArmor::Armor2")
            {
                LogEventParamsOnce("Armor", "BodyArmor 2");
            }
            else if (value == "Awesome::LegsArmor::Armor2" || value == "Divergent::LegsArmor::Armor1")
            {
                LogEventParamsOnce("Armor", "LegArmor 1");
            }
            else if (value == "Awesome::LegsArmor::Armor3" || value == "Divergent::LegsArmor::Armor2")
            {
                LogEventParamsOnce("Armor", "LegArmor 2");
            }
            else
            {
                // Other armor ids are expected as "A::B::C". The third part supplies the level
                // from its last character, for example "Awesome::BodyArmor::AshArmor2" gives
                // "BodyArmor 2 Ash". Ids with another number of parts are not tracked.
                string[] itemParams = value.Replace("::", ":").Split(':');
                if (itemParams.Length != 3)
                {
                    return;
                }
                // "Ash" is removed before the digit is read, so "AshArmor2" still yields 2 and the
                // suffix is kept apart.
                string ashSuffix = string.Empty;
                if (itemParams[2].Contains("Ash"))
                {
                    ashSuffix = " Ash";
                    itemParams[2] = itemParams[2].Replace("Ash", string.Empty);
                }
                int armorLevel = 0;
                // Only the last character is parsed, so a level of 10 would read as 0, and a
                // non-digit ending sends nothing.
                if (Int32.TryParse(itemParams[2][itemParams[2].Length - 1].ToString(), out armorLevel))
                {
                    LogEventParamsOnce("Armor", itemParams[1] + " " + armorLevel + ashSuffix);
                }
            }
        }

        /// <summary>
        /// For example, level 3 sends "Level: DivLevel3" on every call.
        /// </summary>
        public void TrackLevel(int levelId)
        {
            LogEventParams("Level", "DivLevel" + levelId);
        }

        /// <summary>
        /// Each threshold is checked on its own and sent once, so a first call with 12 sends 1, 3,
        /// 5 and 10, and a later call with 40 adds only 30.
        /// </summary>
        public void TrackKills(int kills)
        {
            //Sent the kill number that your player just achieved.
            if (kills >= 1)
            {
                LogEventParamsOnce("Kills", "1");
            }
            if (kills >= 3)
            {
                LogEventParamsOnce("Kills", "3");
            }
            if (kills >= 5)
            {
                LogEventParamsOnce("Kills", "5");
            }
            if (kills >= 10)
            {
                LogEventParamsOnce("Kills", "10");
            }
            if (kills >= 30)
            {
                LogEventParamsOnce("Kills", "30");
            }
            if (kills >= 50)
            {
                LogEventParamsOnce("Kills", "50");
            }
            if (kills >= 100)
            {
                LogEventParamsOnce("Kills", "100");
            }
            if (kills >= 200)
            {
                LogEventParamsOnce("Kills", "200");
            }
            if (kills >= 300)
            {
                LogEventParamsOnce("Kills", "300");
            }
            if (kills >= 400)
            {
                LogEventParamsOnce("Kills", "400");
            }
            if (kills >= 500)
            {
                LogEventParamsOnce("Kills", "500");
            }
            if (kills > 550)
            {
                LogEventParamsOnce("Kills", "Over 500 Kills");
            }
        }

        /// <summary>
        /// A win sets the stored result and resets the losing streak to 0; both are saved.
        /// </summary>
        public void TrackWins(int wins)
        {
            LastMatchResult = MatchResultState.Win;
            LogEventParams("Win");

            LosesInRowCount = 0;
        }

        /// <summary>
        /// The comparison reads the previous result before it is overwritten, so this order of
        /// steps is what lets the streak grow.
        /// </summary>
        public void TrackLose()
        {
            if (LastMatchResult == MatchResultState.Lose)
            {
                LosesInRowCount += 1;
            }

            LastMatchResult = MatchResultState.Lose;
            LogEventParams("Lose");
        }

        /// <summary>
        /// Does nothing until the saved "TutorialComplete" flag is nonzero: no FPS sampling, no
        /// list reset, no milestones.
        /// </summary>
        public void TrackBattleStart(int battle)
        {
            if (PlayerPrefs.GetInt("TutorialComplete") == 0)
            {
                return;
            }

            // Started by name so that StopCoroutine("CheckFPS") in TrackChurn can stop it; Unity
            // only stops a coroutine by name when it was started by name.
            StartCoroutine("CheckFPS");

            // Starts a fresh list for this battle, which TrackIPDeployed uses to count Ash once
            // per battle.
            LastLaunchCharactersName = new List<string>();

            //Sends the number of battles the player has completed.
            if (battle >= 1)
            {
                LogEventParamsOnce("Deploy", "1");
            }
            if (battle >= 2)
            {
                LogEventParamsOnce("Deploy", "2");
            }
            if (battle >= 3)
            {
                LogEventParamsOnce("Deploy", "3");
            }
            if (battle >= 4)
            {
                LogEventParamsOnce("Deploy", "4");
            }
            if (battle >= 5)
            {
                LogEventParamsOnce("Deploy", "5");
            }
            if (battle >= 6)
            {
                LogEventParamsOnce("Deploy", "6");
            }
            if (battle >= 7)
            {
                LogEventParamsOnce("Deploy", "7");
            }
            if (battle >= 8)
            {
                LogEventParamsOnce("Deploy", "8");
            }
            if (battle >= 9)
            {
                LogEventParamsOnce("Deploy", "9");
            }
            if (battle >= 10)
            {
                LogEventParamsOnce("Deploy", "10");
            }
            // Past 10 the milestones step by ten, so a first call with 25 sends 1 through 10 and
            // then 20.
            if (battle >= 20)
            {
                LogEventParamsOnce("Deploy", "20");
            }
            if (battle >= 30)
            {
                LogEventParamsOnce("Deploy", "30");
            }
            if (battle >= 40)
            {
                LogEventParamsOnce("Deploy", "40");
            }
            if (battle >= 50)
            {
                LogEventParamsOnce("Deploy", "50");
            }
            if (battle >= 60)
            {
                LogEventParamsOnce("Deploy", "60");
            }
            if (battle >= 70)
            {
                LogEventParamsOnce("Deploy", "70");
            }
            if (battle >= 80)
            {
                LogEventParamsOnce("Deploy", "80");
            }
            if (battle >= 90)
            {
                LogEventParamsOnce("Deploy", "90");
            }
            if (battle >= 100)
            {
                LogEventParamsOnce("Deploy", "100");
            }
        }

        public void TrackTournamentMatchSuccess()
        {
            LogEventParams("Tournament match success");
        }

        public void TrackTournamentMatchNoOpponents()
        {
            LogEventParams("Tournament match no opponents");
        }

        /// <summary>
        /// Sends "Battle N Complete" once for every reached milestone, from 0 up to 10 and then in
        /// steps of ten up to 100; a negative number sends nothing.
        /// </summary>
        public void TrackBattle(int battle)
        {
            string baseFormat = "Battle {0} Complete";

            if (battle >= 0)
            {
                LogEventParamsOnce(baseFormat.Format(0));
            }
            if (battle >= 1)
            {
                LogEventParamsOnce(baseFormat.Format(1));
            }
            if (battle >= 2)
            {
                LogEventParamsOnce(baseFormat.Format(2));
            }
            if (battle >= 3)
            {
                LogEventParamsOnce(baseFormat.Format(3));
            }
            if (battle >= 4)
            {
                LogEventParamsOnce(baseFormat.Format(4));
            }
            if (battle >= 5)
            {
                LogEventParamsOnce(baseFormat.Format(5));
            }
            if (battle >= 6)
            {
                LogEventParamsOnce(baseFormat.Format(6));
            }
            if (battle >= 7)
            {
                LogEventParamsOnce(baseFormat.Format(7));
            }
            if (battle >= 8)
            {
                LogEventParamsOnce(baseFormat.Format(8));
            }
            if (battle >= 9)
            {
                LogEventParamsOnce(baseFormat.Format(9));
            }
            if (battle >= 10)
            {
                LogEventParamsOnce(baseFormat.Format(10));
            }
            if (battle >= 20)
            {
                LogEventParamsOnce(baseFormat.Format(20));
            }
            if (battle >= 30)
            {
                LogEventParamsOnce(baseFormat.Format(30));
            }
            if (battle >= 40)
            {
                LogEventParamsOnce(baseFormat.Format(40));
            }
            if (battle >= 50)
            {
                LogEventParamsOnce(baseFormat.Format(50));
            }
            if (battle >= 60)
            {
                LogEventParamsOnce(baseFormat.Format(60));
            }
            if (battle >= 70)
            {
                LogEventParamsOnce(baseFormat.Format(70));
            }
            if (battle >= 80)
            {
                LogEventParamsOnce(baseFormat.Format(80));
            }
            if (battle >= 90)
            {
                LogEventParamsOnce(baseFormat.Format(90));
            }
            if (battle >= 100)
            {
                LogEventParamsOnce(baseFormat.Format(100));
            }
        }

        public void TrackPlayerLevel(int level)
        {
            // "New level" is sent only once in total, whatever the level, even for a negative one.
            LogEventParamsOnce("New level");
            if (level >= 0)
            {
                LogEventParamsOnce("Player level", "0");
            }
            if (level >= 1)
            {
                LogEventParamsOnce("Player level", "1");
            }
            if (level >= 2)
            {
                LogEventParamsOnce("Player level", "2");
            }
            if (level >= 3)
            {
                LogEventParamsOnce("Player level", "3");
            }
            if (level >= 4)
            {
                LogEventParamsOnce("Player level", "4");
            }
            if (level >= 5)
            {
                LogEventParamsOnce("Player level", "5");
            }
            if (level >= 6)
            {
                LogEventParamsOnce("Player level", "6");
            }
            if (level >= 7)
            {
                LogEventParamsOnce("Player level", "7");
            }
            if (level >= 8)
            {
                LogEventParamsOnce("Player level", "8");
            }
            if (level >= 9)
            {
                LogEventParamsOnce("Player level", "9");
            }
            if (level >= 10)
            {
                LogEventParamsOnce("Player level", "10");
            }
            if (level >= 20)
            {
                LogEventParamsOnce("Player level", "20");
            }
            if (level >= 30)
            {
                LogEventParamsOnce("Player level", "30");
            }
            if (level >= 40)
            {
                LogEventParamsOnce("Player level", "40");
            }
            if (level >= 50)
            {
                LogEventParamsOnce("Player level", "50");
            }
            if (level >= 60)
            {
                LogEventParamsOnce("Player level", "60");
            }
            if (level >= 70)
            {
                LogEventParamsOnce("Player level", "70");
            }
            if (level >= 80)
            {
                LogEventParamsOnce("Player level", "80");
            }
            if (level >= 90)
            {
                LogEventParamsOnce("Player level", "90");
            }
            if (level >= 100)
            {
                LogEventParamsOnce("Player level", "100");
            }
        }

        public void TrackNetworkIssue()
        {
            LogEventParams("Network issue");
        }

        /// <summary>
        /// Skipped before the tutorial is complete. Otherwise it reports the battle the player was
        /// in when they left, sent once per battle number.
        /// </summary>
        public void TrackChurn()
        {
            if (PlayerPrefs.GetInt("TutorialComplete") == 0)
            {
                return;
            }

            //Send the battle number before the player quit the game
            int battle = PlayFabManager.Instance.GetStatistics("NumOfBattles") + 1;
            LogEventParamsOnce("Churn", battle.ToString());

            // Stops a running FPS sample; because CheckFPS has not set its flag yet, the next
            // battle start samples again.
            StopCoroutine("CheckFPS");
        }

        /// <summary>
        /// "Initiate IAP" is sent for every id. A known product id also sends one specific event,
        /// and unknown ids send only the generic one.
        /// </summary>
        public void TrackInitiateIAP(string id)
        {
            LogEventParams("Initiate IAP");

            if (id == "com.cytavan.inc.evmetra.goldpack00")
            {
                LogEventParams("Gold Pack 50 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.goldpack01")
            {
                LogEventParams("Gold Pack 200 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.goldpack02")
            {
                LogEventParams("Gold Pack 400 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.goldpack03")
            {
                LogEventParams("Gold Pack 1000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.goldpack04")
            {
                LogEventParams("Gold Pack 2000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.goldpack05")
            {
                LogEventParams("Gold Pack 5000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.goldpack06")
            {
                LogEventParams("Gold Pack 10000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.goldpack07")
            {
                LogEventParams("Gold Pack 25000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack00")
            {
                LogEventParams("Credit Pack 250 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack01")
            {
                LogEventParams("Credit Pack 1000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack02")
            {
                LogEventParams("Credit Pack 2000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack03")
            {
                LogEventParams("Credit Pack 5000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack04")
            {
                LogEventParams("Credit Pack 10000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack05")
            {
                LogEventParams("Credit Pack 25000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack06")
            {
                LogEventParams("Credit Pack 50000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.creditspack07")
            {
                LogEventParams("Credit Pack 120000 Initiate IAP");
            }
            else if (id == "com.cytavan.inc.evmetra.packcustomization01")
            {
                LogEventParams("Double Boost Pack 5 Days Initiate");
            }
            else if (id == "com.cytavan.inc.evmetra.doublexp01")
            {
                LogEventParams("Boost Exp 1 Day Initiate");
            }
            else if (id == "com.cytavan.inc.evmetra.doublexp02")
            {
                LogEventParams("Boost Exp 3 Day Initiate");
            }
            else if (id == "com.cytavan.inc.evmetra.doublexp03")
            {
                LogEventParams("Boost Exp 5 Day Initiate");
            }
            else if (id == "com.cytavan.inc.evmetra.doubldmg01")
            {
                LogEventParams("Boost Dmg 1 Day Initiate");
            }
            else if (id == "com.cytavan.inc.evmetra.doubldmg02")
            {
                LogEventParams("Boost Dmg 3 Day Initiate");
            }
            else if (id == "com.cytavan.inc.evmetra.doubldmg03")
            {
                LogEventParams("Boost Dmg 5 Day Initiate");
            }
        }

        public void TrackSuccessfulIAP()
        {
            LogEventParams("Successful IAP");
        }

        public void TrackNewGunNotEnough()
        {
            LogEventParams("New gun not enough");
        }

        public void TrackUpgradeGunNotEnough()
        {
            LogEventParams("Upgrade gun not enough");
        }

        public void TrackNewGunEnough()
        {
            LogEventParams("New gun enough");
        }

        public void TrackUpgradeGunEnough()
        {
            LogEventParams("Upgrade gun enough");
        }

        public void TrackNewArmorNotEnough()
        {
            LogEventParams("New gun armor enough");
        }

        public void TrackUpgradeArmorNotEnough()
        {
            LogEventParams("Upgrade armor not enough");
        }

        public void TrackNewArmorEnough()
        {
            LogEventParams("New armor enough");
        }

        public void TrackUpgradeArmorEnough()
        {
            LogEventParams("Upgrade armor enough");
        }

        public void TrackNewSignalCustomize()
        {
            LogEventParams("New signal customize");
        }

        /// <summary>
        /// Each tap method below first sends the matching "New signal" event and then its own tap
        /// event, so a tap counts as one display plus one tap.
        /// </summary>
        public void TrackTapNewSignalCustomize()
        {
            TrackNewSignalCustomize();

            LogEventParams("Tap on new signal customize");
        }

        public void TrackNewSignalIPAwesome()
        {
            LogEventParams("New signal IP Awesome");
        }

        public void TrackTapNewSignalIPAwesome()
        {
            TrackNewSignalIPAwesome();

            LogEventParams("Tap on new signal IP Awesome");
        }

        public void TrackNewSignalIPDivergent()
        {
            LogEventParams("New signal IP Divergent");
        }

        public void TrackTapNewSignalIPDivergent()
        {
            TrackNewSignalIPDivergent();

            LogEventParams("Tap on new signal IP Divergent");
        }

        public void TrackNewSignalIPAsh()
        {
            LogEventParams("New signal IP Ash vs Evil Dead");
        }

        public void TrackTapNewSignalIPAsh()
        {
            TrackNewSignalIPAsh();

            LogEventParams("Tap on new signal IP Ash vs Evil Dead");
        }

        public void TrackNewSignalArmorChest()
        {
            LogEventParams("New signal armor chest");
        }

        public void TrackTapNewSignalArmorChest()
        {
            TrackNewSignalArmorChest();

            LogEventParams("Tap on new signal armor chest");
        }

        public void TrackNewSignalArmorLeg()
        {
            LogEventParams("New signal armor leg");
        }

        public void TrackTapNewSignalArmorLeg()
        {
            TrackNewSignalArmorLeg();

            LogEventParams("Tap on new signal armor leg");
        }

        public void TrackNewSignalWeapon()
        {
            LogEventParams("New signal weapon");
        }

        public void TrackTapNewSignalWeapon()
        {
            TrackNewSignalWeapon();

            LogEventParams("Tap on new signal weapon");
        }

        public void TrackNewSignalMeleeWeapon()
        {
            LogEventParams("New signal melee weapon");
        }

        public void TrackTapNewSignalMeleeWeapon()
        {
            TrackNewSignalMeleeWeapon();

            LogEventParams("Tap on new signal melee weapon");
        }

        public void TrackShopTap()
        {
            LogEventParams("Shop Tap");
        }

        public void TrackNotEnoughCurrency()
        {
            LogEventParams("not enough currency");
        }

        public void TrackBtnNext(int value)
        {
            LogEventParams("Next " + value);
        }

        public void TrackOpenBox(int value)
        {
            LogEventParams("Box " + value);
        }

        public void TrackBtnComplete()
        {
            LogEventParams("Complete");
        }

        public void TrackGetRewardForGold()
        {
            LogEventParams("Get Reward for Gold");
        }

        /// <summary>
        /// A paid crate sends "Crate tap" and then the enum value's name with " Crate"; a free
        /// crate sends only "Video crate tap".
        /// </summary>
        public void TrackCrateTap(CratesContainerType type, bool isFree = false)
        {
            if (!isFree)
            {
                LogEventParams("Crate tap");

                LogEventParams(type.ToString() + " Crate");
            }
            else
            {
                LogEventParams("Video crate tap");
            }
        }

        /// <summary>
        /// Three of the pack ids also reset CheckAEDLuxuryPackCount to 0 before their event; ids
        /// not listed are ignored.
        /// </summary>
        public void TrackBuySkinInPack(string packId)
        {
            if (packId == "com.cytavan.inc.evmetra.packcustomization01new")
            {
                LogEventParams("Divergent Pack");
            }
            else if (packId == "com.cytavan.inc.evmetra.packavedpossession01")
            {
                CheckAEDLuxuryPackCount = 0;

                LogEventParams("Possession pack");
            }
            else if (packId == "com.cytavan.inc.evmetra.packavedluxuryskins01")
            {
                CheckAEDLuxuryPackCount = 0;

                LogEventParams("Luxury for AVED");
            }
            else if (packId == "com.cytavan.inc.evmetra.packavedalternativemelee01")
            {
                LogEventParams("Alternative Ash weapons");
            }
            else if (packId == "com.cytavan.inc.evmetra.packavedasharmor01")
            {
                CheckAEDLuxuryPackCount = 0;

                LogEventParams("Alternative Ash armor");
            }
        }

        /// <summary>
        /// Sends nothing when the skin cannot be resolved (null) or has no type. A crate unlock
        /// labels guns "WCrate " and armor "DCrate" and passes the label on to TrackSkinUnlock.
        /// Other actions send a per-skin event built from name and type, plus a general one.
        /// </summary>
        public void TrackActionSkin(string skinId, SkinActionType skinActionType, bool isCrate = false)
        {
            SkinEventData skinEventData = ConvertSkinIdToSkinEventData(skinId);

            if (skinEventData != null && skinEventData.Type != SkinType.None)
            {
                if (isCrate && skinActionType == SkinActionType.Unlock)
                {
                    string crateString = "WCrate ";

                    if (skinEventData.Type == SkinType.Armor)
                    {
                        crateString = "DCrate";
                    }

                    LogEventParams(skinEventData.Name + " Unlock via " + crateString);

                    TrackSkinUnlock(crateString);
                }
                else if (skinActionType == SkinActionType.Unlock)
                {
                    LogEventParams(skinEventData.Name + " " + skinEventData.Type.ToString() + " Unlock");

                    TrackSkinUnlock();

                    if (skinEventData.Type == SkinType.Gun)
                    {
                        // Only a gun skin unlocked outside a crate adds the skin id to the promo
                        // placement blacklist.
                        PromoIapManager.Instance.PlacementsManager.AddItemPlacementToBlackList(skinId);
                    }
                }
                else if (skinActionType == SkinActionType.Attempt)
                {
                    LogEventParams(skinEventData.Name + " " + skinEventData.Type.ToString() + " Attempt");
                    LogEventParams("Skin Unlock Attempt");
                }
                else if (skinActionType == SkinActionType.Apply)
                {
                    LogEventParams(skinEventData.Name + " " + skinEventData.Type.ToString() + " Apply");
                    LogEventParams("Skin Apply");
                }
                else if (skinActionType == SkinActionType.Tap)
                {
                    LogEventParams(skinEventData.Name + " " + skinEventData.Type.ToString());
                    LogEventParams("Skin Tap");
                }
                else if (skinActionType == SkinActionType.Tab)
                {
                    // Tab sends only a category event, and no per-skin event.
                    if (skinEventData.Type == SkinType.Gun)
                    {
                        LogEventParams("Weapon Skin");
                    }
                    else if (skinEventData.Type == SkinType.Armor)
                    {
                        LogEventParams("Armor Skin");
                    }
                }
            }
        }

        /// <summary>
        /// Type stays None when the skin id does not match a known pattern; ItemId holds the number
        /// parsed from the third part of the id.
        /// </summary>
        class SkinEventData
        {
            public string Name;
            public int ItemId;
            public SkinType Type = SkinType.None;
        }

        /// <summary>
        /// Finds the skin by Uid in the "Skin" item settings and returns null when the settings or
        /// the skin are missing. An id such as "A::WeaponSkin::GunID7::X" gives type Gun and ItemId
        /// 7. An id with fewer than three parts returns an object with no name and type None.
        /// </summary>
        private SkinEventData ConvertSkinIdToSkinEventData(string skinId)
        {
            SkinEventData skinEventData = null;

            List<SkinDataItem> skinsData = null;
            if (PlayFabManager.Instance.TryGetItemInitSettings("Skin", out skinsData))
            {
                SkinDataItem skinData = skinsData.Find(skin => skin.Uid == skinId);
                if (skinData != null)
                {
                    skinEventData = new SkinEventData();

                    // "::" is turned into ":" before the split, so each "::" counts as one
                    // separator.
                    string[] itemParams = skinData.Uid.Replace("::", ":").Split(':');
                    if (itemParams.Length >= 3)
                    {
                        // The English display name has its first character kept and the rest
                        // lowercased, so "GOLDEN" becomes "Golden".
                        string displayName = MonoSingleton<Localization>.Instance.GetValueByKey(skinData.DisplayName, skinData.DisplayName, "English");
                        displayName = displayName[0] + displayName.Substring(1).ToLower();
                        skinEventData.Name = displayName;

                        if (itemParams[1].Contains("WeaponSkin"))
                        {
                            skinEventData.Type = SkinType.Gun;

                            if (itemParams.Length >= 4 && itemParams[2].Contains("GunID"))
                            {
                                int gunId = 0;
                                if (System.Int32.TryParse(itemParams[2].Replace("GunID", string.Empty), out gunId))
                                {
                                    skinEventData.ItemId = gunId;
                                }
                            }
                        }
                        else if (itemParams[1].Contains("BodySkin") || itemParams[1].Contains("LegsSkin"))
                        {
                            skinEventData.Type = SkinType.Armor;

                            if (itemParams.Length >= 4 && itemParams[2].Contains("Armor"))
                            {
                                int armorId = 0;
                                if (System.Int32.TryParse(itemParams[2].Replace("Armor", string.Empty), out armorId))
                                {
                                    skinEventData.ItemId = armorId;
                                }
                            }
                        }
                    }
                }
            }

            return skinEventData;
        }

        /// <summary>
        /// Walks the named characters in order and returns the first character whose primary weapon
        /// list holds the id, with its 1-based position; ids are compared as strings, and no match
        /// gives (null, 0).
        /// </summary>
        private KeyValuePair<string, int> GetOrdinalNumberPrimaryWeaponAndCharacterName(string id)
        {
            foreach (var characterData in Customization.CharacterData.Characters)
            {
                string characterName = GetCharacterName(characterData.Uid);

                if (string.IsNullOrEmpty(characterName))
                {
                    continue;
                }

                for (int i = 0; i < characterData.PrimaryWeapon.Items.Count; i++)
                {
                    string weaponId = characterData.PrimaryWeapon.Items[i].GunID.ToString();

                    if (weaponId == id)
                    {
                        return new KeyValuePair<string, int>(characterName, i + 1);
                    }
                }
            }

            return new KeyValuePair<string, int>(null, 0);
        }

        /// <summary>
        /// Same search as for guns but over armor uids; body armor is searched before legs armor,
        /// so a uid in both lists resolves to its body position.
        /// </summary>
        public KeyValuePair<string, int> GetOrdinalNumberArmorAndCharacterName(string id)
        {
            foreach (var characterData in Customization.CharacterData.Characters)
            {
                string characterName = GetCharacterName(characterData.Uid);

                if (string.IsNullOrEmpty(characterName))
                {
                    continue;
                }

                // The ordinal is the 1-based position in that character's body armor list, then in
                // its legs armor list.
                for (int i = 0; i < characterData.BodyArmor.Items.Count; i++)
                {
                    string armorId = characterData.BodyArmor.Items[i].Uid;

                    if (armorId == id)
                    {
                        return new KeyValuePair<string, int>(characterName, i + 1);
                    }
                }

                for (int i = 0; i < characterData.LegsArmor.Items.Count; i++)
                {
                    string armorId = characterData.LegsArmor.Items[i].Uid;

                    if (armorId == id)
                    {
                        return new KeyValuePair<string, int>(characterName, i + 1);
                    }
                }
            }

            return new KeyValuePair<string, int>(null, 0);
        }

        /// <summary>
        /// Maps only four character uids to names; any other uid returns an empty string, which the
        /// lookups above skip.
        /// </summary>
        private string GetCharacterName(string characterId)
        {
            string characterName = string.Empty;

            if (characterId == "Character_01")
            {
                characterName = "DD";
            }
            else if (characterId == "Character_03")
            {
                characterName = "Divergent";
            }
            else if (characterId == "Character_13")
            {
                characterName = "Ash";
            }
            else if (characterId == "Character_15")
            {
                characterName = "Kelly";
            }

            return characterName;
        }

        /// <summary>
        /// Any unlock resets CheckGunSkinCount to 0; a crate label gives "Skin Unlock via
        /// &lt;label&gt;", otherwise plain "Skin Unlock".
        /// </summary>
        public void TrackSkinUnlock(string typeCrate = "")
        {
            CheckGunSkinCount = 0;

            if (!string.IsNullOrEmpty(typeCrate))
            {
                LogEventParams("Skin Unlock via " + typeCrate);
            }
            else
            {
                LogEventParams("Skin Unlock");
            }
        }

        public void TrackInitiateSkinUnlock()
        {
            LogEventParams("Initiate Skin Unlock");
        }

        public void TrackWeaponItemMenu()
        {
            LogEventParams("Weapon Item Menu");
        }

        public void TrackArmorItemMenu()
        {
            LogEventParams("Armor Item Menu");
        }

        /// <summary>
        /// Measures FPS for 30 seconds once per PlayerPrefs store. It exits at once when the flag
        /// key already exists, and sets the flag only after a complete sample. Only frames where
        /// the counter reports a new reading are summed, for example readings 58, 60 and 62 average
        /// to 60 and send "Average FPS 60".
        /// </summary>
        IEnumerator CheckFPS()
        {
            if (PlayerPrefs.HasKey("Event Average FPS"))
            {
                yield break;
            }

            PribeZa.Debuger.FPSCounter fpsCounter = new PribeZa.Debuger.FPSCounter();
            float fpsSum = 0;
            float fpsCount = 0;
            float startTime = Time.realtimeSinceStartup;

            // realtimeSinceStartup ignores Time.timeScale, so a paused game does not stretch the
            // 30-second window.
            while (Time.realtimeSinceStartup - startTime < 30f)
            {
                if (fpsCounter.Update())
                {
                    fpsCount++;
                    fpsSum += fpsCounter.current;
                }

                // Waits one rendered frame per loop turn, so the counter is polled once per frame.
                yield return new WaitForEndOfFrame();
            }

            int avgFps = Convert.ToInt16(fpsSum / fpsCount);

            LogEventParams("Average FPS " + avgFps);
            PlayerPrefs.SetInt("Event Average FPS", 1);
        }

        public void TrackStartShowPromoIAP()
        {
            LogEventParams("Start Show PromoIAP");
        }

        public void TrackShowPromoIAP()
        {
            LogEventParams("Show PromoIAP");
        }

        /// <summary>
        /// Sent only once the player's NumOfWins statistic is at least 1; the next method uses the
        /// same rule.
        /// </summary>
        public void TrackRealPlayersBattle()
        {
            int numOfWins = PlayFabManager.Instance.GetStatistics("NumOfWins");

            if (numOfWins >= 1)
            {
                LogEventParams("Real Players Battle");
            }
        }

        public void TrackAllPlayersBattle()
        {
            int numOfWins = PlayFabManager.Instance.GetStatistics("NumOfWins");

            if (numOfWins >= 1)
            {
                LogEventParams("All Players Battle");
            }
        }

        public void TrackDeaditeMatchAlone()
        {
            LogEventParams("Deadite match alone");
        }

        public void TrackDeaditeMatchCoope()
        {
            LogEventParams("Deadite match co-op");
        }

        public void TrackDeaditeFriendsMatchCoope()
        {
            LogEventParams("Deadite friends co-op");
        }

        public void TrackFriendsMatch()
        {
            LogEventParams("Friends match");
        }

        public void TrackDeaditesWave(int value)
        {
            LogEventParams("Wave " + value);
        }

        public void TrackPurchaseFailure(string reason)
        {
            LogEventParams("PurchaseFailure: " + reason);
        }

        public void TrackFriendsMatchStartFailure()
        {
            LogEventParams("Friends match start failure");
        }

        public void TrackFriendsOffline()
        {
            LogEventParams("Friends offline");
        }

        protected override void OnReleaseResource()
        {
        }

        #region Log events

        /// <summary>
        /// Every event passes through here. The bare name, without the value, is saved as
        /// LastSentEvent for the churn check at the next launch. The text is "name: value" or just
        /// the name, for example ("Purchase", "gold") becomes "Purchase: gold".
        /// </summary>
        public void LogEventParams(string eventName, string value = "")
        {
            PlayerPrefs.SetString("LastSentEvent", eventName);

            string eventText = eventName + ((string.IsNullOrEmpty(value)) ? string.Empty : ": " + value);

            UnityAnalyticsEventManager.Instance.AddEvent(eventText);
        }

        void LogEventParamsOnce(string eventName, string value = "")
        {
            // The flag key is "Event " plus the same text LogEventParams builds, for example
            // "Event Kills: 10".
            string sentKey = "Event " + eventName + ((string.IsNullOrEmpty(value)) ? string.Empty : ": " + value);
        
            if (!PlayerPrefs.HasKey(sentKey))
            {
                LogEventParams(eventName, value);

                // The flag is written after the send, and the check is per key, so different
                // values of one event each get their own flag.
                PlayerPrefs.SetInt(sentKey, 1);
            }
        }
        #endregion

        /// <summary>
        /// Only the "BuyServerSuccess" category calls FB.LogPurchase, passing the price, the
        /// currency code and the SKU as productId.
        /// </summary>
        public static void LogInApp(string transactionId, string name, string SKU, float price, int quantity = 1, string category = "", string currencyCode = "")
        {
            Dictionary<string, string> data = new Dictionary<string, string> {
                {"transactionId", transactionId},
                {"productName", name},
                {"productId", SKU},
                {"price", price.ToString()},
                {"currencyCode", currencyCode},
            };

            if (category == "BuyServerSuccess")
            {
                Dictionary<string, object> facebookParams = new Dictionary<string, object>();
                facebookParams["productId"] = SKU;
                FB.LogPurchase(price, currencyCode, facebookParams);
            }
        }

        private static void FlurryAnalyticsLogEventParams(string eventName, Dictionary<string, string> dict)
        {
        }

        /// <summary>
        /// Pending success callback; with _validateFailed it is cleared by both billing callbacks.
        /// </summary>
        static Action _validateSuccess = null;

        public void AppsFlyerValidatePurchase(string publicKey, string originalJSON, string signature, string price, string currency, Dictionary<string, string> extraParams, Action validateSuccess, Action<string> validateFailed)
        {
        }

        /// <summary>
        /// Runs the pending success callback if one is set, then clears both callbacks so neither
        /// can fire again for the same request.
        /// </summary>
        public void OnInAppBillingSuccess()
        {
            Debug.Log("GoogleMarketStrategy_ANP::onInAppBillingSuccess Success");
            if (_validateSuccess != null)
            {
                _validateSuccess();
            }
            _validateSuccess = null;
            _validateFailed = null;
        }

        /// <summary>
        /// Passes the error text to the pending failure callback, then clears both callbacks in the
        /// same way as the success path.
        /// </summary>
        public void OnInAppBillingFailure(string error)
        {
            Debug.Log("GoogleMarketStrategy_ANP::onInAppBillingFailure Failure " + error);
            if (_validateFailed != null)
            {
                _validateFailed(error);
            }
            _validateSuccess = null;
            _validateFailed = null;
        }
    }
}
