/*
 * Shows rich media when the app comes back from the background while the active scene is
 * MainScene. OnApplicationPause turns pausing into setting _showRichMedia and resuming into
 * checking it. Resume clears the flag even when another scene is active, so that resume shows
 * nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CytaVanSDK : MonoBehaviour
{	
	private bool _showRichMedia = false;

    private void Awake()
    {
        // DontDestroyOnLoad only applies to root objects, so a child instance is left to its
        // parent's lifetime.
        if(transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            UIApplicationDidEnterBackgroundNotification();
        }
        else
        {
            UIApplicationDidBecomeActiveNotification();
        }
    }

	public void UIApplicationDidBecomeActiveNotification()
	{
		Debug.Log("CytaVanSDK::UIApplicationDidBecomeActiveNotification " + _showRichMedia);
		
		if (_showRichMedia) 
		{
			string name = SceneManager.GetActiveScene().name;
			if ( name == "MainScene" )
			{
        		CytaVanSdkBinding.Instance.AMRichMediaShow(string.Empty);
			}
			_showRichMedia = false;
		}
	}

    public void UIApplicationDidEnterBackgroundNotification()
    {
        Debug.Log("CytaVanSDK::UIApplicationDidEnterBackgroundNotification " + _showRichMedia);
        _showRichMedia = true;
    }

    public void didChangeNetworkState(string networkStatus)
    {
        Debug.LogWarning("CytaVanSDK::didChangeNetworkState " + networkStatus);
    }
}
