/*
 * Drives the equipment menus of a simulated game through text commands (click, wait, slide, key,
 * console lines) and checks three views of the result: the screen text from g.Screen(), the
 * backend account's currencies, inventory and JSON data records, and the client's PlayerSettings.
 * A test starts either as a new player tapping through consent and sign-in, or as a returning
 * level-2 player whose backend account is seeded before the game starts. Start first clears the
 * customization controller's static caches. Tap follows each click with a one-second wait so the
 * UI settles before the next one. Saved records are parsed with Newtonsoft.Json.Linq.
 */
using System;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.UI.Menu.Shop;
using EvmeTra.Game.Player;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.Equipment.Weapon;
using EvmeTra.UI.Popups;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The equipment screens: loadout, universes, weapons, armor, customization, skins,
    /// their popups, consumables, trials, the preview widgets and the menu character.</summary>
    public class EquipmentTests
    {
        // ---------------------------------------------------------------- helpers

        private const string LevelTwo = "{\"CurrentLevel\":2,\"Experience\":400,\"Grenades\":10,\"MedKits\":10";
        /// <summary>
        /// The CustomizationSet value is itself JSON stored as a string, so its quotes are escaped
        /// twice: once for C# and once for the outer JSON.
        /// </summary>
        private const string Set = "\"CustomizationSet\":\"{\\\"ActiveItems\\\":[\\\"Character_Ash\\\",\\\"Hair::ash_default\\\",\\\"BodyArmor::ash_default\\\",\\\"LegsArmor::ash_default\\\"]}\"";
        /// <summary>
        /// Ends in a comma because Loadout writes Set straight after it; Loadout closes the object
        /// after Set.
        /// </summary>
        private const string Armor = "\"ArmorSet\":{\"BodyArmor\":\"BodyArmor::ash_default\",\"LegsArmor\":\"LegsArmor::ash_default\"},\"Melee\":4,";

        /// <summary>A new player's first start, from the splash to the menu.</summary>
        private static Game NewPlayer()
        {
            // Start(null) seeds only the tutorial flag, so the account comes from the sign-in that
            // follows.
            var g = Start(null);
            // The waits let the splash and sign-in finish; Agree and Continue pass the consent
            // screens.
            foreach (var c in new[] { "wait 6", "click Agree", "click Continue", "wait 2", "click SignInButton", "wait 6" }) g.Do(c);
            return g;
        }

        /// <summary>A returning level-2 player whose saved data holds the given records (key,
        /// JSON value), in the menu; extra progress goes after the level's.</summary>
        private static Game Returning(string progress, params string[] data) { return Returning(null, progress, data); }

        /// <summary>
        /// edit runs after the account exists but before its login and data records are written, so
        /// it can change currencies or the backend clock before the game reads them.
        /// </summary>
        private static Game Returning(Action<Account> edit, string progress, params string[] data)
        {
            var g = Start(() =>
            {
                // Setting this flag up front leaves the returning player without the Agree and
                // Continue taps that NewPlayer makes.
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                var a = Backend.AddAccount("Falcon");
                if (edit != null) edit(a);
                a.Logins["Google"] = "standin-server-auth-code-1";
                // LevelTwo leaves its object open, so progress must be empty or begin with a
                // comma: ",\"WeaponKits\":1,\"Parts\":2" yields
                // {"CurrentLevel":2,…,"MedKits":10,"WeaponKits":1,"Parts":2}.
                a.Data["Progress"] = new UserDataRecord { Value = LevelTwo + progress + "}" };
                // data is read as key/value pairs; an odd count makes data[i + 1] throw
                // IndexOutOfRangeException.
                for (int i = 0; i < data.Length; i += 2) a.Data[data[i]] = new UserDataRecord { Value = data[i + 1] };
            });
            g.Do("wait 6");
            return g;
        }

        private static Game Start(Action before)
        {
            Fresh();
            // Fresh runs before the Game is built; the tutorial flag is set ahead of the caller's
            // setup.
            return new Game(() => { PlayerPrefs.SetInt("TutorialComplete", 1); if (before != null) before(); });
        }

        /// <summary>Taps each named control (or presses a key), then lets a simulated second pass.</summary>
        private static void Tap(Game g, params string[] names)
        {
            foreach (var n in names)
            {
                // Items starting with "key " are sent unchanged; every other name becomes a click.
                g.Do(n.StartsWith("key ") ? n : "click " + n);
                g.Do("wait 1");
            }
        }

        private static string Loadout(int primary, int previous = -1)
        {
            // Loadout(38, 1) gives
            // {"PrimaryWeaponID":38,"PreviosPrimaryWeaponID":1,"Unlocked":true,"ArmorSet":{…},"Melee":4,"CustomizationSet":"…"};
            // the key is spelled as the saved loadout that the weapon test reads, and previous
            // defaults to -1.
            return "{\"PrimaryWeaponID\":" + primary + ",\"PreviosPrimaryWeaponID\":" + previous + ",\"Unlocked\":true," + Armor + Set + "}";
        }

        /// <summary>
        /// A Unix timestamp on the device clock: In(60) is an hour ahead, In(-60) an hour ago.
        /// </summary>
        private static double In(double minutes) { return bl_UtilityHelper.GetUnixTimestamp(DateTime.UtcNow.AddMinutes(minutes)); }

        private static JToken Saved(string key) { return JToken.Parse(Backend.Current.Data[key].Value); }

        private static int Gold { get { return Backend.Current.Currencies["GD"]; } }

        private static PlayerSettingsData Player { get { return PlayFabManager.Instance.PlayerSettings; } }

        /// <summary>
        /// Single throws unless exactly one weapon has the id, so it also checks that ids are
        /// unique.
        /// </summary>
        private static WeaponState Weapon(int id) { return Player.Weapons.Single(w => w.GunID == id); }

        private static bool Shown<T>() where T : PopupView
        {
            var p = PopupManager.Instance.GetRegisteredPopup<T>();
            // A popup that is unregistered, or registered but inactive in the hierarchy, counts as
            // not shown.
            return p != null && p.gameObject.activeInHierarchy;
        }

        /// <summary>The object (shown or hidden) whose path ends in the given one.</summary>
        private static GameObject Find(string path)
        {
            // The match requires a "/" before path, so "Info/x" does not match "XInfo/x";
            // "/MenuHUD/EquipmentWeapon/Info/skinsBadgeNew" matches
            // "EquipmentWeapon/Info/skinsBadgeNew". The first match wins and null means none.
            return Engine.FindAll<Transform>().FirstOrDefault(t => PathOf(t).EndsWith("/" + path, StringComparison.Ordinal))?.gameObject;
        }

        /// <summary>
        /// Builds the path from the root down: a root "A" gives "/A", and its child "B" gives
        /// "/A/B".
        /// </summary>
        private static string PathOf(Transform t) { return t == null ? "" : PathOf(t.parent) + "/" + t.name; }

        /// <summary>
        /// On failure the message lists every recorded engine exception, one per line.
        /// </summary>
        private static void NoExceptions() { Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions)); }

        /// <summary>Puts the customization's caches back as a new process has them (the engine's
        /// reset between tests leaves them).</summary>
        private static void Fresh()
        {
            // The caches are private static fields read by reflection; if one is renamed, GetField
            // returns null and the cast call throws NullReferenceException.
            const System.Reflection.BindingFlags statics = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
            foreach (var cache in new[] { "CacheForPrimaryGun", "CacheForMelee", "CacheForSets" })
                ((System.Collections.IDictionary)typeof(EquipmentCustomizationController).GetField(cache, statics).GetValue(null)).Clear();
        }

        // ---------------------------------------------------------------- jobs

        [Fact]
        public void LoadoutShowsTheEquippedItemsTheirRatingsAndTheConsumables()
        {
            using (var g = NewPlayer())
            {
                // A new player's defaults: assault rifle, knife, jacket and jeans, ten
                // consumables, attack 235 and defense 8.
                Tap(g, "EquipmentBtn");
                var screen = g.Screen();
                foreach (var shown in new[] { "itemName \"ASSAULT RIFLE\"", "itemName \"COMBAT KNIFE\"", "itemName \"LIGHT JACKET\"", "itemName \"JEANS\"",
                    "amountText \"x10\"", "attackRatioText \"235\"", "defenseRatioText \"8\"", "universeTitle \"Ash vs Evil Dead\"" })
                    Assert.Contains(shown, screen);
                // A screen's Hide leaves the top bar and a way to show the screen again.
                Tap(g, "EquipmentBtnHide");
                Assert.DoesNotContain("EquipmentLoadout", g.Screen());
                // Each show/hide and back pair is walked in turn, ending on the main menu with its
                // top bar.
                Tap(g, "EquipmentBtnShow", "EquipmentBtnWeapon", "BtnHide", "BtnShow", "EquipmentWeapon/BtnBack", "EquipmentBtnBack");
                Assert.Contains("EquipmentBtn [button]", g.Screen());
                Assert.Contains("playerName", g.Screen());
                NoExceptions();
            }
        }

        [Fact]
        public void ChoosingAUniverseShowsItsLoadoutAndBattleOpensARoomForIt()
        {
            using (var g = NewPlayer())
            {
                // Choosing the universe switches the current loadout to index 1.
                Tap(g, "EquipmentBtn", "AWESOME");
                Assert.Contains("itemName \"COMBAT SHOTGUN\"", g.Screen());
                Assert.Contains("universeTitle \"Awesome\"", g.Screen());
                Assert.Equal(1, Player.CurrentLoadout);
                // Its gun is in the character's list: the weapon page shows it.
                Tap(g, "EquipmentBtnWeapon");
                Assert.Contains("itemName \"Combat shotgun\"", g.Screen());
                Tap(g, "EquipmentWeapon/BtnBack", "BtnBattle");
                Assert.True(PhotonNetwork.inRoom);
                // The room's LevelName property must begin with "Battle_", and the backend must
                // have received the last-room-name cloud script call.
                Assert.StartsWith("Battle_", (string)PhotonNetwork.room.CustomProperties["LevelName"]);
                Assert.Contains("LoadingMatch", g.Screen());
                Assert.Contains(Backend.Calls, c => c.ToString() == "ExecuteCloudScript/setPlayerLastRoomName");
                // The battle's pause names the universe as the menu does.
                g.Do("wait 14");
                Assert.Contains("Universe \"Awesome\"", g.Screen());
            }
        }

        [Fact]
        public void WeaponBlueprintsAreCompletedForGoldThenAssembledAndEquipped()
        {
            // This player starts with 50 gold, as the amounts left after the purchases below show.
            using (var g = Returning(""))
            {
                // "#1" picks the first of the same-named clones, here gun 38.
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "WeaponItem(Clone)#1");
                Assert.Contains("accelerateNowPriceText \"30\"", g.Screen());
                Tap(g, "AccelerateNow");
                // Accelerating costs the shown 30 gold, 50 − 30 = 20, and fills gun 38's
                // blueprints to 5.
                Assert.Equal(20, Gold);
                Assert.Equal(5, Weapon(38).Blueprints);
                Tap(g, "Assemble");
                Assert.True(Shown<PopupItemAssembledView>());
                Assert.True((bool)Saved("Weapons").Single(w => (int)w["GunID"] == 38)["Assembled"]);
                Tap(g, "BtnEquip");
                Assert.Equal(38, (int)Saved("Loadouts")[0]["PrimaryWeaponID"]);
                // Equipping keeps the gun it replaced, gun 1, as the previous primary.
                Assert.Equal(1, (int)Saved("Loadouts")[0]["PreviosPrimaryWeaponID"]);
                NoExceptions();
            }
        }

        [Fact]
        public void ALevelLockedWeaponOffersMoreExperienceWhoseBattlesButtonStartsAMatch()
        {
            using (var g = NewPlayer())
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "WeaponItem(Clone)#1");
                // The first weapon asks for level 2 from a new player; the second weapon asks for
                // no level.
                Assert.Contains("RequiredText \"2\"", g.Screen());
                Tap(g, "WeaponItem(Clone)#2");
                Assert.DoesNotContain("RequiredText", g.Screen());
                Tap(g, "WeaponItem(Clone)#1", "BtnUnlock");
                Assert.True(Shown<PopupGetMoreExperienceView>());
                // The experience popup alone must not join a room; only its Battles button does.
                Assert.False(PhotonNetwork.inRoom);
                Tap(g, "BattlesButton");
                Assert.True(PhotonNetwork.inRoom);
            }
        }

        [Fact]
        public void WeaponUpgradeRunsOnItsTimerWhichAnAdShortensAndGoldFinishes()
        {
            // Seeds one weapon kit, two parts and gun 1 with mastery 500; the upgrade spends the
            // kit.
            using (var g = Returning(",\"WeaponKits\":1,\"Parts\":2", "Weapons", "[{\"GunID\":1,\"ItemID\":\"evmeTra_weapon_1\",\"MasteryScore\":500}]"))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "upgradeButton");
                Assert.True(Shown<PopupUpgradeWeaponView>());
                Tap(g, "UpgradeButton");
                Assert.Equal(0, (int)Saved("Progress")["WeaponKits"]);
                // The prefix allows for seconds ticking during the taps: a ten-hour timer reads
                // 09:59:5x.
                Assert.Contains("countDownText \"09:59:5", g.Screen());
                Tap(g, "AccelerateForFreeButton");
                g.Do("wait 2");
                // The ad takes one hour off, 09:59:5x becoming 08:59:5x.
                Assert.Contains("countDownText \"08:59:5", g.Screen());
                Tap(g, "UpgradeNowButton");
                Assert.True(Shown<PopupNewUpgradeLevelView>());
                Assert.Equal(1, (int)Saved("Weapons").Single(w => (int)w["GunID"] == 1)["UpgradeLevel"]);
                // Finishing now costs gold: 50 − 10 = 40.
                Assert.Equal(40, Gold);
                NoExceptions();
            }
        }

        [Fact]
        public void ArmorIsCompletedAssembledAndEquippedAndTheDefenceRatingFollows()
        {
            using (var g = Returning(""))
            {
                // Heavy armor is completed, assembled, equipped and the screen left; gold goes 50
                // − 25 = 25.
                Tap(g, "EquipmentBtn", "EquipmentBtnArmor", "CustomizationItem(Clone)#2", "CustomizationItem(Clone)#1", "CustomizationItem(Clone)#2",
                    "AccelerateNow", "Assemble", "BtnEquip", "EquipmentArmor/BtnBack");
                Assert.Equal(25, Gold);
                Assert.Equal("BodyArmor::ash_heavy", (string)Saved("Loadouts")[0]["ArmorSet"]["BodyArmor"]);
                Assert.Contains("BodyArmor::ash_heavy", (string)Saved("Loadouts")[0]["CustomizationSet"]);
                Assert.Contains("itemName \"HEAVY ARMOR\"", g.Screen());
                // The defense rating rises from the default 8 to 13 with heavy armor.
                Assert.Contains("defenseRatioText \"13\"", g.Screen());
                NoExceptions();
            }
        }

        [Fact]
        public void ArmorUpgradeNowRaisesTheLevelAndShowsTheNewLevel()
        {
            // Both defaults are paid and assembled; heavy body armor is assembled with 4
            // blueprints, so FillNow opens its upgrade popup.
            var heavy = "{\"BodyArmor::ash_default\":{\"Type\":\"BodyArmor\",\"Paid\":true,\"Assembled\":true},\"LegsArmor::ash_default\":{\"Type\":\"LegsArmor\",\"Paid\":true,\"Assembled\":true},"
                + "\"BodyArmor::ash_heavy\":{\"Type\":\"BodyArmor\",\"Assembled\":true,\"Blueprints\":4}}";
            using (var g = Returning("", "Items", heavy))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnArmor", "CustomizationItem(Clone)#2", "FillNow");
                Assert.True(Shown<PopupUpgradeArmorView>());
                Tap(g, "UpgradeNowButton");
                Assert.True(Shown<PopupNewUpgradeLevelView>());
                Assert.Equal(1, Player.Items["BodyArmor::ash_heavy"].UpgradeLevel);
                Assert.Equal(40, Gold);
            }
        }

        [Fact]
        public void CustomizationBuysAHairForCreditsAndKeepsItInTheLoadoutSet()
        {
            using (var g = Returning(""))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnCustomization", "TabHair", "Hair/CustomizationItem(Clone)#2");
                // This player starts with 500 credits, 500 − 100 = 400 after buying the long hair.
                Assert.Contains("GetNowCreditsPrice \"100\"", g.Screen());
                g.Do("slide hairSlider 20");
                Tap(g, "BtnGetNowCredits", "EquipmentCustomization/BtnBack");
                Assert.Equal(400, Backend.Current.Currencies["CS"]);
                Assert.Contains(Backend.Current.Inventory, i => i.ItemId == "Hair::ash_long");
                Assert.Contains("Hair::ash_long", (string)Saved("Loadouts")[0]["CustomizationSet"]);
                // The slider at 20 is saved as HairColorFactor 0.2, inside the set's JSON string,
                // which is parsed a second time.
                Assert.Equal(0.2, (double)JToken.Parse((string)Saved("Loadouts")[0]["CustomizationSet"])["HairColorFactor"], 3);
                NoExceptions();
            }
        }

        [Fact]
        public void AWeaponSkinIsBoughtAndAppliedAndOpeningTheSkinsClearsTheNewBadge()
        {
            using (var g = Returning(""))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "WeaponItem(Clone)#2");
                // The skins badge is shown before the skins list is opened and hidden after it.
                Assert.True(Find("EquipmentWeapon/Info/skinsBadgeNew").activeSelf);
                Tap(g, "SkinsToggleButton");
                Assert.False(Find("EquipmentWeapon/Info/skinsBadgeNew").activeSelf);
                Tap(g, "SkinItem(Clone)#2", "SkinItem(Clone)#1", "SkinItem(Clone)#2");
                Assert.Contains("UnlockPrice \"40\"", g.Screen());
                Tap(g, "BtnUnlock");
                // The gold skin costs 40: 50 − 40 = 10, and it is both in the inventory and
                // applied to gun 1.
                Assert.Equal(10, Gold);
                Assert.Contains(Backend.Current.Inventory, i => i.ItemId == "skin_weapon_1_gold");
                Assert.Equal("skin_weapon_1_gold", Weapon(1).SkinUid);
                NoExceptions();
            }
        }

        [Fact]
        public void GrenadesAreBoughtFromTheirTileAndASecondSlotNeedsMoreGold()
        {
            using (var g = NewPlayer())
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnGrenade", "GetMoreButton");
                // A new player's ten grenades become 15 and 50 gold becomes 40.
                Assert.Equal(15, (int)Saved("Progress")["Grenades"]);
                Assert.Equal(40, Gold);
                Assert.Contains("amountText \"15\"", g.Screen());
                Tap(g, "GetMoreSlotsButton");
                Assert.True(Shown<PopupNotEnoughCurrencyView>());
                // A second slot costs 60 gold, more than the 40 left, so the shortfall popup shows
                // that price.
                Assert.Equal(60m, PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>().Price);
                Tap(g, "key Escape", "key Escape");
                // The two Escape presses leave the popup and the tile; the loadout shows x15 and
                // the slots stay at 3.
                Assert.Contains("amountText \"x15\"", g.Screen());
                Assert.Equal(3, Player.Slots["Grenade"]);
            }
        }

        [Fact]
        public void ATrialIsBoughtWithGoldAndShowsItsCountdownOnTheLoadout()
        {
            using (var g = Returning(""))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "WeaponItem(Clone)#1");
                Assert.Contains("TrialButtonPrice \"10\"", g.Screen());
                // The console's trial time (in minutes) stands for the server's.
                g.Do("trial_time 5");
                Tap(g, "BtnTrial", "EquipmentWeapon/BtnBack");
                // The trial costs 10 gold, 50 − 10 = 40, and equips gun 38 at once.
                Assert.Equal(40, Gold);
                Assert.Equal(38, (int)Saved("Loadouts")[0]["PrimaryWeaponID"]);
                // A five-minute trial reads 00:04:5x after the taps.
                Assert.Contains("countdownText \"00:04:5", g.Screen());
                NoExceptions();
            }
        }

        [Fact]
        public void ATrialEndsOnTheServersClockNotTheDevices()
        {
            // The server's clock is two hours ahead: a trial the device would count as an hour
            // from its end is over, and the menu's notice ends it (the loadout gets its previous gun).
            try
            {
                // edit sets the clock offset before the account data is written; the trial ends an
                // hour ahead on the device clock, which the server, two hours ahead, sees as an
                // hour ago.
                using (var g = Returning(a => Backend.ClockOffset = TimeSpan.FromHours(2), "", "Weapons", "[{\"GunID\":38,\"ItemID\":\"evmeTra_weapon_38\",\"TrialTimestamp\":" + In(60) + "}]", "Loadouts", "[" + Loadout(38, 1) + "]"))
                {
                    Tap(g, "EquipmentBtn");
                    Assert.DoesNotContain("trialStatus", g.Screen());
                    Tap(g, "EquipmentBtnWeapon");
                    // The ended trial clears gun 38's timestamp and restores the previous primary,
                    // gun 1.
                    Assert.Equal(0d, Weapon(38).TrialTimestamp);
                    Assert.Equal(1, Player.Loadouts[0].PrimaryWeaponID);
                }
            }
            finally { Backend.ClockOffset = TimeSpan.Zero; }
            // Two hours behind: the device says the trial ended an hour ago, the server that an
            // hour is left.
            try
            {
                using (var g = Returning(a => Backend.ClockOffset = TimeSpan.FromHours(-2), "", "Weapons", "[{\"GunID\":38,\"ItemID\":\"evmeTra_weapon_38\",\"TrialTimestamp\":" + In(-60) + "}]", "Loadouts", "[" + Loadout(38, 1) + "]"))
                {
                    Tap(g, "EquipmentBtn");
                    // With the server two hours behind, the trial that ended an hour ago on the
                    // device clock has 00:59:xx left.
                    Assert.Contains("countdownText \"00:59:", g.Screen());
                    Tap(g, "EquipmentBtnWeapon");
                    Assert.NotEqual(0d, Weapon(38).TrialTimestamp);
                    Assert.Equal(38, Player.Loadouts[0].PrimaryWeaponID);
                }
            }
            finally { Backend.ClockOffset = TimeSpan.Zero; }
        }

        [Fact]
        public void PreviewWidgetsShowTheItemsIconRarityAndRatingAgainstTheEquippedOne()
        {
            using (var g = Returning(""))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "WeaponItem(Clone)#1");
                // Gun 38 shows rarity 2 and its own icon.
                Assert.True(Find("EquipmentWeapon/Info/rarityView/Rarity2").activeSelf);
                Assert.Equal("weapon_38", Find("WeaponContent/WeaponItem(Clone)/previewIcon").GetComponent<UnityEngine.UI.Image>().sprite.name);
                Assert.Contains("unlockedRatioText \"32\"", g.Screen());
                // Its attack rating of 32 is below the equipped weapon's, so the lower-than
                // indicator is on.
                Assert.True(Find("EquipmentWeapon/Info/attackRatioView/lessIndicator").activeSelf);
            }
        }

        [Fact]
        public void TheMenuCharacterIsDressedFromTheLoadoutSetAndHoldsTheCatalogsGuns()
        {
            using (var g = NewPlayer())
            {
                // The menu character is reached through the object carrying bl_GunManager.
                var model = UnityEngine.Object.FindObjectOfType<bl_GunManager>().GetComponent<Customization>();
                Assert.Equal("custom0", model.CurrentSetName);
                Assert.Contains("Hair::ash_default", model.Sets["custom0"].ActiveItems);
                Assert.NotNull(Find("Character/Model/p_Character_Ash_Network(Clone)"));
                // Guns under the model, inactive ones included, must match the player's weapons;
                // both lists are sorted so order does not matter.
                Assert.Equal(new[] { 1, 2, 3, 4, 38 }, model.GetComponentsInChildren<bl_Gun>(true).Select(gun => gun.GunID).OrderBy(i => i));
                Assert.Equal(new[] { 1, 2, 3, 4, 38 }, Player.Weapons.Select(w => w.GunID).OrderBy(i => i));
                NoExceptions();
            }
        }

        // ---------------------------------------------------------------- rules and error paths

        [Fact]
        public void ATrialWithoutEnoughGoldShowsTheShortfallAndBuysNothing()
        {
            // Four gold is below the armor trial's price, so the shortfall popup must appear and
            // getTrial must never be called.
            using (var g = Returning(a => a.Currencies["GD"] = 4, ""))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnArmor", "CustomizationItem(Clone)#2", "BtnTrial");
                Assert.True(Shown<PopupNotEnoughCurrencyView>());
                Assert.DoesNotContain(Backend.Calls, c => c.ToString() == "ExecuteCloudScript/getTrial");
            }
        }

        [Fact]
        public void AFailedAccelerationKeepsTheBlueprintsAndTheGold()
        {
            using (var g = Returning(""))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "WeaponItem(Clone)#1");
                // The next accelerateItemNow call fails, so the blueprints stay at 0, the gold at
                // 50 and the item not ready.
                Backend.FailNext("accelerateItemNow");
                Tap(g, "AccelerateNow");
                Assert.Equal(0, Weapon(38).Blueprints);
                Assert.Equal(50, Gold);
                Assert.Contains("notReadyState", g.Screen());
            }
        }

        [Fact]
        public void FindingBlueprintsInCratesLeavesTheWeaponsForTheShopsCrates()
        {
            using (var g = Returning(""))
            {
                Tap(g, "EquipmentBtn", "EquipmentBtnWeapon", "WeaponItem(Clone)#1", "FindInCrates");
                // Finding blueprints in crates hides the weapon screen, which Find still reaches,
                // and opens the shop's crates.
                Assert.False(Find("MenuHUD/EquipmentWeapon").activeSelf);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<EvmeTra.UI.Menu.Shop.CratesController>());
            }
        }
    }
}
