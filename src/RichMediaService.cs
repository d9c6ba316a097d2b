/*
 * Keeps a root instance alive across scenes and relays each rich-media callback string, unchanged,
 * to its matching static event. The shown and closed callbacks also log the string.
 */
using System;
using UnityEngine;

public class RichMediaService : MonoBehaviour
{
	void Awake ()
	{
		if(transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
	}

	public static event Action<string> willShowEvent;
	public static event Action<string> didShowEvent;
	public static event Action<string> didCloseEvent;

	public void willShow(string result)
	{
		// A null event means nobody has subscribed, so the callback is dropped silently.
		if (willShowEvent != null)
		{
			willShowEvent(result);
		}
	}

	public void didShow(string result)
	{
		Debug.Log("RichMediaService didShow "+ result);
		if (didShowEvent != null)
		{
			didShowEvent(result);
		}
	}

	public void didClose(string result)
	{
		Debug.Log("RichMediaService didClose " + result);
		if (didCloseEvent != null)
		{
			didCloseEvent(result);
		}
	}
}
