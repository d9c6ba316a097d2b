/*
 * Drives local and remote push notifications for the app through a persistent singleton. On
 * creation it registers receive handlers, configures the CytaVan SDK and attaches the Android
 * notification controller as its strategy. It then starts a push session if the player has allowed
 * notifications, and cancels local pushes left from before. When the app is paused it cancels all
 * recorded pushes and schedules a new set: sixty reminder pushes with random texts, one every
 * three days, plus pushes for timers read from PlayFab player data. On resume it cancels them
 * again, and fire times that fall at night are moved to the next morning.
 */
using CytaVan.Common.Utils.PlayFab;
using UnityEngine;
using System;
using CytaVan.Core;
using CytaVan.Common.Utils.Singleton;

namespace CytaVan
{
    public class PushManager : DontDestroyMonoSingleton<PushManager>
    {

        /// <summary>
        /// Invoked once all sixty reminder pushes have been scheduled.
        /// </summary>
        public System.Action createShedulesPushNotificationsCallback;
        /// <summary>
        /// Invoked from StartSession when notifications are allowed, before the SDK push session
        /// starts.
        /// </summary>
        public System.Action customRegisterForPushNotifications;

        /// <summary>
        /// Notification controller that does all scheduling and cancelling. It is assigned in
        /// OnCreate, and StartSession, CreateLocalPush and CancelScheduledTasks need it.
        /// </summary>
        IPushController _strategy;
        /// <summary>
        /// Passed as the second argument of AMRichMediaStartSessionWithOptions.
        /// </summary>
        bool testMode = false;

        #region Monobehaviour

        protected override void OnCreate()
        {
            base.OnCreate();

            // регистрация обработчиков сообщения с сервера о новой локальной нотификации и удаленной тоже.
            PushService.didReceiveRemoteNotificationEvent += DidReceiveRemoteNotification;
            PushService.didReceiveLocalNotificationEvent += DidReceiveLocalNotification;

            // разрешаем push нотификации
            CytaVanSdkBinding.Instance.AMEnableApplicationNotification();
            // регистрируем апп на push серверах
            CytaVanSdkBinding.Instance.CytaVanSdkConfigure((int)AppsConfiguration.RES_SERVICE_ID, Service.pushServerApiKey);
            // запуск сессия на push серверах страна, города ...	
            CytaVanSdkBinding.Instance.AMRichMediaStartSessionWithOptions(true, testMode, null, "landscape");

            // Must be assigned before StartSession and CancelScheduledTasks below. StartSession
            // logs a warning and returns on a null strategy, and CancelScheduledTasks calls the
            // strategy directly.
            _strategy = gameObject.AddComponent<PushController_Android>();

            Debug.Log("PushManager::OnCreate ");

            StartSession();
            // Clears pushes recorded in an earlier run, so none stay scheduled while the app is
            // running.
            CancelScheduledTasks();
        }

        private void DidReceiveRemoteNotification(string result)
        {
            Debug.Log("PushManager::DidReceiveRemoteNotification " + result);
        }

        private void DidReceiveLocalNotification(string result)
        {
            Debug.Log("PushManager::DidReceiveLocalNotification " + result);
        }


        void OnApplicationPause(bool paused)
        {
            // Cancelling before scheduling keeps pushes from piling up over repeated pauses, so
            // each pause leaves one fresh set.
            if (paused)
            {
                CancelScheduledTasks();
                CreateSchedulePushes();
            }
            else
            {
                // On resume all recorded pushes are cancelled. A new set is made at the next
                // pause.
                CancelScheduledTasks();
            }
        }

        /// <summary>
        /// CreateSchedulePushes sets both of these fields before PlanningPushesWorker runs.
        /// </summary>
        private bool recreatePushNotifications = false;
        private int notificationIndex = 0;

        private void PlanningPushesWorker()
        {
            // Runs in one go. Indexes 0 to 59 give days 3, 6, ..., 180, so index 4 schedules a
            // push 15 days ahead.
            while (recreatePushNotifications && notificationIndex < 60)
            {
                ScheduleRandomBodyPush((notificationIndex + 1) * 3);
                notificationIndex++;
                // After the sixtieth push the flag is cleared and the callback fires once.
                if (notificationIndex >= 60)
                {
                    recreatePushNotifications = false;
                    if (createShedulesPushNotificationsCallback != null)
                    {
                        createShedulesPushNotificationsCallback();
                    }
                    Debug.Log("PushManager::PlanningPushesWorker Already Finished" + recreatePushNotifications);
                    break;
                }
            }
        }

        /// <summary>
        /// Localization keys. One is picked at random for each reminder push.
        /// </summary>
        private string[] _pushBodies = new string[]
        {
        	 "push_text_01"
            ,"push_text_02"
            ,"push_text_03"
            ,"push_text_04"
            ,"push_text_05"
        };

        // local keys
        string push_text_daily_bonus_ready = "push_text_daily_bonus_ready";
        string push_text_bm_update = "push_text_bm_update";
        string push_text_free_crate_ready = "push_text_free_crate_ready";
        string push_text_free_credits_ready = "push_text_free_credits_ready";
        string push_text_upgarde_finish = "push_text_upgarde_finish";
        string push_text_trial_over = "push_text_trial_over";


        void CreateSchedulePushes()
        {

            // The pref defaults to 0, so nothing is scheduled until AllowNotifications has stored
            // 1.
            int isAllowNotification = (PlayerPrefs.GetInt("isAllowNotification", 0));

            if (isAllowNotification == 0)
            {
                return; //if notifactions is not allow
            }


            recreatePushNotifications = true;

            Debug.Log("PushManager::CreateSchedulePushes " + recreatePushNotifications);

            notificationIndex = 0;

            // Reminder pushes are scheduled before the Localization check below, which gates only
            // the timer pushes.
            PlanningPushesWorker();

            if (Localization.IsAlive)
            {
                string aTitle = Localization.Instance.GetValueByKey("product_name");

                string tex_upgarde_finish = Localization.Instance.GetValueByKey(push_text_upgarde_finish);
                string tex_trial_over = Localization.Instance.GetValueByKey(push_text_trial_over);
                string tex_bm_update = Localization.Instance.GetValueByKey(push_text_bm_update);
                string tex_free_crate_ready = Localization.Instance.GetValueByKey(push_text_free_crate_ready);
                string tex_free_credits_ready = Localization.Instance.GetValueByKey(push_text_free_credits_ready);
                string tex_daily_bonus_ready = Localization.Instance.GetValueByKey(push_text_daily_bonus_ready);

                if (PlayFabManager.IsAlive && PlayFabManager.Instance.PlayFabStore != null)
                {
                    PlayerSettingsData data = PlayFabManager.Instance.PlayerSettings;
                    var gm = bl_UtilityHelper.GetGameManager;
                    // During the tutorial the timers are read from oldPlayerSettings instead of
                    // the current settings.
                    bool IsTutor = gm != null ? gm.IsTutor : false;
                    if (IsTutor)
                    {
                        data = PlayFabManager.Instance.PlayFabStore.oldPlayerSettings;
                    }
                    DateTime now = DateTime.Now;
                    if (data != null)
                    {
                        // LocalDateTimeDiff is added to the local now so it can be compared with
                        // the store's times. Each remaining span is then added to the plain local
                        // now to get the fire time.
                        var UTCDiff = PlayFabManager.Instance.PlayFabStore.LocalDateTimeDiff;
                        var bmContainer = PlayFabManager.Instance.PlayFabStore.GetItemFromInventory(data.Progress.CurBMContainer.ContainerId); //try get from inventory
                        if (bmContainer != null)
                        {
                            //перебой с интернетом может привести к бредовой дате окончания boosters.
                            TimeSpan timePassed = bmContainer.Expiration.Value - (now + UTCDiff);
                            // For example, an expiration 2 hours after now + UTCDiff gives a
                            // 2-hour span and a push at now + 2 hours, moved out of night hours.
                            // An expired container gets no push.
                            if (timePassed.TotalSeconds > 0)
                            {
                                CreateLocalPush(aTitle, tex_bm_update, String.Empty, (NightTimeCorrection(now.Add(timePassed))).ToLocalTime());
                            }
                        }
                        // Free crate and free credits use the same pattern, and only future times
                        // get a push.
                        var untilFreeCrate = data.Progress.FreeCrateTime.Subtract(now + UTCDiff);
                        if (untilFreeCrate.TotalSeconds > 0)
                        {
                            CreateLocalPush(aTitle, tex_free_crate_ready, String.Empty, (NightTimeCorrection(now.Add(untilFreeCrate))).ToLocalTime());
                        }
                        var untilFreeCredits = data.Progress.FreeCreditsTime.Subtract(now + UTCDiff);
                        if (untilFreeCredits.TotalSeconds > 0)
                        {
                            CreateLocalPush(aTitle, tex_free_credits_ready, String.Empty, (NightTimeCorrection(now.Add(untilFreeCredits))).ToLocalTime());
                        }
                        if (data.Progress.DailyBonus != null)
                        {
                            DateTime dbNow = PlayFabManager.Instance.PlayFabStore.ServerDateTime;
                            // Server time as seconds since 1970-01-01, which is the scale
                            // TimeLastRequest is compared on.
                            double ServerTime = dbNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                            // The daily bonus has a 24-hour cooldown. A request 10 hours ago
                            // (36000 s) leaves 86400 - 36000 = 50400 s, so the push fires 14 hours
                            // from now.
                            double db_cooldown = 86400 - (ServerTime - data.Progress.DailyBonus.TimeLastRequest);
                            if (db_cooldown > 0)
                            {
                                CreateLocalPush(aTitle, tex_daily_bonus_ready, String.Empty, (NightTimeCorrection(now.AddSeconds(db_cooldown))).ToLocalTime());
                            }
                        }
                        foreach (var weapon in data.Weapons)
                        {
                            if (weapon != null)
                            {
                                // Timestamp is checked first. TrialTimestamp is used only when
                                // Timestamp is not positive, so each weapon gets at most one push.
                                if (weapon.Timestamp > 0)
                                {
                                    var d = bl_UtilityHelper.GetDateTime(weapon.Timestamp);
                                    // The span to the timestamp is measured from the store's
                                    // UtcNow and then added to the local now.
                                    TimeSpan t = d.Subtract((PlayFabManager.Instance.PlayFabStore.UtcNow));
                                    CreateLocalPush(aTitle, tex_upgarde_finish, String.Empty, (NightTimeCorrection(now.Add(t))).ToLocalTime());
                                }
                                else if (weapon.TrialTimestamp > 0)
                                {
                                    var d = bl_UtilityHelper.GetDateTime(weapon.TrialTimestamp);
                                    TimeSpan t = d.Subtract((PlayFabManager.Instance.PlayFabStore.UtcNow));
                                    CreateLocalPush(aTitle, tex_trial_over, String.Empty, (NightTimeCorrection(now.Add(t))).ToLocalTime());
                                }
                            }
                        }
                        // Items are handled the same way as weapons, using each entry's Value.
                        foreach (var item in data.Items)
                        {
                            if (item.Value != null)
                            {
                                if (item.Value.Timestamp > 0)
                                {
                                    var d = bl_UtilityHelper.GetDateTime(item.Value.Timestamp);
                                    TimeSpan t = d.Subtract((PlayFabManager.Instance.PlayFabStore.UtcNow));
                                    CreateLocalPush(aTitle, tex_upgarde_finish, String.Empty, (NightTimeCorrection(now.Add(t))).ToLocalTime());
                                }
                                else if (item.Value.TrialTimestamp > 0)
                                {
                                    var d = bl_UtilityHelper.GetDateTime(item.Value.TrialTimestamp);
                                    TimeSpan t = d.Subtract((PlayFabManager.Instance.PlayFabStore.UtcNow));
                                    CreateLocalPush(aTitle, tex_trial_over, String.Empty, (NightTimeCorrection(now.Add(t))).ToLocalTime());
                                }
                            }
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Moves times from 21:00 to 08:59 into the 09:00 hour and keeps the minutes. For example,
        /// 22:30 gets 12 - 1 = 11 hours and becomes 09:30 the next day, and 03:40 gets 6 hours and
        /// becomes 09:40. All other times are returned unchanged.
        /// </summary>
        DateTime NightTimeCorrection(DateTime dt)
        {
            if (dt.Hour >= 21)
            {
                dt = dt.AddHours(12 - (dt.Hour - 21));
            }
            else if (dt.Hour < 9)
            {
                dt = dt.AddHours(9 - dt.Hour);
            }
            return dt;
        }

        private void ScheduleRandomBodyPush(int days)
        {
            DateTime now = System.DateTime.Now;
            string sound = string.Empty;
            // Zero or negative days schedule nothing, and an empty localized text is skipped too.
            if (days > 0)
            {
                now = NightTimeCorrection(now.AddDays(days));

                string bText = GetRandomNameBody();
                if (!string.IsNullOrEmpty(bText))
                {
                    CreateLocalPush(Localization.Instance.GetValueByKey("product_name"), bText, sound, now.ToLocalTime());
                }
            }
        }

        private string GetRandomNameBody()
        {
            // The upper bound is exclusive, so index runs from 0 to 4 for the five keys.
            int index = UnityEngine.Random.Range(0, _pushBodies.Length);
            string key = _pushBodies[index];
            return Localization.Instance.GetValueByKey(key);
        }

        void StartSession()
        {
            if (_strategy == null)
            {
                Debug.LogWarning("PushManager::StartSession. Create Strategy before start session");
                return;
            }

            // Only a stored value of exactly 1 starts the session.
            int isAllowNotification = (PlayerPrefs.GetInt("isAllowNotification", 0));
            Debug.Log("PushManager::StartSession is Notification Allowed: " + isAllowNotification);
            if (isAllowNotification == 1)
            {
                // Initialize is empty for PushController_Android.
                _strategy.Initialize();
                if (customRegisterForPushNotifications != null)
                {
                    customRegisterForPushNotifications();
                }
                // Starts the push session on the push servers with the app's service ID and keys.
                CytaVanSdkBinding.Instance.AMPushServiceStartSession((int)AppsConfiguration.RES_SERVICE_ID, Service.pushServerApiKey, Service.androidServerId);
            }
        }

        public void AllowNotifications()
        {
            int isAllowNotification = (PlayerPrefs.GetInt("isAllowNotification", 0));
            // Only the first call stores the permission and starts the session. Later calls do
            // nothing.
            if (isAllowNotification == 0)
            {
                PlayerPrefs.SetInt("isAllowNotification", 1);
                StartSession();
            }
        }
        public void PresentLocalNotificationNow(string alertAction, string alertBody, string soundName)
        {
            Debug.Log("PushManager::PresentLocalNotificationNow " + recreatePushNotifications);
            // The controller does not record this push, so CancelScheduledTasks does not remove
            // it.
            _strategy.PresentLocalNotificationNow(alertAction, alertBody, soundName);
        }

        public void CreateLocalPush(string alertAction, string alertBody, string soundName, System.DateTime fireDate)
        {
            // fireDate goes through ToLocalTime before the controller measures its delay from
            // DateTime.Now.
            _strategy.CreateLocalPush(alertAction, alertBody, soundName, fireDate.ToLocalTime());
        }


        public void CancelScheduledTasks()
        {
            Debug.Log("PushManager.CancelScheduledTasks()");
            // Cancels every ID the controller has recorded in PlayerPrefs.
            _strategy.CancelScheduledTasks();
        }

        #endregion
    }
}
