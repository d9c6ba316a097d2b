/*
 * Plays Unity rewarded video ads. Initialize must run first, because it builds the ShowOptions
 * whose callback is HandleShowResult. ShowRewardedVideo mutes the game and starts an ad, and
 * HandleShowResult restores the sound and raises OnRewardedVideoFinishedEvent only when the view
 * finished.
 */
using UnityEngine;
using UnityEngine.Advertisements;

using CytaVan.Common.Utils.Singleton;

public class AdsManager : DontDestroyMonoSingleton<AdsManager> {
	
	bool isShowing;
	public bool IsShowing
	{
		get{ return isShowing; }
		set{ isShowing = value; }
	}

	public bool IsInit;

	public System.Action OnRewardedVideoFinishedEvent;
	public System.Action OnRewardedVideoIsNotReady;


	ShowOptions options;
	string gameId = "YOUR_UNITY_ADS_GAME_ID";

	public void Initialize () {
		if (IsInit) {
			return;
		}
		// Set before the support check, so on an unsupported platform later calls still return
		// early and options stays null.
		IsInit = true;
		if (Advertisement.isSupported) {
			options = new ShowOptions();
			options.resultCallback = HandleShowResult;
			Advertisement.Initialize(gameId);
		}
	}

	public void ShowRewardedVideo() {

		if (Advertisement.IsReady ("rewardedVideo")) {
			// isShowing blocks a second Show while an ad is on screen, and only HandleShowResult
			// clears it.
			if (!isShowing) {
				Debug.Log ("ShowRewarded");
				AudioListener.volume = 0;
				isShowing = true;
				Advertisement.Show ("rewardedVideo", options);
			}
		} else {
			if (OnRewardedVideoIsNotReady != null) {
				OnRewardedVideoIsNotReady.Invoke ();
			}
		}                                                       
	}

	private void HandleShowResult (ShowResult result)
	{
		// Runs for every result, so a skipped or failed ad also unmutes the audio and allows the
		// next ad.
		isShowing = false;
		AudioListener.volume = 1;

		if (result == ShowResult.Finished) {
			Debug.Log ("Video completed - Offer a reward to the player");
			if (OnRewardedVideoFinishedEvent != null) {
				OnRewardedVideoFinishedEvent.Invoke ();
			}
		} else if (result == ShowResult.Skipped) {
			Debug.LogWarning ("Video was skipped - Do NOT reward the player");
				
		} else if (result == ShowResult.Failed) {
			Debug.LogError ("Video failed to show");
		}
	}
}
