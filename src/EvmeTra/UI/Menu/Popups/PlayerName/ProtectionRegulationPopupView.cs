/*
 * Shows a one-time agreement popup and lets the player send a prefilled mail. OnStart closes the
 * popup at once when the stored flag is 1; otherwise the agree toggle switches which continue
 * button is shown, and continuing stores the flag, passes newUser to OnGDPREnd and closes.
 * OnBtnMailClick fills localized subject and body templates with app, device and account details.
 */
using System;
using UnityEngine;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using PlayFab.ClientModels;

namespace EvmeTra.UI.Menu.Popups.PlayerName
{
    public class ProtectionRegulationPopupView : PopupView
    {
        /// <summary>
        /// PlayerPrefs key of the completion flag: OnContinueClick writes it as 1 and OnStart reads
        /// it.
        /// </summary>
        const string playerPrefsKey = "DAndDGDPRIsRead";

        [SerializeField]
        MainSceneConnection _mainSceneConnection;
        public MainSceneConnection MainSceneConnection
        {
            get
            {
                return _mainSceneConnection;
            }
        }

        [Header("Buttons")]
        [SerializeField]
        GameObject btnAgreeActive;

        [SerializeField]
        GameObject btnContinueEnable;

        [SerializeField]
        GameObject btnContinueDisable;

        public bool newUser;

        private bool isAgree = false;

        public Action<bool> OnGDPREnd;

        protected override void OnStart()
        {
            // A missing key reads as 0, so the popup shows until continue has been clicked once.
            int isRead = PlayerPrefs.GetInt(playerPrefsKey, 0);
            if (isRead == 1)
            {
                // Окно уже очитано, ничего не показываем
                Close();
                // Returning here skips base.OnStart for a popup that is already completed.
                return;
            }

            base.OnStart();

            btnAgreeActive.SetActive(isAgree);
            btnContinueEnable.SetActive(isAgree);
            btnContinueDisable.SetActive(!isAgree);
        }

        public void OnAgreeClick()
        {
            // Each click flips isAgree and the three objects follow it, so only one continue
            // button is visible at a time.
            isAgree = !isAgree;
            btnAgreeActive.SetActive(isAgree);
            btnContinueEnable.SetActive(isAgree);
            btnContinueDisable.SetActive(!isAgree);
        }

        public void OnContinueClick()
        {
            // Marks the popup done so that OnStart closes it on later runs.
            PlayerPrefs.SetInt(playerPrefsKey, 1);
            if (OnGDPREnd != null) OnGDPREnd(newUser);
            Close();
        }

        public void OnTerms1Click()
        {
            Application.OpenURL("http://termsofuse.publisher.example/tou_deploy_and_destroy_gdpr.html");
        }

        public void OnTerms2Click()
        {
            Application.OpenURL("http://termsofuse.publisher.example/tou_deploy_and_destroy_gdpr.html");
        }

        public void OnBtnMailClick()
        {
            string subject = MonoSingleton<CytaVan.Core.Localization>.Instance.GetValueByKey("email_subject_gdpr");
            string text = MonoSingleton<CytaVan.Core.Localization>.Instance.GetValueByKey("email_template");
            // Subject placeholders 0 to 3 receive the product name, the version, the first two
            // letters of the locale in upper case and the service id; Locale needs at least two
            // characters or Substring throws.
            string curLocale = MonoSingleton<CytaVan.Core.Localization>.Instance.Locale.Substring(0, 2).ToUpper();
            subject = string.Format(subject, Application.productName, Application.version, curLocale,
                                    CytaVan.AppsConfiguration.RES_SERVICE_ID);
            TimeZone timeZone = TimeZone.CurrentTimeZone;
            TimeSpan utcOffset = timeZone.GetUtcOffset(System.DateTime.Now);
            // Only whole hours of the local offset follow "UTC+", so a 3-hour offset gives UTC+3.
            string dateTimeUTC = System.DateTime.Now.ToString() + " UTC+" + utcOffset.Hours;
            text = string.Format(text, SystemInfo.deviceModel, SystemInfo.operatingSystem, Application.systemLanguage, dateTimeUTC);

            string accountType = string.Empty;
            // Nickname and PlayFab id are appended only when a logged-in user's info is available;
            // otherwise a placeholder line asks the sender to type the nickname.
            if (PlayFabManager.Instance != null && PlayFabManager.Instance.PlayFabLogin != null)
            {
                UserAccountInfo accountInfo = PlayFabManager.Instance.PlayFabLogin.LoggedInUserInfo;
                if (accountInfo != null)
                {
                    accountType += "Nickname: " + accountInfo.TitleInfo.DisplayName + "\n";
                    accountType += "SystemTag: " + accountInfo.PlayFabId + "\n";
                }
            }

            if (string.IsNullOrEmpty(accountType))
            {
                accountType += "[Please, enter your nickname here]\n";
            }
            text += accountType;

            PlatformUtil.ETShowMailComposer("gdpr@publisher.example", subject, text);
        }

        public override void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
