// Stand-in for the PlayFab client SDK's API (PlayFabClientAPI, PlayFabSettings, PlayFabError):
// each call is recorded and answered through its callbacks on a later frame, from the back-end of
// PlayFab.StandIn.Backend, which keeps what the call changed; nothing leaves the machine.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine.StandIn;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>Any title id is accepted, the code's placeholder too.</summary>
        public static string TitleId;
    }

    public enum PlayFabErrorCode
    {
        Unknown = 1,
        /// <summary>
        /// Members after Unknown are numbered 2, 3 and upward here. Apart from 1199, these numbers
        /// differ from PlayFab's real error codes, where InvalidParams is 1000 and AccountNotFound
        /// is 1001. Compare codes by name, not by number.
        /// </summary>
        ServiceUnavailable,
        NotAuthenticated,
        InvalidParams,
        InvalidEmailAddress,
        InvalidUsernameOrPassword,
        AccountNotFound,
        AccountBanned,
        NameNotAvailable,
        LinkedAccountAlreadyClaimed,
        AccountNotLinked,
        ItemNotFound,
        InsufficientFunds,
        InvalidReceipt,
        /// <summary>1199 is the number PlayFabStore compares with: the case the other callers
        /// name (a throttled call, not shown to the user).</summary>
        APIClientRequestRateLimitExceeded = 1199
    }

    public class PlayFabError
    {
        public int HttpCode = 400;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public override string ToString()
        {
            return "PlayFabError(" + Error + ", " + ErrorMessage + ", " + HttpCode + ")";
        }
    }

    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn()
        {
            return Backend.Current != null;
        }

        // ---------------------------------------------------------------- sign-in

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LoginWithCustomID", request, resultCallback, errorCallback, false, () => Backend.Login("CustomId", request.CustomId, request.CreateAccount == true));
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LoginWithAndroidDeviceID", request, resultCallback, errorCallback, false, () => Backend.Login("AndroidDeviceId", request.AndroidDeviceId, request.CreateAccount == true));
        }

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LoginWithIOSDeviceID", request, resultCallback, errorCallback, false, () => Backend.Login("IOSDeviceId", request.DeviceId, request.CreateAccount == true));
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LoginWithGoogleAccount", request, resultCallback, errorCallback, false, () => Backend.Login("Google", request.ServerAuthCode, request.CreateAccount == true));
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LoginWithFacebook", request, resultCallback, errorCallback, false, () => Backend.Login("Facebook", request.AccessToken, request.CreateAccount == true));
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LoginWithGameCenter", request, resultCallback, errorCallback, false, () => Backend.Login("GameCenter", request.PlayerId, request.CreateAccount == true));
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LoginWithPlayFab", request, resultCallback, errorCallback, false, () => Backend.LoginWithPassword(request.Username, request.Password));
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LinkGoogleAccount", request, resultCallback, errorCallback, true, () => Backend.Link("Google", request.ServerAuthCode, request.ForceLink == true, new LinkGoogleAccountResult()));
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LinkGameCenterAccount", request, resultCallback, errorCallback, true, () => Backend.Link("GameCenter", request.GameCenterId, request.ForceLink == true, new LinkGameCenterAccountResult()));
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("LinkFacebookAccount", request, resultCallback, errorCallback, true, () => Backend.Link("Facebook", request.AccessToken, request.ForceLink == true, new LinkFacebookAccountResult()));
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("UnlinkGoogleAccount", request, resultCallback, errorCallback, true, () => Backend.Unlink("Google", new UnlinkGoogleAccountResult()));
        }

        public static void UnlinkGameCenterAccount(UnlinkGameCenterAccountRequest request, Action<UnlinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("UnlinkGameCenterAccount", request, resultCallback, errorCallback, true, () => Backend.Unlink("GameCenter", new UnlinkGameCenterAccountResult()));
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("UnlinkFacebookAccount", request, resultCallback, errorCallback, true, () => Backend.Unlink("Facebook", new UnlinkFacebookAccountResult()));
        }

        // ---------------------------------------------------------------- account

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetAccountInfo", request, resultCallback, errorCallback, true, () => new GetAccountInfoResult { AccountInfo = Backend.AccountInfo(Backend.FindForInfo(request.PlayFabId, request.TitleDisplayName)) });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("UpdateUserTitleDisplayName", request, resultCallback, errorCallback, true, () => new UpdateUserTitleDisplayNameResult { DisplayName = Backend.SetDisplayName(request.DisplayName) });
        }

        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("UpdateAvatarUrl", request, resultCallback, errorCallback, true, () =>
            {
                Backend.Current.AvatarUrl = request.ImageUrl;
                return new EmptyResponse();
            });
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetPhotonAuthenticationToken", request, resultCallback, errorCallback, true, () =>
            {
                if (string.IsNullOrEmpty(request.PhotonApplicationId)) throw Backend.Fail(PlayFabErrorCode.InvalidParams, "PhotonApplicationId is required", "PhotonApplicationId");
                // The token is built from this stub's session ticket, whereas the real call gets
                // its token from the PlayFab service.
                return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = "photon-" + Backend.Current.SessionTicket };
            });
        }

        // ---------------------------------------------------------------- friends and leaderboards

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetFriendsList", request, resultCallback, errorCallback, true, () => new GetFriendsListResult { Friends = Backend.FriendsList(request.ProfileConstraints != null) });
        }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetPlayFabIDsFromFacebookIDs", request, resultCallback, errorCallback, true, () => new GetPlayFabIDsFromFacebookIDsResult { Data = Backend.FacebookPairs(request.FacebookIDs) });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetLeaderboard", request, resultCallback, errorCallback, true, () => Backend.Leaderboard(request.StatisticName, false, null, request.StartPosition, request.MaxResultsCount));
        }

        public static void GetFriendLeaderboard(GetFriendLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetFriendLeaderboard", request, resultCallback, errorCallback, true, () => Backend.Leaderboard(request.StatisticName, true, null, request.StartPosition, request.MaxResultsCount));
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetLeaderboardAroundPlayer", request, resultCallback, errorCallback, true, () => Backend.Leaderboard(request.StatisticName, false, request.PlayFabId ?? Backend.Current.PlayFabId, 0, request.MaxResultsCount));
        }

        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetFriendLeaderboardAroundPlayer", request, resultCallback, errorCallback, true, () => Backend.Leaderboard(request.StatisticName, true, request.PlayFabId ?? Backend.Current.PlayFabId, 0, request.MaxResultsCount));
        }

        // ---------------------------------------------------------------- player data and economy

        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetPlayerCombinedInfo", request, resultCallback, errorCallback, true, () => new GetPlayerCombinedInfoResult { InfoResultPayload = Backend.CombinedInfo(request.InfoRequestParameters ?? new GetPlayerCombinedInfoRequestParams()) });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetUserData", request, resultCallback, errorCallback, true, () => new GetUserDataResult { Data = Backend.UserData(Backend.Current, request.Keys) });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("UpdateUserData", request, resultCallback, errorCallback, true, () => new UpdateUserDataResult { DataVersion = Backend.UpdateUserData(request.Data, request.KeysToRemove, request.Permission ?? UserDataPermission.Private) });
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetCatalogItems", request, resultCallback, errorCallback, true, () => new GetCatalogItemsResult { Catalog = Backend.CatalogCopy(request.CatalogVersion) });
        }

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("AddUserVirtualCurrency", request, resultCallback, errorCallback, true, () => Backend.ChangeCurrency(request.VirtualCurrency, request.Amount));
        }

        public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("SubtractUserVirtualCurrency", request, resultCallback, errorCallback, true, () => Backend.ChangeCurrency(request.VirtualCurrency, -request.Amount));
        }

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("PurchaseItem", request, resultCallback, errorCallback, true, () => new PurchaseItemResult { Items = Backend.Purchase(request.ItemId, request.VirtualCurrency, request.Price, request.CatalogVersion) });
        }

        public static void ConsumeItem(ConsumeItemRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("ConsumeItem", request, resultCallback, errorCallback, true, () =>
            {
                Backend.Consume(request.ItemInstanceId, request.ConsumeCount);
                return new EmptyResponse();
            });
        }

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetTime", request, resultCallback, errorCallback, true, () => new GetTimeResult { Time = Backend.Now });
        }

        public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("GetTitleNews", request, resultCallback, errorCallback, true, () => new GetTitleNewsResult { News = Backend.News(request.Count ?? 10) });
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("ValidateGooglePlayPurchase", request, resultCallback, errorCallback, true, () => Backend.ValidateReceipt(request.ReceiptJson));
        }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer("ValidateIOSReceipt", request, resultCallback, errorCallback, true, () => Backend.ValidateReceipt(request.ReceiptData));
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            // CloudScript.Run produces the answer on this machine instead of running the title's
            // CloudScript on PlayFab's servers.
            Answer("ExecuteCloudScript", request, resultCallback, errorCallback, true, () => new ExecuteCloudScriptResult { FunctionResult = CloudScript.Run(request.FunctionName, request.FunctionParameter) });
        }

        // ---------------------------------------------------------------- the answer

        /// <summary>Records the call now and answers it on a later frame: the error a test asked
        /// for, a missing session, the handler's error, or its result.</summary>
        private static void Answer<T>(string api, object request, Action<T> resultCallback, Action<PlayFabError> errorCallback, bool needsSession, Func<T> handle)
        {
            // This stub drops customData and extraHeaders, so a result's CustomData is not set.
            // The real SDK hands customData back on the result.
            var forced = Backend.Record(api, request);
            Engine.Post(() =>
            {
                var error = forced;
                var result = default(T);
                // Without a session, this stub answers NotAuthenticated through errorCallback on a
                // later frame. The real SDK instead throws a PlayFabException at the call itself,
                // before anything is sent.
                if (error == null && needsSession && Backend.Current == null)
                    error = Backend.Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method").Error;
                if (error == null)
                {
                    try { result = handle(); }
                    catch (BackendException e) { error = e.Error; }
                    Backend.Save();
                }
                if (error != null)
                {
                    if (errorCallback != null) errorCallback(error);
                    else UnityEngine.Debug.LogError("PlayFab " + api + " failed: " + error);
                }
                else if (resultCallback != null) resultCallback(result);
            });
        }
    }
}
