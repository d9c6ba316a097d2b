/*
 * Receives notification callbacks as JSON strings on a persistent object and rebroadcasts the
 * unchanged strings through static events. Start asks the shared SDK binding to refresh push state
 * once this object is live.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class PushService : MonoBehaviour
{
	void Awake ()
	{
		// DontDestroyOnLoad works only on root objects, so a parented instance is left to live and
		// die with its scene.
		if(transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
	}

	void Start()
	{
		CytaVanSdkBinding.Instance.AMPushUpdate();
	}

	public static event Action<string> didReceiveRemoteNotificationEvent;
	public static event Action<string> didReceiveLocalNotificationEvent;
	public static event Action<string> didRegisterUserNotificationSettingsEvent;

	public void didReceiveRemoteNotification(string result)
	{
		// Input that is not valid JSON makes this throw, so subscribers are never called. A
		// literal "null" parses to null and goes straight to forwarding.
		var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

		if (json != null)
		{
			// The waking value is lowered after ToString, so a JSON true, whose ToString gives
			// "True", compares equal to "true". Without the key, both values fall back to the
			// defaults "false" and empty.
			var waking = json.ContainsKey("waking") ? json["waking"].ToString().ToLower() : "false";
			var message = json.ContainsKey("message") ? json["message"].ToString() : string.Empty;

			if (waking == "true" && !string.IsNullOrEmpty(message)) { /* Popup Not Supported */ }
		}

		// A null event means no subscribers are attached, so nothing is raised.
		if (didReceiveRemoteNotificationEvent != null)
		{
			didReceiveRemoteNotificationEvent(result);
		}
	}

	public void didReceiveLocalNotification(string result)
	{
		var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

		if (json != null)
		{
			var waking = json.ContainsKey("waking") ? json["waking"].ToString().ToLower() : "false";
			var message = json.ContainsKey("message") ? json["message"].ToString() : string.Empty;

			if (waking == "true" && !string.IsNullOrEmpty(message)) { /* Popup Not Supported*/ }
		}

		if (didReceiveLocalNotificationEvent != null)
		{
			didReceiveLocalNotificationEvent(result);
		}
	}

	public void didRegisterUserNotificationSettings(string result)
	{
		if (didRegisterUserNotificationSettingsEvent != null)
		{
			didRegisterUserNotificationSettingsEvent(result);
		}
	}
}
