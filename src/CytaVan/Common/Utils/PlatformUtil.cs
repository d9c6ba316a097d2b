/*
 * Platform helpers that open external links through Application.OpenURL and show Android dialogs.
 * The rate-us flow stores a final answer in PlayerPrefs under "IsRateUs" so the popup stops
 * appearing, while "remind later" leaves it free to show again.
 */
using CytaVan.Core;
using UnityEngine;

namespace CytaVan.Common.Utils
{
    public static class PlatformUtil
    {
        public const string AppleId = "YOUR_APPLE_APP_ID";
        
        public static bool IsAmazon()
        {
           return false;
        }

        /// <summary>
        /// Address, subject and body are concatenated into the mailto link as given, with no URL
        /// encoding.
        /// </summary>
        public static void ETShowMailComposer(string adress, string subject, string body)
        {            
            Application.OpenURL("mailto:" + adress + "?subject=" + subject + "&body=" + body);
        }

        public static void ShowAlert(string title, string msg)
        {
            AndroidMessage.Create(title, msg);
        }
        
        /// <summary>
        /// PlayerPrefs.GetInt returns 0 for a missing key, so the popup keeps showing until the
        /// flag is 1. The completion handler is added here and removes itself after the first
        /// result it receives.
        /// </summary>
        public static void ShowRateUsPopUp()
        {
            if (PlayerPrefs.GetInt("IsRateUs") == 1)
                return;

            var title = Localization.GetValue("rateme_title", "rateme_title");
            var body = Localization.GetValue("rateme_body", "rateme_body");
            var okCaption = Localization.GetValue("rate_now_button_text", "rate_now_button_text");
            var laterCaption = Localization.GetValue("remind_me_later_button_text", "remind_me_later_button_text");
            var noCaption = Localization.GetValue("no_thanks", "no_thanks");
            
            AndroidRateUsPopUp rateUs = AndroidRateUsPopUp.Create(title, body, okCaption, laterCaption, noCaption);
            rateUs.appLink = "market://details?id=" + Application.identifier;
            
            AndroidRateUsPopUp.onRateUSPopupComplete += RateUSPopupComplete;
        }
        
        /// <summary>
        /// Rated and declined both set the flag so the popup is not offered again; remind leaves it
        /// unset.
        /// </summary>
        private static void RateUSPopupComplete(MessageState result)
        {
            switch (result)
            {
                case MessageState.RATED:
                    
                    PlayerPrefs.SetInt("IsRateUs", 1);
                    break;
                case MessageState.REMIND:
                    Debug.Log("REMIND button pressed");

                    break;
                case MessageState.DECLINED:
                    
                    PlayerPrefs.SetInt("IsRateUs", 1);
                    break;
            }

            AndroidRateUsPopUp.onRateUSPopupComplete -= RateUSPopupComplete;
        }

        public static void OpenAppStore()
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
    }
}
