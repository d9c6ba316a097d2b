/*
 * Sends game analytics events to Flurry and Facebook, registers with AppsFlyer, and relays
 * AppsFlyer in-app receipt validation results to callbacks supplied by the caller. Unity calls the
 * static Init after load, which starts the trackers and logs launch milestones. The Track methods
 * map game values to event names. They pass them either to LogEventParams, which sends on every
 * call, or to LogEventParamsOnce, which keeps a PlayerPrefs flag per event text so that text is
 * sent at most once while the flag exists. Validation keeps one pending pair of static callbacks,
 * which the named listener methods invoke and then clear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Facebook;
using System;
using UnityEngine.Analytics;
using KHD;

namespace CytaVan.Plugins
{
	[AppSingleton]
    public class AnalyticsManager: DontDestroyMonoSingleton<AnalyticsManager>
    {
        public string currentLevel = string.Empty;
        string _oldSceneName;
        bool _debugLog = false;
        public bool multiplayerWithBot;

        /// <summary>
        /// Local time recorded by Initialize; GetSecondsFromStart measures elapsed time from it.
        /// </summary>
        DateTime _initialDateTime;

        /// <summary>
        /// Unity invokes this static method automatically once the runtime loads (after the first
        /// scene by default), so Initialize runs without any scene setup.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            AnalyticsManager.Instance.Initialize();
        }

        public void Initialize()
        {
            _initialDateTime = DateTime.Now;
            AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID("YOUR_APPSFLYER_APP_ID");

            // The listener calls back by GameObject name and method name, so these strings must
            // keep matching onInAppBillingSuccess and onInAppBillingFailure below, and the
            // object's name must stay reachable.
            AppsFlyer.createValidateInAppListener(this.gameObject.name, "onInAppBillingSuccess", "onInAppBillingFailure");
        
            Debug.Log("AppsFlyerId = " + AppsFlyer.getAppsFlyerId());

            FlurryAnalytics.Instance.SetAppVersion(Application.version);
            FlurryAnalytics.Instance.StartSession("YOUR_FLURRY_API_KEY", "YOUR_ANALYTICS_OPENUDID", true);

            // Both milestones go through LogEventParamsOnce, so repeated launches send each at
            // most once; the tutorial event fires on the first launch where the TutorialComplete
            // pref is 1.
            if (PlayerPrefs.GetInt("TutorialComplete") == 1)
                LogEventParamsOnce("Tutor Completed");
            
            LogEventParamsOnce("First Launch");
        }

        public void Track2ndSlot(string type)
        {
            // Only "MedKit" and "Grenade" produce an event; any other type is ignored.
            if (type == "MedKit")
            {
                LogEventParamsOnce("2nd slot for medikits");
            }
            else if(type == "Grenade")
            {
                LogEventParamsOnce("2nd slot for grenades");
            }
        }

        public void TrackAdWatch(string value)
        {
            // Sent on every call, unlike the once-only trackers, so each ad watch is counted.
            LogEventParams("Ad Watch", value);
        }

        public void TrackIPSelected(string value)
        {
            LogEventParamsOnce("IP Selected", value);
        }

        public void TrackIPDeployed(int idIP)
        {
            string value = String.Empty;
            // Ids other than 0 and 1 leave value empty, so the event is sent as plain "IP
            // Deployed" with no suffix.
            switch(idIP)
            {
                case 0:
                    value = "Awesome";
                    break;
                case 1:
                    value = "Divergent";
                    break;
                default:
                    break;
            }

            LogEventParams("IP Deployed", value);
        }

      public void TrackUserMoreThanOneIP()
      {
        // Counts calls in PlayerPrefs and stops after 3. A stored 0 becomes 1. A stored 1 becomes
        // 2 and logs the event. A stored 2 becomes 3. From 3 on, the method returns early.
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

      public void Track2ndItemAssembled()
      {
        LogEventParamsOnce("2nd Item Assembled");
      }

      public void TrackAccountCreationSuccess()
      {
        LogEventParamsOnce("Account Creation Success");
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

        public void TrackGuns(string value)
        {
            // Maps known weapon ids to readable labels, each logged once; both rifle-1 ids also
            // log the first-rifle milestone, and an unknown id logs nothing.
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

		public void TrackArmor(string value)
		{
            // Checks run in order and the first match wins; several armor keys share one label, so
            // once that label is sent, another key with the same label sends nothing. An unmatched
            // value logs nothing.
            if (value == "Awesome::BodyArmor::Armor2" || value == "Divergent::BodyArmor::Armor1")
            {
                LogEventParamsOnce("Armor", "BodyArmor 1");
            }
            else if (value == "Awesome::BodyArmor::Armor3" || value == "Divergent::BodyArmor::Armor2")
            {
                LogEventParamsOnce("Armor", "BodyArmor 2");
            }
            else if (value == "Divergent::BodyArmor::Armor3")
            {
                LogEventParamsOnce("Armor", "BodyArmor 3");
            }
            else if (value == "Divergent::BodyArmor::Armor4")
            {
                LogEventParamsOnce("Armor", "BodyArmor 4");
            }
            else if (value == "Awesome::LegsArmor::Armor2" || value == "Divergent::LegsArmor::Armor1")
            {
                LogEventParamsOnce("Armor", "LegArmor 1");
            }
            else if (value == "Awesome::LegsArmor::Armor3" || value == "Divergent::LegsArmor::Armor2")
            {
                LogEventParamsOnce("Armor", "LegArmor 2");
            }
            else if (value == "Divergent::LegsArmor::Armor3")
            {
                LogEventParamsOnce("Armor", "LegArmor 3");
            }
            else if (value == "Divergent::LegsArmor::Armor4")
            {
                LogEventParamsOnce("Armor", "LegArmor 4");
            }
		}

		public void TrackLevel(int levelId)
		{
			// Sent on every call with the id appended to "DivLevel"; level 4 gives the event name
			// "Level: DivLevel4".
			LogEventParams("Level", "DivLevel" + levelId);
		}

        public void TrackKills(int kills)
        {
			// Picks the bracket whose lower bound kills reaches and logs that bound once. For
			// example, 7 kills falls in 5 to 9 and logs "Kills: 5". Zero or negative counts log
			// nothing, and 550 or more logs the over label.
			if (kills >= 1 && kills < 3)
			{
				LogEventParamsOnce("Kills", "1");
			}
			else if (kills >= 3 && kills < 5)
			{
				LogEventParamsOnce("Kills", "3");
			}
			else if (kills >= 5 && kills < 10)
			{
				LogEventParamsOnce("Kills", "5");
			}
			else if (kills >= 10 && kills < 30)
			{
				LogEventParamsOnce("Kills", "10");
			}
			else if (kills >= 30 && kills < 50)
			{
				LogEventParamsOnce("Kills", "30");
			}
			else if (kills >= 50 && kills < 100)
			{
				LogEventParamsOnce("Kills", "50");
			}
			else if (kills >= 100 && kills < 200)
			{
				LogEventParamsOnce("Kills", "100");
			}
			else if (kills >= 200 && kills < 300)
			{
				LogEventParamsOnce("Kills", "200");
			}
			else if (kills >= 300 && kills < 400)
			{
				LogEventParamsOnce("Kills", "300");
			}
			else if (kills >= 400 && kills < 500)
			{
				LogEventParamsOnce("Kills", "400");
			}
			else if (kills >= 500 && kills < 550)
			{
				LogEventParamsOnce("Kills", "500");
			}
            else if(kills >= 550)
            {
                LogEventParamsOnce("Kills", "Over 500 Kills");
            }
		}

        public void TrackWins(int wins)
        {
            // Only exact milestone counts log; 15 wins logs nothing, and each milestone is
            // once-only, so reaching 10 again sends nothing.
            switch (wins)
            {
                case 10:
                    LogEventParamsOnce("Wins", "10");
                    break;
                case 20:
                    LogEventParamsOnce("Wins", "20");
                    break;
                case 30:
                    LogEventParamsOnce("Wins", "30");
                    break;
                case 40:
                    LogEventParamsOnce("Wins", "40");
                    break;
                case 50:
                    LogEventParamsOnce("Wins", "50");
                    break;
                case 60:
                    LogEventParamsOnce("Wins", "60");
                    break;
                case 70:
                    LogEventParamsOnce("Wins", "70");
                    break;
                case 80:
                    LogEventParamsOnce("Wins", "80");
                    break;
                case 90:
                    LogEventParamsOnce("Wins", "90");
                    break;
                case 100:
                    LogEventParamsOnce("Wins", "100");
                    break;
                case 120:
                    LogEventParamsOnce("Wins", "120");
                    break;
                case 150:
                    LogEventParamsOnce("Wins", "150");
                    break;
                case 170:
                    LogEventParamsOnce("Wins", "170");
                    break;
                case 200:
                    LogEventParamsOnce("Wins", "200");
                    break;
                case 250:
                    LogEventParamsOnce("Wins", "250");
                    break;
            }
        }
            

        protected override void OnReleaseResource()
        {
            // nothing to do
        }

        public int unix_timestamp()
        {
            // Seconds elapsed since the Unix epoch, taken from UtcNow and truncated to int.
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        }

        public int GetSecondsFromStart()
        {
            // Uses local time on both sides, matching how _initialDateTime was stored.
            return (int)(DateTime.Now - _initialDateTime).TotalSeconds;
        }

        public int GetMinutesFromFirstStart()
        {
            // Integer division drops partial minutes (150 s gives 2); if FIRST_LAUNCH_TIMESTAMP
            // was never stored, the default 0 makes this the minutes since the epoch.
            return (unix_timestamp() - PlayerPrefs.GetInt("FIRST_LAUNCH_TIMESTAMP",0))/60;
        }

        /// <summary>
        /// Static callbacks shared by the class; only one validation can be pending, because a new
        /// AppsFlyerValidatePurchase call replaces callbacks not yet invoked.
        /// </summary>
        static Action _validateSuccess = null;
        static Action<string> _validateFailed = null;
        #region AppsFlyer Purchase validation
        public void AppsFlyerValidatePurchase(string publicKey,
            string originalJSON,
            string signature,
            string price,
            string currency,
            Dictionary<string, string> extraParams,
            Action validateSuccess,
            Action<string> validateFailed)
        {
            // Callbacks are stored before the validation call so the listener finds them whenever
            // the result arrives.
            _validateSuccess = validateSuccess;
            _validateFailed = validateFailed;
                
            string key = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

            AppsFlyer.validateReceipt(key, originalJSON, signature, price, currency, null);
        }

        public void onInAppBillingSuccess()
        {
            Debug.Log("GoogleMarketStrategy_ANP::onInAppBillingSuccess Success");
            // The success callback runs only if set; both fields are cleared afterwards so a later
            // result cannot fire them again.
            if(_validateSuccess != null)
            {
                _validateSuccess();
            }

            _validateSuccess = null;
            _validateFailed = null;
        }

        public void onInAppBillingFailure(string error)
        {
            Debug.Log("GoogleMarketStrategy_ANP::onInAppBillingFailure Failure " + error);
            // Same pattern as success: the error text goes to the failure callback, then both
            // fields are cleared.
            if(_validateFailed != null)
            {
                _validateFailed(error);
            }
            _validateSuccess = null;
            _validateFailed = null;
        }

        #endregion

        public void LogEventParams(string eventName, string value = "")
        {
            Debug.Log("Event" + eventName + (!string.IsNullOrEmpty(value) ? ": " + value : string.Empty));
            // When value is non-empty, the sent name becomes "name: value", e.g. "Ad Watch: x";
            // the same text goes to Flurry without parameters and to Facebook as an app event.
            eventName += !string.IsNullOrEmpty(value) ? ": " + value : string.Empty;
            FlurryAnalyticsLogEventParams(eventName, null);

            FacebookController.Instance.LogAppEvent(eventName);
        }
           
        void LogEventParamsOnce(string eventName, string value = "")
        {
            // The PlayerPrefs key is the final event text prefixed with "Event ", so each
            // name/value pair is tracked separately: "Kills" with "5" and "Kills" with "10" are
            // two keys.
            string key = "Event " + eventName + (!string.IsNullOrEmpty(value) ? ": " + value : string.Empty);
            if(!PlayerPrefs.HasKey(key))
            {
                LogEventParams(eventName, value);
                // The flag is written after sending; while the key exists, the same event is never
                // sent again.
                PlayerPrefs.SetInt(key, 1);
            }
        }

        public void InAppPurchased(string inAppID)
        {
        }

        public void TrackPurchase(string eventName, string inAppID, string state)
        {
        }

        public static void LogException(string description, bool isFatal = false)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("Desription", description);
            dict.Add("isFatal", isFatal.ToString());
            
        }

        public static void LogScene(string screenName)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("sceneOpened", screenName);
        }

        public static void LogEvent(string category, string action, string label = "", int value = 0)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("action", action);
            dict.Add("label", label);
            dict.Add("value", value.ToString());

        }

        public static void LogInApp(string transactionId, string name, string SKU, float price, int quantity = 1, string category = "", string currencyCode = "")
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("transactionId", transactionId);
            dict.Add("productName", name);
            dict.Add("productId", SKU);
            dict.Add("price", price.ToString());
            dict.Add("currencyCode", currencyCode);

            // Only the "BuyServerSuccess" category sends an af_purchase event; revenue is the
            // price cast to int, so 4.99 is sent as "4".
            if (category == "BuyServerSuccess")
            {
                Dictionary<string, string> dict2 = new Dictionary<string, string>();
                dict2.Add("af_revenue", ((int)price).ToString());
                dict2.Add("af_content_type", "inApps");
                dict2.Add("af_content_id", SKU);
                dict2.Add("af_currency", currencyCode);
                dict2.Add("af_quantity", "1");
                
                Debug.Log("Send InApp Analytics To AppsFlyer");
                AppsFlyer.trackRichEvent("af_purchase", dict2);
            }
        }

#region UnityAnalytics

        static void UnityAnalyticsLogEventParams(string eventName, Dictionary<string, string> dict)
        {
            IDictionary<string, object> eventInfo = new Dictionary<string, object>();
            // Copies the string pairs into an object-valued dictionary, the shape
            // Analytics.CustomEvent takes; a null dict would throw at the foreach.
            foreach (var pair in dict)
            {
                eventInfo.Add(pair.Key, pair.Value);
            }
            Analytics.CustomEvent(eventName, eventInfo);
        }

#endregion

#region FlurryAnalytics
        static void FlurryAnalyticsLogEventParams(string eventName, Dictionary<string, string> dict)
        {
            // A null dict, which is what LogEventParams passes, logs a plain event; otherwise the
            // pairs go as parameters.
            if (dict == null)
            {
                FlurryAnalytics.Instance.LogEvent(eventName);
            }
            else
            {
                FlurryAnalytics.Instance.LogEventWithParameters(eventName, dict);
            }
        }
#endregion
    
#region Unity Purchasing

        static void UnityAnalyticsLogTransaction(string productId, decimal price, string currency, string receipt, string signature)
        {
            // Forwards the transaction details unchanged to Unity Analytics.
            Analytics.Transaction(productId, price, currency, receipt, signature);
        }
#endregion
    }
}
