/*
 * Runs a Unity game's PlayFab client session: it owns login, store and game-service components and
 * creates each one lazily as a child object when none is assigned. Most player-data, currency,
 * shop, league and time calls are passed on to the store component. Start subscribes to the login
 * events. A successful login stores the session ticket, starts three repeating polls (friend
 * notification tags, invitations, duplicate-login checks), then compares the server version with
 * the app version to either show an update popup or load store data. Flags reset by coroutines
 * limit how often user data is pushed and server time is requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PribeZa;
using Console = PribeZa.Debuger.Console;

namespace CytaVan.Common.Utils.PlayFab
{
    using CytaVan.Common.Utils.Singleton;
    using CytaVan.Common.UI;
    using CytaVan.Core.Facebook;
    using EvmeTra.UI.Popups;
    using global::PlayFab;
    using global::PlayFab.ClientModels;
    using Newtonsoft.Json;
    using UnityEngine;

    public class PlayFabManager : DontDestroyMonoSingleton<PlayFabManager>
    {
        #region consts

        public const string PackTournamentRewardsSkinsId = "TournamentRewardsPrizesSkins";

        #endregion

        #region SerializeFields

        /// <summary>
        /// Components set in the inspector; when one is left empty, the matching property below
        /// creates it on first access. The forwarding methods read these fields directly, so they
        /// do nothing until a component is assigned or its property has been read.
        /// </summary>
        [SerializeField]
        private PlayFabLogin _playFabLogIn;
        [SerializeField]
        private PlayFabStore _playFabStore;
        [SerializeField]
        private PlayFabGameService _playFabGameService;

        #endregion

        #region Fields

        /// <summary>
        /// Set true by the login-success handler and false on login failure or a login error;
        /// CanLogIn reads it.
        /// </summary>
        private bool logined;
        /// <summary>
        /// Makes Start attach its event handlers once, since both Unity and LogIn can call Start.
        /// </summary>
        private bool started;
        /// <summary>
        /// Filled from the login-success event and passed to each already-logged-in poll.
        /// </summary>
        private string sessionTicket = string.Empty;
        /// <summary>
        /// True while a delayed push from SetUserDataWDelay is pending; further calls in that
        /// window only commit locally and are sent by that same push.
        /// </summary>
        private bool _pushingNow;
        /// <summary>
        /// True for 7 seconds after GetTime sends a request; within that window new callers are
        /// queued instead of sending another request.
        /// </summary>
        private bool _timePushingNow;
        /// <summary>
        /// Multicast delegate that collects GetTime callbacks; SendOnSuccess invokes it once and
        /// clears it.
        /// </summary>
        private Action onTimeSuccess;

        #endregion

        #region Events

        /// <summary>
        /// Raised once for every invitation socket that names the current player with state
        /// "invited", so one poll can raise it up to three times.
        /// </summary>
        public Action OnInvitationReceivedEvent;
        public Action<List<PlayFabLogin.PlayFabFriendInfo>> OnFriendInvitationReceivedEvent;
        /// <summary>
        /// Static, so subscribers receive every invitation poll result, including a null
        /// invitation.
        /// </summary>
        public static event Action<PlayFabLogin.PlayerInvitation> OnInvitationUpdated;
        
        #endregion

        #region Public properties

        /// <summary>
        /// Creates a child GameObject carrying the component when none exists yet and caches it, so
        /// later reads return the same instance.
        /// </summary>
        public PlayFabLogin PlayFabLogin
        {
            get
            {
                if (_playFabLogIn == null)
                {
                    var playFabLogInGO = new GameObject("PlayFabLogin", typeof(PlayFabLogin));
                    playFabLogInGO.transform.parent = transform;
                    playFabLogInGO.transform.position = Vector3.zero;

                    _playFabLogIn = playFabLogInGO.GetComponent<PlayFabLogin>();
                }

                return _playFabLogIn;
            }
        }

        public PlayFabStore PlayFabStore
        {
            get
            {
                if (_playFabStore == null)
                {
                    var playFabStoreGO = new GameObject("PlayFabStore", typeof (PlayFabStore));
                    playFabStoreGO.transform.parent = transform;
                    playFabStoreGO.transform.position = Vector3.zero;

                    _playFabStore = playFabStoreGO.GetComponent<PlayFabStore>();
                }
                
                return _playFabStore;
            }
        }

        public PlayFabGameService PlayFabGameService
        {
            get
            {
                if (_playFabGameService == null)
                {

                    var playFabGameServiceGO = new GameObject("PlayFabGameService", typeof(PlayFabGameService));
                    playFabGameServiceGO.transform.parent = transform;
                    playFabGameServiceGO.transform.position = Vector3.zero;

                    _playFabGameService = playFabGameServiceGO.GetComponent<PlayFabGameService>();
                }
                
                return _playFabGameService;
            }
        }

        #endregion

        #region Unity methods

        /// <summary>
        /// Registers debug console commands: "psdata" dumps PlayerSettings as JSON and "trial_time"
        /// writes the test trial time on PlayFabStore.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";

            Console.RegisterCommand("psdata", (arguments) =>
            {
                return CMDGetPlayerSettingsData();
            }, "Get player settings data");

            Console.RegisterCommand("trial_time", CMDSetTrialTime, "Set trial time in minutes");
        }

        /// <summary>
        /// Subscribes to the static Facebook login event only while enabled; OnDisable removes the
        /// handler so a disabled manager is not called.
        /// </summary>
        void OnEnable()
        {
            FacebookController.OnLoggedIn += OnFBLoggedIn;
        }


        void OnDisable()
        {
            FacebookController.OnLoggedIn -= OnFBLoggedIn;
        }

        private void OnFBLoggedIn()
        {
        }

        /// <summary>
        /// A reset sends an empty URL, otherwise the Facebook profile picture URL. Returns false
        /// when there is no store, else whatever the store reports.
        /// </summary>
        public bool UpdateAvatarUrl(bool reset, Action onCompleted = null)
        {
            if (_playFabStore != null)
            {
                var url = reset ? string.Empty : FacebookController.Instance.GetProfilePictureURL(string.Empty);
                return _playFabStore.UpdateAvatarUrl(url, onCompleted);
            }

            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the literal "(null)" when no player settings have been loaded yet.
        /// </summary>
        string CMDGetPlayerSettingsData()
        {
            var result = "(null)";

            if (PlayerSettings != null)
            {
                result = JsonConvert.SerializeObject(PlayerSettings);
            }

            return result;
        }

        /// <summary>
        /// Requires at least two arguments and parses the second one. For example, arguments { x,
        /// "30" } set 30. TryParse writes straight into the static field, so a failed parse also
        /// sets it to 0.
        /// </summary>
        string CMDSetTrialTime(string[] arguments)
        {
            if (arguments != null && arguments.Length > 1 && int.TryParse(arguments[1], out PlayFabStore.TrialTimeForTest))
            {
                return "OK!";
            }

            return "argument is undefined";
        }

        /// <summary>
        /// Reading the PlayFabLogin property here creates the login component if needed, which is
        /// why the handlers below can use the _playFabLogIn field.
        /// </summary>
        void Start()
        {
            if (!started)
            {
                started = true;
                Debug.Log("PlayFabManager.Start()");

                PlayFabLogin.OnLoginSuccess += (data) =>
                {
                    sessionTicket = data;
                    // Each poll is cancelled before it is restarted so that a second login does
                    // not stack duplicate timers. First runs come after 1, 3 and 5 seconds, then
                    // every 10 seconds.
                    CancelInvoke("CheckFriendNotificationTags");
                    InvokeRepeating("CheckFriendNotificationTags", 5, 10);
                    CancelInvoke("CheckInvitation");
                    InvokeRepeating("CheckInvitation", 3, 10);
                    CancelInvoke("CheckAlreadyLoggedIn");
                    InvokeRepeating("CheckAlreadyLoggedIn", 1, 10);

                    logined = true;

                    // Compares versions numerically, so a server version of "1.2.10" beats an app
                    // version of "1.2.9" and shows the update popup without loading store data. An
                    // empty or null server version skips the check and loads data.
                    _playFabLogIn.GetVersionFromServer((version) =>
                    {
                        if (!string.IsNullOrEmpty(version))
                        {
                            var serverVersion = new Version(version);
                            var appVersion = new Version(Application.version);

                            if (serverVersion.CompareTo(appVersion) > 0)
                            {
                                var popupViewNewUpdate = PopupManager.Instance.GetRegisteredPopup<PopupNewUpdateView>();
                                if (popupViewNewUpdate != null)
                                {
                                    popupViewNewUpdate.Show();
                                }
                            }
                            else
                            {
                                _playFabStore.GetData();
                            }
                        }
                        else
                        {
                            _playFabStore.GetData();
                        }
                    });
                };
                
                PlayFabLogin.OnLoginFail += (data) =>
                {
                    logined = false;
                };

                PlayFabLogin.OnPlayFabError += (data) =>
                {
                    logined = false;
                };


                PlayFabStore.OnPlayFabError += (data) =>
                {

                };
            }
        }

        #endregion

        #region Invitation

        /// <summary>
        /// Raises the received event only for a non-null socket whose id matches the current player
        /// and whose state is exactly "invited".
        /// </summary>
        void CheckInvitationSocket(PlayFabLogin.PlayerInvitation.PlayerSocket socket, string currentPlayFabId, string room)
        {
            if (socket != null && socket.playFabId == currentPlayFabId && socket.state == "invited" && OnInvitationReceivedEvent != null)
            {
                OnInvitationReceivedEvent();
            }
        }

        /// <summary>
        /// A null list from the login component raises no event.
        /// </summary>
        private void CheckFriendNotificationTags()
        {
            _playFabLogIn.CheckFriendNotificationTags((list) =>
            {
                if (list != null && OnFriendInvitationReceivedEvent != null)
                {
                    OnFriendInvitationReceivedEvent(list);
                }
            });
        }

        /// <summary>
        /// Sockets are checked only when the logged-in user's PlayFabId is known.
        /// OnInvitationUpdated fires on every poll result, whether or not an invitation exists.
        /// </summary>
        void CheckInvitation()
        {
            _playFabLogIn.CheckInvitation((_invitation) =>
            {
                var currentPlayFabId = string.Empty;
                if (_playFabLogIn.LoggedInUserInfo != null)
                {
                    currentPlayFabId = _playFabLogIn.LoggedInUserInfo.PlayFabId;
                }

                if (_invitation != null && !string.IsNullOrEmpty(currentPlayFabId))
                {
                    CheckInvitationSocket(_invitation.socket1, currentPlayFabId, _invitation.room);
                    CheckInvitationSocket(_invitation.socket2, currentPlayFabId, _invitation.room);
                    CheckInvitationSocket(_invitation.socket3, currentPlayFabId, _invitation.room);
                }

                if (OnInvitationUpdated != null)
                {
                    OnInvitationUpdated(_invitation);
                }
            });
        }

        /// <summary>
        /// When the server reports this account as logged in with another session, shows the
        /// already-logged-in popup and leaves any Photon room. Otherwise it hides the popup if that
        /// popup is showing.
        /// </summary>
        void CheckAlreadyLoggedIn()
        {
            _playFabLogIn.CheckAlreadyLoggedIn((alreadyLoggedIn) =>
            {
                var popupView = PopupManager.Instance.GetRegisteredPopup<PopupAlreadyLoggedInView>();

                if (alreadyLoggedIn)
                {
                    if (popupView != null && !popupView.gameObject.activeSelf)
                    {
                        popupView.gameObject.SetActive(true);
                    }

                    if (PhotonNetwork.inRoom)
                    {
                        PhotonNetwork.LeaveRoom(true);
                    }
                }
                else
                {
                    if (popupView != null && popupView.gameObject.activeSelf)
                    {
                        popupView.gameObject.SetActive(false);
                    }
                }

            }, sessionTicket);
        }

        /// <summary>
        /// Passes the status to the login component's handler, if one is set.
        /// </summary>
        public void RaiseOnUpdateUserOnlineStatus(string playFabId, PlayFabLogin.UserOnlineStatusInfo info)
        {
            if (_playFabLogIn != null && _playFabLogIn.OnUpdateUserOnlineStatus != null)
            {
                _playFabLogIn.OnUpdateUserOnlineStatus(playFabId, info);
            }
        }

        #endregion

        #region League

        /// <summary>
        /// Uses the first entry of the "RangeOfLeague" settings as a list of leagues and scans it
        /// from the end, returning the last league whose InitialRating is at or below the rating.
        /// For thresholds 0, 1000 and 2000 and a rating of 1500, the scan rejects 2000 and returns
        /// the 1000 league. Any negative argument falls back to the stored "Rating" statistic.
        /// Returns null if the rating is below every threshold or the settings are missing.
        /// </summary>
        public LeagueData TryGetLeague(long _rating = -1)
        {
            if (_playFabStore != null)
            {
                Dictionary<string, List<object>> itemInitSettings = _playFabStore.ItemInitSettings;
                List<object> objList = null;
                
                if (itemInitSettings != null && itemInitSettings.TryGetValue("RangeOfLeague", out objList) && objList.Count > 0)
                {
                    var leagues = (List<LeagueData>)objList[0];

                    var currentRating = _rating >= 0 ? _rating : GetStatistics("Rating");

                    for (int i = leagues.Count - 1; i >= 0; i--)
                    {
                        if (leagues[i].InitialRating <= currentRating)
                        {
                            return leagues[i];
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Casts each stored object to T, so a mismatched element throws InvalidCastException. A
        /// tag that exists but has an empty list still returns true.
        /// </summary>
        public bool TryGetItemInitSettings<T>(string tag, out List<T> settings)
        {
            if (_playFabStore != null)
            {
                var itemInitSettings = _playFabStore.ItemInitSettings;
                List<object> objList;
                
                if (itemInitSettings != null && itemInitSettings.TryGetValue(tag, out objList))
                {
                    settings = objList.ConvertAll(obj => (T) obj);
                    return true;
                }
            }

            settings = null;
            return false;
        }

        /// <summary>
        /// Looks up each level by its decimal string key in the first "ScoresToLevelUp" entry and
        /// appends the found scores to the caller's list. For levels {2, 3}, where only "2" exists,
        /// one score is added and the method returns false.
        /// </summary>
        public bool TryGetScoresToLevelUp(int[] levels, ref List<long> scores)
        {
            if (_playFabStore != null)
            {
                Dictionary<string, List<object>> itemInitSettings = _playFabStore.ItemInitSettings;
                List<object> objList;

                if (itemInitSettings != null 
                    && itemInitSettings.TryGetValue("ScoresToLevelUp", out objList)
                    && objList.Count > 0)
                {
                    var scoresAll = (Dictionary<string, long>)objList[0];

                    foreach (var lvl in levels)
                    {
                        var lvlStr = lvl.ToString();
                        long score = 0;
                        if (scoresAll.TryGetValue(lvlStr, out score))
                        {
                            scores.Add(score);
                        }
                    }

                    return levels.Length == scores.Count;
                }
            }

            return false;
        }

        #endregion

        #region Player data

        /// <summary>
        /// Null until a store component exists.
        /// </summary>
        public PlayerSettingsData PlayerSettings 
        {        
            get
            {
                return (_playFabStore != null) ? _playFabStore.PlayerSettings : null;
            }   
        }

        /// <summary>
        /// Commits locally. The data reaches the server only when sendAfter is true or a later push
        /// happens.
        /// </summary>
        public void SetUserData(Dictionary<string, string> data, bool sendAfter = false)
        {
            if (_playFabStore != null)
            {
                _playFabStore.CommitUserData(data);
                if (sendAfter) {
                    _playFabStore.PushUserData();
                }
            }
        }

        public void SetUserData(string key, string value, bool sendAfter = false)
        {
            if (_playFabStore != null)
            {
                _playFabStore.CommitUserData(key, value);
                if (sendAfter) {
                    _playFabStore.PushUserData();
                }
            }
        }

        /// <summary>
        /// The first call starts a timer that pushes after timeSec. Calls made before it fires only
        /// commit, so three calls within one second lead to a single push carrying all three
        /// values.
        /// </summary>
        public void SetUserDataWDelay(string key, string value, float timeSec = 1) {
            if (_playFabStore != null)
            {
                _playFabStore.CommitUserData(key, value);
            }

            if (!_pushingNow) {
                StartCoroutine(SetDataDelay(timeSec));
                _pushingNow = true;
            }
        }

        /// <summary>
        /// Pushes all committed user data and calls onDataUpdated through the store.
        /// </summary>
        public void SendUserData(Action onDataUpdated = null)
        {
            if (_playFabStore != null)
            {
                _playFabStore.PushUserData(null, null, onDataUpdated);
            }
        }

        public void SetStatistics(string key, int value)
        {
            if (_playFabStore != null)
            {
                _playFabStore.CommitStatistics(key, value);
            }
        }

        /// <summary>
        /// Returns 0 for a missing key or when there is no store, because TryGetValue leaves the
        /// default in result.
        /// </summary>
        public int GetStatistics(string key)
        {
            var result = 0;

            if (_playFabStore != null)
            {
                _playFabStore.Statistics.TryGetValue(key, out result);
            }

            return result;
        }

        /// <summary>
        /// Commits and pushes in one step; onSuccess is passed to the store.
        /// </summary>
        public void SendCredits(int amount, Action onSuccess = null)
        {
            if (_playFabStore != null)
            {
                _playFabStore.CommitAndPushCurrency(PlayerCurrencyType.Credits, amount, onSuccess);
            }
        }

        public void SendGolds(int amount, Action onSuccess = null)
        {
            if (_playFabStore != null)
            {
                _playFabStore.CommitAndPushCurrency(PlayerCurrencyType.Golds, amount, onSuccess);
            }
        }
    
        #endregion


        #region Shop

        /// <summary>
        /// Requests with a null item id or currency are dropped without calling either callback.
        /// </summary>
        public void BuyItem(string itemID, string currency, int price, Action onSuccess = null, Action onFail = null)
        {
            if (_playFabStore != null)
            {
                if (itemID != null && currency != null)
                {
                    _playFabStore.PurchasePlayFabItem(itemID, currency, price, onSuccess, onFail);
                }
            }
        }

        public void ConsumeItem(string itemID, int count, Action onSuccess = null)
        {
            if (_playFabStore != null)
            {
                _playFabStore.ConsumePlayFabItem(itemID, count, onSuccess);
            }
        }

        /// <summary>
        /// True only when no GetTime window is open, a store exists and the store is not already
        /// updating time.
        /// </summary>
        public bool CanGetTime
        {
            get
            {
                return !_timePushingNow && _playFabStore != null && !_playFabStore.TimeIsUpdating;
            }
        }

        /// <summary>
        /// The first call opens a 7-second window, sends one time request and returns the store's
        /// result. Calls inside the window only queue their callback and return false. For example,
        /// if call A at 0 s sends the request and call B at 2 s queues, a reply at 3 s runs both.
        /// If the reply came at 1 s, B waits for a later request.
        /// </summary>
        public bool GetTime(Action onSuccess)
        {
            if (!_timePushingNow) {
                _timePushingNow = true;

                StartCoroutine(SetTimeDelay(7));

                if (_playFabStore != null)
                {
                    onTimeSuccess += onSuccess;
                
                    return _playFabStore.GetPlayFabTime(SendOnSuccess);
                }
            } else {
                onTimeSuccess += onSuccess;
            }

            return false;
        }

        /// <summary>
        /// Clearing after the call ensures each queued callback runs at most once.
        /// </summary>
        private void SendOnSuccess() {
            if (onTimeSuccess != null) {
                onTimeSuccess();
            }
            
            onTimeSuccess = null;
        }

        /// <summary>
        /// Returns a zero TimeSpan when there is no store.
        /// </summary>
        public TimeSpan GetDiffTime()
        {
            if (_playFabStore != null)
            {
                return _playFabStore.LocalDateTimeDiff;
            }

            return new TimeSpan();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Needs an existing login component and no recorded successful login.
        /// </summary>
        public bool CanLogIn
        {
            get 
            { 
                return _playFabLogIn != null && !logined;
            }
        }

        /// <summary>
        /// Start runs first when it has not yet run, so the login handlers are attached before the
        /// login request is sent.
        /// </summary>
        public void LogIn()
        {
            if (_playFabLogIn != null)
            {
                if (!started)
                {
                    Start();
                }

                _playFabLogIn.LogIn();
            }
            else
            {
                Debug.Log("Can't Login on PlayFab Login = null");
            }
        }

        /// <summary>
        /// Requires the PlayFab SDK to hold a client login and the login component not to ask for a
        /// relogin.
        /// </summary>
        public bool IsClientAuthenticated()
        {
            return (PlayFabClientAPI.IsClientLoggedIn() && _playFabLogIn != null && !_playFabLogIn.ReloginNeeded);
        }

        #endregion

        #region Enumerators

        /// <summary>
        /// Clearing the flag after the push lets the next SetUserDataWDelay call start a new timer.
        /// </summary>
        IEnumerator SetDataDelay(float sec) {
            yield return new WaitForSeconds(sec);
            
            _playFabStore.PushUserData();
            _pushingNow = false;
        }

        /// <summary>
        /// Ends the GetTime window opened by GetTime; queued callbacks are not affected.
        /// </summary>
        IEnumerator SetTimeDelay(float sec) {
            yield return new WaitForSeconds(sec);
            
            _timePushingNow = false;
        }

        #endregion
    }
}
