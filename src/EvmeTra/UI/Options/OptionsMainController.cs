/*
 * Controller for the main options panel. On enable it subscribes to all the view's button events
 * and the notification toggle, loads the toggle state from PlayerPrefs, shows the ReplayKit button
 * only when that API is available and hides the restore-purchases button; disable removes the
 * subscriptions. Most buttons open a sub-page by activating its view through the parent
 * OptionsController, and the shown sub-page controllers hide this panel while they are open. Other
 * buttons compose a support e-mail, load the tutorial scene, open the terms page or hand back
 * control to the parent.
 */
using CytaVan.Core;
using UnityEngine;
using ExitGames.Client.Photon;
using EvmeTra.Settings;
using CytaVan.Common.Utils;
using EvmeTra.UI.Menu;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using System;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.InAppPurchases;
using CytaVan;
using CytaVan.Common;
using EvmeTra.UI.ReplayKit;
using EvmeTra.UI.Game.SplashScreen;

namespace EvmeTra.UI.Options
{
    public class OptionsMainController : UIController<OptionsMainView>
    {
        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OnBtnOptionsControlClickEvent += OnBtnOptionsControlClick;
            View.OnBtnOptionsSoundAndDisplayClickEvent += OnBtnOptionsSoundAndDisplayClick;
            View.OnBtnOptionsInfoClickEvent += OnBtnOptionsInfoClick;
            View.OnBtnRestorePurchasesClickEvent += OnBtnRestorePurchasesClick;
            View.OnBtnBackClickEvent += OnBtnBackClick;
            View.OnBtnCustomerClickEvent += OnBtnCustomerClick;
            View.OnBtnTutorClickEvent += OnBtnTutorClick;
            View.OnBtnOptionsLanguageClickEvent += OnBtnOptionsLanguageClick;
            View.OnBtnReplayKitClickEvent += OnBtnReplayKitClick;
            View.OnBtnTermOfUsetClickEvent += OnBtnTermOfUsetClick;

            // Each subscription here has a matching removal in _OnDisable. Adding a handler
            // without its removal would make it fire once more each time the panel is reopened.
            View.Notification.OnToggleButtonClick += OnSwitchNotification;
            // The toggle is read from the "isAllowNotification" preference on every open; any
            // value above 0 means on, and a missing key reads as 0 (off). On the first open the
            // toggle wakes after this page and sets its initial value, so that is kept too.
            View.Notification.IsOn = (PlayerPrefs.GetInt("isAllowNotification", 0) > 0);
            View.Notification.InitialValue = View.Notification.IsOn;

            // The ReplayKit entry is shown only when ReplayKitManager reports its API as
            // available. The restore-purchases button is hidden on every enable, although its
            // click handler stays subscribed.
            this.View.BtnReplayKit.gameObject.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.APIAvailable);
            this.View.BtnRestorePurchases.gameObject.SetActive(false);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnOptionsControlClickEvent -= OnBtnOptionsControlClick;
            View.OnBtnOptionsSoundAndDisplayClickEvent -= OnBtnOptionsSoundAndDisplayClick;
            View.OnBtnOptionsInfoClickEvent -= OnBtnOptionsInfoClick;
            View.OnBtnRestorePurchasesClickEvent -= OnBtnRestorePurchasesClick;
            View.OnBtnBackClickEvent -= OnBtnBackClick;
            View.OnBtnCustomerClickEvent -= OnBtnCustomerClick;
            View.OnBtnTutorClickEvent -= OnBtnTutorClick;
            View.OnBtnOptionsLanguageClickEvent -= OnBtnOptionsLanguageClick;
            View.OnBtnReplayKitClickEvent -= OnBtnReplayKitClick;
            View.OnBtnTermOfUsetClickEvent -= OnBtnTermOfUsetClick;

            View.Notification.OnToggleButtonClick -= OnSwitchNotification;
        }

        /// <summary>
        /// Sub-pages are opened by activating their view's GameObject. This controller does not
        /// hide itself; the info, language and sound pages hide it in their own enable handlers.
        /// </summary>
        private void OnBtnOptionsControlClick()
        {
            this.View.OptionsController.View.OptionsControlsController.View.gameObject.SetActive(true);
        }

        private void OnBtnOptionsSoundAndDisplayClick()
        {
            this.View.OptionsController.View.OptionsSoundAndDisplayController.View.gameObject.SetActive(true);
        }

        private void OnBtnOptionsInfoClick()
        {
            this.View.OptionsController.View.OptionsInfoController.View.gameObject.SetActive(true);
        }

        private void OnBtnOptionsLanguageClick()
        {
            this.View.OptionsController.View.OptionsLanguageController.View.gameObject.SetActive(true);
        }

        private void OnBtnRestorePurchasesClick()
        {
            DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.RestorePurchases();
        }

        private void OnBtnCustomerClick()
        {
            // Subject and body are localized format strings looked up by key; their placeholders
            // are filled below by position.
            string subject = MonoSingleton<Localization>.Instance.GetValueByKey("email_subject", "email_subject", true, null);
            string body = MonoSingleton<Localization>.Instance.GetValueByKey("email_template", "email_template", true, null);

            // The language tag is the first two characters of the locale, upper-cased, so "en_US"
            // gives "EN". The locale must have at least two characters, or Substring throws.
            string lang = MonoSingleton<Localization>.Instance.Locale.Substring(0, 2).ToUpper();

            // Subject slots: {0} product name, {1} app version, {2} language tag, {3} service id.
            subject = string.Format(subject, Application.productName, Application.version, lang, AppsConfiguration.RES_SERVICE_ID);

            System.TimeZone localZone = System.TimeZone.CurrentTimeZone;
            // Only the whole-hour part of the offset is used, so a +3:00 zone shows as "UTC+3" and
            // a +5:30 zone as "UTC+5".
            TimeSpan currentOffset = localZone.GetUtcOffset(DateTime.Now);
            string local_time = System.DateTime.Now.ToString() + " UTC+" + currentOffset.Hours;

            // Body slots: {0} device model, {1} operating system, {2} system language, {3} local
            // time string.
            body = string.Format(body, SystemInfo.deviceModel, SystemInfo.operatingSystem, Application.systemLanguage, local_time);

            string playerInfo = string.Empty;
            // Player details come from the PlayFab login when a logged-in user exists. Otherwise a
            // line asking the player to type a nickname is appended instead.
            if (DontDestroyMonoSingleton<PlayFabManager>.Instance != null && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin != null)
            {
                var user_info = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.LoggedInUserInfo;
                if (user_info != null)
                {
                    playerInfo = playerInfo + "Nickname: " + user_info.TitleInfo.DisplayName + "\n";
                    playerInfo = playerInfo + "SystemTag: " + user_info.PlayFabId + "\n";
                }
            }
            if (string.IsNullOrEmpty(playerInfo))
            {
                playerInfo += "[Please, enter your nickname here]\n";
            }
            body += playerInfo;

            // Opens the platform mail composer to the fixed support mailbox with the built subject
            // and body.
            PlatformUtil.ETShowMailComposer("support@support.example", subject, body);
        }

        private void OnBtnTutorClick() {

            // The loading screen is shown first; the disconnect and scene load run only once
            // WaitLoading calls back.
            View.MainSceneConnection.ShowLoading(1);

            View.MainSceneConnection.WaitLoading(() =>
            {
                // Any open Photon connection is closed before the tutorial scene is loaded.
                if (PhotonNetwork.connected) { PhotonNetwork.Disconnect(); }

                bl_UtilityHelper.LoadLevel(SplashController.TutorSceneName);
            });
        }

        private void OnBtnReplayKitClick()
        {
            this.View.OptionsController.View.ReplayKitController.View.gameObject.SetActive(true);
        }

        private void OnSwitchNotification(bool state, GameObject activeState)
        {
            // Turning the toggle on hands the work to PushManager. Turning it off only writes 0 to
            // the same preference that _OnEnable reads, so the toggle shows off on the next open.
            if (state)
            {
                DontDestroyMonoSingleton<PushManager>.Instance.AllowNotifications();
            }
            else
            {
                PlayerPrefs.SetInt("isAllowNotification", 0);
            }
        }

        private void OnBtnTermOfUsetClick()
        {
            // Opens the terms-of-use page in the system browser at a fixed address.
            Application.OpenURL("http://termsofuse.example/tou_deploy_and_destroy_gdpr.html");
        }

        private void OnBtnBackClick()
        {
            this.Close();
        }

        /// <summary>
        /// Closing is delegated to the parent OptionsController view's back handler rather than
        /// deactivating this panel directly.
        /// </summary>
        private void Close()
        {
            this.View.OptionsController.View.OnBtnBackClick();
        }
    }
}
