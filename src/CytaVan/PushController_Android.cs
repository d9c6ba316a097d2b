/*
 * Keeps the IDs of scheduled Android local notifications in PlayerPrefs so they can be cancelled
 * later, even after a restart. CreateLocalPush sends a notification and adds its nonzero ID to the
 * stored list, and CancelScheduledTasks reloads that list, cancels each entry and clears the
 * stored key. Every change follows the same order: load from PlayerPrefs, change the in-memory
 * list, save it back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CytaVan
{
    public class PushController_Android : MonoBehaviour, IPushController
    {

        /// <summary>
        /// PlayerPrefs key that holds the IDs as one comma-separated string, for example
        /// "12,40,41".
        /// </summary>
        private string NIDs_key = "PushController_Android_NIDs";
        /// <summary>
        /// In-memory copy of the stored IDs. Each load replaces it.
        /// </summary>
        private List<string> notificationIds = new List<string>();


        #region IPushController Members

        public void CancelScheduledTasks()
        {
            LoadPendingNotifications();
            for (int i = 0; i < notificationIds.Count; i++)
            {
                int result = 0;
                // Entries that do not parse, or that parse to 0, are skipped and not cancelled.
                if (int.TryParse(notificationIds[i], out result) && result != 0)
                {
                    LocalNotification.CancelNotification(result);
                }
            }
            notificationIds.Clear();
            SaveNotificationIds();
        }

        public void CreateLocalPush(string alertAction, string alertBody, string soundName, System.DateTime fireDate)
        {

            // The delay is fireDate minus the current local time.
            System.TimeSpan sendingSpan = (fireDate - System.DateTime.Now);

            int notificationId = LocalNotification.SendNotification(sendingSpan, alertAction, alertBody, new Color32(0, 0, 0, 0), !string.IsNullOrEmpty(soundName), true, true, "notify_icon_big", soundName, "default");

            // An ID of 0 is not recorded, so CancelScheduledTasks can never cancel that
            // notification.
            if (notificationId != 0)
            {
                // Reloading first keeps IDs saved in an earlier session in the list, so the save
                // below does not drop them.
                LoadPendingNotifications();
                notificationIds.Add(notificationId.ToString());
                SaveNotificationIds();
            }
        }
        public void PresentLocalNotificationNow(string alertAction, string alertBody, string soundName)
        {
            // It is sent with zero delay and its ID is not recorded, so CancelScheduledTasks does
            // not cancel it.
            LocalNotification.SendNotification(System.TimeSpan.FromSeconds(0), alertAction, alertBody, new Color32(0, 0, 0, 0), !string.IsNullOrEmpty(soundName), true, true, "notify_icon_big", soundName, "default");
        }
        #endregion

        #region IController Members

        public void Initialize()
        {
        }

        #endregion

        private void SaveNotificationIds()
        {
            // An empty list deletes the key instead of storing an empty string.
            if (notificationIds.Count == 0)
            {
                PlayerPrefs.DeleteKey(NIDs_key);
                return;
            }
            PlayerPrefs.SetString(NIDs_key, string.Join(",", notificationIds.ToArray()));
        }

        private void LoadPendingNotifications()
        {
            notificationIds.Clear();
            string registeredNotifications = PlayerPrefs.GetString(NIDs_key, string.Empty);
            if (!string.IsNullOrEmpty(registeredNotifications))
            {
                // Splitting on ',' restores the list that SaveNotificationIds wrote.
                notificationIds = new List<string>(registeredNotifications.Split(new char[]{','} ) );
            }
        }
    }
}
