/*
 * Wraps the PlayFab client API for one signed-in player. It signs the player in through Google
 * Play, Game Center, a device id or Facebook. It then loads the account and handles display names,
 * friends, invitations, account links and a Photon token, reporting results through public Action
 * fields that other code subscribes to. The usual login runs LogIn, StartSocialPlatformLogin, the
 * auth-code polling coroutine, LoginWithGoogle and OnLoginResult; a linked Facebook account may
 * take over before OnLoginSuccess fires and GetAccountInfo fills LoggedInUserInfo. Most later
 * requests return early without a client session, and the display-name and other-account helpers
 * also need LoggedInUserInfo loaded. Cloud Script replies arrive as JSON strings that Newtonsoft
 * parses into the nested data classes, and the invitation requests share the invitation fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using CytaVan.Common.Utils.Singleton;
using GooglePlayGames;
using Newtonsoft.Json;
using UnityEngine.SocialPlatforms;
using CytaVan.Core.Facebook;
using CytaVan.Plugins.Analytics;

namespace CytaVan.Common.Utils.PlayFab
{
    /// <summary>
    /// A MonoBehaviour so it can run coroutines for auth-code polling and delayed invitation
    /// acceptance. CheckFacebookLogin reaches CheckFacebook through PlayFabManager's PlayFabLogin
    /// rather than through this object directly.
    /// </summary>
    public class PlayFabLogin : MonoBehaviour
    {
        /// <summary>
        /// Receives the session ticket of a successful login. It is raised from OnLoginResult's
        /// default path or from LoginWithFacebook, in both cases just before GetAccountInfo is
        /// sent.
        /// </summary>
        public System.Action<string> OnLoginSuccess;
        /// <summary>
        /// OnLinkSuccess and OnUnlinkSuccess receive the service name: "GooglePlay", "GameCenter"
        /// or "Facebook".
        /// </summary>
        public System.Action<string> OnLinkSuccess;
        public System.Action<string> OnUnlinkSuccess;
        /// <summary>
        /// Raised by GetFriendsList with a newly built list, after avatar URLs from the second
        /// request have been merged in.
        /// </summary>
        public System.Action<List<PlayFabFriendInfo>> OnFriendsListLoaded;
        public System.Action<string, UserOnlineStatusInfo> OnUpdateUserOnlineStatus;
        /// <summary>
        /// Raised by CheckFriendNotificationTags only when the recount differs from the previous
        /// FriendsNotificationCount.
        /// </summary>
        public System.Action<int> OnFriendsNotificationCountChanged;

        /// <summary>
        /// Receives a readable message. It is either the mapped text from OnLoginError, the social
        /// authentication failure notice, or the empty auth code message from the polling
        /// coroutine.
        /// </summary>
        public System.Action<string> OnLoginFail;
        /// <summary>
        /// Receives error messages from OnPlayFabCallbackError (rate-limit errors excluded), from
        /// GetDeviceId on unsupported platforms, from the Photon token request and from
        /// OnTestDeviceIdHasAccountError.
        /// </summary>
        public System.Action<string> OnPlayFabError;
        public System.Action<string> OnPlayfabCallbackSuccess;
        /// <summary>
        /// Receives the PlayFab id from the last login together with the Photon custom
        /// authentication token once ConnectToPhoton succeeds.
        /// </summary>
        public System.Action<string, string> OnReadyConnectToPhoton;
        
        /// <summary>
        /// The first value is success or availability; the second is a notify flag. CheckUserName
        /// always passes true as the second value. The display-name paths pass false, or whether
        /// the name actually changed.
        /// </summary>
        public System.Action<bool, bool> OnUserNameChecked;
        /// <summary>
        /// Each of these four receives the friend's PlayFab id and whether the action succeeded,
        /// including the optional friends-list refresh after it. UnblockPlayer reports through
        /// OnAcceptFriendResult, and both block calls report through OnBlockFriendResult.
        /// </summary>
        public System.Action<string, bool> OnRemoveFriendResult;
        public System.Action<string, bool> OnBlockFriendResult;
        public System.Action<string, bool> OnAcceptFriendResult;
        public System.Action<string, bool> OnAddFriendResult;
        /// <summary>
        /// Invitation callbacks get the parsed invitation, or null when the reply was not a JSON
        /// string or the request failed.
        /// </summary>
        public System.Action<PlayerInvitation> OnInvitePlayerResult;
        public System.Action<PlayerInvitation> OnAcceptInvitationResult;
        public System.Action<PlayerInvitation> OnResetInvitationResult;
        /// <summary>
        /// Gets null for the signed-in player's own account, for an account that was not found and
        /// for any other error.
        /// </summary>
        public System.Action<PlayFabFriendInfo> OnAnotherUserInfoLoaded;
        public System.Action OnUserInfoLoaded;
        
        
        /// <summary>
        /// GetDeviceId fills android_id on Android and ios_id on iOS, and OnLoginError clears both.
        /// LoginWithDeviceId tests android_id first.
        /// </summary>
        public string android_id = string.Empty;
        public string ios_id = string.Empty;
        /// <summary>
        /// Null until GetAccountInfo succeeds; LogIn resets it. UpdateDisplayName, CheckDisplayName
        /// and GetAnotherAccountInfo read it, and the display-name success handlers write the
        /// confirmed name into TitleInfo.
        /// </summary>
        public UserAccountInfo LoggedInUserInfo = null;
        /// <summary>
        /// Set true just before a Facebook login or link request. It is set false by the other
        /// login paths, by any login error and by a failed Facebook link.
        /// </summary>
        public bool FacebookLoggedIn;
        /// <summary>
        /// Lets LogIn run again while the client already holds a session; LogIn clears it as soon
        /// as it proceeds.
        /// </summary>
        public bool ReloginNeeded;

        /// <summary>
        /// Set by GetVersionFromServer only when a callback was passed and the reply was a string.
        /// </summary>
        public AppVersionInfo ServerAppVersionInfo;
        
        /// <summary>
        /// Player id from the last successful login. ConnectToPhoton hands it to
        /// OnReadyConnectToPhoton, so a login must finish before the Photon token is requested.
        /// </summary>
        string playFabId = string.Empty;
        /// <summary>
        /// Buffers used by CheckFriendNotificationTags, which clears and refills them on each run.
        /// The friends list itself is handed to onChecked, so a later run changes a list a caller
        /// may still hold. GetFriendsList builds its own local list instead.
        /// </summary>
        List<PlayFabFriendInfo> friends = new List<PlayFabFriendInfo>();
        List<string> friendIds = new List<string>();
        /// <summary>
        /// lastInvitation keeps the latest invitation received from the server so that
        /// ResetInvitation with applyLast can push it back. invitation is the current one exposed
        /// through Invitation, and failures clear it.
        /// </summary>
        PlayerInvitation lastInvitation;
        PlayerInvitation invitation;
        public PlayerInvitation Invitation
        {
            get { return invitation; }
        }

        /// <summary>
        /// True while a resetInvitation or applyInvitation request is pending. ResetInvitation
        /// returns false without sending while it is set, and the reply handlers of both requests
        /// clear it.
        /// </summary>
        bool waitingForResetInvitation;
        
        /// <summary>
        /// Trimmed before it is sent with the Photon token request.
        /// </summary>
        public string PhotonAppId = "YOUR_PHOTON_APP_ID";
        /// <summary>
        /// Gates the extra log lines in ConnectToPhoton's success handler.
        /// </summary>
        public bool ShowDebug = true;

        /// <summary>
        /// Token from the last successful ConnectToPhoton call.
        /// </summary>
        string _photonAuthTicket = string.Empty;

        /// <summary>
        /// Number of incoming friend entries tagged for a notification or an icon, as counted by
        /// CheckFriendNotificationTags.
        /// </summary>
        public int FriendsNotificationCount;
        
        /// <summary>
        /// Does nothing while a session exists unless ReloginNeeded is set. Otherwise it clears the
        /// cached account info and id first, so nothing from the old session survives. It always
        /// starts the social sign-in path.
        /// </summary>
        public void LogIn()
        {
            if (PlayFabClientAPI.IsClientLoggedIn() && !ReloginNeeded)
            {
                return;
            }

            ReloginNeeded = false;
            LoggedInUserInfo = null;
            playFabId = string.Empty;

            StartSocialPlatformLogin();
        }
        
        /// <summary>
        /// Decides whether a Facebook session should take over the login. LoginWithFacebook is
        /// called, and defaultCallback skipped, only when the Facebook SDK is logged in, has a user
        /// id, PlayFab knows a player for that id and an access token exists. Every other branch
        /// runs defaultCallback, which OnLoginResult uses to finish a non-Facebook login.
        /// </summary>
        public void CheckFacebookLogin(Action defaultCallback)
        {
            bool facebookLoggedIn = DontDestroyMonoSingleton<FacebookController>.Instance.IsLoggedIn();
            if (facebookLoggedIn)
            {
                string facebookId = DontDestroyMonoSingleton<FacebookController>.Instance.GetUserID();
                if (!string.IsNullOrEmpty(facebookId))
                {
                    // CheckFacebook never calls back for an empty id, so the non-empty test above
                    // is what guarantees this callback runs.
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabLogin.CheckFacebook(facebookId, delegate (bool result)
                    {
                        bool showDefaultCallback = true;
                        if (result)
                        {
                            string accessToken = DontDestroyMonoSingleton<FacebookController>.Instance.GetAccessToken();
                            if (!string.IsNullOrEmpty(accessToken))
                            {
                                showDefaultCallback = false;
                                // LoginWithFacebook raises OnLoginSuccess and loads account info
                                // on its own, which is why the default callback is suppressed
                                // here.
                                LoginWithFacebook(accessToken, true);
                            }
                        }
                        if (showDefaultCallback && defaultCallback != null)
                        {
                            defaultCallback.Invoke();
                        }
                    });
                } else
                {
                    if (defaultCallback != null)
                        defaultCallback.Invoke();
                }
            } else
            {
                if (defaultCallback != null)
                    defaultCallback.Invoke();
            }
        }

        /// <summary>
        /// Logs in with the Unity device identifier as a custom id and creates the account on first
        /// use. Results go to the shared login handlers.
        /// </summary>
        private void StartLoginWithCustomID()
        {
            var request = new LoginWithCustomIDRequest
            {
                CustomId = SystemInfo.deviceUniqueIdentifier,
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = true
            };

            FacebookLoggedIn = false;      
            PlayFabClientAPI.LoginWithCustomID(request, OnLoginResult, OnLoginError);
        }

        /// <summary>
        /// Builds a string of printable ASCII characters. The int overload of Random.Range excludes
        /// its maximum, so each character is in the range 33 ('!') to 125 ('}'). With the default
        /// length of 30 the result has 30 characters, built by repeated concatenation.
        /// </summary>
        public string RandomString(int length = 30)
        {
            string result = string.Empty;
            for (int i = 0; i < length; i++)
            {
                result += (char) UnityEngine.Random.Range(33, 126);
            }
            return result;
        }

        /// <summary>
        /// Probes whether a PlayFab username exists by attempting a username login with a
        /// throw-away random password rather than calling a lookup API. The two handlers below turn
        /// the outcome into an availability answer.
        /// </summary>
        public void CheckUserName(string name)
        {   
            var request = new LoginWithPlayFabRequest
            {
                Username = name,
                Password = RandomString(),
                TitleId = PlayFabSettings.TitleId
            };

            PlayFabClientAPI.LoginWithPlayFab(request, OnCheckUserNameLoginResult, OnCheckUserNameLoginError);
        }
        
        private void OnCheckUserNameLoginResult(LoginResult result)
        {   
            // A login that succeeds with the random password still reports the name as unavailable
            // (false, true).
            if (OnUserNameChecked != null) OnUserNameChecked(false, true);
        }
        
        private void OnCheckUserNameLoginError(PlayFabError error)
        {
            // Only AccountNotFound reports true. Every other error, such as an invalid password
            // for an existing name, reports false.
            if (OnUserNameChecked != null) OnUserNameChecked(error.Error == PlayFabErrorCode.AccountNotFound, true);
        }

        /// <summary>
        /// True only on Android and iOS players; the editor and desktop players return false.
        /// </summary>
        bool CheckForSupportedMobilePlatform()
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Compares the Facebook id linked in PlayFab with the ids in
        /// FacebookController.Friends.data. It returns false when the info, its id, the friend list
        /// or its data is missing.
        /// </summary>
        public bool IsFacebookFriend(UserFacebookInfo info)
        {
            FacebookController.FriendList fbFriends = DontDestroyMonoSingleton<FacebookController>.Instance.Friends;
            if (info != null && info.FacebookId != null && fbFriends != null && fbFriends.data != null)
            {
                return (fbFriends.data.Find(x => x.id == info.FacebookId) != null);
            }
            return false;
        }
        
        /// <summary>
        /// Looks up one other player by playFabId when one is given, and otherwise by title display
        /// name. OnAnotherUserInfoLoaded and onResult both receive the same value.
        /// </summary>
        public void GetAnotherAccountInfo(string titleDisplayName, string playFabId = "", System.Action<PlayFabFriendInfo> onResult = null)
        {
            GetAccountInfoRequest request = new GetAccountInfoRequest();
            if (!string.IsNullOrEmpty(playFabId))
            {
                request.PlayFabId = playFabId;
            } else
            {
                request.TitleDisplayName = titleDisplayName;
            }
            PlayFabClientAPI.GetAccountInfo(request, (GetAccountInfoResult result) => 
            {
                PlayFabFriendInfo info = null;
                // Needs LoggedInUserInfo from GetAccountInfo. When the lookup returns the
                // signed-in player, info stays null, so searching for one's own name yields null.
                if (LoggedInUserInfo.PlayFabId != result.AccountInfo.PlayFabId)
                {
                    info = new PlayFabFriendInfo();
                    info.Name = result.AccountInfo.TitleInfo.DisplayName;
                    info.PlayFabId = result.AccountInfo.PlayFabId;
                    info.AvatarUrl = result.AccountInfo.TitleInfo.AvatarUrl;
                    info.isFBFriend = IsFacebookFriend(result.AccountInfo.FacebookInfo);
                }
                
                if (OnAnotherUserInfoLoaded != null)
                    OnAnotherUserInfoLoaded.Invoke(info);
                
                if (onResult != null)
                    onResult.Invoke(info);
            }, (PlayFabError error) =>
            {
                if (OnAnotherUserInfoLoaded != null)
                    OnAnotherUserInfoLoaded.Invoke(null);
                
                if (onResult != null)
                    onResult.Invoke(null);

                // A missing account is an expected outcome of a name search, so only other errors
                // are passed on to OnPlayFabError.
                if (error.Error != PlayFabErrorCode.AccountNotFound)
                    OnPlayFabCallbackError(error);
            });
        }

        /// <summary>
        /// Loads the signed-in player's own account with an empty request, stores it in
        /// LoggedInUserInfo and then raises OnUserInfoLoaded. Without a session it only logs and
        /// returns.
        /// </summary>
        public void GetAccountInfo()
        {
            Debug.Log("PlayFabLogin::GetAccountInfo IsClientLoggedIn: " + PlayFabClientAPI.IsClientLoggedIn());
            if (!PlayFabClientAPI.IsClientLoggedIn())
                return;

            var request = new GetAccountInfoRequest();
            PlayFabClientAPI.GetAccountInfo(request, OnGetAccountInfoSuccess, OnPlayFabCallbackError);
        }

        private void OnGetAccountInfoSuccess(GetAccountInfoResult result)
        {
            LoggedInUserInfo = result.AccountInfo;
            Debug.Log("PlayFabLogin::OnGetAccountInfoSuccess " + result.AccountInfo.Created);
            if (OnUserInfoLoaded != null)
                OnUserInfoLoaded.Invoke();
        }

        /// <summary>
        /// Return codes: -3 means account info is not loaded, -1 means the name is unchanged
        /// (skipped when force is true), -2 means the length is outside 3..20, and 0 means the
        /// request was sent. For example, "ab" gives -2, while a new 20-character name gives 0 and
        /// its outcome arrives later through OnUserNameChecked.
        /// </summary>
        public int UpdateDisplayName(string displayName, bool force = false)
        {
            if (LoggedInUserInfo == null)
                return -3;

            // force lets CheckDisplayName re-send the original name after it has already restored
            // that name in the local cache.
            if (!force && displayName == LoggedInUserInfo.TitleInfo.DisplayName)
                return -1;

            if (displayName.Length > 2 && displayName.Length < 21)
            {
                var request = new UpdateUserTitleDisplayNameRequest()
                {
                    DisplayName = displayName
                };

                PlayFabClientAPI.UpdateUserTitleDisplayName(request, OnUpdateDisplayNameSuccess, OnUpdateDisplayNameFailed);
                return 0;
            }

            return -2;
        }
        
        /// <summary>
        /// Tests a name by actually setting it on the server. It returns the same codes as
        /// UpdateDisplayName (-3, -1, -2, 0) but always applies the unchanged-name check.
        /// </summary>
        public int CheckDisplayName(string displayName)
        {
            if (LoggedInUserInfo == null)
                return -3;

            if (displayName == LoggedInUserInfo.TitleInfo.DisplayName)
                return -1;

            if (displayName.Length > 2 && displayName.Length < 21)
            {
                var request = new UpdateUserTitleDisplayNameRequest()
                {
                    DisplayName = displayName
                };

                // Captured before the request so the success handler knows whether there was an
                // earlier name to restore.
                string originalName = LoggedInUserInfo.TitleInfo.DisplayName;
                PlayFabClientAPI.UpdateUserTitleDisplayName(request, (UpdateUserTitleDisplayNameResult result) =>
                {
                                             
                    // With no earlier name the new one is kept, cached locally and reported as
                    // (true, false).
                    if (string.IsNullOrEmpty(originalName))
                    {
                        LoggedInUserInfo.TitleInfo.DisplayName = result.DisplayName;
                        if (OnUserNameChecked != null) OnUserNameChecked(true, false);
                    } else
                    {
                        // Otherwise the name is rolled back. The local copy is reset first, so
                        // UpdateDisplayName must use force to get past its equality test. Its
                        // success handler then sees no change between cache and result and reports
                        // (true, false).
                        LoggedInUserInfo.TitleInfo.DisplayName = originalName;
                        UpdateDisplayName(originalName, true);
                    }
                }, (PlayFabError error) =>
                {
                    // Any rejection of the test name reports (false, false).
                    if (OnUserNameChecked != null) OnUserNameChecked(false, false);
                }); 
                
                return 0;
            }

            return -2;
        }
        
        /// <summary>
        /// Any failure of the plain update reports (false, false).
        /// </summary>
        private void OnUpdateDisplayNameFailed(PlayFabError error)
        {
            if (OnUserNameChecked != null) OnUserNameChecked(false, false);
        }

        /// <summary>
        /// notify is computed before the cache is overwritten, so it is true only when the server's
        /// name differs from the cached one. For example, cached "Ann" and result "Bob" report
        /// (true, true).
        /// </summary>
        private void OnUpdateDisplayNameSuccess(UpdateUserTitleDisplayNameResult result)
        {
            bool notify = LoggedInUserInfo.TitleInfo.DisplayName != result.DisplayName;
            
            LoggedInUserInfo.TitleInfo.DisplayName = result.DisplayName;
            if (OnUserNameChecked != null) OnUserNameChecked(true, notify);
        }
        
        /// <summary>
        /// On Android, reads the secure id through JNI, via
        /// UnityPlayer.currentActivity.getContentResolver() and Settings.Secure.getString. On iOS,
        /// uses SystemInfo.deviceUniqueIdentifier. The
        /// platform check allows both Android and iOS. On other platforms it reports through
        /// OnPlayFabError and returns false.
        /// </summary>
        bool GetDeviceId()
        {
            if (CheckForSupportedMobilePlatform())
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    ios_id = SystemInfo.deviceUniqueIdentifier;
                    return true;
                }
                // Only Android reaches this point, since iOS returned above; the resulting id ends
                // up in android_id.
                AndroidJavaClass osUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject osCurrentActitvity = osUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject osContentResolver = osCurrentActitvity.Call<AndroidJavaObject>("getContentResolver");
                AndroidJavaClass osSecure = new AndroidJavaClass("android.provider.Settings$Secure");
                android_id = osSecure.CallStatic<string>("getString", osContentResolver, "android_id");
                
                return true;
            } else
            {
                if (OnPlayFabError != null) OnPlayFabError("Must be using android or ios platforms to use deveice id.");
                return false;
            }
        }

        /// <summary>
        /// Sends the Android request when android_id is set and the iOS request otherwise. If
        /// GetDeviceId fails or both ids are empty, no request is sent and no callback fires.
        /// createAcount decides whether an unknown device gets a new account.
        /// </summary>
        public void LoginWithDeviceId(bool createAcount)
        {
            if (GetDeviceId() == true)
            {
                if (!string.IsNullOrEmpty(android_id))
                {
                    Debug.Log("Using Android Device ID: " + android_id);
                    var request = new LoginWithAndroidDeviceIDRequest
                    {
                        AndroidDeviceId = android_id,
                        AndroidDevice = SystemInfo.deviceModel,
                        OS = SystemInfo.operatingSystem,
                        TitleId = PlayFabSettings.TitleId,
                        CreateAccount = createAcount                        
                    };                   
                    FacebookLoggedIn = false;
                    PlayFabClientAPI.LoginWithAndroidDeviceID(request, OnLoginResult, OnLoginError);
                } else if (!string.IsNullOrEmpty(ios_id))
                {
                    Debug.Log("Using IOS Device ID: " + ios_id);
                    var request = new LoginWithIOSDeviceIDRequest
                    {
                        DeviceId = ios_id,
                        DeviceModel = SystemInfo.deviceModel,
                        OS = SystemInfo.operatingSystem,
                        TitleId = PlayFabSettings.TitleId,
                        CreateAccount = createAcount
                    };                   
                    FacebookLoggedIn = false;
                    PlayFabClientAPI.LoginWithIOSDeviceID(request, OnLoginResult, OnLoginError);
                }
            }
        }

        /// <summary>
        /// Authenticates the Unity social user if needed, then logs in with its id as the Game
        /// Center player id. A failed authentication is only logged; OnLoginFail is not raised on
        /// this path.
        /// </summary>
        public void StartGameCenterLogin()
        {
            if (!Social.localUser.authenticated)
            {
                Social.localUser.Authenticate((bool success) => 
                {
                    if (success)
                    {
                        Debug.Log("PlayFabLogin::StartGameCenterLogin authenticate result: " + success);
                        LoginWithGamecenter(Social.localUser.id);
                    }
                    else
                        Debug.LogWarning("PlayFabLogin::StartGameCenterLogin authenticate result: " + success);
                });
            } else
            {
                LoginWithGamecenter(Social.localUser.id);
            }
        }

        private void LoginWithGamecenter(string playerId)
        {
            var request = new LoginWithGameCenterRequest
            {
                PlayerId = playerId,
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = true
            };

            FacebookLoggedIn = false;                
            PlayFabClientAPI.LoginWithGameCenter(request, OnLoginResult, OnLoginError);
        }

        /// <summary>
        /// Asks the invitePlayer Cloud Script to invite a player into a Photon room and sends the
        /// preferred Photon region's name with it. A true return only means the request was sent.
        /// The result arrives through OnInvitePlayerResult and updates invitation and
        /// lastInvitation.
        /// </summary>
        public bool InvitePlayer(string playFabId, string room)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;
            
            PhotonHandler.RegionCode region = PhotonHandler.BestRegionCodeInPreferences;
            string regionName = region.ToString();

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "invitePlayer",
                FunctionParameter = new { targetPlayfabId = playFabId, roomName = room, targetRegion = regionName },
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                // A reply that is not a string clears invitation but leaves lastInvitation as it
                // was.
                if (result.FunctionResult is string)
                {
                    PlayerInvitation inv = JsonConvert.DeserializeObject<PlayerInvitation>((string)result.FunctionResult);
                    Debug.Log("InvitePlayer() " + ((string)result.FunctionResult));
                    lastInvitation = inv;
                    invitation = inv;
                
                    if (OnInvitePlayerResult != null) OnInvitePlayerResult(inv);
                    
                } else
                {
                    invitation = null;
                    if (OnInvitePlayerResult != null) OnInvitePlayerResult(null);
                }
                
            }, (PlayFabError error) => {
                
                invitation = null;
                if (OnInvitePlayerResult != null) OnInvitePlayerResult(null);
                OnPlayFabCallbackError(error);
            }, null, null);

            return true;
        }

        /// <summary>
        /// Waits delay seconds in a coroutine, then calls the parameterless overload. onStart
        /// receives false when no invitation is held or there is no session, and true once the
        /// request has been sent.
        /// </summary>
        public void AcceptInvitation(int delay, System.Action<bool> onStart = null)
        {
            StartCoroutine(AcceptInvitationC(delay, onStart));
        }
        private IEnumerator AcceptInvitationC(int delay, System.Action<bool> onStart)
        {
            yield return new WaitForSeconds(delay);
            bool started = AcceptInvitation();
            if (onStart != null)
                onStart(started);
        }
        /// <summary>
        /// Requires a current invitation, though the server call itself carries no parameters. The
        /// reply replaces both invitation fields in the same way as InvitePlayer.
        /// </summary>
        public bool AcceptInvitation()
        {
            if (invitation == null)
                return false;

            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "acceptInvitation",
                FunctionParameter = new { },
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                if (result.FunctionResult is string)
                {
                    PlayerInvitation inv = JsonConvert.DeserializeObject<PlayerInvitation>((string)result.FunctionResult);
                    Debug.Log("AcceptInvitation() " + ((string)result.FunctionResult));
                    lastInvitation = inv;
                    invitation = inv;

                    if (OnAcceptInvitationResult != null) OnAcceptInvitationResult(inv);
                } else
                {
                    invitation = null;
                    if (OnAcceptInvitationResult != null) OnAcceptInvitationResult(null);
                }
                
            }, (PlayFabError error) => {
                
                invitation = null;
                if (OnAcceptInvitationResult != null) OnAcceptInvitationResult(null);
                OnPlayFabCallbackError(error);
            }, null, null);
            
            return true;
        }

        /// <summary>
        /// Writes an invitation back to the server as JSON, or as an empty string when _inv is
        /// null. It sets waitingForResetInvitation so that ResetInvitation holds off until this
        /// reply arrives. On success invitation becomes _inv, and onReset runs on both success and
        /// failure.
        /// </summary>
        public bool ApplyInvitation(PlayerInvitation _inv, System.Action onReset = null)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;

            string invitationJson = string.Empty;
            if (_inv != null)
            {
                invitationJson = JsonConvert.SerializeObject(_inv, Formatting.None);
            }

            waitingForResetInvitation = true;
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "applyInvitation",
                FunctionParameter = new { playerInvitation = invitationJson },
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                waitingForResetInvitation = false;
                invitation = _inv;

                if (onReset != null) onReset();
            }, (PlayFabError error) => {
                waitingForResetInvitation = false;
                if (onReset != null) onReset();
                OnPlayFabCallbackError(error);
            }, null, null);
            
            return true;
        }

        /// <summary>
        /// Clears either all invitation sockets or only the selected ones through Cloud Script, and
        /// returns false while another reset or apply is pending. With applyLast, lastInvitation is
        /// kept and re-sent through ApplyInvitation after onReset. isCurrentPlayer drops the local
        /// invitation when a requested socket came back null.
        /// </summary>
        public bool ResetInvitation(bool allSockets = true, bool socket1 = false, bool socket2 = false, bool socket3 = false, System.Action onReset = null, bool applyLast = false, bool isCurrentPlayer = false)
        {
            if (waitingForResetInvitation || !PlayFabClientAPI.IsClientLoggedIn()) return false;

            waitingForResetInvitation = true;
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "resetInvitation",
                FunctionParameter = new { allSockets = allSockets, socket1 = socket1, socket2 = socket2, socket3 = socket3 }, 
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                waitingForResetInvitation = false;
                
                if (result.FunctionResult is string)
                {
                    PlayerInvitation inv = JsonConvert.DeserializeObject<PlayerInvitation>((string)result.FunctionResult);
                    Debug.Log("ResetInvitation() " + ((string)result.FunctionResult));
                    if (!applyLast)
                        lastInvitation = inv;
                    invitation = inv;
                    
                    // Example: with socket2 true and a reply whose socket2 is null, invitation
                    // becomes null, yet OnResetInvitationResult still receives the parsed object
                    // inv.
                    if (invitation != null && isCurrentPlayer)
                    {
                        if (socket1 && invitation.socket1 == null) invitation = null;
                        if (socket2 && invitation.socket2 == null) invitation = null;
                        if (socket3 && invitation.socket3 == null) invitation = null;
                    }
                
                    if (OnResetInvitationResult != null) OnResetInvitationResult(inv);
                } else
                {
                    if (!applyLast)
                        lastInvitation = null;
                    invitation = null;
                    if (OnResetInvitationResult != null) OnResetInvitationResult(null);
                }

                if (onReset != null) onReset();
                
                // This runs after waitingForResetInvitation has been cleared, and ApplyInvitation
                // sets it again until its own reply arrives.
                if (applyLast && lastInvitation != null)
                {
                    ApplyInvitation(lastInvitation);
                }
                
            }, (PlayFabError error) => {
                
                // On failure the local invitation is dropped, and lastInvitation too unless
                // applyLast protects it. No re-apply is attempted.
                waitingForResetInvitation = false;
                invitation = null;
                if (!applyLast)
                    lastInvitation = null;
                if (OnResetInvitationResult != null) OnResetInvitationResult(null);
                if (onReset != null) onReset();
                OnPlayFabCallbackError(error);
            }, null, null);

            return true;
        }

        /// <summary>
        /// Reads the current invitation from the server without a PlayStream event and overwrites
        /// invitation, leaving lastInvitation alone. Errors are only logged, not forwarded to
        /// OnPlayFabError.
        /// </summary>
        public bool CheckInvitation(System.Action<PlayerInvitation> onChecked)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;
            
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "checkInvitation",
                FunctionParameter = new {},
                GeneratePlayStreamEvent = false
            };

            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {                
                if (result.FunctionResult is string)
                {
                    PlayerInvitation inv = JsonConvert.DeserializeObject<PlayerInvitation>((string) result.FunctionResult);
                    invitation = inv;
                    if (onChecked != null)
                        onChecked(inv);
                } else
                {
                    invitation = null;
                    if (onChecked != null)
                        onChecked(null);
                }
                
            }, (PlayFabError error) => {
                
                invitation = null;
                if (onChecked != null)
                    onChecked(null);
                
                Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabLogin::OnPlayFabCallbackError " + error.ToString());
            }, null, null);
            
            return true;
        }

        /// <summary>
        /// Stores the room name on the server. The success reply is ignored and only errors are
        /// reported.
        /// </summary>
        public bool SetPlayerLastRoomName(string name)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "setPlayerLastRoomName",
                FunctionParameter = new { roomName = name }, 
                GeneratePlayStreamEvent = true
            };
            
            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
            }, OnPlayFabCallbackError, null, null);

            return true;
        }

        /// <summary>
        /// The friend operations below share one pattern: a Cloud Script call carrying friendId,
        /// then either a full GetFriendsList refresh or, when getFriendsList is false, an immediate
        /// (id, true). After a refresh, the result action reports (id, success) only once the list
        /// has reloaded.
        /// </summary>
        public bool RemoveFriend(string friendPlayFabId, bool getFriendsList = true)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "removeFriend",
                FunctionParameter = new { friendId = friendPlayFabId }, 
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (ExecuteCloudScriptResult result) =>
                {
                    if (getFriendsList)
                    {
                        // The result action is passed as onLoaded, so it fires after
                        // OnFriendsListLoaded. It reports false if the refresh fails, even though
                        // the removal itself succeeded.
                        GetFriendsList(OnRemoveFriendResult, friendPlayFabId);
                    } else
                    {
                        if (OnRemoveFriendResult != null) OnRemoveFriendResult(friendPlayFabId, true);
                    }
                },
                (PlayFabError error) =>
                {
                    if (OnRemoveFriendResult != null) OnRemoveFriendResult(friendPlayFabId, false);
                    OnPlayFabCallbackError(error);
                }, null, null);
            
            return true;
        }
        
        public bool BlockFriend(string friendPlayFabId, bool getFriendsList = true)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;
            
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "blockFriend",
                FunctionParameter = new { friendId = friendPlayFabId }, 
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                if (getFriendsList)
                {
                    GetFriendsList(OnBlockFriendResult, friendPlayFabId);
                } else
                {
                    if (OnBlockFriendResult != null) OnBlockFriendResult(friendPlayFabId, true);
                }
            }, (PlayFabError error) => {
                if (OnBlockFriendResult != null) OnBlockFriendResult(friendPlayFabId, false);
                OnPlayFabCallbackError(error);
            }, null, null);
            
            return true;
        }
        
        /// <summary>
        /// Same pattern as BlockFriend but runs the blockPlayer script; both report through
        /// OnBlockFriendResult.
        /// </summary>
        public bool BlockPlayer(string friendPlayFabId, bool getFriendsList = true)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;
            
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "blockPlayer",
                FunctionParameter = new { friendId = friendPlayFabId }, 
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                if (getFriendsList)
                {
                    GetFriendsList(OnBlockFriendResult, friendPlayFabId);
                } else
                {
                    if (OnBlockFriendResult != null) OnBlockFriendResult(friendPlayFabId, true);
                }
            }, (PlayFabError error) => {
                if (OnBlockFriendResult != null) OnBlockFriendResult(friendPlayFabId, false);
                OnPlayFabCallbackError(error);
            }, null, null);
            
            return true;
        }

        /// <summary>
        /// Unblocking reports through OnAcceptFriendResult, the same action that AcceptFriend uses.
        /// </summary>
        public bool UnblockPlayer(string friendPlayFabId, bool getFriendsList = true)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "unblockPlayer",
                FunctionParameter = new { friendId = friendPlayFabId },  
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (ExecuteCloudScriptResult result) =>
                {
                    if (getFriendsList)
                    {
                        GetFriendsList(OnAcceptFriendResult, friendPlayFabId);
                    } else
                    {
                        if (OnAcceptFriendResult != null) 
                            OnAcceptFriendResult(friendPlayFabId, true);
                    }
                },
                (PlayFabError error) =>
                {
                    if (OnAcceptFriendResult != null) 
                        OnAcceptFriendResult(friendPlayFabId, false);
                    OnPlayFabCallbackError(error);
                }, null, null);
            
            return true;
        }

        public bool AcceptFriend(string friendPlayFabId, bool getFriendsList = true)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "acceptFriend",
                FunctionParameter = new { friendId = friendPlayFabId },  
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (ExecuteCloudScriptResult result) =>
                {
                    if (getFriendsList)
                    {
                        GetFriendsList(OnAcceptFriendResult, friendPlayFabId);
                    } else
                    {
                        if (OnAcceptFriendResult != null) 
                            OnAcceptFriendResult(friendPlayFabId, true);
                    }
                },
                (PlayFabError error) =>
                {
                    if (OnAcceptFriendResult != null) 
                        OnAcceptFriendResult(friendPlayFabId, false);
                    OnPlayFabCallbackError(error);
                }, null, null);
            
            return true;
        }
               
        /// <summary>
        /// Sends a friend request and reports through OnAddFriendResult.
        /// </summary>
        public bool RequestFriend(string friendPlayFabId, bool getFriendsList = true)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return false;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "requestFriend",
                FunctionParameter = new { friendId = friendPlayFabId },  
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (ExecuteCloudScriptResult result) =>
                {
                    if (getFriendsList)
                    {
                        GetFriendsList(OnAddFriendResult, friendPlayFabId);
                    } else
                    {
                        if (OnAddFriendResult != null) OnAddFriendResult(friendPlayFabId, true);
                    }
                },
                (PlayFabError error) =>
                {
                    if (OnAddFriendResult != null) OnAddFriendResult(friendPlayFabId, false);
                    OnPlayFabCallbackError(error);
                }, null, null);
            
            return true;
        }

        /// <summary>
        /// Resets notification tags for the given ids with all = true, unlike the all = false call
        /// in CheckFriendNotificationTags. A null or empty array returns false without a request.
        /// On success the list is reloaded with no onLoaded action.
        /// </summary>
        public bool ResetFriendNotificationTags(string[] friendIds, bool getFriendsList = true)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn() || friendIds == null || friendIds.Length == 0) return false;
            
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "resetFriendNotificationTags",
                FunctionParameter = new { friendIds = friendIds, all = true }, 
                GeneratePlayStreamEvent = true
            };
                   
            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                GetFriendsList();
            }, (PlayFabError error) => {
                OnPlayFabCallbackError(error);
            }, null, null);

            return true;
        }

        /// <summary>
        /// Counts pending incoming friend notifications and collects the ones to show. An entry
        /// needs the "incoming" tag. "showNotification" both collects and counts it, while
        /// "showNotificationIcon" only counts it. Example: three incoming entries, two tagged
        /// showNotification and one with the icon tag, give a count of 3 and two collected ids.
        /// </summary>
        public void CheckFriendNotificationTags(System.Action<List<PlayFabFriendInfo>> onChecked = null)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return;
            
            var request = new GetFriendsListRequest()
            {
                IncludeFacebookFriends = true,
                IncludeSteamFriends = false
            };

            PlayFabClientAPI.GetFriendsList(request, (GetFriendsListResult result) =>
            {
                friends.Clear();
                friendIds.Clear();

                // The previous count is kept so the change event fires only on a real difference.
                int srcNotifCount = FriendsNotificationCount;
                FriendsNotificationCount = 0;

                foreach (var friend in result.Friends)
                {
                    if (friend.Tags != null && friend.Tags.Contains("incoming"))
                    {
                        if (friend.Tags.Contains("showNotification"))
                        {
                            PlayFabFriendInfo info = new PlayFabFriendInfo();
                            info.Name = friend.TitleDisplayName;
                            info.PlayFabId = friend.FriendPlayFabId;
                            info.Tags = friend.Tags;
                            info.isFBFriend = IsFacebookFriend(friend.FacebookInfo);

                            friends.Add(info);
                            friendIds.Add(friend.FriendPlayFabId);

                            FriendsNotificationCount += 1;
                        } else if (friend.Tags.Contains("showNotificationIcon"))
                        {
                            FriendsNotificationCount += 1;
                        }
                    }
                }

                if (FriendsNotificationCount != srcNotifCount)
                {
                    if (OnFriendsNotificationCountChanged != null) OnFriendsNotificationCountChanged(FriendsNotificationCount);
                }
                
                // Only the collected ids have their tags reset, with all = false; icon-only
                // entries are not sent. onChecked receives the shared friends list after that
                // reset succeeds, and null when nothing was collected or on any error.
                if (friendIds.Count > 0)
                {
                    var req = new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "resetFriendNotificationTags",
                        FunctionParameter = new { friendIds = friendIds.ToArray(), all = false }, 
                        GeneratePlayStreamEvent = true
                    };
                   
                    PlayFabClientAPI.ExecuteCloudScript(req, (ExecuteCloudScriptResult resetResult) =>
                    {
                        if (onChecked != null) onChecked(friends);
                    }, (PlayFabError error) => {
                        if (onChecked != null) onChecked(null);
                        OnPlayFabCallbackError(error);
                    }, null, null);
                } else
                {
                    if (onChecked != null) onChecked(null);
                }
                
            }, (PlayFabError error) => {
                if (onChecked != null) onChecked(null);
                Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabLogin::OnPlayFabCallbackError " + error.ToString());
            });
        }

        /// <summary>
        /// Uses two friends-list requests. The first builds entries with names, ids, tags and the
        /// Facebook-friend flag. The second reuses the same request with profile constraints for
        /// avatar URLs, which are merged by matching Profile.PlayerId. If either request fails,
        /// onLoaded gets (requesterId, false) and OnFriendsListLoaded is not raised.
        /// </summary>
        public void GetFriendsList(System.Action<string, bool> onLoaded = null, string requesterId = "", bool fromCache = false)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return;
            
            GetFriendsListRequest request = new GetFriendsListRequest();
            request.IncludeFacebookFriends = true;
            request.IncludeSteamFriends = false;
            
            PlayFabClientAPI.GetFriendsList(request, (GetFriendsListResult result) =>
            {
                // This local list hides the friends field, so the method never touches
                // CheckFriendNotificationTags's buffers.
                List<PlayFabFriendInfo> friends = new List<PlayFabFriendInfo>();
                foreach(var friend in result.Friends)
                {
                    PlayFabFriendInfo info = new PlayFabFriendInfo();
                    info.Name = friend.TitleDisplayName;
                    info.PlayFabId = friend.FriendPlayFabId;
                    
                    if (friend.Tags != null)
                    {
                        info.Tags = friend.Tags;
                    }
                    info.isFBFriend = IsFacebookFriend(friend.FacebookInfo);

                    friends.Add(info);
                }
                
                // Changing the captured request means the second call differs only in asking for
                // profiles with avatar URLs.
                request.ProfileConstraints = new PlayerProfileViewConstraints();
                request.ProfileConstraints.ShowAvatarUrl = true;
                PlayFabClientAPI.GetFriendsList(request, (GetFriendsListResult profilesResult) =>
                {
                    foreach (var friend in profilesResult.Friends)
                    {
                        if (friend.Profile != null)
                        {
                            PlayFabFriendInfo friendInfo = friends.Find(x => x.PlayFabId == friend.Profile.PlayerId);
                            if (friendInfo != null)
                                friendInfo.AvatarUrl = friend.Profile.AvatarUrl;
                        }
                    }

                    if (OnFriendsListLoaded != null) OnFriendsListLoaded(friends);
                    if (onLoaded != null) onLoaded(requesterId, true);
                }, (PlayFabError error) => {
                    if (onLoaded != null) onLoaded(requesterId, false);
                    OnPlayFabCallbackError(error);
                });
                
            }, (PlayFabError error) => {
                if (onLoaded != null) onLoaded(requesterId, false);
                OnPlayFabCallbackError(error);
            });
        }
        
        /// <summary>
        /// Asks PlayFab whether any player is linked to the Facebook id. onChecked gets true only
        /// for an entry with the same Facebook id and a non-empty PlayFab id. For an empty id
        /// nothing is sent and onChecked is never invoked.
        /// </summary>
        public void CheckFacebook(string facebookId, Action<bool> onChecked)
        {
            Debug.Log("PlayFabLogin::CheckFacebook facebookId = " + facebookId);
            if (!string.IsNullOrEmpty(facebookId))
            {
                GetPlayFabIDsFromFacebookIDsRequest request = new GetPlayFabIDsFromFacebookIDsRequest();
                request.FacebookIDs = new List<string>() { facebookId};
                PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(request, (GetPlayFabIDsFromFacebookIDsResult result) =>
                {
                    bool facebookIdFound = false;
                    foreach (var pair in result.Data)
                    {
                        if (pair.FacebookId == facebookId && !string.IsNullOrEmpty(pair.PlayFabId))
                        {
                            facebookIdFound = true;
                            break;
                        }
                    }
                    
                    if (onChecked != null) onChecked(facebookIdFound);
                }, (PlayFabError error) =>
                {
                    if (onChecked != null) onChecked(false);
                    OnPlayFabCallbackError(error);
                });
            }
        }

        /// <summary>
        /// Logs in with a Facebook access token; an empty token does nothing. The success handler
        /// skips OnLoginResult, so CheckFacebookLogin does not run again and the analytics call
        /// there is not made. Failures go through OnLoginError, which resets FacebookLoggedIn.
        /// </summary>
        public void LoginWithFacebook(string accessToken, bool createAccount)
        {
            Debug.Log("PlayFabLogin::LoginWithFacebook");
            if (!string.IsNullOrEmpty(accessToken))
            {
                var request = new LoginWithFacebookRequest
                {
                    AccessToken = accessToken,
                    TitleId = PlayFabSettings.TitleId,
                    CreateAccount = createAccount
                };
                
                FacebookLoggedIn = true;           
                PlayFabClientAPI.LoginWithFacebook(request, (LoginResult result) =>
                {
                    playFabId = result.PlayFabId;
                    
                    if (OnLoginSuccess != null) OnLoginSuccess(result.SessionTicket);
                    GetAccountInfo();
                }, OnLoginError);
            }
        }
        
        /// <summary>
        /// Reads the server's app version through Cloud Script. The reply is parsed into
        /// ServerAppVersionInfo only when a callback was given, and a reply that is not a string
        /// invokes nothing. On error the callback receives an empty string.
        /// </summary>
        public void GetVersionFromServer(System.Action<string> callback = null)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "getVersion",
                FunctionParameter = new { },  
                GeneratePlayStreamEvent = true
            };

            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (ExecuteCloudScriptResult result) =>
                {
                    Debug.Log("GetVersionFromServer() " + result.FunctionResult);
                    if (result.FunctionResult is string)
                    {
                        if (callback != null)
                        {
                            ServerAppVersionInfo = JsonConvert.DeserializeObject<AppVersionInfo>((string)result.FunctionResult);
                            callback(ServerAppVersionInfo.version); 
                        }
                    }
                }, 
                (PlayFabError error) =>
                {
                    if (callback != null) callback(string.Empty);
                    Debug.LogWarning("GetVersionFromServer() " + error.ErrorMessage);
                }, null, null);
        }

        /// <summary>
        /// Fetches another player's online state. A reply that is not a string, or an error, leaves
        /// a default info: isOnline false, an empty room and no player info. Player info that is
        /// present is first passed to PlayFabStore.OnAnotherUserDataLoaded, before
        /// OnUpdateUserOnlineStatus fires.
        /// </summary>
        public void UserOnlineStatus(string playFabId)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "userOnlineStatusEXT",
                FunctionParameter = new { targetPlayfabId = playFabId },
                GeneratePlayStreamEvent = false
            };

            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (ExecuteCloudScriptResult result) =>
                {
                    UserOnlineStatusInfo info = new UserOnlineStatusInfo();
                    if (result.FunctionResult is string)
                    {
                        info = JsonConvert.DeserializeObject<UserOnlineStatusInfo>((string)result.FunctionResult);
                    }
                    
                    if (info.playerInfo != null && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnAnotherUserDataLoaded != null)
                        DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.OnAnotherUserDataLoaded(playFabId, info.playerInfo);
                    
                    if (OnUpdateUserOnlineStatus != null) OnUpdateUserOnlineStatus(playFabId, info);
                },
                (PlayFabError error) =>
                {
                    UserOnlineStatusInfo info = new UserOnlineStatusInfo();
                    if (OnUpdateUserOnlineStatus != null) OnUpdateUserOnlineStatus(playFabId, info);
                }, null, null);
        }

        /// <summary>
        /// Asks the server whether the given session ticket is already logged in. Only a boolean
        /// reply counts; any other reply or an error gives false. Without a session onChecked is
        /// never called.
        /// </summary>
        public void CheckAlreadyLoggedIn(System.Action<bool> onChecked, string sessionTicket)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return;

            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "checkAlreadyLoggedIn",
                FunctionParameter = new { sessionTicket = sessionTicket },
                GeneratePlayStreamEvent = false
            };

            PlayFabClientAPI.ExecuteCloudScript(
                request,
                (ExecuteCloudScriptResult result) =>
                {
                    bool alreadyLogged = false;
                    if (result.FunctionResult is bool)
                    {
                        alreadyLogged = (bool) result.FunctionResult;
                    }
                    if (onChecked != null) onChecked(alreadyLogged);
                },
                (PlayFabError error) =>
                {
                    if (onChecked != null) onChecked(false);
                }, null, null);
        }
        
        /// <summary>
        /// Passes the script's reply through Convert.ToInt32, which turns a null reply into 0, and
        /// sends -2 on error. Without a session onResult is never called.
        /// </summary>
        public void CanChangeNickname(System.Action<int> onResult)
        {
            if (!PlayFabClientAPI.IsClientLoggedIn()) return;
            var request = new ExecuteCloudScriptRequest()
            {
                FunctionName = "canChangeNickname",
                FunctionParameter = new { },
                GeneratePlayStreamEvent = true
            };
            
            PlayFabClientAPI.ExecuteCloudScript(request, (ExecuteCloudScriptResult result) =>
            {
                int functionResult = Convert.ToInt32(result.FunctionResult);
                if (onResult != null) onResult(functionResult);
            }, (PlayFabError error) =>
            {
                Debug.LogWarning("CanChangeNickname() errorMessage = " + error.ErrorMessage);
                if (onResult != null) onResult(-2);
            }, null, null);
        }

        /// <summary>
        /// Authenticates the social user if needed, then calls LinkGoogle with the current Play
        /// Games server auth code. A failed authentication is only logged.
        /// </summary>
        public void LinkGameCenterOrGooglePlay()
        {
            System.Predicate<string> linkAccount = delegate(string id)
            {
                LinkGoogle(GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode());
                return true;
            };
            
            if (!Social.localUser.authenticated)
            {
                Social.localUser.Authenticate((bool success) =>
                {
                    if (success)
                    {
                        Debug.Log("PlayFabLogin::LinkGameCenter authenticate result: " + success);
                        linkAccount(Social.localUser.id);
                    }
                    else
                    {
                        Debug.LogWarning("PlayFabLogin::LinkGameCenter authenticate result: " + success);
                    }
                });
            } else
            {
                linkAccount(Social.localUser.id);
            }
        }

        public void UnlinkGameCenterOrGooglePlay()
        {
            UnlinkGoogle();
        }
        
        /// <summary>
        /// ForceLink lets the Google account be linked to this player even if another PlayFab
        /// player already has it. An empty auth code sends nothing and reports nothing.
        /// </summary>
        void LinkGoogle(string serverAuthCode)
        {
            Debug.Log("PlayFabLogin::LinkGoogle");
            if (!string.IsNullOrEmpty(serverAuthCode))
            {
                PlayFabClientAPI.LinkGoogleAccount(new LinkGoogleAccountRequest
                {
                    ForceLink = true,
                    ServerAuthCode = serverAuthCode
                }, (LinkGoogleAccountResult result) =>
                {
                    if (OnLinkSuccess != null) OnLinkSuccess("GooglePlay");
                }, OnPlayFabCallbackError);
            }
        }
        
        void UnlinkGoogle()
        {
            UnlinkGoogleAccountRequest request = new UnlinkGoogleAccountRequest();
            PlayFabClientAPI.UnlinkGoogleAccount(request, (UnlinkGoogleAccountResult result) =>
            {
                if (OnUnlinkSuccess != null) OnUnlinkSuccess("GooglePlay");
            }, OnPlayFabCallbackError);
        }
        
        /// <summary>
        /// Links a Game Center id with ForceLink and reports "GameCenter" on success.
        /// </summary>
        void LinkGamecenter(string gameCenterId)
        {
            PlayFabClientAPI.LinkGameCenterAccount(new LinkGameCenterAccountRequest
            {
                ForceLink = true,
                GameCenterId = gameCenterId
            }, (LinkGameCenterAccountResult result) =>
            {
                if (OnLinkSuccess != null) OnLinkSuccess("GameCenter");
            }, OnPlayFabCallbackError);
        }

        void UnlinkGamecenter()
        {
            UnlinkGameCenterAccountRequest request = new UnlinkGameCenterAccountRequest();
            PlayFabClientAPI.UnlinkGameCenterAccount(request, (UnlinkGameCenterAccountResult result) =>
            {
                if (OnUnlinkSuccess != null) OnUnlinkSuccess("GameCenter");
            }, OnPlayFabCallbackError);
        }

        /// <summary>
        /// FacebookLoggedIn is set before the reply and reverted only on failure, so it already
        /// reads true while the request is in flight.
        /// </summary>
        public void LinkFacebook(string accessToken)
        {
            Debug.Log("PlayFabLogin::LinkFacebook");
            if (!string.IsNullOrEmpty(accessToken))
            {
                LinkFacebookAccountRequest request = new LinkFacebookAccountRequest();
                request.ForceLink = true;
                request.AccessToken = accessToken;
                
                FacebookLoggedIn = true;
                PlayFabClientAPI.LinkFacebookAccount(request, (LinkFacebookAccountResult result) =>
                {
                    if (OnLinkSuccess != null) OnLinkSuccess("Facebook");
                }, (PlayFabError error) =>
                {
                    FacebookLoggedIn = false;
                    OnPlayFabCallbackError(error);
                });
            }
        }

        public void UnlinkFacebook()
        {
            UnlinkFacebookAccountRequest request = new UnlinkFacebookAccountRequest();
            PlayFabClientAPI.UnlinkFacebookAccount(request, (UnlinkFacebookAccountResult result) =>
            {
                if (OnUnlinkSuccess != null) OnUnlinkSuccess("Facebook");
            }, OnPlayFabCallbackError);
        }

        /// <summary>
        /// Polls the Play Games server auth code, which may not be available right after
        /// authentication. It makes up to 6 reads, each empty read followed by a 0.5 s wait, so
        /// giving up takes about 3 seconds. With a code it logs in with Google; otherwise it signs
        /// out of Play Games and raises OnLoginFail.
        /// </summary>
        private IEnumerator StartSocialPlatformLoginC()
        {
            int attempts = 6;
            string serverAuthCode = string.Empty;
            while (attempts > 0)
            {
                serverAuthCode = GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode();
                Debug.Log("PlayFabLogin::StartSocialPlatformLoginC serverAuthCode received: " + !string.IsNullOrEmpty(serverAuthCode));
                if (!string.IsNullOrEmpty(serverAuthCode))
                {
                    break;
                }
                attempts--;
                yield return new WaitForSeconds(0.5f);
            }
            
            if (!string.IsNullOrEmpty(serverAuthCode))
            {
                LoginWithGoogle(serverAuthCode);
            }
            else
            {
                GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
                if (OnLoginFail != null) OnLoginFail("serverAuthCode is empty!");
            }
        }

        /// <summary>
        /// Entry point used by LogIn. It authenticates the Unity social user when needed and then
        /// starts the polling coroutine; a failed authentication raises OnLoginFail with the logged
        /// message.
        /// </summary>
        public void StartSocialPlatformLogin()
        {
            if (!Social.localUser.authenticated)
            {
                Debug.Log("PlayFabLogin::StartSocialPlatformLogin Authenticate");
                Social.localUser.Authenticate((bool success) =>
                {
                    if (success)
                    {
                        Debug.Log("PlayFabLogin::StartSocialPlatformLogin authenticate result: " + success);
                        StartCoroutine(StartSocialPlatformLoginC());
                    }
                    else
                    {
                        string failMessage = "PlayFabLogin::StartSocialPlatformLogin authenticate result: " + success;
                        Debug.LogWarning(failMessage);
                        if (OnLoginFail != null) OnLoginFail(failMessage);
                    }
                });
            } else
            {
                StartCoroutine(StartSocialPlatformLoginC());
            }
        }
        
        /// <summary>
        /// Creates the account when the Google user is new. Results go to OnLoginResult or
        /// OnLoginError.
        /// </summary>
        private void LoginWithGoogle(string serverAuthCode)
        {
            Debug.Log("PlayFabLogin::LoginWithGoogle");
            if (!string.IsNullOrEmpty(serverAuthCode))
            {
                var request = new LoginWithGoogleAccountRequest
                {
                    ServerAuthCode = serverAuthCode,
                    TitleId = PlayFabSettings.TitleId,
                    CreateAccount = true
                };
                
                FacebookLoggedIn = false;                
                PlayFabClientAPI.LoginWithGoogleAccount(request, OnLoginResult, OnLoginError);
            }
        }
        
        /// <summary>
        /// Shared success handler for the Google, Game Center, device and custom-id logins. It
        /// stores the id, then lets CheckFacebookLogin decide whether a linked Facebook account
        /// should replace the session; only if it does not are OnLoginSuccess and GetAccountInfo
        /// run. The analytics call runs straight away, before that asynchronous Facebook check
        /// completes.
        /// </summary>
        private void OnLoginResult(LoginResult result)
        {
            playFabId = result.PlayFabId;

            CheckFacebookLogin(delegate ()
            {
                if (OnLoginSuccess != null) OnLoginSuccess(result.SessionTicket);
                GetAccountInfo();
            });
            
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackAccountCreationSuccess();
        }

        /// <summary>
        /// Maps PlayFab error codes to messages in this order: invalid params naming Password, then
        /// invalid params naming Username or an invalid email address (&amp;&amp; binds before ||,
        /// so InvalidEmailAddress matches on its own), then not found, banned and bad credentials.
        /// Anything else becomes "Error &lt;http code&gt;: &lt;message&gt;". Afterwards
        /// FacebookLoggedIn and both device ids are cleared, so the next device login reads the ids
        /// again.
        /// </summary>
        private void OnLoginError(PlayFabError error)
        {
            string failedMessage = string.Empty;
            if (error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey("Password"))
            {
                failedMessage = "Invalid Password";
            } else if (error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey("Username")
                    || error.Error == PlayFabErrorCode.InvalidEmailAddress)
            {
                failedMessage = "Invalid Username";
            } else if (error.Error == PlayFabErrorCode.AccountNotFound)
            {
                failedMessage = "Account Not Found, you must have a linked PlayFab account. Start by registering a new account or using your device id";
            } else if (error.Error == PlayFabErrorCode.AccountBanned)
            {
                failedMessage = "Account Banned";
            } else if (error.Error == PlayFabErrorCode.InvalidUsernameOrPassword)
            {
                failedMessage = "Invalid Username or Password";
            } else
            {
                failedMessage = string.Format("Error {0}: {1}", error.HttpCode, error.ErrorMessage);
            }
            
            Debug.LogWarning(failedMessage);
            if (OnLoginFail != null) OnLoginFail(failedMessage);
            
            FacebookLoggedIn = false;
            android_id = string.Empty;
            ios_id = string.Empty;
        }
        
        //Connect to photon multiplayer
        public void ConnectToPhoton()
        {
            // The success handler passes playFabId with the token, so a login should have
            // completed first. Errors go straight to OnPlayFabError, without the rate-limit filter
            // in OnPlayFabCallbackError.
            var request = new GetPhotonAuthenticationTokenRequest() { PhotonApplicationId = PhotonAppId.Trim() };
            PlayFabClientAPI.GetPhotonAuthenticationToken(request, (GetPhotonAuthenticationTokenResult result) =>
            {
                _photonAuthTicket = result.PhotonCustomAuthenticationToken;
                if (ShowDebug) {
                    Debug.Log("PlayFab Auth Ticket Received");

                    Debug.LogFormat("AuthValues Photon: userName {0} ",
                        playFabId);
                }
                if (OnReadyConnectToPhoton != null) OnReadyConnectToPhoton(playFabId, _photonAuthTicket);
            }, (PlayFabError error) =>
            {
                Debug.Log("Could not get Auth Ticket From Photon. " + error.ErrorMessage);
                if (OnPlayFabError != null) OnPlayFabError(error.ErrorMessage);
            }, null, null);
        }
        
        /// <summary>
        /// Turns an error into a platform-specific message for OnPlayFabError: Game Center on iOS,
        /// Google on Android and a generic text elsewhere.
        /// </summary>
        void OnTestDeviceIdHasAccountError(PlayFabError error)
        {
            Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabLogin::OnTestDeviceIdHasAccountError Error Code " + error.HttpCode + " " + error.ErrorMessage);
            if (OnPlayFabError != null)
            {
                if(Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    OnPlayFabError("No account matches for GameCenter Account ");
                } else if (Application.platform == RuntimePlatform.Android)
                {
                    OnPlayFabError("No account matches for Google Account ");
                } else
                {
                    OnPlayFabError("No account matches for Current Platform Account ");
                }
            }
        }

        /// <summary>
        /// Common error sink. Every error is logged, but rate-limit errors stop here and never
        /// reach OnPlayFabError listeners.
        /// </summary>
        private void OnPlayFabCallbackError(PlayFabError error)
        {
            Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabLogin::OnPlayFabCallbackError " + error.ToString());
            if (error.Error == PlayFabErrorCode.APIClientRequestRateLimitExceeded)
                return;
            if (OnPlayFabError != null)
                OnPlayFabError(error.ErrorMessage);
        }

        /// <summary>
        /// Shape of the invitation JSON returned by the invitation Cloud Scripts and sent back by
        /// ApplyInvitation; Newtonsoft maps the field names to the JSON keys. ResetInvitation tests
        /// for null sockets when isCurrentPlayer is set.
        /// </summary>
        public class PlayerInvitation
        {        
            public string region;
            
            public string inviter;
            public string room;
            public PlayerSocket socket1;
            public PlayerSocket socket2;
            public PlayerSocket socket3;
            
            public class PlayerSocket
            {
                public string playFabId;
                public string state;
            }
        }

        /// <summary>
        /// Parsed from userOnlineStatusEXT replies. A new instance stands for isOnline false, an
        /// empty room and no player info.
        /// </summary>
        public class UserOnlineStatusInfo
        {
            public bool isOnline;
            public string room = string.Empty;
            public AnotherPlayerInfo playerInfo;
        }

        /// <summary>
        /// Friend entry built from PlayFab friend lists and account lookups. Tags start as an empty
        /// list and are replaced by the server's list when one is present.
        /// </summary>
        public class PlayFabFriendInfo
        {
            public string AvatarUrl;
            public bool isFBFriend;

            public PlayFabFriendInfo() { }

            public PlayFabFriendInfo(string playFabId)
            {
                PlayFabId = playFabId;
            }
            public string PlayFabId = string.Empty;
            public string Name = string.Empty;
            public List<string> Tags = new List<string>();
        }
        
        /// <summary>
        /// Parsed from the getVersion reply; version stays empty when the JSON does not contain it.
        /// </summary>
        public class AppVersionInfo
        {
            public string version = string.Empty;
        }
    }
}
