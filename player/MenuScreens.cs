using System;
using System.Linq;
using CytaVan.Core;
using EvmeTra.UI.Audio;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Popups;
using EvmeTra.UI.Menu.Popups.DailyBonus;
using EvmeTra.UI.Menu.Sidebar;
using EvmeTra.UI.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>The menu scene's HUD parts and the screens it opens, as the scene holds them: the
    /// HUD's category header, notice panel and click sounds, the home page's switched buttons, the
    /// sidebar, the options hub with its pages as children, the background canvases, the
    /// character's swipe area and camera, the daily-bonus tiles and the what's-new close button.
    /// Each sets what the inspector sets where the code needs it: the texts that carry a
    /// localisation key, the sliders' ranges and handlers, the arrows of an on/off row, the
    /// language list.</summary>
    public static class MenuScreens
    {
        /// <summary>The languages of the language page, as the localisation table names them.</summary>
        private static readonly string[] Languages = { "English", "Russian", "German", "French", "Spanish" };

        /// <summary>
        /// Needs hud to hold a "Home" child with HomeView and HomeController. It also needs popups
        /// to hold children named exactly after PopupDailyBonusView and PopupWhatIsNew.
        /// Transform.Find returns null for a missing one, and the next member access then throws.
        /// </summary>
        public static void Build(GameObject root, GameObject hud, GameObject popups, GameObject preview)
        {
            // Reuses a view the HUD already has, so every field below lands on that one view.
            var view = hud.GetComponent<MenuHUDView>() ?? hud.AddComponent<MenuHUDView>();
            var custom = Inspector.Child(hud, "ContainerCustom", false);
            view.ContainerCustom = custom;
            // Empty key: the code sets this text itself.
            view.ContainerCustomCurCatName = Localized(custom, "ContainerCustomCurCatName", "");
            view.ContainerCustomSubCatSlash = Inspector.Child(custom, "ContainerCustomSubCatSlash", false);
            view.ContainerCustomSubCatName = Localized(custom, "ContainerCustomSubCatName", "");
            view.SettingsButton = Inspector.Child(hud, "SettingsButton", true);
            Inspector.Child(view.SettingsButton, "BtnOptions", true, typeof(Button), typeof(UIAudioTrigger));
            Inspector.Child(hud, "BtnMenu", true, typeof(Button), typeof(UIAudioTrigger));
            // The notice panel hangs under the HUD, not under the popups.
            Inspector.Set(view, "notificationPanel", Notices(hud));

            // The sidebar starts hidden; its replay button starts shown within it.
            var sidebar = Inspector.Child(root, "Sidebar", false, typeof(SidebarMenuView), typeof(SidebarMenuController));
            Inspector.Set(sidebar.GetComponent<SidebarMenuView>(), "btnReplayKit", Inspector.Child(sidebar, "BtnReplayKit", true, typeof(Button)));

            // The hub hangs under root, beside the HUD rather than in it, and the HUD view reaches
            // it only through this field.
            Inspector.Set(view, "optionsController", Options(root));
            // Made with no parent, so the background lands at the scene's root, not under root.
            var background = new GameObject("Background", typeof(BackgroundView), typeof(BackgroundController)).GetComponent<BackgroundView>();
            // The field is the canvas name with a leading underscore, such as "_canvasHome"; only
            // the home canvas starts shown.
            foreach (var canvas in new[] { "canvasHome", "canvasEquipment", "canvasCommon", "canvasMainPage" })
                Inspector.Set(background, "_" + canvas, Inspector.Child(background.gameObject, canvas, canvas == "canvasHome"));
            foreach (var name in new[] { "EquipmentShow", "CommonShow", "HomeShow", "MainPageShow", "HideAll" })
                Inspector.Child(background.gameObject, name, false); // the screens call these; the canvas has no buttons

            var home = hud.transform.Find("Home").gameObject;
            var homeView = home.GetComponent<HomeView>();
            Inspector.Set(homeView, "btnDeaditesMode", Inspector.Child(home, "BtnDeaditesMode", true, typeof(Button)).GetComponent<Button>());
            Inspector.Set(home.GetComponent<HomeController>(), "characterSwipeForRotation", Inspector.Child(home, "CharacterArea", true, typeof(CharacterSwipeForRotation)).GetComponent<CharacterSwipeForRotation>());
            // The camera lives under preview, not under the menu root.
            var camera = Inspector.Child(preview, "MenuCamera", true, typeof(Camera), typeof(MixCameraPosition)).GetComponent<MixCameraPosition>();
            // Two framings: 4:3 (1.33…) with the camera 6 units back, and 2:1 with it 4 back and
            // turned 10 degrees about Y. The height of 1.5 is the same in both.
            Inspector.Set(camera, "firstAspect", 4f / 3f);
            Inspector.Set(camera, "firstPosition", new Vector3(0f, 1.5f, -6f));
            Inspector.Set(camera, "secondAspect", 2f);
            Inspector.Set(camera, "secondPosition", new Vector3(0f, 1.5f, -4f));
            Inspector.Set(camera, "secondRotationY", 10f);

            // Popups are found by their view class's name, so renaming the class without renaming
            // the object makes Find return null.
            DailyBonus(popups.transform.Find(typeof(PopupDailyBonusView).Name).GetComponent<PopupDailyBonusView>());
            var whatIsNew = popups.transform.Find(typeof(PopupWhatIsNew).Name).GetComponent<PopupWhatIsNew>();
            // Close is bound as a parameterless UnityAction.
            Button(whatIsNew.gameObject, "BtnClose", whatIsNew.Close);
        }

        /// <summary>The HUD's notice panel: each kind of notice hidden until shown, with the texts
        /// that take a localisation key.</summary>
        private static NotificationPanel Notices(GameObject hud)
        {
            var panel = Inspector.Child(hud, "PanelNotification", true, typeof(NotificationPanel)).GetComponent<NotificationPanel>();
            // Each kind names three things at once: the child object, the panel field of that
            // name, and the prefix of its "Desc", "ItemName" and "ItemIcon" fields. All of them
            // must match NotificationPanel's field names.
            foreach (var kind in new[] { "warning", "upgrade", "trial", "system" })
            {
                // Hidden, so no notice shows until the panel turns one on.
                var notice = Inspector.Child(panel.gameObject, kind, false);
                Inspector.Set(panel, kind, notice);
                Inspector.Set(panel, kind + "Desc", Localized(notice, kind + "Desc", ""));
                // Only upgrade and trial notices name an item and show its icon; only upgrade also
                // shows the current level.
                if (kind == "upgrade" || kind == "trial")
                {
                    Inspector.Set(panel, kind + "ItemName", Localized(notice, kind + "ItemName", ""));
                    if (kind == "upgrade") Inspector.Set(panel, "curLevelText", Inspector.Child(notice, "curLevelText", true, typeof(Text)).GetComponent<Text>());
                    Inspector.Set(panel, kind + "ItemIcon", Inspector.Child(notice, kind + "ItemIcon", true, typeof(Image), typeof(EvmeTra.UI.Menu.Equipment.PreviewIcon)).GetComponent<EvmeTra.UI.Menu.Equipment.PreviewIcon>());
                }
            }
            return panel;
        }

        /// <summary>The options hub (hidden until opened; the HUD shows its title) with its pages
        /// under it, so that closing the hub hides whichever page was open.</summary>
        private static OptionsController Options(GameObject root)
        {
            // Hidden until opened; the view, controller and HUD switcher share one object.
            var hub = Inspector.Child(root, "Options", false, typeof(OptionsView), typeof(OptionsController), typeof(MenuHUDSwitcher));
            // The HUD's title while the hub is open comes from this key, not from a literal text.
            Inspector.Set(hub.GetComponent<MenuHUDSwitcher>(), "categoryKey", "title_settings");
            Inspector.Set(hub.GetComponent<MenuHUDSwitcher>(), "showSettingsButton", false);
            var options = hub.GetComponent<OptionsView>();

            // Every page starts hidden and lives under the hub.
            var main = Page<OptionsMainView, OptionsMainController>(hub, "OptionsMain");
            var notification = Inspector.Child(main.gameObject, "Notification", true, typeof(ToggleButton), typeof(Button)).GetComponent<ToggleButton>();
            // A standalone toggle that can be switched back off, not one member of its parent's
            // group.
            Inspector.Set(notification, "allowSwitchOff", true);
            Inspector.Set(notification, "parentAsToggleGroup", false);
            var on = Localized(notification.gameObject, "On", "title_on").gameObject;
            on.SetActive(false); // the switch is saved showing off, its initial value
            Inspector.Set(notification, "isOnState", on);
            // The off label stays shown, matching the switch's initial off value.
            Inspector.Set(notification, "isOffState", Localized(notification.gameObject, "Off", "title_off").gameObject);
            Inspector.Set(main, "notification", notification);
            Inspector.Set(main, "btnRestorePurchases", Inspector.Child(main.gameObject, "BtnRestorePurchases", true, typeof(Button)).GetComponent<Button>());
            Inspector.Set(main, "btnReplayKit", Inspector.Child(main.gameObject, "BtnReplayKit", true, typeof(Button)).GetComponent<Button>());

            var controls = Page<OptionsControlsView, OptionsControlsController>(hub, "OptionsControls");
            // Sensitivity runs from 1 to 100, so it never reaches 0; the volumes and pitch below
            // run from 0 to 100.
            Inspector.Set(controls, "sensitiveXSlider", Slider(controls.gameObject, "SensitivityX", 1f, controls.OnChangeSensitivityX));
            Inspector.Set(controls, "sensitiveYSlider", Slider(controls.gameObject, "SensitivityY", 1f, controls.OnChangeSensitivityY));
            Inspector.Set(controls, "autoAim", OnOff(controls.gameObject, "AutoAimRow", controls.OnAutoAimSwitch));
            Inspector.Set(controls, "autoAttack", OnOff(controls.gameObject, "AutoAttackRow", controls.OnAutoAttackSwitch));
            Inspector.Set(controls, "invAxisY", OnOff(controls.gameObject, "InvAxisYRow", controls.OnInvAxisYSwitch));
            Inspector.Set(controls, "gamepadBtnPreview", Inspector.Child(controls.gameObject, "BtnGamepadPreview", true, typeof(Button)).GetComponent<Button>());

            var sound = Page<OptionsSoundAndDisplayView, OptionsSoundAndDisplayController>(hub, "OptionsSoundAndDisplay");
            Inspector.Set(sound, "musicVolumeSlider", Slider(sound.gameObject, "MusicVolume", 0f, sound.OnChangeMusicVolume));
            Inspector.Set(sound, "volumeSoundSlider", Slider(sound.gameObject, "SoundVolume", 0f, sound.OnChangeSoundVolume));
            Inspector.Set(sound, "volumeVoiceSlider", Slider(sound.gameObject, "VoiceVolume", 0f, sound.OnChangeVoiceVolume));
            Inspector.Set(sound, "pitchVoiceSlider", Slider(sound.gameObject, "VoicePitch", 0f, sound.OnChangeVoicePitch));
            Inspector.Set(sound, "volumeMicSlider", Slider(sound.gameObject, "MicVolume", 0f, sound.OnChangeMicVolume));
            var quality = Inspector.Child(sound.gameObject, "Quality", true);
            Inspector.Set(sound, "statesQuality", new StatesQuality
            {
                Label = Localized(quality, "QualityLabel", ""),
                iconHint = Inspector.Child(quality, "iconHint", false),
                Next = new TwoStatesObject { _enableState = Inspector.Child(quality, "IncreaseQuality", true, typeof(Button)), _disableState = Inspector.Child(quality, "IncreaseQualityOff", false) },
                Previous = new TwoStatesObject { _enableState = Inspector.Child(quality, "DecreaseQuality", true, typeof(Button)), _disableState = Inspector.Child(quality, "DecreaseQualityOff", false) }
            });
            Inspector.Set(sound, "bloodFX", OnOff(sound.gameObject, "BloodFxRow", sound.OnSwitchBloodFx));
            Inspector.Set(sound, "postFX", OnOff(sound.gameObject, "PostFxRow", sound.OnSwitchPostFx));

            // The info page needs nothing but its link back to the main page, which is set below.
            Page<OptionsInfoView, OptionsInfoController>(hub, "OptionsInfo");

            var language = Page<OptionsLanguageView, OptionsLanguageController>(hub, "OptionsLanguage");
            // The order of Languages is the order of languageButtons, and each name is both the
            // child's name and the Language value. ToArray runs the lambda here, once, so each
            // toggle is created only once.
            Inspector.Set(language, "languageButtons", Languages.Select(l =>
            {
                var toggle = Inspector.Child(language.gameObject, l, true, typeof(ToggleButton), typeof(Button)).GetComponent<ToggleButton>();
                // The selected mark is a plain, unlocalised text that starts shown.
                Inspector.Set(toggle, "isOnState", Mark(toggle.gameObject, "Selected", "\u2713", true));
                return new LanguageButton { Language = l, Toggle = toggle };
            }).ToArray());

            // This is wired only after every page exists. Each page's view gets the main page's
            // controller; the info view is looked up again because Page's result was dropped.
            foreach (var page in new MonoBehaviour[] { controls, sound, hub.transform.Find("OptionsInfo").GetComponent<OptionsInfoView>(), language })
                Inspector.Set(page, "optionsMainController", main.GetComponent<OptionsMainController>());
            Inspector.Set(main, "optionsController", hub.GetComponent<OptionsController>());
            // The hub's view holds every page's controller, each on the same object as the view
            // made above.
            Inspector.Set(options, "optionsMainController", main.GetComponent<OptionsMainController>());
            Inspector.Set(options, "optionsControlsController", controls.GetComponent<OptionsControlsController>());
            Inspector.Set(options, "optionsSoundAndDisplayController", sound.GetComponent<OptionsSoundAndDisplayController>());
            Inspector.Set(options, "optionsInfoController", hub.transform.Find("OptionsInfo").GetComponent<OptionsInfoController>());
            Inspector.Set(options, "optionsLanguageController", language.GetComponent<OptionsLanguageController>());
            return hub.GetComponent<OptionsController>();
        }

        /// <summary>
        /// A hidden page under the hub, with its view and controller on one object. It returns the
        /// view, and callers reach the controller with GetComponent.
        /// </summary>
        private static TView Page<TView, TController>(GameObject hub, string name) where TView : Component
        {
            return Inspector.Child(hub, name, false, typeof(TView), typeof(TController)).GetComponent<TView>();
        }

        /// <summary>The daily bonus: a tile a day in a horizontal scroll with its arrows, the claim
        /// button the controller locks, the close button.</summary>
        private static void DailyBonus(PopupDailyBonusView popup)
        {
            var go = popup.gameObject;
            // The claim button starts shown and the catch-up button hidden.
            popup.ClaimBtn = Inspector.Child(go, "BtnClaim", true, typeof(Button)).GetComponent<Button>();
            popup.CloseBtn = Button(go, "CloseBtn", popup.Close);
            popup.CatchUpBtn = Inspector.Child(go, "CatchUpBtn", false, typeof(Button)).GetComponent<Button>();
            popup.ItemsScroll = Inspector.Child(go, "ItemsScroll", true, typeof(ScrollRect)).GetComponent<ScrollRect>();
            // Fourteen tiles, Day1 to Day14 (Range(1, 14) ends at 14), under the scroll's content;
            // each tile's own text is its day number. ToArray builds them now, once.
            popup.ItemsDailyBonus = Enumerable.Range(1, 14).Select(day =>
            {
                var tile = Inspector.Child(popup.ItemsScroll.content.gameObject, "Day" + day, true, typeof(Text), typeof(ItemDailyBonusView), typeof(ItemDailyBonusController));
                tile.GetComponent<Text>().text = day.ToString();
                var item = tile.GetComponent<ItemDailyBonusView>();
                // Order is the index: 0 is the hidden Ready mark, 1 the shown NotReady child.
                item.Status = new[] { Mark(tile, "Ready", "\u2713", false), Inspector.Child(tile, "NotReady", true) };
                item.FX = Mark(tile, "FX", "*", false);
                return tile.GetComponent<ItemDailyBonusController>();
            }).ToArray();
            // Both arrows start hidden.
            var arrows = Inspector.Child(go, "ScrollArrows", true, typeof(ScrollArrows)).GetComponent<ScrollArrows>();
            Inspector.Set(arrows, "scrollRect", popup.ItemsScroll);
            Inspector.Set(arrows, "horizontal", true);
            Inspector.Set(arrows, "arrow1", Mark(arrows.gameObject, "ArrowLeft", "<", false));
            Inspector.Set(arrows, "arrow2", Mark(arrows.gameObject, "ArrowRight", ">", false));
            // The new position is dropped, and the arrows are handed the scroll rect instead. This
            // runs only on scroll changes, not during the build.
            popup.ItemsScroll.onValueChanged.AddListener(p => arrows.OnScrollChanged(popup.ItemsScroll));
        }

        /// <summary>An on/off row: the arrow that switches on shows while off, the one that
        /// switches off while on, and the label says which.</summary>
        internal static OnOff OnOff(GameObject page, string name, Action<bool> change)
        {
            var row = Inspector.Child(page, name, true);
            return new OnOff
            {
                Next = new TwoStatesObject { _enableState = Button(row, "On", () => change(true)).gameObject, _disableState = Inspector.Child(row, "OnOff", false) },
                Previous = new TwoStatesObject { _enableState = Button(row, "Off", () => change(false)).gameObject, _disableState = Inspector.Child(row, "OffOff", false) },
                Label = new TwoStatesObject { _enableState = Localized(row, "LabelOn", "title_on").gameObject, _disableState = Localized(row, "LabelOff", "title_off").gameObject }
            };
        }

        internal static Slider Slider(GameObject page, string name, float min, UnityAction changed)
        {
            var slider = Inspector.Child(page, name, true, typeof(Slider)).GetComponent<Slider>();
            // The range is set before the listener is added, so any change the range makes to the
            // value reaches no handler. The top is always 100.
            slider.minValue = min;
            slider.maxValue = 100f;
            // The value is not passed on; a handler that needs it must read the slider.
            slider.onValueChanged.AddListener(v => changed());
            return slider;
        }

        private static Button Button(GameObject parent, string name, UnityAction click)
        {
            var button = Inspector.Child(parent, name, true, typeof(Button)).GetComponent<Button>();
            button.onClick.AddListener(click);
            return button;
        }

        /// <summary>A text whose content is a localisation key (empty: set by the code).</summary>
        internal static Text Localized(GameObject parent, string name, string key)
        {
            // The key goes into the text itself, with the localisation component beside it.
            var text = Inspector.Child(parent, name, true, typeof(Text), typeof(LocalizationTextUI)).GetComponent<Text>();
            text.text = key;
            return text;
        }

        private static GameObject Mark(GameObject parent, string name, string mark, bool active)
        {
            // A plain, unlocalised text; active decides whether it shows at first.
            var go = Inspector.Child(parent, name, active, typeof(Text));
            go.GetComponent<Text>().text = mark;
            return go;
        }
    }
}
