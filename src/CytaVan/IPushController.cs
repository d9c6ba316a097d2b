using System;

namespace CytaVan
{
    /// <summary>
    /// A platform's local notifications, as PushManager drives them.
    /// </summary>
    public interface IPushController
    {
        void Initialize();

        void CreateLocalPush(string alertAction, string alertBody, string soundName, DateTime fireDate);

        void PresentLocalNotificationNow(string alertAction, string alertBody, string soundName);

        /// <summary>
        /// Cancels every notification that CreateLocalPush scheduled, in this run or an earlier one.
        /// </summary>
        void CancelScheduledTasks();
    }
}
