// Stand-in for the PlayFab client SDK's models (PlayFab.ClientModels, PlayFab.PlayStreamModels):
// the requests, results and records that the project's PlayFab calls send and read.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    // ------------------------------------------------------------------ records

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string DisplayName;
        public string Description;
        /// <summary>
        /// Tags, VirtualCurrencyPrices and Consumable start as an empty list, an empty dictionary
        /// and an empty info object in this stub. In the PlayFab SDK these fields stay null when
        /// the service sends none.
        /// </summary>
        public List<string> Tags = new List<string>();
        public string CustomData;
        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>();
        public CatalogItemConsumableInfo Consumable = new CatalogItemConsumableInfo();
        public CatalogItemBundleInfo Bundle;
        public CatalogItemContainerInfo Container;
    }

    public class CatalogItemConsumableInfo
    {
        public uint? UsageCount;
        /// <summary>Seconds an instance lasts after it is granted.</summary>
        public uint? UsagePeriod;
        public string UsagePeriodGroup;
    }

    public class CatalogItemBundleInfo
    {
        /// <summary>
        /// BundledItems starts as an empty list in this stub, while the SDK leaves it null when the
        /// catalog names no bundled items.
        /// </summary>
        public List<string> BundledItems = new List<string>();
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class CatalogItemContainerInfo
    {
        /// <summary>
        /// ItemContents starts as an empty list in this stub, while the SDK leaves it null when the
        /// container lists no items.
        /// </summary>
        public List<string> ItemContents = new List<string>();
        public Dictionary<string, uint> VirtualCurrencyContents;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string ItemClass;
        public DateTime? Expiration;
        public int? RemainingUses;

        internal ItemInstance Copy() { return (ItemInstance)MemberwiseClone(); }
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public DateTime Created;
        public UserTitleInfo TitleInfo;
        public UserFacebookInfo FacebookInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public string AvatarUrl;
    }

    public class UserFacebookInfo
    {
        public string FacebookId;
    }

    public enum UserDataPermission
    {
        Private,
        Public
    }

    public class UserDataRecord
    {
        public string Value;
        public UserDataPermission? Permission;
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
    }

    public class PlayerProfileModel
    {
        public string PlayerId;
        public string AvatarUrl;
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowAvatarUrl;
        public bool ShowDisplayName;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
        public int Position;
        public PlayerProfileModel Profile;
    }

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string TitleDisplayName;
        public List<string> Tags;
        public UserFacebookInfo FacebookInfo;
        public PlayerProfileModel Profile;
    }

    public class FacebookPlayFabIdPair
    {
        public string FacebookId;
        public string PlayFabId;
    }

    public class TitleNewsItem
    {
        public DateTime Timestamp;
        public string NewsId;
        public string Title;
        public string Body;
    }

    /// <summary>The answer of a call whose result carries nothing the callers read.</summary>
    public class EmptyResponse
    {
    }

    // ------------------------------------------------------------------ sign-in and account

    public class LoginResult
    {
        public string PlayFabId;
        public string SessionTicket;
    }

    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public string TitleId;
        public bool? CreateAccount;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
        public string AndroidDevice;
        public string OS;
        public string TitleId;
        public bool? CreateAccount;
    }

    public class LoginWithIOSDeviceIDRequest
    {
        public string DeviceId;
        public string DeviceModel;
        public string OS;
        public string TitleId;
        public bool? CreateAccount;
    }

    public class LoginWithGoogleAccountRequest
    {
        public string ServerAuthCode;
        public string TitleId;
        public bool? CreateAccount;
    }

    public class LoginWithFacebookRequest
    {
        public string AccessToken;
        public string TitleId;
        public bool? CreateAccount;
    }

    public class LoginWithGameCenterRequest
    {
        public string PlayerId;
        public string TitleId;
        public bool? CreateAccount;
    }

    public class LoginWithPlayFabRequest
    {
        public string Username;
        public string Password;
        public string TitleId;
    }

    public class LinkGoogleAccountRequest
    {
        public string ServerAuthCode;
        public bool? ForceLink;
    }

    public class LinkGoogleAccountResult
    {
    }

    public class LinkGameCenterAccountRequest
    {
        public string GameCenterId;
        public bool? ForceLink;
    }

    public class LinkGameCenterAccountResult
    {
    }

    public class LinkFacebookAccountRequest
    {
        public string AccessToken;
        public bool? ForceLink;
    }

    public class LinkFacebookAccountResult
    {
    }

    public class UnlinkGoogleAccountRequest
    {
    }

    public class UnlinkGoogleAccountResult
    {
    }

    public class UnlinkGameCenterAccountRequest
    {
    }

    public class UnlinkGameCenterAccountResult
    {
    }

    public class UnlinkFacebookAccountRequest
    {
    }

    public class UnlinkFacebookAccountResult
    {
    }

    public class GetAccountInfoRequest
    {
        public string PlayFabId;
        public string TitleDisplayName;
    }

    public class GetAccountInfoResult
    {
        public UserAccountInfo AccountInfo;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class UpdateAvatarUrlRequest
    {
        public string ImageUrl;
    }

    public class GetPhotonAuthenticationTokenRequest
    {
        public string PhotonApplicationId;
    }

    public class GetPhotonAuthenticationTokenResult
    {
        public string PhotonCustomAuthenticationToken;
    }

    // ------------------------------------------------------------------ friends and leaderboards

    public class GetFriendsListRequest
    {
        public bool? IncludeFacebookFriends;
        public bool? IncludeSteamFriends;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetFriendsListResult
    {
        public List<FriendInfo> Friends;
    }

    public class GetPlayFabIDsFromFacebookIDsRequest
    {
        public List<string> FacebookIDs;
    }

    public class GetPlayFabIDsFromFacebookIDsResult
    {
        public List<FacebookPlayFabIdPair> Data;
    }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetFriendLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public string PlayFabId;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetFriendLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public string PlayFabId;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    /// <summary>The answer of the four leaderboard calls.</summary>
    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    // ------------------------------------------------------------------ player data and economy

    public class GetPlayerCombinedInfoRequest
    {
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerProfile;
        public bool GetPlayerStatistics;
        public bool GetUserAccountInfo;
        public bool GetUserData;
        public bool GetUserInventory;
        public bool GetUserVirtualCurrency;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetPlayerCombinedInfoResult
    {
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, int> UserVirtualCurrency;
        public List<StatisticValue> PlayerStatistics;
        public PlayerProfileModel PlayerProfile;
        public List<ItemInstance> UserInventory;
    }

    public class GetUserDataRequest
    {
        public List<string> Keys;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
        public uint DataVersion;
    }

    public class GetCatalogItemsRequest
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog;
    }

    public class AddUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class SubtractUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    /// <summary>The answer of adding and of subtracting virtual currency.</summary>
    public class ModifyUserVirtualCurrencyResult
    {
        public string VirtualCurrency;
        public int Balance;
    }

    public class PurchaseItemRequest
    {
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
        public string CatalogVersion;
    }

    public class PurchaseItemResult
    {
        public List<ItemInstance> Items;
    }

    public class ConsumeItemRequest
    {
        public string ItemInstanceId;
        public int ConsumeCount;
    }

    public class GetTimeRequest
    {
    }

    public class GetTimeResult
    {
        /// <summary>The server's time, in UTC.</summary>
        public DateTime Time;
    }

    public class GetTitleNewsRequest
    {
        public int? Count;
    }

    public class GetTitleNewsResult
    {
        public List<TitleNewsItem> News;
    }

    public class ValidateGooglePlayPurchaseRequest
    {
        public string ReceiptJson;
        public string Signature;
        public uint? PurchasePrice;
        public string CurrencyCode;
    }

    public class ValidateIOSReceiptRequest
    {
        public string ReceiptData;
        public int PurchasePrice;
        public string CurrencyCode;
    }

    // ------------------------------------------------------------------ server scripts

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }

    /// <summary>
    /// This stub holds only FunctionResult. The SDK's result also carries Error and Logs among
    /// other fields, so here a failing script can show up only as a null FunctionResult.
    /// </summary>
    public class ExecuteCloudScriptResult
    {
        /// <summary>What the function returned: a JSON text, a bool, a number or null.</summary>
        public object FunctionResult;
    }
}

namespace PlayFab.PlayStreamModels
{
    /// <summary>
    /// This class is empty in this stub. The SDK's base of PlayStream events carries fields such as
    /// the event's name, namespace, entity and timestamp.
    /// </summary>
    public class PlayStreamEventBase
    {
    }

    /// <summary>
    /// This class is empty in this stub. The SDK's EventLocation holds fields such as the city, the
    /// country code, the latitude and the longitude.
    /// </summary>
    public class EventLocation
    {
    }

    /// <summary>
    /// This enum declares no values in this stub, unlike the SDK's enum, which names providers such
    /// as PlayFab.
    /// </summary>
    public enum AuthenticationProvider
    {
    }
}
