/*
 * Builds the main scene's equipment UI in code: Build registers the list-item prefabs, makes two
 * character models, then hangs the loadout screen and five detail screens under the HUD, each as
 * an inactive child holding its view and controller. Small helpers create named children through
 * Inspector.Child, write private fields through Inspector.Set and add button listeners as they go.
 * The preview model's Customization is passed to every screen, so all of them dress the same
 * figure. Local runs as each screen's last step and fills only the project-typed links still left
 * null, so every explicit set on a screen must come before it.
 */
using System;
using System.Linq;
using System.Reflection;
using CytaVan.Core;
using EvmeTra.Game.Player;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.Equipment.Armor;
using EvmeTra.UI.Menu.Equipment.Weapon;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Popups;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>
    /// The main scene's equipment part: the loadout screen with its tiles and universes, a weapon
    /// screen for the primary gun and one for melee, an armor screen for the body and one for the
    /// legs, the customization screen (each with its info panel and skins), the menu's character
    /// model with its gun manager, and what the equipment popups carry. A link of a script to a
    /// part of the project's type goes to that part on the same screen; buttons the inspector ties
    /// to a panel's method are made here, in the section that shows them; a button field that a
    /// view shows or hides is the button itself.
    /// </summary>
    public static class EquipmentScreens
    {
        /// <summary>
        /// Resources path prefix shared by the three item prefabs registered in RegisterPrefabs and
        /// loaded back by the screens' controllers; both sides must use the same names.
        /// </summary>
        private const string Prefabs = "UI/Equipment/";

        /// <summary>
        /// Expects preview to have a direct child named Character, and popups to hold the three
        /// popup objects named after their types; transform.Find returns null otherwise and the
        /// calls after it throw.
        /// </summary>
        public static void Build(GameObject hud, GameObject home, GameObject preview, GameObject popups)
        {
            // Registration comes first because Weapon, Armor, CustomizationScreen and Skins load
            // these prefabs by path while they build.
            RegisterPrefabs();
            var character = preview.transform.Find("Character").gameObject;
            // The preview model, the one with a gun manager, is the Customization handed to every
            // screen below.
            var customization = Model(character, true);
            // A second model without a gun manager, made on a fresh root object rather than under
            // the preview.
            var onLevel = Model(new GameObject("CharacterOnLevel"), false);
            onLevel.transform.position = new Vector3(0f, 0f, 5f); // its spot on the home page's level
            Inspector.Set(home.GetComponent<HomeView>(), "_characterOnLevel", onLevel.gameObject);

            var loadout = Inspector.Child(hud, "EquipmentLoadout", false, typeof(EquipmentLoadoutView), typeof(EquipmentLoadoutController));
            var controller = loadout.GetComponent<EquipmentLoadoutController>();
            // Both Tile calls run as arguments before Updater does, so each tile is created under
            // the loadout root and only then moved into LeftPanel; the updater's list keeps the
            // argument order, weapon first.
            Inspector.Set(controller, "leftPanelUpdater", Updater(loadout, "LeftPanel", Tile(loadout, "EquipmentBtnWeapon", EquipmentLoadoutTile.Type.PrimaryWeapon), Tile(loadout, "EquipmentBtnMelee", EquipmentLoadoutTile.Type.MeleeWeapon)));
            Inspector.Set(controller, "rightPanelUpdater", Updater(loadout, "RightPanel", Tile(loadout, "EquipmentBtnArmor", EquipmentLoadoutTile.Type.BodyArmor), Tile(loadout, "EquipmentBtnShoes", EquipmentLoadoutTile.Type.LegsArmor)));
            Inspector.Set(controller, "Customization", customization);
            Inspector.Set(controller, "CustomizationOnLevel", onLevel);
            var view = loadout.GetComponent<EquipmentLoadoutView>();
            // The consumable tiles go straight into public view fields; ammoTile is the grenade
            // slot.
            view.ammoTile = Consumable(loadout, "EquipmentBtnGrenade", ConsumableItemType.Grenade);
            view.medkitTile = Consumable(loadout, "EquipmentBtnMedikit", ConsumableItemType.MedKit);
            view.characterTile = Part<EquipmentLoadoutCharacterTile>(loadout, "EquipmentBtnCustomization");
            Inspector.Localized(view.characterTile, "characterName", "universeTitle");
            // Here the view's field is named Content, the same name as the child it points to.
            Universes(loadout, typeof(EquipmentUniverseView), typeof(EquipmentUniverseController), "Content");
            // Each detail screen is a sibling of the loadout under the HUD, not a child of it, so
            // Local(loadout) below does not reach into them; each screen runs its own Local.
            Inspector.Set(view, "_weaponController", Weapon(hud, "EquipmentWeapon", EquipmentWeaponController.Type.PrimaryWeapon, customization));
            Inspector.Set(view, "_meleeController", Weapon(hud, "EquipmentMelee", EquipmentWeaponController.Type.Melee, customization));
            Inspector.Set(view, "_armorController", Armor(hud, "EquipmentArmor", CustomizationItem.Type.BodyArmor, "CharacterBodyArmor", customization));
            Inspector.Set(view, "_shoesController", Armor(hud, "EquipmentShoes", CustomizationItem.Type.LegsArmor, "CharacterLegsArmor", customization));
            Inspector.Set(view, "_customizationController", CustomizationScreen(hud, customization));
            // EquipmentBtnHide yields EquipmentBtnShow for the way back.
            Unhide(loadout, "EquipmentBtnHide");
            // Runs after every explicit link on the loadout, so it only fills what is still null.
            Local(loadout);
            Popups(popups);
        }

        /// <summary>A character model: the customization that dresses it from its set, and, for
        /// the menu's preview, the gun manager that loads the guns into its hands (no player's
        /// sync: no one else sees them).</summary>
        private static Customization Model(GameObject character, bool preview)
        {
            // The container is created active; the customization's outfit goes under it, and for
            // the preview the gun manager animates through it too.
            var container = Inspector.Child(character, "Model", true).transform;
            var customization = character.AddComponent<Customization>();
            Inspector.Set(customization, "networkModelContainer", container);
            Inspector.Set(customization, "isPreview", preview);
            // The on-level model stops here, without guns.
            if (!preview) return customization;
            var guns = character.AddComponent<bl_GunManager>();
            Inspector.Set(guns, "customization", customization);
            // playerSync gets a destroyed component rather than a null reference: the preview's
            // gun manager has no network sync behind it.
            Unset<bl_PlayerSync>(guns, "playerSync");
            Inspector.Set(guns, "isPreview", true);
            guns.animatorContainer = container;
            return customization;
        }

        /// <summary>What the list items the equipment screens load hold (the character model and
        /// the guns are the battle's prefabs, BattlePrefabs).</summary>
        private static void RegisterPrefabs()
        {
            // Weapon and armor items are titled; skin items are not.
            Resources.RegisterPrefab(Prefabs + "WeaponItem", () => Item(typeof(WeaponItem), true));
            Resources.RegisterPrefab(Prefabs + "CustomizationItem", () => Item(typeof(CustomizationItem), true));
            Resources.RegisterPrefab(Prefabs + "SkinItem", () => Item(typeof(SkinItem), false));
        }

        /// <summary>A list item: a toggle button with its on and off states, each holding the
        /// "locked" and "unlocked" marks; made one by one, it collects its group anew on each
        /// tap.</summary>
        private static GameObject Item(Type type, bool titled)
        {
            // The item type is added as a component beside the ToggleButton, so GetComponent(type)
            // below finds it on the same object.
            var item = new GameObject(type.Name, typeof(ToggleButton), type);
            // Every GameObject already has a Transform, so Unset takes that one instead of adding
            // one, and the field ends up holding a destroyed transform.
            Unset<Transform>(item.GetComponent<ToggleButton>(), "parent");
            Inspector.Set(item.GetComponent<ToggleButton>(), "alwaysRefresh", true);
            foreach (var state in new[] { "isOnState", "isOffState" })
            {
                // Both state objects are created active, each with its locked mark hidden and its
                // unlocked mark shown.
                var go = Inspector.Child(item, state, true);
                Inspector.Child(go, "locked", false);
                Inspector.Child(go, "unlocked", true);
                Inspector.Set(item.GetComponent<ToggleButton>(), state, go);
            }
            // Only titled items get titleText set; for skins and universes that field keeps its
            // default.
            if (titled) Inspector.Set(item.GetComponent(type), "titleText", Inspector.Child(item, "titleText", true, typeof(Text)).GetComponent<Text>());
            Inspector.Child(item, "previewIcon", true, typeof(Image), typeof(PreviewIcon));
            Rarity(item, "rarityView");
            return item;
        }

        private static EquipmentLoadoutTile Tile(GameObject screen, string name, EquipmentLoadoutTile.Type type)
        {
            // The tile is first made under the screen root; Updater reparents it into its panel.
            var tile = Part<EquipmentLoadoutTile>(screen, name);
            Inspector.Set(tile, "type", type);
            // Each status is its own inactive object with two texts, and the struct written to the
            // field of the same name points at them, e.g. readyStatus to the readyStatus object.
            foreach (var status in new[] { "defaultStatus", "readyStatus", "upgradingStatus", "trialStatus" })
            {
                var state = Inspector.Child(tile.gameObject, status, false);
                Inspector.Set(tile, status, new EquipmentLoadoutTile.EquipmentLoadoutTileStatus
                {
                    statusObject = state,
                    upgradeLevelText = Inspector.Child(state, "upgradeLevelText", true, typeof(Text)).GetComponent<Text>(),
                    countdownText = Inspector.Child(state, "countdownText", true, typeof(Text)).GetComponent<Text>()
                });
            }
            return tile;
        }

        private static EquipmentLoadoutUpdater Updater(GameObject screen, string name, params EquipmentLoadoutTile[] tiles)
        {
            // The panel is active and carries an Animator; its updater is a child named after it,
            // so LeftPanel gets LeftPanelUpdater.
            var panel = Inspector.Child(screen, name, true, typeof(Animator));
            var updater = Part<EquipmentLoadoutUpdater>(panel, name + "Updater");
            Inspector.Set(updater, "tiles", tiles.ToList());
            // SetParent with false keeps the tile's local position rather than its world one.
            foreach (var tile in tiles) tile.transform.SetParent(panel.transform, false);
            return updater;
        }

        private static EquipmentLoadoutConsumableTile Consumable(GameObject screen, string name, ConsumableItemType type)
        {
            var tile = Part<EquipmentLoadoutConsumableTile>(screen, name);
            Inspector.Set(tile, "type", type);
            // The format passes the slot count through as it is.
            Inspector.Set(tile, "slotsTextFormat", "{0}");
            return tile;
        }

        /// <summary>The universe list (the menu's, with the Battle button, or the pause's view and
        /// controller): a toggle per universe, in loadout order, in the content the view's field
        /// names.</summary>
        internal static GameObject Universes(GameObject loadout, Type view, Type controller, string field)
        {
            // The view and controller types come from the caller, so the same list serves the menu
            // and the pause screen.
            var universes = Inspector.Child(loadout, "Universes", true, view, controller);
            var content = Inspector.Child(universes, "Content", true);
            Inspector.Set(universes.GetComponent(view), field, content);
            // Two universes in this fixed order; each name is both the toggle's object name and
            // its universeName, e.g. ASH_VS_EVIL_DEAD.
            foreach (var name in new[] { "ASH_VS_EVIL_DEAD", "AWESOME" })
            {
                var item = Item(typeof(UniverseItem), false);
                item.name = name;
                item.transform.SetParent(content.transform, false);
                Inspector.Set(item.GetComponent<UniverseItem>(), "universeName", name);
            }
            return universes;
        }

        private static EquipmentWeaponController Weapon(GameObject hud, string name, EquipmentWeaponController.Type type, Customization customization)
        {
            // The screen starts hidden under the HUD, like every detail screen.
            var screen = Inspector.Child(hud, name, false, typeof(EquipmentWeaponView), typeof(EquipmentWeaponController));
            var controller = screen.GetComponent<EquipmentWeaponController>();
            Inspector.Set(controller, "type", type);
            // Loads the item prefab that RegisterPrefabs registered, so that call must have run
            // first.
            Inspector.Set(controller, "WeaponItem", Resources.Load<WeaponItem>(Prefabs + "WeaponItem"));
            Inspector.Set(controller, "Customization", customization);
            var info = Part<CurrentWeaponInfoPanel>(screen, "Info");
            Inspector.Localized(info, "itemName", "description");
            Part<DragWeaponPreview>(info.gameObject, "dragWeaponPreview");
            Rarity(info.gameObject, "rarityView");
            // The locked, blueprint and upgrade panels all start hidden under the info panel.
            Levels(Part<WeaponGeneralInfoLockedPanel>(info.gameObject, "infoLocked", false));
            var blueprints = Part<WeaponGeneralInfoBlueprintsPanel>(info.gameObject, "infoBlueprints", false);
            // Each state object holds buttons wired straight to the panel's handlers; the cast is
            // needed because a method group cannot go into an object array without a delegate
            // type.
            Buttons(blueprints, "readyState", "Assemble", (UnityAction)blueprints.OnAssembleButtonClick);
            Buttons(blueprints, "notReadyState", "AccelerateNow", (UnityAction)blueprints.OnAccelerateNowButtonClick, "FindInCrates", (UnityAction)blueprints.OnFindInCratesButtonClick);
            var upgrade = Part<WeaponGeneralInfoUpgradePanel>(info.gameObject, "infoUpgrade", false);
            upgrade.gameObject.AddComponent<LayoutElement>();
            Inspector.Set(upgrade, "AccelerateForFreeFormat", "-{0} min");
            // Unlike the armor screen, the weapon's ready section keeps its button as the panel
            // field upgradeButton, so Buttons makes only the section and Button adds the field.
            Button(upgrade, Buttons(upgrade, "readySection"), "upgradeButton", upgrade.OnUpgradeButtonClick);
            Buttons(upgrade, "progressSection", "FillNow", (UnityAction)upgrade.OnFillNowButtonClick);
            // Buttons gets no buttons here and returns the empty section; Button then adds both
            // buttons so the panel also holds them as fields.
            var upgrading = Buttons(upgrade, "upgradingSection");
            Button(upgrade, upgrading, "UpgradeNowButton", upgrade.OnUpgradeNowButtonClick);
            Button(upgrade, upgrading, "AccelerateForFreeButton", upgrade.OnAccelerateButtonClick);
            Part<ItemRatioView>(info.gameObject, "attackRatioView");
            // The four parameters share one type, so they are set by name here; left to Local,
            // each null field of that type would link to the first such part it finds, the same
            // object for all four.
            foreach (var p in new[] { "maxDamageParameter", "effectiveRangeParameter", "bulletsPerClipParameter", "reloadTimeParameter" })
                Inspector.Set(info, p, Part<CurrentWeaponParameter>(info.gameObject, p));
            // The info panel's CheckBadgeNew is what the skins tab runs after showing the skins.
            Skins(screen, info, info.CheckBadgeNew);
            Inspector.Set(controller, "currentWeaponInfoPanel", info);
            // Each pair is a view field and the inactive button object it gets, e.g. btnEquip
            // receives BtnEquip.
            States(screen, "btnEquip", "BtnEquip", "btnTrial", "BtnTrial", "btnLocked", "BtnUnlock", "btnPacks", "BtnPacks", "btnSwitchCharacter", "BtnSwitchCharacter", "btnTournament", "BtnTournament");
            Unhide(screen, "BtnHide");
            Local(screen);
            return controller;
        }

        private static EquipmentArmorController Armor(GameObject hud, string name, CustomizationItem.Type type, string previewName, Customization customization)
        {
            var screen = Inspector.Child(hud, name, false, typeof(EquipmentArmorView), typeof(EquipmentArmorController));
            var controller = screen.GetComponent<EquipmentArmorController>();
            Inspector.Set(controller, "type", type);
            // previewName names the container on the model, CharacterBodyArmor or
            // CharacterLegsArmor.
            Inspector.Set(controller, "previewContainerName", previewName);
            Inspector.Set(controller, "CustomizationItem", Resources.Load<CustomizationItem>(Prefabs + "CustomizationItem"));
            Inspector.Set(controller, "Customization", customization);
            var info = Part<CurrentArmorInfoPanel>(screen, "Info");
            Inspector.Localized(info, "itemName", "description");
            Rarity(info.gameObject, "rarityView");
            Levels(Part<ArmorGeneralInfoLockedPanel>(info.gameObject, "infoLocked", false));
            var blueprints = Part<ArmorGeneralInfoBlueprintsPanel>(info.gameObject, "infoBlueprints", false);
            Buttons(blueprints, "readyState", "Assemble", (UnityAction)blueprints.OnAssembleButtonClick);
            Buttons(blueprints, "notReadyState", "AccelerateNow", (UnityAction)blueprints.OnAccelerateNowButtonClick, "FindInCrates", (UnityAction)blueprints.OnFindInCratesButtonClick);
            var upgrade = Part<ArmorGeneralInfoUpgradePanel>(info.gameObject, "infoUpgrade", false);
            upgrade.gameObject.AddComponent<LayoutElement>();
            Inspector.Set(upgrade, "AccelerateForFreeFormat", "-{0} min");
            // Here the upgrade button is only wired, not kept as a panel field.
            Buttons(upgrade, "readySection", "Upgrade", (UnityAction)upgrade.OnUpgradeButtonClick);
            Buttons(upgrade, "progressSection", "FillNow", (UnityAction)upgrade.OnFillNowButtonClick);
            var upgrading = Buttons(upgrade, "upgradingSection");
            Button(upgrade, upgrading, "UpgradeNowButton", upgrade.OnUpgradeNowButtonClick);
            Button(upgrade, upgrading, "AccelerateForFreeButton", upgrade.OnAccelerateButtonClick);
            // The defence parameter and ratio view are only created; a null field of their type is
            // left for Local to link at the end.
            Part<CurrentArmorParameter>(info.gameObject, "defenceParameter");
            Part<ItemRatioView>(info.gameObject, "defenceRatioView");
            Skins(screen, info, info.CheckBadgeNew);
            Inspector.Set(controller, "currentArmorInfoPanel", info);
            States(screen, "btnEquip", "BtnEquip", "btnTrial", "BtnTrial", "btnLocked", "BtnUnlock", "btnPacks", "BtnPacks", "btnSwitchCharacter", "BtnSwitchCharacter", "btnTournament", "BtnTournament");
            Unhide(screen, "BtnHide");
            Local(screen);
            return controller;
        }

        private static EquipmentCustomizationController CustomizationScreen(GameObject hud, Customization customization)
        {
            var screen = Inspector.Child(hud, "EquipmentCustomization", false, typeof(EquipmentCustomizationView), typeof(EquipmentCustomizationController));
            var controller = screen.GetComponent<EquipmentCustomizationController>();
            Inspector.Set(controller, "CustomizationItem", Resources.Load<CustomizationItem>(Prefabs + "CustomizationItem"));
            Inspector.Set(controller, "Customization", customization);
            var tabs = Part<TabsController>(screen, "Tabs");
            // Each tab's content is an inactive child of the Tabs object, stored on the controller
            // as BasicsContent, HairContent and so on, and its tab button on the screen hands that
            // same content to ToggleTab.
            foreach (var tab in new[] { "Basics", "Hair", "Beard", "Accessories" })
            {
                var content = Inspector.Child(tabs.gameObject, tab, false).transform;
                Inspector.Set(controller, tab + "Content", content);
                // content is declared inside the loop, so each listener keeps its own tab's
                // transform.
                Inspector.Child(screen, "Tab" + tab, true, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => tabs.ToggleTab(content));
            }
            Inspector.Set(controller, "UniverseContent", Inspector.Child(screen, "UniverseContent", true).transform);
            Tone(screen, "hairSlider", controller.OnHairToneValueChanged);
            Tone(screen, "beardSlider", controller.OnBeardToneValueChanged);
            States(screen, "btnChoose", "BtnChoose", "btnGetNow", "BtnGetNow", "btnPacks", "BtnPacks", "btnCrates", "BtnCrates", "btnLocked", "BtnUnlock", "btnMoreInfo", "BtnMoreInfo");
            // The credits button sits outside States: an inactive object wired to the view's
            // handler and stored on the view as a GameObject.
            var credits = Inspector.Child(screen, "BtnGetNowCredits", false, typeof(Button));
            credits.GetComponent<Button>().onClick.AddListener(screen.GetComponent<EquipmentCustomizationView>().OnBtnGetNowClick);
            Inspector.Set(screen.GetComponent<EquipmentCustomizationView>(), "btnGetNowCredits", credits);
            Unhide(screen, "BtnHide");
            Local(screen);
            return controller;
        }

        /// <summary>The way back from a screen's Hide (which only hides the screen): beside the
        /// screen, a Show button that the Hide shows, and that shows the screen again and hides
        /// itself.</summary>
        private static void Unhide(GameObject screen, string hide)
        {
            // The Show button is made hidden under the screen's parent, beside the screen; the
            // name swaps Hide for Show, so BtnHide gives BtnShow.
            var show = Inspector.Child(screen.transform.parent.gameObject, hide.Replace("Hide", "Show"), false, typeof(Button));
            // This listener only reveals the Show button; hiding the screen itself is not part of
            // it.
            Inspector.Child(screen, hide, true, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => show.SetActive(true));
            // Show restores the screen and hides itself, so the pair can go back and forth any
            // number of times.
            show.GetComponent<Button>().onClick.AddListener(() => { show.SetActive(false); screen.SetActive(true); });
        }

        /// <summary>A tone slider of the customization screen: 0 to 100, each move tells the screen.</summary>
        private static void Tone(GameObject screen, string field, UnityAction changed)
        {
            var slider = Part<Slider>(screen, field);
            // minValue stays at the slider's default of 0.
            slider.maxValue = 100f;
            // The slider's float is not passed on; each change only calls the handler.
            slider.onValueChanged.AddListener(v => changed());
            Inspector.Set(screen.GetComponent<EquipmentCustomizationView>(), field, slider);
        }

        /// <summary>The skins tab of an info panel, and the two tab buttons: info hides the skins,
        /// skins shows them and checks the panel's "new" badge.</summary>
        private static void Skins(GameObject screen, Component info, UnityAction checkBadge)
        {
            // The skins object starts hidden under the info panel, with its own view and
            // controller.
            var skins = Inspector.Child(info.gameObject, "Skins", false, typeof(EquipmentSkinsView), typeof(EquipmentSkinsController));
            Inspector.Set(skins.GetComponent<EquipmentSkinsController>(), "SkinItem", Resources.Load<SkinItem>(Prefabs + "SkinItem"));
            // States looks for a UIView on the skins object, so these three pairs land on the
            // skins view, not on the screen's.
            States(skins, "btnApply", "BtnApply", "btnUnlock", "BtnUnlock", "btnGetInPack", "BtnGetInPack");
            Inspector.Set(info, "skinsController", skins.GetComponent<EquipmentSkinsController>());
            var infoTab = Inspector.Child(screen, "InfoToggleButton", true, typeof(Button)).GetComponent<Button>();
            infoTab.onClick.AddListener(() => skins.SetActive(false));
            var skinsTab = Inspector.Child(screen, "SkinsToggleButton", true, typeof(Button), typeof(ToggleButton)).GetComponent<Button>();
            skinsTab.onClick.AddListener(() => { skins.SetActive(true); checkBadge(); });
            foreach (var f in new[] { "InfoToggleButton", "SkinsToggleButton" })
                Inspector.Set(screen.GetComponents<Component>().First(c => c.GetType().GetField(f) != null), f, f == "InfoToggleButton" ? infoTab : skinsTab);
        }

        /// <summary>Each pair names a button field the code shows or hides and the button's object
        /// (the one the view's On&lt;Name&gt;Click answers).</summary>
        private static void States(GameObject screen, params string[] pairs)
        {
            // The first UIView among the object's components receives the fields; First throws if
            // there is none.
            var view = screen.GetComponents<Component>().First(c => c is CytaVan.Common.UI.UIView);
            // pairs must have an even count, field name then object name; an odd count reaches
            // past the end on the last pair.
            for (int i = 0; i < pairs.Length; i += 2)
                Inspector.Set(view, pairs[i], Inspector.Child(screen, pairs[i + 1], false, typeof(Button)));
        }

        /// <summary>A state object of a panel holding buttons, each calling the panel's method.</summary>
        private static GameObject Buttons(Component panel, string state, params object[] buttons)
        {
            // The state object starts hidden and is stored on the panel under the same name.
            var go = Inspector.Child(panel.gameObject, state, false);
            Inspector.Set(panel, state, go);
            // buttons alternates a child name and its handler, e.g. FillNow then
            // OnFillNowButtonClick; with none, only the empty section comes back for Button to
            // fill.
            for (int i = 0; i < buttons.Length; i += 2)
                Inspector.Child(go, (string)buttons[i], true, typeof(Button)).GetComponent<Button>().onClick.AddListener((UnityAction)buttons[i + 1]);
            return go;
        }

        /// <summary>A button field of a panel, in the section that shows it.</summary>
        private static void Button(Component panel, GameObject section, string field, UnityAction call)
        {
            // Created active, as the section around it decides whether it shows; the field holds
            // the GameObject, not the Button component.
            var go = Inspector.Child(section, field, true, typeof(Button));
            go.GetComponent<Button>().onClick.AddListener(call);
            Inspector.Set(panel, field, go);
        }

        /// <summary>A locked panel's level texts: the level fills the localized text's "{0}".</summary>
        private static void Levels(Component locked)
        {
            Inspector.Localized(locked, "RequiredText", "CurrentLevelText");
            // Runs after Localized, so every Text under the panel at that point, inactive ones
            // included, gets "{0}" as its format.
            foreach (var text in locked.GetComponentsInChildren<Text>(true)) text.text = "{0}";
        }

        /// <summary>A rarity badge: one effect a rarity, the item's shown.</summary>
        private static void Rarity(GameObject parent, string name)
        {
            var rarity = Part<RarityView>(parent, name);
            // Three inactive effects, Rarity0 to Rarity2, listed in index order, so rarity 2 maps
            // to Rarity2.
            Inspector.Set(rarity, "rarityFXes", Enumerable.Range(0, 3).Select(i => Inspector.Child(rarity.gameObject, "Rarity" + i, false)).ToList());
        }

        /// <summary>Fields the inspector leaves empty: a missing reference, which the code sees as
        /// null and the stand-in does not make up.</summary>
        private static void Unset<T>(Component owner, params string[] fields) where T : Component
        {
            foreach (var f in fields)
            {
                // Each field gets its own throwaway object, made inactive before the component
                // goes on and then destroyed, so the field holds a destroyed component: Unity
                // compares it equal to null, yet it is not a null reference.
                var none = new GameObject("None");
                none.SetActive(false);
                // ?? keeps a component already there, which matters for Transform, present on
                // every GameObject.
                var missing = none.GetComponent<T>() ?? none.AddComponent<T>();
                UnityEngine.Object.DestroyImmediate(none);
                Inspector.Set(owner, f, missing);
            }
        }

        private static T Part<T>(GameObject parent, string name, bool active = true) where T : Component
        {
            // The child holds T and is active unless the caller says otherwise.
            return Inspector.Child(parent, name, active, typeof(T)).GetComponent<T>();
        }

        /// <summary>The equipment popups: the consumables each sells, the faded content the
        /// animated ones carry, and the names they localize.</summary>
        private static void Popups(GameObject popups)
        {
            // Only the ammo popup gets a type, the grenade.
            Inspector.Set(popups.transform.Find("PopupGetMoreAmmoView").GetComponent<PopupGetMoreAmmoView>(), "type", ConsumableItemType.Grenade);
            foreach (var type in new[] { typeof(PopupNewUpgradeLevelView), typeof(PopupItemAssembledView) })
            {
                // Each popup is a direct child named exactly after its type; each gets a
                // CanvasGroup and its itemName localized.
                var popup = popups.transform.Find(type.Name).gameObject;
                popup.AddComponent<CanvasGroup>();
                Inspector.Localized(popup.GetComponent(type), "itemName");
            }
        }

        /// <summary>Links each script of the screen to the part of the project's type on that
        /// screen, as the screen's prefab holds them, before the stand-in links the rest.</summary>
        private static void Local(GameObject screen)
        {
            // Project parts are the types in the assembly of EquipmentLoadoutView; the walk up the
            // base types stops at the first class from another assembly.
            var project = typeof(EquipmentLoadoutView).Assembly;
            // Inactive scripts are visited too; DeclaredOnly reads each class's own fields per
            // step, which reaches private fields of project base classes.
            foreach (var c in screen.GetComponentsInChildren<MonoBehaviour>(true))
                for (var t = c.GetType(); t != null && t.Assembly == project; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // GetValue returns object, so the null test is by reference: a field
                        // already holding anything, a destroyed component from Unset included, is
                        // left as it is.
                        if (f.FieldType.Assembly != project || !typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) || f.GetValue(c) != null) continue;
                        // A private field counts only with SerializeField, the fields the
                        // inspector would show.
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        // Searches the whole screen, inactive parts too, and skips c itself so no
                        // script links to itself; e.g. a field of the view's type gets the view on
                        // the screen root.
                        var part = screen.GetComponentsInChildren(f.FieldType, true).FirstOrDefault(p => p != c);
                        // With no match the field stays null.
                        if (part != null) f.SetValue(c, part);
                    }
        }
    }
}
