namespace CytaVan.Core.Facebook
{
	using Common.UI;
	using Common.Utils.Singleton;
	using EvmeTra.UI.Menu.Popups.LostConnection;
	using EvmeTra.Utils;
	using Newtonsoft.Json;
	using Plugins.Analytics;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.Events;
	using global::Facebook.Unity;

	/// <summary>
	/// Controller of facebook SDK. Contain main API methods and facebook variables.
	/// </summary>
	public class FacebookController : DontDestroyMonoSingleton<FacebookController>
	{
		#region EVENTS

		public static event Action OnInitialized;
		public static event Action OnLoggedIn;
		public static event Action OnInviteSuccess;
		public static event Action OnShared;
		public static event Action OnUploadScreenshot;
		public static event Action OnAppLiked;

		/// <summary>
		/// Call that event when user complete specific invite\share action.
		/// </summary>
		public static event Action<FacebookRewardType> OnRewardSuccess;

		/// <summary>
		/// Whenever load profile pic of user we call that even to get that texture.
		/// </summary>
		public static event Action<string, Sprite> OnProfilePictureLoaded;

		private void RaiseOnInitialized()
		{
			if(OnInitialized != null) {
				OnInitialized();
			}
		}
		private void RaiseOnLoggedInEvent()
		{
			if(OnLoggedIn != null) {
				OnLoggedIn();
			}
		}
		private void RaiseOnInviteSuccess()
		{
			if(OnInviteSuccess != null) {
				OnInviteSuccess();
			}
		}
		private void RaiseOnShared()
		{
			if(OnShared != null) {
				OnShared();
			}
		}
		private void RaiseOnUploadScreenshot()
		{
			if(OnUploadScreenshot != null) {
				OnUploadScreenshot();
			}
		}
		private void RaiseOnProfilePictureLoaded(string url, Sprite pic)
		{
			if(OnProfilePictureLoaded != null) {
				OnProfilePictureLoaded(url, pic);
			}
		}
		private void RaiseOnAppLiked()
		{
			if(OnAppLiked != null) {
				OnAppLiked();
			}
		}

		private void RaiseOnRewardSuccess(FacebookRewardType rewardType)
		{
			if(OnRewardSuccess != null) {
				OnRewardSuccess(rewardType);
			}
		}

		private void OnInitializedHandler()
		{
			FetchDeepLinks();
			// Likes are fetched only when a session already exists; otherwise AuthCallback fetches
			// them after login.
			FetchUserLikes();
			FetchFacebookActionsData();
		}

		private void OnAppLikedHandler()
		{
			IsAppLiked = true;
			RaiseOnRewardSuccess(FacebookRewardType.Like);
		}

		private void OnInviteSuccessHandler()
		{
			// The one-time flag is cleared before the reward event fires, so a reward handler that
			// invites again cannot earn the reward twice.
			if(IsFirstInvite()) {
				SetBoolPrefs(FIRST_INVITE_TO_FRIENDS, false);
				RaiseOnRewardSuccess(FacebookRewardType.Invite);
			}
		}

		private void OnLoginHandler()
		{
			if(IsFirstLogin()) {
				// The stored flag defaults to true when the key is absent, so a fresh install
				// counts as first login; clearing it before raising the event keeps the reward
				// one-time.
				SetBoolPrefs(FIRST_FACEBOOK_LOGIN, false);
				RaiseOnRewardSuccess(FacebookRewardType.Login);
			}
		}

		private void OnSharedHandler()
		{
			// A share from either ShareLink or FeedShare clears the same flag, so only the first
			// share of either kind is rewarded.
			if(IsFirstShared()) {
				SetBoolPrefs(FIRST_FACEBOOK_SHARED, false);
				RaiseOnRewardSuccess(FacebookRewardType.Share);
			}
		}

		private void OnUploadScreenshotHandler()
		{

		}
		#endregion

		#region VARIABLES

		/// <summary>
		/// This method is to check processing facebook login.
		/// This is using to prevent non stop processing login for login.
		/// </summary>
		private bool _isExecuting = false;

		/// <summary>
		/// bool variable for check is liked app.
		/// </summary>
		public bool IsAppLiked {
			get;
			private set;
		}

		// Link video link
		private const string YOUTUBE_LINK = "https://youtu.be/_ny5uYa22Fo";
		private const string SHARE_PIC_URL = "https://scontent.xx.fbcdn.net/t31.0-8/14434897_1284459721585027_6062931021019493244_o.jpg";
		private const string APP_LINK = "http://studio.example/app/android/game/";

		private const string FIRST_FACEBOOK_LOGIN = "facebookLogined";
		private const string FIRST_INVITE_TO_FRIENDS = "facebookInvited";
		private const string FIRST_FACEBOOK_SHARED = "facebookShared";
		private const string FACEBOOK_LIKED_APP = "facebookLikedApp";

		private Sprite profilePicture = null;
		private string linkDescription = string.Empty;

		private Dictionary<string, Sprite> cachedProfilePictures = new Dictionary<string, Sprite>();

		public FriendList Friends = new FriendList();

		public string postTitle = "product_name";

		/// <summary>
		/// Size of picture that you get after API call.
		/// </summary>
		private int profilePictureSize = 128;

		/// <summary>
		/// Base URL of the Graph API that serves the profile pictures; the player and the tests
		/// set the Facebook stand-in's address.
		/// </summary>
		public static string graphHost = "https://graph.facebook.com";

		// IsExecuting property.
		public bool IsExecuting { get { return _isExecuting; } }

		#endregion

		#region UNITY MESSAGES

		private void ShowNoConnectionPopup(Action callback)
		{
			PopupLostConnectionView lostConnectionPopup = PopupManager.Instance.GetRegisteredPopup<PopupLostConnectionView>();
			if(lostConnectionPopup != null)
				lostConnectionPopup.gameObject.SetActive (true);
		}

		/// <summary>
		/// This method we call after OnCreated method as parent but mainly we call this method for
		/// initialization FacebookSDK and call API methods.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();

			// Return if we already have FacebookController instance
			if(Instance != this) {
				Destroy(gameObject);
				return;
			}

			// Initialization FacebookSDK.
			if(!FB.IsInitialized) {
				FB.Init(InitCallback, OnHideUnity);
			} else {
				// Already initialized, signal an app activation App Event
				FB.ActivateApp();
			}
		}

		public void LogAppEvent(string eventName, Dictionary<string, object> eventParametersFacebook = null)
		{
			if(FB.IsInitialized)
				FB.LogAppEvent(eventName, null, eventParametersFacebook);
			else
			{
				Debug.LogWarning("FacebookEvent: " + eventName);
			}
		}

		/// <summary>
		/// This method we subscribe on needed events and unsubscribe in `OnDisable` method.
		/// </summary>
		private void OnEnable()
		{
			OnInitialized += OnInitializedHandler;
			OnAppLiked += OnAppLikedHandler;
			OnInviteSuccess += OnInviteSuccessHandler;
			OnLoggedIn += OnLoginHandler;
			OnShared += OnSharedHandler;
			OnUploadScreenshot += OnUploadScreenshotHandler;
			OnUploadScreenshot += OnUploadScreenshotHandler;
		}

		// Unsubscribing on events.
		private void OnDisable()
		{
			OnInitialized -= OnInitializedHandler;
			OnAppLiked -= OnAppLikedHandler;
			OnInviteSuccess -= OnInviteSuccessHandler;
			OnLoggedIn -= OnLoginHandler;
			OnShared -= OnSharedHandler;
			OnUploadScreenshot -= OnUploadScreenshotHandler;
		}

		#endregion
		/// <summary>
		/// This method for fb login.
		/// </summary>
		///
		public void Login2()
		{
			// A pending request blocks any new one; every SDK callback clears the flag, so a
			// callback that never arrives leaves all guarded actions blocked.
			if(IsExecuting)
				return;
			
			if(!IsInitialized(Login2)) {
				return;
			}

			if(!FB.IsLoggedIn) {
				SetExecuteState(true);
				List<string> permissions = new List<string>() { "public_profile", "email", "user_friends" };
				FB.LogInWithReadPermissions(permissions, AuthCallback);
			}
		}

		public void Login()
		{
			if (IsExecuting)
				return;

			// The login runs only after the connectivity check succeeds; otherwise the
			// lost-connection popup is shown.
			CheckInternetService.Instance.CheckInternet(
				() =>
				{
					if (!IsInitialized(Login))
					{
						return;
					}

					if (!FB.IsLoggedIn)
					{
						SetExecuteState(true);
						List<string> permissions = new List<string>() { "public_profile", "email", "user_friends" };
						FB.LogInWithReadPermissions(permissions, AuthCallback);
					}
				},
				() =>
				{
					ShowNoConnectionPopup(Login);
				}
			);
		}

		/// <summary>
		/// This method for fb logout
		/// </summary>
		public void Logout()
		{
			if(!FB.IsInitialized) {
				return;
			}

			if(FB.IsLoggedIn) {
				FB.LogOut();
			}
		}

		/// <summary>
		/// Checking is user logined via facebook.
		/// </summary>
		public bool IsLoggedIn()
		{
			if(!FB.IsInitialized) {
				return false;
			}

			if(!FB.IsLoggedIn) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get user id via facebook.
		/// </summary>
		/// <returns>User id.</returns>
		public string GetUserID()
		{
			if(AccessToken.CurrentAccessToken != null) {
				return AccessToken.CurrentAccessToken.UserId;
			}

			return string.Empty;
		}

		public void Invite()
		{
			Debug.Log("FacebookController::Invite " + IsExecuting);
			if (IsExecuting)
				return;

			CheckInternetService.Instance.CheckInternet(
				() =>
				{
					if (!IsInitialized(Invite))
					{
						return;
					}

					SetExecuteState(true);
					string message = "Hey! Come and play this awesome game!";

					string title = Localization.Instance.GetValueByKey("product_name");
					FB.AppRequest(message, null, null, null, null, string.Empty, title, AppRequestCallback);
				},
				() =>
				{
					ShowNoConnectionPopup(Invite);
				}
			);
		}

		public void SetLinkDescription(string text)
		{
			linkDescription = text;
		}

		public void ShareLink()
		{
			if (string.IsNullOrEmpty(linkDescription))
			{
				Debug.LogWarning("FacebookController::ShareLink linkDescription is empty!");
				return;
			}

			Debug.Log("FacebookController::ShareLink " + IsExecuting);
			if (IsExecuting)
				return;

			CheckInternetService.Instance.CheckInternet(
				() =>
				{
					if (!IsLogined(ShareLink)) {
						return;
					}

					SetExecuteState(true);

					FB.ShareLink(new System.Uri(APP_LINK),
						Localization.Instance.GetValueByKey("product_name"),
						linkDescription,
						new System.Uri(SHARE_PIC_URL),
						this.ShareCallback);

					// The description is cleared as soon as the dialog opens, so the next share
					// needs a fresh SetLinkDescription call or it stops at the empty check.
					linkDescription = string.Empty;
				},
				() =>
				{
					ShowNoConnectionPopup(ShareLink);
				}
			);
		}

		public void FeedShare()
		{
			if (string.IsNullOrEmpty(linkDescription))
			{
				Debug.LogWarning("FacebookController::ShareLink linkDescription is empty!");
				return;
			}

			Debug.Log("FacebookController::FeedShare " + IsExecuting);
			if (IsExecuting)
				return;

			CheckInternetService.Instance.CheckInternet(
				() =>
				{
					if (!IsLogined(FeedShare)) {
						return;
					}

					SetExecuteState(true);

					FB.FeedShare(toId: string.Empty,
						link: new System.Uri("https://youtu.be/_ny5uYa22Fo?autoplay=1"),
						linkName: Localization.Instance.GetValueByKey("product_name"),
						linkCaption: Localization.Instance.GetValueByKey("product_name"),
						linkDescription: linkDescription,
						picture: null,
						mediaSource:
						YOUTUBE_LINK,
						callback: this.FeedCallback);

					linkDescription = string.Empty;
				},
				() =>
				{
					ShowNoConnectionPopup(FeedShare);
				}
			);
		}

		/// <summary>
		/// Upload screenshot for user to facebook.
		/// Need to ask publish_actions permission.
		/// </summary>
		public void UploadScreenshot()
		{
			Debug.Log("FacebookController::UploadScreenshot " + IsExecuting);
			if (IsExecuting)
				return;

			CheckInternetService.Instance.CheckInternet(
				() =>
				{
					if (!IsLogined(UploadScreenshot)) {
						return;
					}

					// CurrentAccessToken is non-null here because IsLogined has just confirmed
					// FB.IsLoggedIn.
					if(AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions")) {
						Debug.Log("FacebookController::UploadScreenshot have \"publish_actions\" permission");
						SetExecuteState(true);
						StartCoroutine(TakeScreenshot());
					} else {
						Debug.LogWarning("FacebookController::UploadScreenshot have not \"publish_actions\" permission");
					}
				},
			() =>
			{
				ShowNoConnectionPopup(UploadScreenshot);
			}
			);
		}

		public void LikeApp()
		{
			CheckInternetService.Instance.CheckInternet(
				() =>
				{
					if (!IsLogined(LikeApp)) {
						return;
					}

					Application.OpenURL(APP_LINK);
				},
				() =>
				{
					ShowNoConnectionPopup(LikeApp);
				}
			);
		}

		/// <summary>
		/// Check is that first login from current account.
		/// </summary>
		/// <returns>Return true if that first login.</returns>
		public bool IsFirstLogin()
		{
			return GetBoolPrefs(FIRST_FACEBOOK_LOGIN);
		}

		/// <summary>
		/// Check is that first invite to friends from current account.
		/// </summary>
		/// <returns>Return true if that first invite.</returns>
		public bool IsFirstInvite()
		{
			return GetBoolPrefs(FIRST_INVITE_TO_FRIENDS);
		}

		/// <summary>
		/// Check first sharing of current account.
		/// </summary>
		/// <returns>Return true if that is first share.</returns>
		public bool IsFirstShared()
		{
			return GetBoolPrefs(FIRST_FACEBOOK_SHARED);
		}

		/// <summary>
		/// Is like received through the app.
		/// </summary>
		/// <returns><c>true</c>, if like recieved through app was ised, <c>false</c> otherwise.</returns>
		public bool IsLikeRecievedThroughApp()
		{
			return GetBoolPrefs(FACEBOOK_LIKED_APP, false);
		}

		public void SetLikeRecievedThroughApp()
		{
			SetBoolPrefs(FACEBOOK_LIKED_APP, true);
		}

		public string GetAccessToken()
		{
			string accessToken = string.Empty;
			if(AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString)) {
				accessToken = AccessToken.CurrentAccessToken.TokenString; ;
			}
			return accessToken;
		}

		#region HELPERS

		private void SetExecuteState(bool isActive)
		{
			_isExecuting = isActive;
		}

		/// <summary>
		/// If unity will set on pause we call FetchDeepLinks and FetchUserLikes to know that app from
		/// facebook call this unity app or not.
		/// </summary>
		/// <param name="pauseStatus"> Pause status of unity app</param>
		private void OnApplicationPause(bool pauseStatus)
		{
			if(!FB.IsInitialized) {
				return;
			}

			// Deep links and likes are refreshed on resume, when pauseStatus is false.
			if(!pauseStatus) {
				FetchDeepLinks();
				FetchUserLikes();
			}
		}

		/// <summary>
		/// Getting user likes to check liked app via facebook or not.
		/// </summary>
		private void FetchUserLikes()
		{
			if(!FB.IsLoggedIn) {
				return;
			}

			FB.API("me/likes", HttpMethod.GET, LikeAppCallback);
		}

		/// <summary>
		/// Getting user friend's list to know that friend's ids and etc.
		/// </summary>
		private void GetFriendList()
		{
			if(!FB.IsLoggedIn) {
				
				return;
			}
			FB.API("me/friends?fields=id,name", HttpMethod.GET, FriendListCallback);
		}

		/// <summary>
		/// Callback for getting friend list.
		/// </summary>
		/// <param name="result"> result of response from facebook.</param>
		private void FriendListCallback(IGraphResult result)
		{
			SetExecuteState(false);
			Debug.Log("FACEBOOK::FRIENDS raw:" + result.RawResult);

			if(!IsCorrectResult(result)) {
				return;
			}

			Friends = JsonConvert.DeserializeObject<FriendList>(result.RawResult);
		}
		/// <summary>
		/// Respresent friendList that we get from facebook API.
		/// </summary>
		public class FriendList
		{
			public List<FriendListItem> data;
			public class FriendListItem
			{
				public string id = string.Empty;
				public string name = string.Empty;
			}
		}

		/// <summary>
		/// Fetching links that send player to our game.
		/// </summary>
		private void FetchDeepLinks()
		{
			FB.Mobile.FetchDeferredAppLinkData(DefferedAppLinkCallback);
			FB.GetAppLink(AppLinkCallback);
		}

		/// <summary>
		/// Getting informatation about post or from any game.
		/// </summary>
		private void FetchFacebookActionsData()
		{
		}

		/// <summary>
		/// Taking screenshot.
		/// </summary>
		/// <returns> Each frame through coroutine we make screenshot and use it to upload on facebook.</returns>
		private IEnumerator TakeScreenshot()
		{
			Debug.Log("FacebookController::TakeScreenshot");
			// ReadPixels reads the back buffer, which holds the finished frame only after
			// WaitForEndOfFrame.
			yield return new WaitForEndOfFrame();

			var width = Screen.width;
			var height = Screen.height;
			// The texture matches the screen size, e.g. 1920x1080 gives one full-screen RGB24
			// capture with no mipmaps.
			var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
			tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			tex.Apply();

			byte[] screenshot = tex.EncodeToPNG();

			var wwwForm = new WWWForm();
			wwwForm.AddBinaryData("image", screenshot, "Screenshot.png");
			
			// Upload to a user's profile. The "me" special ID is used, which represents the
			// logged in user.
			if (string.IsNullOrEmpty(postTitle))
				postTitle = "product_name";

			// The key doubles as the fallback, so a missing translation uploads the raw key as the
			// caption.
			var localizedTitle = Localization.Instance.GetValueByKey(postTitle, postTitle);

			wwwForm.AddField("caption", localizedTitle);
			FB.API("me/photos", HttpMethod.POST, ScreenshotUploadCallback, wwwForm);
		}

		public Sprite GetMyProfilePicture()
		{
			return profilePicture;
		}

		public void RemoveMyProfilePicture()
		{
			profilePicture = null;
		}

		public string GetProfilePictureURL(string userID="")
		{
			if(string.IsNullOrEmpty(userID))
			{
				userID = GetUserID();
			}

			if (string.IsNullOrEmpty(userID))
				return null;

			// With the default size this gives ".../{id}/picture?width=128".
			return graphHost + "/" + userID + "/picture?width=" + profilePictureSize;
		}

		/// <summary>
		/// Loading facebook profile's picture of user
		/// </summary>
		/// <param name="url">URL to picture of profile</param>
		/// <param name="updateMine">If true set main profile picture.</param>
		/// <param name="fromCache">If true take profile picture from cache</param>
		public bool LoadFacebookProfilePicture(string url="", bool updateMine = false, bool fromCache = false)
		{
			if(!string.IsNullOrEmpty(url))
			{
				StartCoroutine(GetProfilePicture(url, updateMine, fromCache));
				
				return true;
			}
			return false;
		}

		/// <summary>
		/// Getting profile picture via coroutines.
		/// </summary>
		/// <param name="url">URL to picture of profile</param>
		/// <param name="updateMine">If true set main profile picture.</param>
		/// <param name="fromCache">If true take profile picture from cache</param>
		/// <returns></returns>
		private IEnumerator GetProfilePicture(string url, bool updateMine, bool fromCache)
		{
			// LoadFacebookProfilePicture never passes an empty url, but a direct call with one
			// falls back to the current user's own picture.
			string wwwUrl = string.IsNullOrEmpty(url) ? GetProfilePictureURL() : url;

			// Checking cached profile's pictures and getting needed pic's url.
			Sprite cachedSprite = null;
			if(cachedProfilePictures.TryGetValue(wwwUrl, out cachedSprite))
			{
				// Time for replacing sprite.
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();

				// The cached sprite becomes the player's own picture when the URL is theirs or the
				// caller forces it; the event fires either way.
				if (GetProfilePictureURL() == wwwUrl || updateMine)
				{
					profilePicture = cachedSprite;
				}
				RaiseOnProfilePictureLoaded(wwwUrl, cachedSprite);
				yield break;
			}

			// If we want to get data only from cache we set true continue` passing and return data 
			// if procedure not found pic in cache it will continue and try to find pic online.
			if(fromCache)
			{
				yield break;
			}

			Texture2D pictureTexture = null;
			int size = profilePictureSize;
			WWW www = new WWW(wwwUrl);
			// LoadImageIntoTexture resizes and reformats the texture to match the downloaded
			// image, so the 128x128 size here is only a starting value.
			pictureTexture = new Texture2D(size, size, TextureFormat.ETC_RGB4, false);
			yield return www;

			if(www.isDone && www.error==null)
			{
				www.LoadImageIntoTexture(pictureTexture);
				Sprite profilePic = Sprite.Create(pictureTexture, new Rect(0, 0, pictureTexture.width, pictureTexture.height), Vector2.one * 0.5f);
				if (GetProfilePictureURL() == wwwUrl || updateMine)
				{
					profilePicture = profilePic;
				}

				if (profilePic != null) {
					// The event carries the caller's url, while the cache is keyed by wwwUrl; the
					// two differ only when url was empty.
					RaiseOnProfilePictureLoaded(url, profilePic);
					// Replacing an existing entry keeps the newest download when two loads of one
					// URL overlap.
					if (!cachedProfilePictures.TryGetValue(wwwUrl, out cachedSprite)) {
						cachedProfilePictures.Add(wwwUrl, profilePic);
					} else {
						cachedProfilePictures[wwwUrl] = profilePic;
					}
				}

			} else 
			{
				RaiseOnProfilePictureLoaded(url, null);
				Debug.LogWarning("GetProfilePicture() " + www.error);
			}
		}

		private bool IsCorrectResult(IResult result)
		{
			// A null result or any non-empty Error counts as a failure, and the callback stops
			// there.
			if(result == null || !string.IsNullOrEmpty(result.Error)) {
				var report = result == null ? "null" : result.Error;
				Debug.Log("something goes wrong with result:" + report);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Check that facebook initialized.
		/// </summary>
		/// <param name="callback"> method to repeat if initialized was failed.</param>
		/// <returns></returns>
		private bool IsInitialized(Action callback)
		{
			// The retry is removed before it may be re-added, so repeated calls while
			// uninitialised leave at most one copy subscribed instead of replaying the action
			// several times.
			OnInitialized -= callback;
			if(!FB.IsInitialized) {
				// The caller is queued on OnInitialized, so it runs again once InitCallback raises
				// that event after a successful init.
				OnInitialized += callback;
				FB.Init(InitCallback, OnHideUnity);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Check is user logined.
		/// </summary>
		/// <param name="callback"> repeat method if user is not logined in.</param>
		/// <returns>True if user logined.</returns>
		private bool IsLogined(Action callback)
		{
			// As with IsInitialized, the retry is removed and re-added so at most one copy stays
			// subscribed; after a successful login AuthCallback raises OnLoggedIn and the original
			// action runs again.
			OnLoggedIn -= callback;
			if(!FB.IsLoggedIn) {
				OnLoggedIn += callback;
				// Login returns at once while another request is executing, and the retry then
				// stays queued until a later login succeeds.
				Login();
				return false;
			}
			return true;
		}

		private bool GetBoolPrefs(string key, bool defaultValue = true)
		{
			// Keys default to true, so "first" checks hold until their flag is written as 0.
			return PlayerPrefs.GetInt(key, (defaultValue ? 1 : 0)) == 1 ? true : false;
		}

		private void SetBoolPrefs(string key, bool value)
		{
			PlayerPrefs.SetInt(key, (value ? 1 : 0));
		}
		#endregion

		#region CALLBACKS

		private void AuthCallback(ILoginResult result)
		{
			SetExecuteState(false);
			Debug.Log("FacebookController::Login cancelled: " + result.Cancelled);

			if(FB.IsLoggedIn) {
				AccessToken accesTok = AccessToken.CurrentAccessToken;

				// The token is non-null here because FB.IsLoggedIn was just checked.
				List<string> perms = new List<string>(accesTok.Permissions);
				string permissionsText = string.Empty;
				for(int i = 0; i < perms.Count; i++) {
					permissionsText += perms[i] + " ";
				}
				Debug.Log("User id:" + accesTok.UserId + " Permissions: " + permissionsText);
				FetchUserLikes();
				// The login event is raised before the friend list is requested, so handlers run
				// before Friends is filled.
				RaiseOnLoggedInEvent();
				GetFriendList();
				AnalyticsManager.Instance.TrackFacebookLogin();
			} else {
				Debug.Log("User cancelled login");
			}
		}

		private void InitCallback()
		{
			SetExecuteState(false);
			if(!FB.IsInitialized) {
				Debug.LogWarning("Failed to Initialize the Facebook SDK");
			} else {
				// Signal an app activation App Event
				FB.ActivateApp();
				// OnInitialized fires only on a successful init and replays any actions queued by
				// IsInitialized.
				RaiseOnInitialized();
			}
		}

		/// <summary>
		/// Checking game visibility.
		/// </summary>
		/// <param name="isGameShown"></param>
		private void OnHideUnity(bool isGameShown)
		{
			// We need to block game for time that user spend on Login window. So we just freaze time.
			if(isGameShown) {
				// The time scale is frozen while the SDK overlay hides the game and restored to 1
				// when it shows again, so any custom time scale is overwritten.
				Time.timeScale = 1;
			} else {
				Time.timeScale = 0;
			}
		}

		private void AppInviteCallback(IAppInviteResult result)
		{
			SetExecuteState(false);
			Debug.Log("FACEBOOK::INVITE RAW:" + result.RawResult);

			if(!IsCorrectResult(result)) {
				return;
			}

			if(result.Cancelled) {
				Debug.Log("User canceled invite");
				return;
			}

			RaiseOnInviteSuccess();
		}

		private void AppRequestCallback(IAppRequestResult result)
		{
			SetExecuteState(false);
			Debug.Log("FACEBOOK::APP REQUEST:" + result.RawResult);

			if(!IsCorrectResult(result)) {
				return;
			}

			if(result.Cancelled) {
				Debug.Log("User canceled request/invite");
				return;
			}

			// A request that reaches no recipients counts neither as an invite nor as a reward.
			int length = result.To.Count();
			if(length > 0) {
				RaiseOnInviteSuccess();
			}
		}

		/// <summary>
		/// Callback for share result. If user share article we get callback with post id.
		/// </summary>
		/// <param name="result"> result of callback.</param>
		private void ShareCallback(IShareResult result)
		{
			SetExecuteState(false);
			Debug.Log("FACEBOOK::SHARE RAW:" + result.RawResult);
			Debug.Log("FACEBOOK::SHARE POSTID:" + result.PostId);

			if(!IsCorrectResult(result)) {
				return;
			}

			if(result.Cancelled) {
				Debug.Log("Sharing canceled");
				return;
			}

			// Some platforms report the post id only inside the raw result, so both places are
			// checked.
			if(!string.IsNullOrEmpty(result.PostId) || result.RawResult.Contains("postId")) {
				RaiseOnShared();
			}
		}

		private void FeedCallback(IShareResult result)
		{
			SetExecuteState(false);

			if(!IsCorrectResult(result)) {
				return;
			}

			if(result.Cancelled) {
				Debug.Log("Feedshare canceled");
				return;
			}

			// We can't find post Id. So we count just result on share.
			RaiseOnShared();
		}

		/// <summary>
		/// Callback for upload screenshot.
		/// </summary>
		/// <param name="result"> result of action.</param>
		private void ScreenshotUploadCallback(IGraphResult result)
		{
			SetExecuteState(false);
			Debug.Log("FacebookController::ScreenshotUploadCallback result: " + result.RawResult);
			if(!IsCorrectResult(result)) {
				return;
			}

			if(result.Cancelled) {
				Debug.Log("User canceled upload screenshot");
				return;
			}
			RaiseOnUploadScreenshot();
		}

		private void AppLinkCallback(IAppLinkResult result)
		{
			SetExecuteState(false);
			if(!IsCorrectResult(result)) {
				return;
			}

			Debug.Log("App link raw:" + result.RawResult);
		}

		private void DefferedAppLinkCallback(IAppLinkResult result)
		{
			SetExecuteState(false);
			if(!IsCorrectResult(result)) {
				return;
			}

			// If player will get link deep.
			Debug.Log("Deffered app link raw:" + result.RawResult);
		}

		/// <summary>
		/// Checking is player liked app.
		/// </summary>
		/// <param name="result">Result of checking.</param>
		private void LikeAppCallback(IGraphResult result)
		{
			SetExecuteState(false);
			Debug.Log("FACEBOOK::LIKE app raw:" + result.RawResult);

			if(!IsCorrectResult(result)) {
				return;
			}

			// A like is detected when the localized product name appears anywhere in the raw likes
			// JSON.
			if(result.RawResult.Contains(Localization.Instance.GetValueByKey("product_name"))) {
				Debug.Log("app is liked");
				RaiseOnAppLiked();
			}

		}
		#endregion
	}
}
