/*
 * Runs the splash screen. On start it reads the device quality template, touches the Facebook
 * controller, bumps a notification counter, and configures and activates the Play Games platform.
 * It then checks Google Play Services and the Play Games app before starting an async load of the
 * next scene. If a check fails, an Android error popup shows and hasError is set, and
 * OnApplicationPause retries the check when the app returns to the foreground. LoadNextScene holds
 * scene activation until loading reaches its ready point and a minimum display time has passed;
 * the skip button can release activation early once that point is reached.
 */
using System.Collections;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using CytaVan.Core.Facebook;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvmeTra.UI.Game.SplashScreen
{
    public class SplashController : UIController<SplashView> 
    {
        /// <summary>
        /// Scene loaded when the TutorialComplete preference is 0 or unset.
        /// </summary>
        [System.NonSerialized]
        public static string TutorSceneName = "Tutorial";

        /// <summary>
        /// Pending scene load, set by LoadNextScene; a non-null value also stops a second load from
        /// starting.
        /// </summary>
        AsyncOperation op;
		QualityTemplate _curDevicePerforms;

        /// <summary>
        /// Values compared against the integer from
        /// GoogleApiAvailability.isGooglePlayServicesAvailable; any code not listed here falls to
        /// the generic unavailable message.
        /// </summary>
        private enum IsPlayServicesAvailableResult
        {
            Success = 0,
            ServiceMissing = 1,
            UpdateServiceRequired = 2,
            ServiceDisabled = 3,
            ServiceUpdating = 18,
            ServiceInvalid = 9
        }

        protected override void OnStart()
        {
            base.OnStart();
            _curDevicePerforms = DontDestroyMonoSingleton<QualityController>.Instance.GetDevicePerforms();
            var fb = DontDestroyMonoSingleton<FacebookController>.Instance;
			Debug.Log("Initialize facebook " + fb);
			// Counts launches up to a cap of 2: the first run stores 1, the second stores 2, and
			// later runs leave it at 2.
			int allowNotificationsFlag = PlayerPrefs.GetInt("AllowNotificationsFlag", 0);

			if (allowNotificationsFlag < 2) {
				allowNotificationsFlag++;
				PlayerPrefs.SetInt("AllowNotificationsFlag", allowNotificationsFlag);
			}
			// Resets the bar before loading starts; views without a progress bar skip every bar
			// update.
			if (View.progress != null)
				View.progress.size = 0;

			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
				// requests an ID token be generated.
				// This OAuth token can be used to
				// identify the player to other services such as Firebase.
				.RequestServerAuthCode(false)
				.RequestIdToken()
				.Build();
			// The platform is initialized with the config before Activate, and both happen before
			// the availability check.
			PlayGamesPlatform.InitializeInstance(config);
			PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
			PlayGamesPlatform.Activate();

            // The scene load starts only when both checks pass; otherwise hasError waits for
            // OnApplicationPause to retry.
            hasError = !CheckPlayServicesAvailable();
            if (!hasError)
                StartCoroutine(LoadNextScene(View.waitTimeSec));
		}

        /// <summary>
        /// True while the last availability check failed; only then does a resume rerun the check.
        /// </summary>
        private bool hasError = false;

        /// <summary>
        /// On resume (pauseStatus false) after a failed check, the check runs again and loading
        /// starts if it now passes; a resume with no error does nothing.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                if (hasError)
                {
                    hasError = !CheckPlayServicesAvailable();
                    if (!hasError)
                        StartCoroutine(LoadNextScene(View.waitTimeSec));
                }
            }
        }

        private bool CheckPlayServicesAvailable()
        {
            int isPlayServicesAvailableResult = IsPlayServicesAvailable();
            string ErrorMessage = string.Empty;
            // Success leaves ErrorMessage empty; every other code, known or not, sets a message so
            // the method returns false.
            if (isPlayServicesAvailableResult == (int)IsPlayServicesAvailableResult.Success)
            {
                Debug.Log("IsPlayServicesAvailableResult.Success");
            }
            else if (isPlayServicesAvailableResult == (int)IsPlayServicesAvailableResult.ServiceMissing)
            { 
                ErrorMessage = "Google Play Services are missing on your device.";
            }
            else if (isPlayServicesAvailableResult == (int)IsPlayServicesAvailableResult.UpdateServiceRequired)
            {
                ErrorMessage = "Please update your Google Play Services.";
            }
            else if (isPlayServicesAvailableResult == (int)IsPlayServicesAvailableResult.ServiceDisabled)
            {
                ErrorMessage = "Google Play Services disabled on your device.";
            }
            else if (isPlayServicesAvailableResult == (int)IsPlayServicesAvailableResult.ServiceUpdating)
            {
                ErrorMessage = "Google Play Services are updating.";
            }
            else if (isPlayServicesAvailableResult == (int)IsPlayServicesAvailableResult.ServiceInvalid)
            {
                ErrorMessage = "Google Play Services are invalid.";
            }
            else
            {
                ErrorMessage = "Google Play Services are unavailable.";
            }

            // Play Services problems return here, before the Play Games app check runs.
            if (ErrorMessage != string.Empty)
            {
                AndroidMessage.Create("Error", ErrorMessage);
                return false;
            }
			
            // This popup carries an Install button, and the completion handler is subscribed so
            // the store page opens when the popup finishes.
            if (!IsPlayGamesInstalled())
            {
                am = AndroidMessage.Create("Error", "Google Play Games application is missing on your device. Please install it.", "Install");
				AndroidMessage.onMessagePopupComplete += OnMessagePopupComplete;
				return false;
            }
			return true;
        }

        AndroidMessage am = null;

        /// <summary>
        /// Runs for any popup state, then unsubscribes itself so it fires once per subscription.
        /// </summary>
        private void OnMessagePopupComplete(MessageState state)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.google.android.play.games");
            AndroidMessage.onMessagePopupComplete -= OnMessagePopupComplete;
        }

        /** Returns true if the Google Play Games application is installed. */
        public bool IsPlayGamesInstalled()
        {
            // Reaches the Android PackageManager through Unity's current activity over JNI.
            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject pm = unityActivity.Call<AndroidJavaObject>("getPackageManager");
			AndroidJavaObject launchIntent = null;
			// A failed JNI call is logged and treated like a missing app, so the method returns
			// false instead of throwing.
			try{
				launchIntent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage", "com.google.android.play.games");
			}catch(System.Exception e){
				Debug.LogWarning(e.ToString());
			}
            // A null launch intent means no launchable app exists for that package.
            bool installed = !(launchIntent == null);
            Debug.Log("Is Play Games installed: " + installed);
            return installed;
        }

        public int IsPlayServicesAvailable()
        {
            AndroidJavaClass playServices = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
            AndroidJavaObject instance = playServices.CallStatic<AndroidJavaObject>("getInstance");

            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

            // Returns the raw status code, which CheckPlayServicesAvailable maps to messages.
            int result = instance.Call<int>("isGooglePlayServicesAvailable", unityActivity);
            return result;
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            // Subscribing on enable and unsubscribing on disable keeps one handler attached per
            // enabled period.
            View.OnSplashBtnSkipClickEvent += OnSplashBtnSkipClick;
            ShowHintText();
		}
        
        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnSplashBtnSkipClickEvent -= OnSplashBtnSkipClick;
        }

        private void ShowHintText()
        {
            string textHintKey = "preload_hint_001";
            // Random.Range with int arguments excludes the upper bound, so keys run from
            // preload_hint_001 to preload_hint_006; for example, a roll of 3 gives
            // preload_hint_003.
            var randHint = UnityEngine.Random.Range(1, 7);
            textHintKey = "preload_hint_00" + randHint.ToString();
            View.hintText.GetComponent<LocalizationTextUI>().LocalizationKey = textHintKey;
        }

        private void OnSplashBtnSkipClick()
        {
            if (op != null)
            {
                // Unity reports progress 0.9 once loading is done but activation is held, so 0.899
                // tests for that point; taps before it are ignored.
                if (op.progress >= 0.899f)
                {
					// Stops LoadNextScene so it no longer touches the bar or activation after the
					// skip.
					StopAllCoroutines();
                    op.allowSceneActivation = true;
                }
            }
        }

        IEnumerator LoadNextScene(float waitTimeSec)
        {
            // Prevents a second load if the coroutine is started again, for example by both
            // OnStart and a resume.
            if (op != null)
                yield break;

            yield return new WaitForSeconds(1.0f);
            // A TutorialComplete value of 0 (or unset) sends the player to the tutorial scene; any
            // other value loads MainScene.
            var tutorialComplete = PlayerPrefs.GetInt("TutorialComplete", 0);
            if (tutorialComplete == 0)
            {
                op = SceneManager.LoadSceneAsync(TutorSceneName);
            }
            else
            {
                op = SceneManager.LoadSceneAsync("MainScene");
            }
            // Holding activation lets the bar fill and the minimum display time run before the
            // scene switches.
            op.allowSceneActivation = false;

            if (View.progress != null)
            {
                View.progress.interactable = false;

                // Update progress bar:
                float progress = 0;

                do
                {
                    View.progress.size = progress;
                    yield return null;
                    // Scales progress so 0.899 maps to 1; for example, op.progress 0.45 gives
                    // about 0.5. The loop ends once loading reaches the held point.
                    progress = op.progress / 0.899f;
                } while (progress < 1);
                // Waits one more frame before snapping the bar to full.
                yield return null;
                View.progress.size = 1;
            }
            // Pads up to waitTimeSec seconds since the splash loaded; with waitTimeSec = 4 and 2.5 s
            // elapsed it waits 1.5 s more.
            if (waitTimeSec - Time.timeSinceLevelLoad > 0)
            {
                yield return new WaitForSeconds(waitTimeSec - Time.timeSinceLevelLoad);
            }

            // Reached only when the player did not skip, because a skip stops this coroutine.
            op.allowSceneActivation = true;
        }
    }
}
