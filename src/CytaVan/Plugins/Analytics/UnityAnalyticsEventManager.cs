/*
 * Queues custom analytics events and sends them one at a time from a coroutine, waiting for
 * internet access and spacing sends by DefaultWaitTime seconds. AddEvent appends to the queue and
 * starts SendEvents only when no send loop is running, and isSending is cleared once the queue
 * drains. When the app pauses, unsent events are written to PlayerPrefs as JSON, and OnCreate
 * reloads and deletes them on the next start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Analytics;
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.Utils;
using Newtonsoft.Json;

namespace CytaVan.Plugins.Analytics
{
	/// <summary>
	/// Serialized with Newtonsoft.Json into PlayerPrefs; Parameters stays null for an event sent
	/// without data.
	/// </summary>
	[System.Serializable]
	public class UnityAnalyticsEventData
	{
		public string Name;
		public Dictionary<string, object> Parameters;
	}

	public class UnityAnalyticsEventManager : DontDestroyMonoSingleton<UnityAnalyticsEventManager>
	{
		public float DefaultWaitTime
		{
			get{return defaultWaitTime; }
			set{defaultWaitTime = value; }
		}

		bool IsSend
		{
			// Always true, so SendEvent always makes the Analytics call.
			get{return true; }
		}

		bool isSending;
		float timeLastSend;

		float defaultWaitTime = 0.2f;

		protected override void OnCreate ()
		{
			base.OnCreate ();

			if (PlayerPrefs.HasKey ("UnityAnalyticsEvents")) {
				// The key is removed right after loading so the same events are not restored
				// twice; a later pause writes the current queue back.
				events = JsonConvert.DeserializeObject<List<UnityAnalyticsEventData>> (PlayerPrefs.GetString ("UnityAnalyticsEvents"));
				PlayerPrefs.DeleteKey ("UnityAnalyticsEvents");
			}

			if (events == null) {
				events = new List<UnityAnalyticsEventData> ();
			}
		}

		List<UnityAnalyticsEventData> events;

		/// <summary>
		/// Add a event to try to send
		/// </summary>
		/// <param name="name">Name of the event</param>
		/// <param name="parameters">Data of the event</param>
		public void AddEvent(string name, Dictionary<string, object> parameters = null)
		{
			events.Add (new UnityAnalyticsEventData { Name = name, Parameters = parameters });
			if (!isSending) {
				isSending = true;
				StartCoroutine ("SendEvents");
			}
		}

		IEnumerator SendEvents()
		{
			while (events.Count > 0) {
				while (!CheckInternetService.Instance.IsInternetAvailable) {
					yield return null;
				}

				// limit the frequency of events
				float deltaTime = Time.realtimeSinceStartup - timeLastSend;
				// With the default 0.2 s and 0.05 s since the last send, the loop waits the
				// remaining 0.15 s before sending.
				if (deltaTime < defaultWaitTime)
				{
					yield return new WaitForSeconds (defaultWaitTime - deltaTime);
				}
				timeLastSend = Time.realtimeSinceStartup;

				// An event that fails for a transient reason stays at the head of the queue and is
				// retried on the next pass; any other failure drops it.
				// TooManyRequests pauses the whole queue for 3600 s.
				UnityAnalyticsEventData _event = events [0];
				AnalyticsResult result = SendEvent (_event.Name, _event.Parameters);
				if (result == AnalyticsResult.Ok) {
					events.Remove (_event);
				} else {
					Debug.LogWarning ("Send Event "+ _event.Name + " " + result);
					if(result == AnalyticsResult.TooManyRequests) 
					{
						yield return new WaitForSeconds (60 * 60);
					}
					else if (result != AnalyticsResult.NotInitialized)
					{
						events.Remove (_event);
					}
				}
			}
			isSending = false;

			// Clears any saved copy once the queue is empty, since everything it held has been
			// sent or dropped.
			if (PlayerPrefs.HasKey ("UnityAnalyticsEvents")) {
				PlayerPrefs.DeleteKey ("UnityAnalyticsEvents");
			}
		}

		AnalyticsResult SendEvent(string name, Dictionary<string, object> parameters)
		{
			if (!IsSend) 
				return AnalyticsResult.Ok;

			if (parameters == null) {
				return UnityEngine.Analytics.Analytics.CustomEvent (name);
			} else {
				return UnityEngine.Analytics.Analytics.CustomEvent (name, parameters);
			}
		}

		void OnApplicationPause(bool pause)
		{
			if (pause && events.Count > 0) {
				PlayerPrefs.SetString ("UnityAnalyticsEvents", JsonConvert.SerializeObject (events));
			}
		}
	}
}
