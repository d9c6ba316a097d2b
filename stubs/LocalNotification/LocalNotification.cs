// Stand-in for the Android local-notification plugin (LocalNotification): nothing is posted to a
// device; the scheduled notifications are kept in a list that tests read, until cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public sealed class Notification
    {
        public int Id;
        public DateTime FireTime;
        public string Title;
        public string Message;
        public bool Sound;
        public string SoundName;
    }

    /// <summary>The notifications scheduled and not cancelled, in the order they were sent.</summary>
    public static readonly List<Notification> Scheduled = new List<Notification>();

    private static int _lastId;

    static LocalNotification()
    {
        UnityEngine.StandIn.Engine.ResetHook += () =>
        {
            Scheduled.Clear();
            _lastId = 0;
        };
    }

    /// <summary>Schedules a notification after the delay; returns its id (never 0).</summary>
    public static int SendNotification(TimeSpan delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights,
        string bigIcon, string soundName, string channel)
    {
        var n = new Notification { Id = ++_lastId, FireTime = DateTime.Now + delay, Title = title, Message = message, Sound = sound, SoundName = soundName };
        Scheduled.Add(n);
        return n.Id;
    }

    public static void CancelNotification(int id)
    {
        Scheduled.RemoveAll(n => n.Id == id);
    }
}
