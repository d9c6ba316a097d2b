/*
 * Keeps the client's copy of a player's PlayFab state (catalog, user data, statistics, virtual
 * currency, inventory, profile and server time) and wraps the PlayFab client calls and Cloud
 * Script functions that read or change it. Awake clears the caches and loads bot settings from
 * resources. GetData then fetches the catalog, turns it into typed item settings and chains into
 * GetCombinedInfo, which refills the per-player dictionaries and rebuilds PlayerSettingsData from
 * defaults plus stored user data. Local edits go into userData and statistics through the Commit
 * methods and reach the server only through PushUserData or a Cloud Script call. Every Cloud
 * Script wrapper returns early without calling back when the client is not logged in, and many
 * refresh currency or selected user data keys after a success; lookups of other players pass
 * through two timestamped caches keyed by PlayFab id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core.Facebook;
using CytaVan.InAppPurchases;
using EvmeTra.Game.Player;
using EvmeTra.UI.Menu.Equipment;
using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using CytaVan.Core.Amazon.GameOn;
using UnityEngine.Events;

namespace CytaVan.Common.Utils.PlayFab
{

/// <summary>
/// Store class that loads the Title Entity API data from https://docs.microsoft.com/en-us/gaming/playfab/sdks/unity3d/samples/titlecontent/uploading-catalog-items
/// </summary>
public class PlayFabStore : MonoBehaviour {

	/// <summary>
	/// Two-dimensional award box table, filled in OnGetCatalogDataSuccess from the CustomData JSON
	/// of the catalog item whose ItemId is "AwardBoxes"; it stays null until a catalog containing
	/// that item has been parsed.
	/// </summary>
	public AwardBoxDataItem[,] AwardBoxes;

	#region CachedData
	/// <summary>
	/// Cache entry for the short AnotherPlayerInfo view of another player; Timestamp is set to
	/// UtcNow on every write, and CheckCachePlayerInfo treats entries younger than 60 seconds as
	/// fresh.
	/// </summary>
	private class CachedPlayerInfo
    {
		public AnotherPlayerInfo Info = null;
		public DateTime Timestamp = new DateTime();

	}
	/// <summary>
	/// Keyed by PlayFab id. GetAnotherPlayerInfo writes it, and so does GetPlayerInfo, which copies
	/// part of its fuller result into this shorter form.
	/// </summary>
	Dictionary<string, CachedPlayerInfo> cachedPlayersInfo = new Dictionary<string, CachedPlayerInfo>();

	/// <summary>
	/// Cache entry for the full PlayerInfo returned by the getPlayerInfo Cloud Script;
	/// CheckCachePlayerInfoEXT accepts entries younger than 10 seconds unless the caller asks for
	/// cached data.
	/// </summary>
	private class CachedPlayerInfoEXT
	{
		public PlayerInfo Info = null;
		public DateTime Timestamp = new DateTime();

	}
	private Dictionary<string, CachedPlayerInfoEXT> cachedPlayersInfoEXT = new Dictionary<string, CachedPlayerInfoEXT>();

	/// <summary>
	/// Last time returned by PlayFab GetTime; it holds the default DateTime until the first
	/// successful call.
	/// </summary>
	private DateTime serverDateTime;
	/// <summary>
	/// Guards GetPlayFabTime against overlapping requests; it is set before the request and cleared
	/// in both the success and the failure handler.
	/// </summary>
	private bool timeIsUpdating = false;
	/// <summary>
	/// Offset from the local clock to server time, recomputed in OnGetTimeSuccess as serverDateTime
	/// minus DateTime.Now at the moment the response is handled.
	/// </summary>
	[SerializeField]
	private TimeSpan localDateTimeDiff = new TimeSpan();
	/// <summary>
	/// Same offset measured against DateTime.UtcNow; the UtcNow property adds it to the local UTC
	/// clock.
	/// </summary>
	private TimeSpan localDateTimeDiffUtc = new TimeSpan();

	/// <summary>
	/// Catalog version sent with catalog reads, purchases and most Cloud Script calls. Awake
	/// overwrites the serialized value, so the value set in the Inspector is replaced at runtime.
	/// </summary>
	[SerializeField]
	string CatalogName = "nope";

	/// <summary>
	/// Null until GetCatalogData succeeds; while it is null, HasItemInCatalog returns false and
	/// GetItemFromCatalog returns null.
	/// </summary>
	private List<CatalogItem> catalogItems;
	/// <summary>
	/// Local mirror of the player's user data as key/value strings; the Commit methods edit it in
	/// place and PushUserData sends it by default.
	/// </summary>
	private Dictionary<string, string> userData;
	private Dictionary<string, int> statistics;
	private Dictionary<string, int> userVirtualCurrency;
	/// <summary>
	/// Typed settings built from the catalog and grouped by category name. The lists hold boxed
	/// objects whose concrete type depends on the key, e.g. GunInitSettings under "Weapon" and
	/// BodyPartItem under "BodyPartItem".
	/// </summary>
	private Dictionary<string, List<object>> itemInitSettings;
	/// <summary>
	/// Player state rebuilt by OnGetUserDataSuccess from the resource config plus stored user data.
	/// Currency and user data refresh handlers write straight into it, so it must be set before
	/// their responses arrive.
	/// </summary>
	private PlayerSettingsData playerSettings;
	private List<ItemInstance> userInventory;
	private UserAccountInfo userAccountInfo;
	private string avatarURL;
	/// <summary>
	/// When positive, it replaces any positive trial length reported by the getTrial Cloud Script
	/// before that length reaches the caller.
	/// </summary>
	public int TrialTimeForTest;
	
	public string AvatarURL
	{
		get { return avatarURL; }
	}

	public DateTime ServerDateTime
    {
		get { return serverDateTime; }
	}

	public bool TimeIsUpdating
	{
		get { return timeIsUpdating; }
	}

	public TimeSpan LocalDateTimeDiff
	{
		get { return localDateTimeDiff; }
	}
	
	/// <summary>
	/// Initialize the instance.
	/// </summary>
	void Awake()
	{
		// Caches are cleared first; the catalog version is then fixed and bot settings are read
		// from the Configs/Bots resource. No server request starts here, because GetData begins
		// the network loading.
		Reset();
		CatalogName = "Alpha_14";
		GetBotData();
	}

	/// <summary>
	/// Drops every cached player, user data, statistic and currency entry and nulls the derived
	/// state. catalogItems, AwardBoxes, the server time offsets and the bot or deadite settings
	/// keep their values.
	/// </summary>
	public void Reset()
	{
		cachedPlayersInfo = new Dictionary<string, CachedPlayerInfo>();
		cachedPlayersInfoEXT = new Dictionary<string, CachedPlayerInfoEXT>();
		userData = new Dictionary<string, string>();
		statistics = new Dictionary<string, int>();
		userVirtualCurrency = new Dictionary<string, int>();
		itemInitSettings = null;
		playerSettings = null;
		userInventory = null;
		userAccountInfo = null;
		avatarURL = null;
	}

	/// <summary>
	/// Fetches up to five title news entries and only logs them; nothing is stored and no event is
	/// raised. The error handler flattens ErrorDetails into one line per key.
	/// </summary>
	public void UpdateTitleNews()
	{
		var request = new GetTitleNewsRequest { Count = 5 };
		PlayFabClientAPI.GetTitleNews(request, (GetTitleNewsResult result) => {
			string strNotify = string.Empty;
			if (result.News != null)
			{
				for (int i = 0; i < result.News.Count; i++)
				{
					strNotify += string.Format("{0}. TitleNews[{0}] : timeStamp = {1}; title = {2}; body = {3}; newsId = {4};\n", 
						i, result.News[i].Timestamp.ToString(), result.News[i].Title, result.News[i].Body, result.News[i].NewsId);
				}
			}

			Debug.Log("PlayFabStore::GetTitleNews. TitleNews =  \n" + strNotify);
		}, (PlayFabError error) => {
			string strErrorDetails = string.Empty;
			string value = string.Empty;
			if (error.ErrorDetails != null)
			{
				foreach (var kvp in error.ErrorDetails)
				{
					for (int i = 0; i < kvp.Value.Count; i++)
					{
						value += kvp.Value[i] + " ";
					}

					strErrorDetails += " key: " + kvp.Key + " value: " + value + "\n";
				}
			}

			Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabStore::GetTitleNews Error. Details = " + strErrorDetails);
		});
	}

	/// <summary>
	/// Replaces the whole local user data dictionary with the caller's instance, so later Commit
	/// calls change that same dictionary.
	/// </summary>
	public void CommitUserData(Dictionary<string, string> data)
	{
		userData = data;
	}

	/// <summary>
	/// Inserts or overwrites one key in the local mirror only; nothing is sent until PushUserData.
	/// </summary>
	public void CommitUserData(string key, string value)
	{
		if (userData.ContainsKey(key))
		{
			userData[key] = value;
		}
		else
		{
			userData.Add(key, value);
		}
	}

	/// <summary>
	/// Sends user data with public permission. With no data argument it sends the whole local
	/// mirror; with no keysToRemove it calls GetKeysToRemove, which also deletes those keys from
	/// the mirror. onDataUpdated runs after both success and failure, so it does not tell the
	/// caller which one happened.
	/// </summary>
	public void PushUserData(Dictionary<string, string> data = null, List<string> keysToRemove = null, Action onDataUpdated = null)
	{
		if (data == null)
		{
			data = userData;
		}

		if (keysToRemove == null)
		{
			// GetKeysToRemove returns null when every key is allowed, and the request then carries
			// no removal list.
			keysToRemove = GetKeysToRemove();
		}

		var request = new UpdateUserDataRequest
		{
			Data = data,
			KeysToRemove = keysToRemove,
			Permission = UserDataPermission.Public
		};

		PlayFabClientAPI.UpdateUserData(request,
			(result) =>
			{
				Debug.Log("PlayFabStore::UpdateUserData Data updated! DataVersion = " + result.DataVersion);

				if (onDataUpdated != null)
				{
					onDataUpdated();
				}
			},
			(error) =>
			{
				// The error is reported through OnPlayFabCallbackError first, and the callback
				// still runs afterwards.
				OnPlayFabCallbackError(error);
				if (onDataUpdated != null)
				{
					onDataUpdated();
				}
			});
	}

	/// <summary>
	/// Changes only the local statistics dictionary; GetCombinedInfo replaces it with the server's
	/// values on the next refresh.
	/// </summary>
	public void CommitStatistics(string key, int value)
	{
		if (statistics.ContainsKey(key))
		{
			statistics[key] = value;
		}
		else
		{
			statistics.Add(key, value);
		}
	}

	#region DataRequests
	/// <summary>
	/// Starts two independent requests, the catalog load (which then chains into GetCombinedInfo)
	/// and the server time. They run at the same time, so either may finish first.
	/// </summary>
	public void GetData()
	{
		GetCatalogData();
		GetPlayFabTime();
	}

	/// <summary>
	/// Order matters in the success path: the catalog must be parsed into itemInitSettings before
	/// GetCombinedInfo, because rebuilding player settings runs CheckItemsInLoadouts, which reads
	/// the Weapon and BodyPartItem lists.
	/// </summary>
	void GetCatalogData()
	{
		var request = new GetCatalogItemsRequest { CatalogVersion = CatalogName };
		PlayFabClientAPI.GetCatalogItems(request,
			(catResult) => {
				catalogItems = catResult.Catalog;
				Debug.Log("PlayFabStore::GetCatalogData " + catalogItems.Count);

				OnGetCatalogDataSuccess();

				GetCombinedInfo();
			},
			OnPlayFabCallbackError);
	}

	/// <summary>
	/// Shared failure handler for currency changes, purchases and item consumption; it logs the
	/// error and forwards only its message through OnVirtualCurrencyChangingFailed.
	/// </summary>
	void OnVirtualCurrencyChangingCallbackFailed(PlayFabError error)
	{
		string strMessage = error.ErrorMessage;
		Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabStore::OnVirtualCurrencyChangingCallbackFailed " + strMessage);
		if (OnVirtualCurrencyChangingFailed != null)
		{
			OnVirtualCurrencyChangingFailed(strMessage);
		}
	}

	/// <summary>
	/// The in-flight flag is cleared first so that a later GetPlayFabTime call can start a new
	/// request.
	/// </summary>
	void OnGetTimeChangingCallbackFailed(PlayFabError error)
	{
		timeIsUpdating = false;
		string strMessage = error.ErrorMessage;
		Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabStore::OnGetTimeChangingCallbackFailed " + strMessage);
		if (OnGetTimeChangingFailed != null)
		{
			OnGetTimeChangingFailed(strMessage);
		}
	}

	/// <summary>
	/// Runs the levelUpReward Cloud Script and hands back a name-to-amount map parsed from its JSON
	/// string result. Once the request is sent, a non-string or empty result and a request error
	/// both give onCompleted a new empty dictionary.
	/// </summary>
	public void LevelUpReward(Action<Dictionary<string, int>> onCompleted)
    {
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
		{
			FunctionName = "levelUpReward",
			FunctionParameter = new EmptyPlayFabParams(),
			GeneratePlayStreamEvent = true,
		},

			(result) =>
			{
				string json = string.Empty;
				if (result.FunctionResult is string)
                {
					json = (string)result.FunctionResult;
				}

				Dictionary<string, int> dic = new Dictionary<string, int>();
				if (!string.IsNullOrEmpty(json))
				{
					dic = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
				}

				if (onCompleted != null)
                {
					onCompleted(dic);
                }
			},

			(error) =>
			{
				Debug.LogWarning("LevelUpReward() " + error.ErrorMessage);
				
				Dictionary<string, int> dic = new Dictionary<string, int>();
				if (onCompleted != null)
				{
					onCompleted(dic);
				}
			}
		);
	}

	/// <summary>
	/// Calls the tnm_reset Cloud Script and only logs the result. ResetCurrentTournament calls it
	/// last, after the local tournament state has been cleared.
	/// </summary>
	void TournamentReset()
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "tnm_reset",
			FunctionParameter = new EmptyPlayFabParams(),
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("TournamentReset() " + result.FunctionResult);
			},

			(error) =>
			{
				Debug.LogWarning("TournamentReset() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// Reports a match score to ed_matchEnded; the result is only logged and no local state
	/// changes.
	/// </summary>
	public void EvilDeadMatchEnded(int score)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "ed_matchEnded",
			FunctionParameter = new { newScore = score },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("EvilDeadMatchEnded() " + result.FunctionResult);
			},

			(error) =>
			{
				Debug.LogWarning("EvilDeadMatchEnded() " + error.ErrorMessage);
			}
		);

	}

	/// <summary>
	/// Sends the tournament match outcome to tnm_matchEnded; neither local statistics nor
	/// tournament data are refreshed afterwards.
	/// </summary>
	public void TournamentMatchEnded(int score, int kills, int deaths, bool victory)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "tnm_matchEnded",
			FunctionParameter = new { score = score, kills = kills, deaths = deaths, victory = victory },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("TournamentMatchEnded() " + result.FunctionResult);
			},

			(error) =>
			{
				Debug.LogWarning("TournamentMatchEnded() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// Sends the outcome and rating of a regular match to matchEnded; the result is only logged,
	/// and the local data is refreshed only by a later GetCombinedInfo or GetSomeUserDataValues.
	/// </summary>
	public void MatchEnded(int score, int kills, int deaths, bool victory, int rating)
    {
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "matchEnded",
			FunctionParameter = new { score = score, kills = kills, deaths = deaths, victory = victory, rating = rating },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("MatchEnded() " + result.FunctionResult);
			},

			(error) =>
			{
				Debug.LogWarning("MatchEnded() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// Claims a reward through getReward. The numeric result chooses what to reload: 1 reloads
	/// currency, 2 reloads the selected user data keys, 3 reloads both, and 0 or less reloads
	/// nothing. When getInfo is true (the default), the code is replaced by 3. onCompleted runs as
	/// soon as the reloads have been started, not after they finish, and it also runs on error.
	/// </summary>
	public void GetReward(int id, string itemId, int gunId, bool getInfo = true, Action onCompleted = null)
    {
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
		{
			FunctionName = "getReward",
			FunctionParameter = new { id = id, itemId = itemId, gunId = gunId },
			GeneratePlayStreamEvent = true,
		},

			(result) =>
			{
				Debug.Log("GetReward() " + result.FunctionResult);
				// Convert.ToInt32 reads the boxed number from the result; for example, a result of
				// 2 with getInfo false starts only GetSomeUserDataValues.
				int value = Convert.ToInt32(result.FunctionResult);
				if (getInfo)
                {
					value = 3;
                }
				if (value > 0)
				{
					if (value == 1)
					{
						GetUserVirtualCurrency();
					}
					else if (value == 2)
					{
						GetSomeUserDataValues();
					}
					else if (value == 3)
                    {
						GetSomeUserDataValues();
						GetUserVirtualCurrency();
                    }
				}
				if (onCompleted != null)
                {
					onCompleted();
                }
			},

			(error) =>
			{
				Debug.LogWarning("GetReward() " + error.ErrorMessage);
				if (onCompleted != null)
                {
					onCompleted();
                }
			}
		);
	}

	/// <summary>
	/// Uses the same reload codes as GetReward (1 currency, 2 user data, 3 both), without the
	/// override and with no callback to the caller.
	/// </summary>
	public void DailyBonus(int day)
    {
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "dailyBonus",
			FunctionParameter = new { day = day },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("DailyBonus() " + result.FunctionResult);
				int value = Convert.ToInt32(result.FunctionResult);
				if (value > 0)
				{
					if (value == 1)
					{
						GetUserVirtualCurrency();
					}
					else if (value == 2)
					{
						GetSomeUserDataValues();
					}
					else if (value == 3)
                    {
						GetSomeUserDataValues();
						GetUserVirtualCurrency();
                    }
				}

			},

			(error) =>
			{
				Debug.LogWarning("DailyBonus() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// Returns false when the client is not logged in, or when the cache answered, in which case
	/// CheckCachePlayerInfo has already raised OnAnotherUserDataLoaded. Returns true when a request
	/// was sent; OnAnotherUserDataLoaded then fires later with the parsed info, or with null for a
	/// non-string result or an error.
	/// </summary>
	public bool GetAnotherPlayerInfo(string playFabId, bool fromCache = false)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn() || CheckCachePlayerInfo(playFabId, fromCache))
			return false;

		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
		{
			FunctionName = "getAnotherPlayerInfo",
			FunctionParameter = new { id = playFabId },
			GeneratePlayStreamEvent = true,
		},

			(result) =>
			{
				if (result.FunctionResult is string)
                {
					AnotherPlayerInfo info = JsonConvert.DeserializeObject<AnotherPlayerInfo>((string)result.FunctionResult);

					// An existing entry is reused and updated in place, and the new Timestamp
					// restarts its 60-second freshness window.
					CachedPlayerInfo cachedInfo = null;
					if (!cachedPlayersInfo.TryGetValue(playFabId, out cachedInfo))
                    {
						cachedInfo = new CachedPlayerInfo();
						cachedPlayersInfo.Add(playFabId, cachedInfo);
					}
					cachedInfo.Info = info;
					cachedInfo.Timestamp = DateTime.UtcNow;

					if (OnAnotherUserDataLoaded != null)
					{
						OnAnotherUserDataLoaded(playFabId, info);
					}
				}
				else if (OnAnotherUserDataLoaded != null)
				{
					OnAnotherUserDataLoaded(playFabId, null);
				}
			},

			(error) =>
			{
				if (OnAnotherUserDataLoaded != null)
				{
					OnAnotherUserDataLoaded(playFabId, null);
				}
				Debug.LogWarning("GetAnotherPlayerInfo() " + error.ErrorMessage);
			}
		);

		return true;
	}

	/// <summary>
	/// An entry is used when it has Info and either fromCache is true or it is under 60 seconds
	/// old. For example, an entry written 45 s ago is served, while one written 75 s ago leads to a
	/// new request unless fromCache is set. A hit raises OnAnotherUserDataLoaded before returning
	/// true.
	/// </summary>
	public bool CheckCachePlayerInfo(string playFabId, bool fromCache)
    {
		if (cachedPlayersInfo.ContainsKey(playFabId))
		{
			var cachedInfo = cachedPlayersInfo[playFabId];
			if (cachedInfo.Info != null)
			{
				if ((fromCache || (DateTime.UtcNow.Subtract(cachedInfo.Timestamp).TotalSeconds < 60)))
				{
					if (OnAnotherUserDataLoaded != null)
					{
						OnAnotherUserDataLoaded(playFabId, cachedInfo.Info);
					}

					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Starts a trial through getTrial, then reloads currency before reporting the trial length.
	/// onSuccess runs only if that reload succeeds and returns at least one currency, because
	/// GetUserVirtualCurrency calls back only in that case.
	/// </summary>
	public void GetTrial(string itemId, Action<int> onSuccess = null)
    {
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "getTrial",
			FunctionParameter = new { itemId = itemId, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("GetTrial() " + result.FunctionResult);

				GetUserVirtualCurrency(() => { 
					if (onSuccess != null)
					{
						int intValue = Convert.ToInt32(result.FunctionResult);
						// A trial time set from the console (trial_time) stands for the server's length.
						if (intValue > 0 && TrialTimeForTest > 0) intValue = TrialTimeForTest;
						onSuccess(intValue);
					}
				});
			},

			(error) =>
			{
				Debug.LogWarning("GetTrial() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// Grants an item through addItem. Only a boolean true result counts as success; false or any
	/// other result type calls onFail, and so does a request error.
	/// </summary>
	public void AddItem(string type, string itemID, int gunID, int count, string tag, Action onSuccess = null, Action onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "addItem",
			FunctionParameter = new { container = type, itemId = itemID, gunId = gunID, getCount = count, innerType = tag, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				bool res = false;
				if (result.FunctionResult is bool)
				{
					res = (bool)result.FunctionResult;
				}

				if (res && onSuccess != null)
				{
					onSuccess();
				}
				else if (!res && onFail != null)
				{
					onFail();
				}
			},

			(error) =>
			{
				if (onFail != null)
                {
					onFail();
                }
			}
		);
	}
	/// <summary>
	/// The crate contents are sent as parallel lists, and the anonymous type's member names
	/// (crateId, itemIDs, types, counts) become the parameter keys. onSuccess runs whenever the
	/// call completes without a request error, and onFail runs only on request errors.
	/// </summary>
	public void AddCrateItems(string crateId, List<string> itemIDs, List<string> types, List<int> counts, Action onSuccess = null, Action onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "addCrateItems",
			FunctionParameter = new { crateId, itemIDs, types, counts, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				bool res = false;
				if (result.FunctionResult is bool)
				{
					res = (bool)result.FunctionResult;
				}

				if (onSuccess != null)
				{
					onSuccess();
				}
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail();
				}
			}
		);
	}

	/// <summary>
	/// Same parameters and callback rules as AddCrateItems, sent to the addFreeCrateItems function.
	/// </summary>
	public void AddFreeCrateItems(string crateId, List<string> itemIDs, List<string> types, List<int> counts, Action onSuccess = null, Action onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "addFreeCrateItems",
			FunctionParameter = new { crateId, itemIDs, types, counts, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				bool res = false;
				if (result.FunctionResult is bool)
				{
					res = (bool)result.FunctionResult;
				}

				if (onSuccess != null)
				{
					onSuccess();
				}
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail();
				}
			}
		);
	}

	/// <summary>
	/// Same parameters and callback rules as AddCrateItems, sent to the addLeagueCrateItems
	/// function.
	/// </summary>
	public void AddLeagueCrateItems(string crateId, List<string> itemIDs, List<string> types, List<int> counts, Action onSuccess = null, Action onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "addLeagueCrateItems",
			FunctionParameter = new { crateId, itemIDs, types, counts, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				bool res = false;
				if (result.FunctionResult is bool)
				{
					res = (bool)result.FunctionResult;
				}

				if (onSuccess != null)
				{
					onSuccess();
				}
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail();
				}
			}
		);
	}

	/// <summary>
	/// Both callbacks receive packId back. onSuccess runs whenever the call completes without a
	/// request error, and onFail runs only on request errors.
	/// </summary>
	public void GetFreePack(string packId, Action<string> onSuccess = null, Action<string> onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "getFreePack",
			FunctionParameter = new { packId = packId, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				bool res = false;
				if (result.FunctionResult is bool)
				{
					res = (bool)result.FunctionResult;
				}

				if (onSuccess != null)
				{
					onSuccess(packId);
				}
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail(packId);
				}
			}
		);
	}

	/// <summary>
	/// Calls blackMarketAddNew with the id and catalog version; onSuccess runs on any completed
	/// call and onFail only on request errors.
	/// </summary>
	public void BlackMarketAddNew(string id, Action onSuccess = null, Action onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "blackMarketAddNew",
			FunctionParameter = new { id = id, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				bool res = false;
				if (result.FunctionResult is bool)
				{
					res = (bool)result.FunctionResult;
				}

				if (onSuccess != null)
				{
					onSuccess();
				}
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail();
				}
			}
		);
	}

	/// <summary>
	/// Calls addFreeCurrency. The local currency cache is not refreshed here, so the new balance
	/// shows only after GetUserVirtualCurrency or GetCombinedInfo.
	/// </summary>
	public void AddFreeCurrency(Action onSuccess = null, Action onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "addFreeCurrency",
			FunctionParameter = new { _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				bool res = false;
				if (result.FunctionResult is bool)
				{
					res = (bool)result.FunctionResult;
				}

				if (onSuccess != null)
				{
					onSuccess();
				}
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail();
				}
			}
		);
	}

	/// <summary>
	/// Sends the current GameOnAPI session id and key with the prize list to the
	/// makeHTTPClaimPrizes Cloud Script, then reloads currency before calling onSuccess; onFail
	/// runs only on request errors.
	/// </summary>
	public void ClaimPrizes(List<string> prizesList, Action onSuccess = null, Action onFail = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;
		

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "makeHTTPClaimPrizes",
			FunctionParameter = new { sessionId = GameOnAPI.Instance.SessionId, sessionKey = GameOnAPI.Instance.SessionApiKey, prizesList = prizesList, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				ClaimPrizeListResponse claimPrizeResponse = null;
				if (result.FunctionResult is string)
				{
					claimPrizeResponse = JsonConvert.DeserializeObject<ClaimPrizeListResponse>((string)result.FunctionResult);
				}

				GetUserVirtualCurrency(() =>
				{
					if (onSuccess != null)
					{
						onSuccess();
					}
				});
				
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail();
				}
			}
		);
	}

	/// <summary>
	/// onSuccess gets the skin id only when the Cloud Script returns a string; any other result
	/// calls neither callback.
	/// </summary>
	public void GetTournamentSkin(Action<string> onSuccess = null, Action onFail = null)
    {
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "getTournamentSkin",
			FunctionParameter = new { _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};
		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				if (result.FunctionResult is string)
				{
					string skinId = (string)result.FunctionResult;
					if (onSuccess != null)
					{
						onSuccess(skinId);
					}
				}
			},

			(error) =>
			{
				if (onFail != null)
				{
					onFail();
				}
			}
		);
	}

	/// <summary>
	/// A result above zero counts as success. With updateData, currency and then the selected user
	/// data keys are reloaded one after the other before onSuccess(res) runs; otherwise onSuccess
	/// runs at once. A request error reports -1, and a result of zero or below calls nothing.
	/// </summary>
	public void BuyConsumablesPack(string type, bool slot, Action<int> onSuccess = null, bool updateData = true)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "buyConsumablesPack",
			FunctionParameter = new { type = type, slot = slot },
			GeneratePlayStreamEvent = true,
		};

		PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
			{
				int res = Convert.ToInt32(result.FunctionResult);
				Debug.Log("BuyConsumablesPack() " + res);
				if (res > 0 && onSuccess != null)
				{
					if (updateData)
					{
						GetUserVirtualCurrency(() =>
						{
							GetSomeUserDataValues(() => { onSuccess(res); });
						});
					}
					else
                    {
						onSuccess(res);
                    }
				}
			},
			(error) =>
			{
				if (onSuccess != null)
					onSuccess(-1);
				Debug.LogWarning("BuyConsumablesPack() " + error.ErrorMessage);
			});
	}

	/// <summary>
	/// The currency reload starts only when a callback was supplied, and onSuccess receives the
	/// numeric result at once, before that reload finishes.
	/// </summary>
	public void UnlockAwardBoxes(Action<int> onSuccess = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "unlockAwardBoxes",
			FunctionParameter = new EmptyPlayFabParams(),
			GeneratePlayStreamEvent = true,
		};
		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("UnlockAwardBoxes() " + result.FunctionResult);
				if (onSuccess != null)
				{
					GetUserVirtualCurrency();
					onSuccess(Convert.ToInt32(result.FunctionResult));
				}
			},

			(error) =>
			{
				Debug.LogWarning("UnlockAwardBoxes() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// The result is cast to bool, so the Cloud Script has to return a boolean. On true, currency
	/// and then the selected user data keys are reloaded, and after that onSuccess runs.
	/// </summary>
	public void AccelerateItemNow(string itemId, Action onSuccess = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "accelerateItemNow",
			FunctionParameter = new { itemId = itemId, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};
		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				if (result == null) return;

				Debug.Log("AssembleItemNow() " + result.FunctionResult);
				if ((bool)result.FunctionResult && onSuccess != null)
				{
					GetUserVirtualCurrency(() => { GetSomeUserDataValues(() => { onSuccess(); }); });
				}
			},

			(error) =>
			{
				Debug.LogWarning("AssembleItemNow() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// On a true result, and only when onSuccess is supplied, a currency reload starts and
	/// onSuccess runs at once without waiting for the new balances.
	/// </summary>
	public void UpgradeItem(string itemId, Action onSuccess = null)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn())
			return;

		var request = new ExecuteCloudScriptRequest()
		{
			FunctionName = "upgradeItem",
			FunctionParameter = new { itemId = itemId, _catalogName = CatalogName },
			GeneratePlayStreamEvent = true,
		};
		PlayFabClientAPI.ExecuteCloudScript(request,

			(result) =>
			{
				Debug.Log("UpgradeItem() " + result.FunctionResult);
				if ((bool)result.FunctionResult && onSuccess != null)
				{
					GetUserVirtualCurrency();
					onSuccess();
				}
			},

			(error) =>
			{
				Debug.LogWarning("UpgradeItem() " + error.ErrorMessage);
			}
		);
	}

	/// <summary>
	/// Applies a signed change: positive amounts go through AddUserVirtualCurrency, and negative
	/// ones go through SubtractUserVirtualCurrency with the absolute value, e.g. -50 sends Amount =
	/// 50. Zero, and currencies absent from playerSettings.Currency, are ignored. On success, the
	/// balance returned by the server replaces the cached one instead of being computed locally.
	/// </summary>
	public void CommitAndPushCurrency(string currency, int amount, Action onSuccess = null)
	{
		if (amount == 0)
			return;
		if (!playerSettings.Currency.ContainsKey(currency))
		{
			Debug.LogWarning("PlayFabStore.CommitCurrency() can not commit currency.");
			return;
		}

		if (amount > 0)
		{
			var request = new AddUserVirtualCurrencyRequest()
			{
				VirtualCurrency = currency,
				Amount = amount
			};
			PlayFabClientAPI.AddUserVirtualCurrency(request, (result) =>
			{
				Debug.Log("PlayFabStore::AddUserVirtualCurrency currency added! Balance = " + result.Balance);
				userVirtualCurrency[result.VirtualCurrency] = result.Balance;
				// After this assignment playerSettings.Currency and userVirtualCurrency are the
				// same dictionary instance, so later edits to either one appear in both.
				playerSettings.Currency = userVirtualCurrency;

				// Adds zero entries for gold and credits if they are missing, so later lookups of
				// those two keys find a value.
				CheckCurrency();

				if (onSuccess != null)
				{
					onSuccess();
				}

				if (OnVirtualCurrencyChanged != null)
				{
					OnVirtualCurrencyChanged(result.VirtualCurrency);
				}
			}, OnVirtualCurrencyChangingCallbackFailed);
		}
		else
		{
			amount = Mathf.Abs(amount);

			var request = new SubtractUserVirtualCurrencyRequest()
			{
				VirtualCurrency = currency,
				Amount = amount
			};
			PlayFabClientAPI.SubtractUserVirtualCurrency(request, (result) =>
			{
				Debug.Log("PlayFabStore::SubtractUserVirtualCurrency currency subtracted! Balance = " + result.Balance);
				userVirtualCurrency[result.VirtualCurrency] = result.Balance;
				playerSettings.Currency = userVirtualCurrency;

				CheckCurrency();

				if (onSuccess != null)
				{
					onSuccess();
				}

				if (OnVirtualCurrencyChanged != null)
				{
					OnVirtualCurrencyChanged(result.VirtualCurrency);
				}
			}, OnVirtualCurrencyChangingCallbackFailed);
		}
	}

	/// <summary>
	/// Buys a catalog item with virtual currency and does nothing if the item is not in the loaded
	/// catalog. Unlike CommitAndPushCurrency, it subtracts the price locally instead of taking a
	/// server balance, then appends the granted item instances to userInventory, which must already
	/// be loaded.
	/// </summary>
	public void PurchasePlayFabItem(string itemID, string currency, int price, Action onSuccess = null, Action onFail = null)
	{
		if (!HasItemInCatalog(itemID))
			return;
		
		var request = new PurchaseItemRequest()
		{
			ItemId = itemID,
			VirtualCurrency = currency,
			Price = price,
			CatalogVersion = CatalogName
		};
		PlayFabClientAPI.PurchaseItem(request, (result) =>
		{
			userVirtualCurrency[currency] -= price;
			playerSettings.Currency = userVirtualCurrency;

			CheckCurrency();

			if (OnVirtualCurrencyChanged != null)
			{
				OnVirtualCurrencyChanged(currency);
			}

			Debug.Log("PlayFabStore::PurchasePlayFabItem item " + itemID + " added!");

			foreach (var item in result.Items)
			{
				userInventory.Add(item);
			}

			if (onSuccess != null)
			{
				onSuccess();
			}

			if (OnInventoryChanged != null)
			{
				OnInventoryChanged();
			}
		}, (error) =>
		{
			// onFail runs before the shared failure handler logs the error and raises
			// OnVirtualCurrencyChangingFailed.
			if (onFail != null)
            {
				onFail();
            }
			OnVirtualCurrencyChangingCallbackFailed(error);
		});
	}

	/// <summary>
	/// itemID is sent as ItemInstanceId, so it must be an instance id taken from userInventory, not
	/// a catalog ItemId. The local userInventory is left unchanged; only OnInventoryChanged is
	/// raised.
	/// </summary>
	public void ConsumePlayFabItem(string itemID, int count, Action onSuccess = null)
	{
		var request = new ConsumeItemRequest()
		{
			ConsumeCount = count,
			ItemInstanceId = itemID
		};
		PlayFabClientAPI.ConsumeItem(request, (result) =>
		{
			Debug.Log("PlayFabStore::ConsumePlayFabItem item " + itemID + " consumed!");

			if (onSuccess != null)
			{
				onSuccess();
			}

			if (OnInventoryChanged != null)
			{
				OnInventoryChanged();
			}
		}, OnVirtualCurrencyChangingCallbackFailed);
	}
	#endregion

	/// <summary>
	/// Returns true only when a request was started. It returns false when a request is already in
	/// flight or the client is not logged in, and onSuccess is then not called. On success the time
	/// is stored and the offsets are derived before the callbacks run, so the callbacks see the
	/// updated values.
	/// </summary>
	public bool GetPlayFabTime(Action onSuccess = null)
	{
		if (!timeIsUpdating && PlayFabClientAPI.IsClientLoggedIn())
		{
			timeIsUpdating = true;
			var request = new GetTimeRequest();
			PlayFabClientAPI.GetTime(request, (result) =>
			{
				timeIsUpdating = false;

				serverDateTime = result.Time;
				OnGetTimeSuccess();

				if (onSuccess != null)
				{
					onSuccess();
				}

				if (OnGetTimeChanged != null)
				{
					OnGetTimeChanged();
				}
			}, OnGetTimeChangingCallbackFailed);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Unity calls this with false when the app resumes. The server time is refreshed then, unless
	/// CytaVanPurchaseContext reports a purchase in progress.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus && !CytaVanPurchaseContext.Instance.IsPurchasing())
		{
			GetPlayFabTime(() =>
			{
				Debug.Log("OnApplicationPause playfab time updated!");
			});
		}
	}

	/// <summary>
	/// Public callback fields raised by this class, each guarded by a null check. Assigning with =
	/// replaces earlier listeners, while += adds to them.
	/// </summary>
	public System.Action<string> OnVirtualCurrencyChanged;
	public System.Action<string> OnVirtualCurrencyChangingFailed;
	public System.Action OnGetTimeChanged;
	public System.Action<string> OnGetTimeChangingFailed;
	/// <summary>
	/// Raised only from OnPlayFabCallbackError, and never for APIClientRequestRateLimitExceeded
	/// errors.
	/// </summary>
	public System.Action<string> OnPlayFabError;
	/// <summary>
	/// Receives null info when a lookup fails or the Cloud Script returns no string.
	/// </summary>
	public System.Action<string, AnotherPlayerInfo> OnAnotherUserDataLoaded;
	public System.Action OnGetCombinedInfoSuccess;
	public System.Action OnInventoryChanged;

	/// <summary>
	/// Reloads only the currency balances. The local dictionary is cleared and then refilled; if
	/// the server returns no currencies, it stays empty, playerSettings is not touched and
	/// onSuccess is not called. Otherwise playerSettings.Currency points at the refreshed
	/// dictionary and OnVirtualCurrencyChanged fires once per currency code.
	/// </summary>
	public void GetUserVirtualCurrency(Action onSuccess = null)
	{
		var request = new GetPlayerCombinedInfoRequest { InfoRequestParameters = new GetPlayerCombinedInfoRequestParams { GetUserVirtualCurrency = true } };
		PlayFabClientAPI.GetPlayerCombinedInfo(request, (result) =>
		{
			#region VirtualCurrency
			userVirtualCurrency.Clear();
			if (result.InfoResultPayload.UserVirtualCurrency == null || result.InfoResultPayload.UserVirtualCurrency.Count == 0)
			{
				Debug.Log("PlayFabStore::GetUserVirtualCurrency No user virtual currency available");
			}
			else
			{
				Debug.Log("PlayFabStore::GetUserVirtualCurrency Got user virtual currency:");
				foreach (var kvp in result.InfoResultPayload.UserVirtualCurrency)
				{
					userVirtualCurrency.Add(kvp.Key, kvp.Value);
					Debug.Log("    " + kvp.Key + " = " + kvp.Value);
				}

				playerSettings.Currency = userVirtualCurrency;

				CheckCurrency();

				foreach (var kvp in result.InfoResultPayload.UserVirtualCurrency)
				{
					if (OnVirtualCurrencyChanged != null)
					{
						OnVirtualCurrencyChanged(kvp.Key);
					}
				}

				if (onSuccess != null)
                {
					onSuccess();
                }
			}
			#endregion
		}, OnPlayFabCallbackError);
	}


	/// <summary>
	/// Returns false without a request when the URL equals the cached one or the client is not
	/// logged in. The cached URL changes only on success, and a null or empty URL also removes the
	/// profile picture through FacebookController. onCompleted runs on both success and failure.
	/// </summary>
	public bool UpdateAvatarUrl(string imageUrl, Action onCompleted = null)
	{
		if (imageUrl == avatarURL || !PlayFabClientAPI.IsClientLoggedIn())
		{
			return false;
		}

		var request = new UpdateAvatarUrlRequest { ImageUrl = imageUrl };
		PlayFabClientAPI.UpdateAvatarUrl(request, (result) => {
			avatarURL = imageUrl;
			if (string.IsNullOrEmpty(avatarURL))
			{
				FacebookController.Instance.RemoveMyProfilePicture();
			}

			if (onCompleted != null)
			{
				onCompleted();
			}
		}, (error) => {
			Debug.LogWarning("UpdateAvatarUrl() " + error.ErrorMessage);
			if (onCompleted != null)
			{
				onCompleted();
			}
		});
		return true;
	}

	/// <summary>
	/// Shape of the JSON returned by the getPlayerInfo Cloud Script; JsonConvert fills these public
	/// fields by name.
	/// </summary>
	public class PlayerInfo
    {
		public PlayFabLogin.UserOnlineStatusInfo onlineStatus;
		public PlayerSettingsData.PlayerProgress progress;
		public PlayerSettingsData.PlayerInfo info;
		public UserFacebookInfo facebookInfo;
		public UserTitleInfo titleInfo;
		public List<StatisticValue> statistics;
		public long rating;
		public long rating100;
		public long rank;
		public bool isFriend;
		public List<string> friendTags;

    }

	/// <summary>
	/// Same rule as CheckCachePlayerInfo but with a 10-second window, and a hit goes to onCompleted
	/// instead of the event. For example, an entry 8 s old is served and one 12 s old is fetched
	/// again.
	/// </summary>
	bool CheckCachePlayerInfoEXT(string playFabId, bool fromCache, Action<PlayerInfo> onCompleted)
    {
		if (cachedPlayersInfoEXT.ContainsKey(playFabId))
		{
			var cachedInfo = cachedPlayersInfoEXT[playFabId];
			if (cachedInfo.Info != null)
			{
				if ((fromCache || (DateTime.UtcNow.Subtract(cachedInfo.Timestamp).TotalSeconds < 10)))
				{
					if (onCompleted != null)
					{
						onCompleted(cachedInfo.Info);
					}

					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Fetches the full profile of a player through getPlayerInfo and caches it. When the payload
	/// has progress data, it also rewrites the short AnotherPlayerInfo cache entry and raises
	/// OnAnotherUserDataLoaded with it. onCompleted gets null for an empty or non-string result and
	/// for errors, and it is not called at all when the client is logged out.
	/// </summary>
	public void GetPlayerInfo(string playFabId, Action<PlayerInfo> onCompleted = null, bool fromCache = false)
	{
		if (!PlayFabClientAPI.IsClientLoggedIn() || CheckCachePlayerInfoEXT(playFabId, fromCache, onCompleted))
			return;

		PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
		{
			FunctionName = "getPlayerInfo",
			FunctionParameter = new { id = playFabId },
			GeneratePlayStreamEvent = true,
		},

			(result) =>
			{
				PlayerInfo info = null;
				if (result.FunctionResult is string)
				{
					string json = (string)result.FunctionResult;
					if (!string.IsNullOrEmpty(json))
					{
						info = JsonConvert.DeserializeObject<PlayerInfo>(json);

						CachedPlayerInfoEXT cachedInfo = null;
						if (!cachedPlayersInfoEXT.TryGetValue(playFabId, out cachedInfo))
						{
							cachedInfo = new CachedPlayerInfoEXT();
							cachedPlayersInfoEXT.Add(playFabId, cachedInfo);
						}
						cachedInfo.Info = info;
						cachedInfo.Timestamp = DateTime.UtcNow;

						// Fields are copied into the existing short entry instead of replacing it,
						// so values that only getAnotherPlayerInfo supplies remain in place.
						if (info.progress != null)
                        {
							CachedPlayerInfo cachedPlayerInfo = null;
							if (!cachedPlayersInfo.TryGetValue(playFabId, out cachedPlayerInfo))
							{
								cachedPlayerInfo = new CachedPlayerInfo();
								cachedPlayersInfo.Add(playFabId, cachedPlayerInfo);
							}

							if (cachedPlayerInfo.Info == null)
                            {
								cachedPlayerInfo.Info = new AnotherPlayerInfo();
							}

							if (info.titleInfo != null)
                            {
								cachedPlayerInfo.Info.AvatarUrl = info.titleInfo.AvatarUrl;
								cachedPlayerInfo.Info.Name = info.titleInfo.DisplayName;
							}
							cachedPlayerInfo.Info.CurrentLevel = info.progress.CurrentLevel;
							cachedPlayerInfo.Info.KillSign = info.progress.KillSign;
							cachedPlayerInfo.Info.KillSignColor = info.progress.KillSignColor;
							// rating is a long, so this unchecked cast keeps only the low 32 bits
							// if the value ever goes beyond int range.
							cachedPlayerInfo.Info.Rating = (int)info.rating;

							cachedPlayerInfo.Timestamp = DateTime.UtcNow;

							if (OnAnotherUserDataLoaded != null)
							{
								OnAnotherUserDataLoaded(playFabId, cachedPlayerInfo.Info);
							}
						}
						// Online status is passed to PlayFabManager for every parsed result,
						// whether or not progress data was present.
						PlayFabManager.Instance.RaiseOnUpdateUserOnlineStatus(playFabId, info.onlineStatus);
					}
				}

				if (onCompleted != null)
				{
					onCompleted(info);
				}
			},

			(error) =>
			{
				Debug.LogWarning("GetPlayerInfo() " + error.ErrorMessage);
				if (onCompleted != null)
				{
					onCompleted(null);
				}
			}
		);
	}

	/// <summary>
	/// Reloads profile, account info, user data, currency, statistics and inventory in one request
	/// and rebuilds playerSettings from them. An empty payload or an error gives onResult(false).
	/// On success, onResult(true) runs after the rebuild, followed by OnGetCombinedInfoSuccess.
	/// </summary>
	public void GetCombinedInfo(Action<bool> onResult = null)
	{
		var request = new GetPlayerCombinedInfoRequest
		{
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
			{
				GetPlayerProfile = true,
				GetUserAccountInfo = true,
				GetUserData = true,
				GetUserVirtualCurrency = true,
				GetPlayerStatistics = true,
				GetUserInventory = true,
				ProfileConstraints = new PlayerProfileViewConstraints() { ShowAvatarUrl = true, ShowDisplayName = true }
			}
		};

		PlayFabClientAPI.GetPlayerCombinedInfo(request, (result) =>
		{
			if (result == null || result.InfoResultPayload == null)
			{
				if (onResult != null)
				{
					onResult(false);
				}
				return;
			}

			#region Statistics
			// Each section clears and refills its dictionary, so keys deleted on the server also
			// disappear locally, and a missing section leaves that dictionary empty.
			statistics.Clear();
			if (result.InfoResultPayload.PlayerStatistics == null || result.InfoResultPayload.PlayerStatistics.Count == 0)
			{
				Debug.Log("PlayFabStore::GetPlayerStatistics No statistics available");
			}
			else
			{
				foreach (var eachStat in result.InfoResultPayload.PlayerStatistics)
				{
					statistics.Add(eachStat.StatisticName, eachStat.Value);
				}
			}
			#endregion

			#region UserData
			userData.Clear();
			if (result.InfoResultPayload.UserData == null || result.InfoResultPayload.UserData.Count == 0)
			{
				Debug.Log("PlayFabStore::GetCombinedInfo No user data available");
			}
			else
			{
				foreach (var eachData in result.InfoResultPayload.UserData)
				{
					// Only the string Value of each UserDataRecord is kept; the record's
					// permission and last-updated time are dropped.
					userData.Add(eachData.Key, eachData.Value.Value);
				}
			}
			#endregion

			#region VirtualCurrency
			userVirtualCurrency.Clear();
			if (result.InfoResultPayload.UserVirtualCurrency == null || result.InfoResultPayload.UserVirtualCurrency.Count == 0)
			{
				Debug.Log("PlayFabStore::GetCombinedInfo No user virtual currency available");
			}
			else
			{
				foreach (var kvp in result.InfoResultPayload.UserVirtualCurrency)
				{
					userVirtualCurrency.Add(kvp.Key, kvp.Value);
					// Raised for each currency before playerSettings is rebuilt, so a listener
					// that reads playerSettings at this point still sees the previous object.
					if (OnVirtualCurrencyChanged != null)
					{
						OnVirtualCurrencyChanged(kvp.Key);
					}
				}
			}
			#endregion

			#region PlayerProfile
			if (result.InfoResultPayload.PlayerProfile == null)
			{
				Debug.Log("PlayFabStore::GetCombinedInfo No player profile available");
			}
			else
			{
				PlayerProfileModel profile = result.InfoResultPayload.PlayerProfile;
				avatarURL = profile.AvatarUrl;
			}
			#endregion

			#region UserInventory
			// A null inventory keeps the previous userInventory instead of clearing it; account
			// info and the avatar URL follow the same rule.
			if (result.InfoResultPayload.UserInventory == null)
			{
				Debug.Log("PlayFabStore::GetCombinedInfo No user inventory available");
			}
			else
			{
				userInventory = result.InfoResultPayload.UserInventory;
			}
			#endregion

			#region AccountInfo
			if (result.InfoResultPayload.AccountInfo == null)
			{
				Debug.Log("PlayFabStore::GetCombinedInfo No user AccountInfo available");
			}
			else
			{
				userAccountInfo = result.InfoResultPayload.AccountInfo;
			}
			#endregion

			// The current loadout is carried across the rebuild only when a caller passed onResult
			// and settings already exist; otherwise OnGetUserDataSuccess sets it from stored data
			// or defaults. For example, with local loadout 2, stored 0 and onResult given, it is 2
			// again after the rebuild.
			int saveCurrentLoadout = -1;

			if (onResult != null && playerSettings != null)
			{
				saveCurrentLoadout = playerSettings.CurrentLoadout;
			}

			OnGetUserDataSuccess();

			if(saveCurrentLoadout >= 0)
            {
				playerSettings.CurrentLoadout = saveCurrentLoadout;
			}

			if (onResult != null)
            {
				onResult(true);
			}

			if (OnGetCombinedInfoSuccess != null)
			{
				OnGetCombinedInfoSuccess();
			}

		}, (error) => {
			OnPlayFabCallbackError(error);
			if (onResult != null)
			{
				onResult(false);
			}
		});
	}

	/// <summary>
	/// Matches on the catalog ItemId, not the instance id; returns false while the inventory is not
	/// loaded or when the id is empty.
	/// </summary>
	public bool HasItemInInventoty(string itemId)
	{
		if (userInventory == null || string.IsNullOrEmpty(itemId))
			return false;

		return userInventory.Exists(itm => itm.ItemId == itemId);
	}

	public bool HasItemInCatalog(string itemId)
	{
		if (catalogItems == null || string.IsNullOrEmpty(itemId))
			return false;

		return catalogItems.Exists(itm => itm.ItemId == itemId);
	}

	/// <summary>
	/// Returns the first instance with the given ItemId; when several instances share that id, only
	/// the first is returned.
	/// </summary>
	public ItemInstance GetItemFromInventory(string itemId)
	{
		if (userInventory == null || string.IsNullOrEmpty(itemId))
			return null;

		if (HasItemInInventoty(itemId))
		{
			foreach(var itm in userInventory)
            {
				if(itm.ItemId == itemId)
                {
					return itm;
                }
            }
		}
		return null;
	}

	/// <summary>
	/// Linear scan of the loaded catalog that returns the first match, or null.
	/// </summary>
	public CatalogItem GetItemFromCatalog(string itemId)
	{
		if (catalogItems == null || string.IsNullOrEmpty(itemId))
			return null;

		foreach (var itm in catalogItems)
		{
			if (itm.ItemId == itemId)
			{
				return itm;
			}
		}

		return null;
	}

	/// <summary>
	/// Refreshes five keys (Progress, Slots, Weapons, Items, Tournament) into both userData and
	/// playerSettings and marks the settings for update. Keys absent from the response keep their
	/// old values. playerSettings must exist, and onSuccess runs only when the response carries a
	/// Data dictionary.
	/// </summary>
	public void GetSomeUserDataValues(Action onSuccess = null)
	{
		var request = new GetUserDataRequest()
		{
			Keys = new List<string> { "Progress", "Slots", "Weapons", "Items", "Tournament"}
		};
		PlayFabClientAPI.GetUserData(request, (userDataResult) => {
			if (userDataResult.Data != null)
			{
				UserDataRecord record = null;
				if (userDataResult.Data.TryGetValue("Progress", out record))
				{
					userData["Progress"] = record.Value;
					playerSettings.Progress = JsonConvert.DeserializeObject<PlayerSettingsData.PlayerProgress>(record.Value);

				}
				if (userDataResult.Data.TryGetValue("Slots", out record))
				{
					userData["Slots"] = record.Value;
					playerSettings.Slots = JsonConvert.DeserializeObject<Dictionary<string, int>>(record.Value);
				}
				if (userDataResult.Data.TryGetValue("Weapons", out record))
				{
					userData["Weapons"] = record.Value;
					playerSettings.Weapons = JsonConvert.DeserializeObject<List<WeaponState>>(record.Value);
				}
				if (userDataResult.Data.TryGetValue("Items", out record))
				{
					userData["Items"] = record.Value;
					playerSettings.Items = JsonConvert.DeserializeObject<Dictionary<string, ItemState>>(record.Value);
				}
				if (userDataResult.Data.TryGetValue("Tournament", out record))
				{
					userData["Tournament"] = record.Value;
					playerSettings.Tournament = JsonConvert.DeserializeObject<PlayerSettingsData.TournamentData>(record.Value);
				}
				playerSettings.updateNeeded = true;
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
		}, OnPlayFabCallbackError);
	}

	/// <summary>
	/// Null until the catalog has been parsed; callers cast each list element to the type that
	/// belongs to its category key.
	/// </summary>
	public Dictionary<string, List<object>> ItemInitSettings
	{
		get { return itemInitSettings; }
	}
	public Dictionary<string, int> Statistics
	{
		get { return statistics; }
	}

	/// <summary>
	/// The setter swaps the whole settings object, and later currency and user data handlers write
	/// into whatever instance is set.
	/// </summary>
	public PlayerSettingsData PlayerSettings
	{
		get { return playerSettings; }
		set { playerSettings = value; }
	}

	/// <summary>
	/// Null until GetCombinedInfo returns an inventory; PurchasePlayFabItem appends newly granted
	/// instances to it.
	/// </summary>
	public List<ItemInstance> UserInventory
	{
		get { return userInventory; }
		set { userInventory = value; }
	}

	/// <summary>
	/// Reloads from the Configs/Bots resource when the value is null. Awake already loads it, so
	/// normally the getter returns the cached instance.
	/// </summary>
	public BotSettingsData BotSettings
	{
		get
        {
			if(botSettings == null)
            {
				GetBotData();
            }
			return botSettings;
		}
	}

	/// <summary>
	/// Loaded on first read. The DeaditeSettings catalog item is preferred over the
	/// Configs/Deadites resource, so a read before the catalog arrives caches the resource version,
	/// and later reads return that version.
	/// </summary>
	public DeaditeSettingsData DeaditeSettings
    {
		get
        {
			if (deaditeSettings == null)
			{
				GetDeaditeData();
			}
			return deaditeSettings;
		}
	}

	/// <summary>
	/// Logs every error, but rate-limit errors return before OnPlayFabError, so listeners see only
	/// other failures.
	/// </summary>
	void OnPlayFabCallbackError(PlayFabError error)
	{
		string strMessage = error.ErrorMessage;
		Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabStore::OnPlayFabCallbackError " + strMessage);

		if(error.Error == PlayFabErrorCode.APIClientRequestRateLimitExceeded)
        {
			return;
        }

		if (OnPlayFabError != null)
		{
			OnPlayFabError(strMessage);
		}
	}

	/// <summary>
	/// Maps catalog tags to a universe label, testing tags in a fixed order so that an item
	/// carrying several of them gets the first match; returns an empty string when none match.
	/// </summary>
	string GetUniverseName(List<string> tags)
	{
		if (tags.Contains("Awesome") || tags.Contains("EvmeTra"))
		{
			return "AWESOME";
		}
		else if (tags.Contains("Divergent"))
		{
			return "DIVERGENT";
		}
		else if (tags.Contains("Aved"))
		{
			return "ASH_VS_EVIL_DEAD";
		}
		else if (tags.Contains("JW"))
		{
			return "JOHN_WICK";
		}

		return string.Empty;
	}

	/// <summary>
	/// Rebuilds itemInitSettings from scratch with one list per category, then walks catalogItems
	/// and routes each item to the first matching branch in this order: Weapon tag, the AwardBoxes
	/// item id, Killsign, Skin, Character, BodyPartItem, ContainerItem, Container, Crate, Boost,
	/// Pack, ScoresToLevelUp, RangeOfLeague. Items that match none are skipped. Catalog ids, names,
	/// descriptions and prices are laid over the settings parsed from each item's CustomData JSON.
	/// </summary>
	void OnGetCatalogDataSuccess()
	{
		itemInitSettings = new Dictionary<string, List<object>>();

		List<object> weaponInitList = new List<object>();
		itemInitSettings.Add("Weapon", weaponInitList);

		List<object> killsignInitList = new List<object>();
		itemInitSettings.Add("Killsign", killsignInitList);

		List<object> bodyPartItemInitList = new List<object>();
		itemInitSettings.Add("BodyPartItem", bodyPartItemInitList);

		List<object> consumablesInitList = new List<object>();
		itemInitSettings.Add("Consumables", consumablesInitList);

		List<object> containersInitList = new List<object>();
		itemInitSettings.Add("Containers", containersInitList);

		List<object> gameOnContainersInitList = new List<object>();
		itemInitSettings.Add("GameOnContainers", gameOnContainersInitList);

		List<object> cratesInitList = new List<object>();
		itemInitSettings.Add("Crates", cratesInitList);

		List<object> packsInitList = new List<object>();
		itemInitSettings.Add("Packs", packsInitList);

		List<object> boostsInitList = new List<object>();
		itemInitSettings.Add("Boosts", boostsInitList);

		List<object> scoresToLevelUpList = new List<object>();
		itemInitSettings.Add("ScoresToLevelUp", scoresToLevelUpList);

		List<object> rangeOfLeagueList = new List<object>();
		itemInitSettings.Add("RangeOfLeague", rangeOfLeagueList);

		List<object> characterList = new List<object>();
		itemInitSettings.Add("Character", characterList);

		List<object> skinList = new List<object>();
		itemInitSettings.Add("Skin", skinList);



		Customization.CharacterData = null;

		foreach (var itm in catalogItems)
		{
			// Tag order decides the category; for example, an item tagged both ContainerItem and
			// Container goes to Consumables, because ContainerItem is tested first.
			if (itm.Tags.Contains("Weapon"))
			{
				GunInitSettings gunSetting = JsonConvert.DeserializeObject<GunInitSettings>(itm.CustomData);
				gunSetting.ItemID = itm.ItemId;
				gunSetting.GunName = itm.DisplayName;
				gunSetting.VirtualCurrencyPrices = itm.VirtualCurrencyPrices;
				gunSetting.Description = itm.Description;
				gunSetting.UniverseName = GetUniverseName(itm.Tags);
				itemInitSettings["Weapon"].Add(gunSetting);
			}
            else if (itm.ItemId == "AwardBoxes")
            {
				AwardBoxes = JsonConvert.DeserializeObject<AwardBoxDataItem[,]>(itm.CustomData);
			}
			else if (itm.Tags.Contains("Killsign"))
			{
				KillsignInitSettings setting = JsonConvert.DeserializeObject<KillsignInitSettings>(itm.CustomData);
				setting.ItemID = itm.ItemId;
				setting.VirtualCurrencyPrices = itm.VirtualCurrencyPrices;
				setting.UniverseName = GetUniverseName(itm.Tags);
				itemInitSettings["Killsign"].Add(setting);
			}
			else if (itm.Tags.Contains("Skin"))
			{
				SkinDataItem setting = JsonConvert.DeserializeObject<SkinDataItem>(itm.CustomData);
				setting.Uid = itm.ItemId;
				setting.DisplayName = itm.DisplayName;
				setting.VirtualCurrencyPrices = itm.VirtualCurrencyPrices;
				setting.UniverseName = GetUniverseName(itm.Tags);
				itemInitSettings["Skin"].Add(setting);
			}
			else if (itm.Tags.Contains("Character"))
            {
				CustomizationCharacter setting = JsonConvert.DeserializeObject<CustomizationCharacter>(itm.CustomData);
				setting.ItemId = itm.ItemId;
				setting.DisplayName = itm.DisplayName;
				// Character and body part entries pass the catalog prices to Merge on the prices
				// parsed from CustomData, while weapons, skins, killsigns, crates, boosts and
				// packs take the catalog prices by plain assignment.
				setting.VirtualCurrencyPrices.Merge(itm.VirtualCurrencyPrices);
				setting.Description = itm.Description;
				setting.UniverseName = GetUniverseName(itm.Tags);
				itemInitSettings["Character"].Add(setting);
			}
			else if (itm.Tags.Contains("BodyPartItem"))
			{
				BodyPartItem setting = JsonConvert.DeserializeObject<BodyPartItem>(itm.CustomData);
				setting.Uid = itm.ItemId;
				setting.Name = itm.DisplayName;
				setting.VirtualCurrencyPrices.Merge(itm.VirtualCurrencyPrices);
				setting.Description = itm.Description;
				setting.UniverseName = GetUniverseName(itm.Tags);
				itemInitSettings["BodyPartItem"].Add(setting);
			}
			else if (itm.Tags.Contains("ContainerItem"))
            {
				//Consumables in container with count more than 1
				ConsumableInitSettings setting = JsonConvert.DeserializeObject<ConsumableInitSettings>(itm.CustomData);
				setting.ItemID = itm.ItemId;
				setting.DisplayName = itm.DisplayName;
				setting.VirtualCurrencyPrices = itm.VirtualCurrencyPrices;
				itemInitSettings["Consumables"].Add(setting);
			}
			else if (itm.Tags.Contains("Container"))
			{
				// Containers are built from catalog fields alone; CustomData is read only for
				// GameOn-tagged containers, which also take a preview icon and the
				// TakeDescFromItems flag from it.
				ContainerInitSettings setting = new ContainerInitSettings();
				setting.Items = itm.Container.ItemContents;
				setting.ItemId = itm.ItemId;
				setting.DisplayName = itm.DisplayName;
				setting.Description = itm.Description;
				setting.isBlackMarket = itm.Tags.Contains("BlackMarket");
				
				if (itm.Tags.Contains("GameOn"))
				{
					PackInitSettings packSetting = JsonConvert.DeserializeObject<PackInitSettings>(itm.CustomData);
					setting.PreviewIcon = packSetting.PreviewIcon;
					setting.takeDescFromItems = packSetting.TakeDescFromItems;
					itemInitSettings["GameOnContainers"].Add(setting);
				}
                else
                {
					itemInitSettings["Containers"].Add(setting);
				}
			}
			else if (itm.Tags.Contains("Crate"))
			{
				CrateInitSettings setting = new CrateInitSettings();
				setting = JsonConvert.DeserializeObject<CrateInitSettings>(itm.CustomData);
				setting.ItemID = itm.ItemId;
				setting.DisplayName = itm.DisplayName;
				setting.Description = itm.Description;
				setting.VirtualCurrencyPrices = itm.VirtualCurrencyPrices;
				itemInitSettings["Crates"].Add(setting);
			}
			else if (itm.Tags.Contains("Boost"))
			{
				BoostInitSettings setting = new BoostInitSettings();
				setting = JsonConvert.DeserializeObject<BoostInitSettings>(itm.CustomData);
				// Bundled item ids are copied when the catalog item is a bundle.
				// Consumable.UsagePeriod is read without a check, so boost items need consumable
				// data in the catalog.
				if (itm.Bundle != null)
				{
					setting.Items = itm.Bundle.BundledItems;
				}
				setting.ItemID = itm.ItemId;
				setting.PurchaseId = itm.ItemId;
				setting.DisplayName = itm.DisplayName;
				setting.Description = itm.Description;
				setting.UsagePeriod = itm.Consumable.UsagePeriod;
				setting.VirtualCurrencyPrices = itm.VirtualCurrencyPrices;
				itemInitSettings["Boosts"].Add(setting);
			}
			else if (itm.Tags.Contains("Pack"))
			{
				PackInitSettings setting = JsonConvert.DeserializeObject<PackInitSettings>(itm.CustomData);
				// Pack contents come from the bundle when the item has no container, and from the
				// container otherwise. GD and CS amounts become GoldsCount and CreditsCount, and a
				// positive amount appends item_gold or item_credits to setting.Items. For example,
				// 500 GD and no CS gives GoldsCount 500, CreditsCount 0 and one extra entry,
				// item_gold.
				if (itm.Container == null)
				{
					setting.Items = itm.Bundle.BundledItems;
					if (itm.Bundle.BundledVirtualCurrencies != null)
					{
						setting.GoldsCount = itm.Bundle.BundledVirtualCurrencies.ContainsKey("GD") ? (int)itm.Bundle.BundledVirtualCurrencies["GD"] : 0;
						setting.CreditsCount = itm.Bundle.BundledVirtualCurrencies.ContainsKey("CS") ? (int)itm.Bundle.BundledVirtualCurrencies["CS"] : 0;
						if (setting.GoldsCount > 0)
						{
							setting.Items.Add("item_gold"); //Bundle
						}
						if (setting.CreditsCount > 0)
						{
							setting.Items.Add("item_credits"); //Bundle
						}
					}
				}
				else //Container
				{
					setting.Items = itm.Container.ItemContents;
					if (itm.Container.VirtualCurrencyContents != null)
					{
						setting.GoldsCount = itm.Container.VirtualCurrencyContents.ContainsKey("GD") ? (int)itm.Container.VirtualCurrencyContents["GD"] : 0;
						setting.CreditsCount = itm.Container.VirtualCurrencyContents.ContainsKey("CS") ? (int)itm.Container.VirtualCurrencyContents["CS"] : 0;
						if (setting.GoldsCount > 0)
						{
							setting.Items.Add("item_gold"); //Container
						}
						if (setting.CreditsCount > 0)
						{
							setting.Items.Add("item_credits"); //Container
						}
					}
				}
				setting.ItemId = itm.ItemId;
				setting.DisplayName = itm.DisplayName;
				setting.Description = itm.Description;
				setting.VirtualCurrencyPrices = itm.VirtualCurrencyPrices;
				itemInitSettings["Packs"].Add(setting);
			}
			else if (itm.Tags.Contains("ScoresToLevelUp"))
			{
				Dictionary<string, long> setting = JsonConvert.DeserializeObject<Dictionary<string, long>>(itm.CustomData);
				itemInitSettings["ScoresToLevelUp"].Add(setting);
			}
			else if (itm.Tags.Contains("RangeOfLeague"))
			{
				List<LeagueData> setting = JsonConvert.DeserializeObject<List<LeagueData>>(itm.CustomData);
				itemInitSettings["RangeOfLeague"].Add(setting);
			}
		}

		// Characters are linked to body parts only after the whole catalog has been parsed, so the
		// result does not depend on whether a Character item comes before or after its body parts
		// in the catalog.
		List<object> initCharacters = null;
		if (!itemInitSettings.TryGetValue("Character", out initCharacters))
		{
			Debug.LogWarning("OnGetCatalogDataSuccess() can't load characters");
		}

		List<object> initBodyParts = null;
		if (!itemInitSettings.TryGetValue("BodyPartItem", out initBodyParts))
		{
			Debug.LogWarning("OnGetCatalogDataSuccess() can't load bodyPartItems");
		}

		if (initCharacters != null && initBodyParts != null)
		{
			foreach (var obj in initCharacters)
			{
				var characterSetting = (CustomizationCharacter)obj;
				Customization.CharacterData.Characters.Add(characterSetting);
				// Each character is added to the character data and then given the full list of
				// parsed body parts, converted from boxed objects to BodyPartItem.
				Customization.FillCharacterItems(characterSetting, initBodyParts.ConvertAll(o => (BodyPartItem)o));
			}
		}
	}
	#endregion

	/// <summary>
	/// Finds user data keys outside the eight allowed names, deletes them from the local mirror and
	/// returns them so PushUserData can remove them on the server; returns null when there are
	/// none. For example, keys Progress, Info and OldKey give [OldKey].
	/// </summary>
	private List<string> GetKeysToRemove()
	{
		List<string> allowedKeys = new List<string> { "Progress", "CurrentLoadout", "Loadouts", "Slots", "Items", "Weapons", "Tournament", "Info" };
		List<string> keysToRemove = new List<string>();
		foreach (var kvp in userData)
		{
			if (!allowedKeys.Contains(kvp.Key))
			{
				keysToRemove.Add(kvp.Key);
			}
		}

		foreach (var key in keysToRemove)
		{
			userData.Remove(key);
		}

		return keysToRemove.Count > 0 ? keysToRemove : null;
	}

	/// <summary>
	/// Replaces playerSettings with the defaults from the Configs/PlayerState resource and keeps
	/// the previous object in oldPlayerSettings. If the resource cannot be loaded, nothing changes
	/// and the current settings are returned.
	/// </summary>
	public PlayerSettingsData LoadDefaultPlayerSettings()
	{
		TextAsset playerStateConfig = (TextAsset)UnityEngine.Resources.Load("Configs/PlayerState", typeof(TextAsset));
		if (playerStateConfig != null)
        {
			if (playerSettings != null)
            {
				oldPlayerSettings = playerSettings;
			}
			playerSettings = JsonConvert.DeserializeObject<PlayerSettingsData>(playerStateConfig.text);
			playerSettings.updateNeeded = true;
		}

		return playerSettings;
	}

	/// <summary>
	/// Makes sure the gold and credits keys exist, adding them with 0. Since callers point
	/// playerSettings.Currency at userVirtualCurrency first, the zero entries appear there too.
	/// </summary>
	private void CheckCurrency()
    {
		if (!playerSettings.Currency.ContainsKey(PlayerCurrencyType.Golds))
        {
			playerSettings.Currency.Add(PlayerCurrencyType.Golds, 0);
        }

		if (!playerSettings.Currency.ContainsKey(PlayerCurrencyType.Credits))
		{
			playerSettings.Currency.Add(PlayerCurrencyType.Credits, 0);
		}
	}

	/// <summary>
	/// Looks through unlocked loadouts for weapons and armor that need blueprints but are neither
	/// assembled nor on a trial, and swaps them for the default items of the loadout's character.
	/// Returns true when any loadout changed; committing Loadouts is left to the caller.
	/// </summary>
	public bool CheckItemsInLoadouts()
    {
		List<int> gunsForCheck = new List<int>();
		List<string> armorForCheck = new List<string>();
		for (int i = 0; i < playerSettings.Loadouts.Count; i++)
        {
			var data = playerSettings.Loadouts[i];
			if (!data.Unlocked) continue;

			gunsForCheck.Add(data.PrimaryWeaponID);
			gunsForCheck.Add(data.Melee);
			// ArmorSet must contain the BodyArmor and LegsArmor keys, because the dictionary
			// indexer throws for a missing key.
			armorForCheck.Add(data.ArmorSet["BodyArmor"]);
			armorForCheck.Add(data.ArmorSet["LegsArmor"]);
		}

		List<int> gunsForRemoving = new List<int>();
		itemInitSettings["Weapon"].ForEach(obj => {
			var sett = (GunInitSettings)obj;
			for (int i = 0; i < gunsForCheck.Count; i++)
			{
				if (sett.GunID == gunsForCheck[i])
                {
					if (sett.BlueprintsNeeded > 0)
                    {
						// A blueprint gun stays when a WeaponState exists with a non-zero
						// TrialTimestamp or with Assembled set. For example, a blueprint gun with
						// no state is marked for removal, and a gun with BlueprintsNeeded 0 is
						// never marked.
						WeaponState weaponState = playerSettings.Weapons.Find(x => x.GunID == sett.GunID);
						if (weaponState == null || (weaponState.TrialTimestamp == 0 && !weaponState.Assembled))
						{
							gunsForRemoving.Add(sett.GunID);
						}
					}

					// Matched entries leave the check list to shorten later searches.
					// gunsForRemoving holds ids, so the second pass fixes every loadout that uses
					// such an id.
					gunsForCheck.RemoveAt(i);
					break;
				}
			}
		});

		List<string> armorForRemoving = new List<string>();
		itemInitSettings["BodyPartItem"].ForEach(obj => {
			var armor = (BodyPartItem)obj;
			for (int i = 0; i < armorForCheck.Count; i++)
			{
				if (armor.Uid == armorForCheck[i])
				{
					if (armor.BlueprintsNeeded > 0)
					{
						ItemState itemState = null;
						if (!playerSettings.Items.TryGetValue(armor.Uid, out itemState) || (itemState.TrialTimestamp == 0 && !itemState.Assembled))
						{
							armorForRemoving.Add(armor.Uid);
						}
					}
					armorForCheck.RemoveAt(i);
					break;
				}
			}
		});

		bool needUpdate = false;
		if(gunsForRemoving.Count > 0 || armorForRemoving.Count > 0)
        {
			for (int i = 0; i < playerSettings.Loadouts.Count; i++)
			{
				var data = playerSettings.Loadouts[i];
				if (!data.Unlocked) continue;

				// The loadout's character is found from the active items of its serialized
				// customization set; loadouts whose set names no known character are left
				// unchanged.
				var curSet = Customization.DeserializeSet(data.CustomizationSet);
				var curChar = Customization.CharacterData.Characters.Find(c => curSet.ActiveItems.Contains(c.Uid));
				if (curChar != null)
				{
					for (int j = 0; j < gunsForRemoving.Count; j++)
					{
						if (data.PrimaryWeaponID == gunsForRemoving[j])
						{
							// Replacement weapons are the first entries of the character's
							// PrimaryWeapon and Melee item lists.
							data.PrimaryWeaponID = curChar.PrimaryWeapon.Items[0].GunID;
							needUpdate = true;
						}
						else if (data.Melee == gunsForRemoving[j])
						{
							data.Melee = curChar.Melee.Items[0].GunID;
							needUpdate = true;
						}
					}

					bool needSaveArmor = false;
					for (int j = 0; j < armorForRemoving.Count; j++)
                    {
						if (data.ArmorSet["BodyArmor"] == armorForRemoving[j])
						{
							// Replacement armor is the first active item of the character whose id
							// contains BodyArmor::, and the set's old BodyArmor entries are
							// swapped for it so that the set and ArmorSet agree.
							string armor = curChar.ActiveItems.Find(x => x.Contains("BodyArmor::"));
							if (!string.IsNullOrEmpty(armor))
							{
								data.ArmorSet["BodyArmor"] = armor;
								curSet.ActiveItems.RemoveAll(x => x.Contains("BodyArmor::"));
								curSet.ActiveItems.Add(armor);
								needSaveArmor = true;
							}
						}
						else if (data.ArmorSet["LegsArmor"] == armorForRemoving[j])
						{
							string armor = curChar.ActiveItems.Find(x => x.Contains("LegsArmor::"));
							if (!string.IsNullOrEmpty(armor))
							{
								data.ArmorSet["LegsArmor"] = armor;
								curSet.ActiveItems.RemoveAll(x => x.Contains("LegsArmor::"));
								curSet.ActiveItems.Add(armor);
								needSaveArmor = true;
							}
						}
					}
					if (needSaveArmor)
                    {
						needUpdate = true;
						// The set is serialized back only when armor changed; weapon swaps leave
						// CustomizationSet untouched.
						data.CustomizationSet = JsonConvert.SerializeObject(curSet);
					}
				}
			}
		}
		

		return needUpdate;
	}

	/// <summary>
	/// Starts a fresh TournamentData that remembers the previous tournament id (lastTournament if
	/// set, otherwise currentTournament), commits it to the local mirror, sets to zero local
	/// statistics whose names start with TNM_, and then calls tnm_reset. The new Tournament value
	/// stays only in the local mirror until a push.
	/// </summary>
	public void ResetCurrentTournament()
    {
		string lastTournament = string.Empty;
		if (playerSettings.Tournament != null)
		{
			if (string.IsNullOrEmpty(playerSettings.Tournament.lastTournament))
			{
				lastTournament = playerSettings.Tournament.currentTournament;
			}
			else
            {
				lastTournament = playerSettings.Tournament.lastTournament;
			}
		}

		playerSettings.Tournament = new PlayerSettingsData.TournamentData();
		playerSettings.Tournament.lastTournament = lastTournament;
		CommitUserData("Tournament", JsonConvert.SerializeObject(playerSettings.Tournament));

		// The keys are copied first so that the loop does not enumerate the same dictionary it
		// writes to.
		List<string> keys = new List<string>(statistics.Keys);
		foreach (string statisticName in keys)
		{
			if (statisticName.StartsWith("TNM_"))
			{
				statistics[statisticName] = 0;
			}
		}

		TournamentReset();
	}

	/// <summary>
	/// Rebuilds playerSettings: defaults come from the Configs/PlayerState resource, and stored
	/// user data keys then override them one by one. A player with no Progress key is treated as
	/// new: the mirror is cleared, the defaults are written as user data and pushed, and the method
	/// returns early. Later steps repair loadouts, end expired tournaments, store the GameOnAPI
	/// token and fill in device info, committing each change locally.
	/// </summary>
	void OnGetUserDataSuccess()
	{		
		// Starts from an empty PlayerSettingsData so that an object exists even if the resource
		// cannot be loaded.
		playerSettings = new PlayerSettingsData();
		if(playerStateConfig == null)
        {
			playerStateConfig = (TextAsset)UnityEngine.Resources.Load("Configs/PlayerState", typeof(TextAsset));
		}
		

		if (playerStateConfig != null)
		{
			playerSettings = JsonConvert.DeserializeObject<PlayerSettingsData>(playerStateConfig.text);
			playerSettings.updateNeeded = true;
			playerSettings.Currency = userVirtualCurrency;
			CheckCurrency();
			if (!userData.ContainsKey("Progress"))
			{
				userData.Clear();
				CommitUserData("Progress", JsonConvert.SerializeObject(playerSettings.Progress));
				CommitUserData("CurrentLoadout", playerSettings.CurrentLoadout.ToString());
				CommitUserData("Loadouts", JsonConvert.SerializeObject(playerSettings.Loadouts));
				CommitUserData("Slots", JsonConvert.SerializeObject(playerSettings.Slots));
				CommitUserData("Weapons", JsonConvert.SerializeObject(playerSettings.Weapons));
				CommitUserData("Items", JsonConvert.SerializeObject(playerSettings.Items));
				CommitUserData("Tournament", JsonConvert.SerializeObject(playerSettings.Tournament));
				PushUserData(); 
				return;
			}
		}

		// Unknown keys are removed on the server with an empty data set, so this push sends only
		// deletions.
		List<string> keysToRemove = GetKeysToRemove();
		if (keysToRemove != null)
		{
			PushUserData(new Dictionary<string, string>(), keysToRemove);
		}

		playerSettings.updateNeeded = true;
		playerSettings.Currency = userVirtualCurrency;
		CheckCurrency();

		#region operations with the player settings data
		if (userData.ContainsKey("Progress"))
		{
			playerSettings.Progress = JsonConvert.DeserializeObject<PlayerSettingsData.PlayerProgress>(userData["Progress"]);
		}
		if (userData.ContainsKey("CurrentLoadout"))
		{
			playerSettings.CurrentLoadout = int.Parse(userData["CurrentLoadout"]);
		}
		if (userData.ContainsKey("Items"))
		{
			playerSettings.Items = JsonConvert.DeserializeObject<Dictionary<string, ItemState>>(userData["Items"]);
		}
		if (userData.ContainsKey("Loadouts"))
		{
			// Stored loadouts win, except when a loadout is unlocked in the defaults but locked in
			// storage: the default loadout is then used, and its armor is added to Items if
			// absent. For example, if loadout 0 is unlocked in the defaults and locked in storage,
			// it is taken from the defaults and Loadouts is committed again.
			List<PlayerSettingsData.LoadoutData> newLoadout = JsonConvert.DeserializeObject<List<PlayerSettingsData.LoadoutData>>(userData["Loadouts"]);
			bool loadoutsChanged = false;
			bool itemsChanged = false;
			// Only indices present in both lists are compared. Extra stored loadouts are kept as
			// stored, and extra default ones are dropped, because newLoadout replaces the list.
			for(int i = 0; i < newLoadout.Count && i < playerSettings.Loadouts.Count; i++)
            {
				if(playerSettings.Loadouts[i].Unlocked && !newLoadout[i].Unlocked)
                {
					newLoadout[i] = playerSettings.Loadouts[i];
					string armor = newLoadout[i].ArmorSet["BodyArmor"];
					if (!string.IsNullOrEmpty(armor) && !playerSettings.Items.ContainsKey(armor))
					{
						// The new ItemState is keyed by the armor id, which is what the ownership
						// check in CheckItemsInLoadouts looks up.
						playerSettings.Items.Add(armor, new ItemState("BodyArmor"));
						itemsChanged = true;
					}

					armor = newLoadout[i].ArmorSet["LegsArmor"];
					if (!string.IsNullOrEmpty(armor) && !playerSettings.Items.ContainsKey(armor))
					{
						playerSettings.Items.Add(armor, new ItemState("LegsArmor"));
						itemsChanged = true;
					}


					loadoutsChanged = true;
				}

				
            }
			playerSettings.Loadouts = newLoadout;

			if (loadoutsChanged)
			{
				CommitUserData("Loadouts", JsonConvert.SerializeObject(playerSettings.Loadouts));
			}

			if (itemsChanged)
			{
				CommitUserData("Items", JsonConvert.SerializeObject(playerSettings.Items));
			}
		}
		if (userData.ContainsKey("Slots"))
		{
			playerSettings.Slots = JsonConvert.DeserializeObject<Dictionary<string, int>>(userData["Slots"]);
		}
		if (userData.ContainsKey("Weapons"))
		{
			playerSettings.Weapons = JsonConvert.DeserializeObject<List<WeaponState>>(userData["Weapons"]);
		}
		if (userData.ContainsKey("Tournament"))
		{
			playerSettings.Tournament = JsonConvert.DeserializeObject<PlayerSettingsData.TournamentData>(userData["Tournament"]);
		}


		// Loadout repair is skipped in tournament mode; Tournament is expected to be non-null
		// here, coming from either the defaults or stored data.
		if (!playerSettings.Tournament.TournamentMode && CheckItemsInLoadouts())
		{
			CommitUserData("Loadouts", JsonConvert.SerializeObject(playerSettings.Loadouts));
		}

		if (playerSettings.Tournament.dateEnd > 0)
		{
			// dateEnd is converted with GetDateTimeMS and compared with DateTime.Now, the local
			// clock, not the server-corrected UtcNow.
			DateTime dateEnd = bl_UtilityHelper.GetDateTimeMS(playerSettings.Tournament.dateEnd);
			if(DateTime.Now >= dateEnd)
            {
				ResetCurrentTournament();
			}
		}

			// Copies the GameOnAPI player token into progress only when none is stored and
			// GameOnAPI reports the player as registered.
			if (string.IsNullOrEmpty(playerSettings.Progress.tournamentToken) && GameOnAPI.Instance.PlayerRegistred)
		{
			playerSettings.Progress.tournamentToken = GameOnAPI.Instance.PlayerToken;
			CommitUserData("Progress", JsonConvert.SerializeObject(playerSettings.Progress));
		}

		if (userData.ContainsKey("Info"))
		{
			playerSettings.Info = JsonConvert.DeserializeObject<PlayerSettingsData.PlayerInfo>(userData["Info"]);
			// LastDeviceModel is filled from SystemInfo.deviceModel only when empty; an existing
			// value is kept, not refreshed at each login.
			if (string.IsNullOrEmpty(playerSettings.Info.LastDeviceModel))
			{
				playerSettings.Info.LastDeviceModel = SystemInfo.deviceModel;
				CommitUserData("Info", JsonConvert.SerializeObject(playerSettings.Info));
			}
		}
		#endregion
	}

	/// <summary>
	/// Both offsets come from the same serverDateTime. For example, a local UTC of 10:00:00 and a
	/// server time of 10:00:03 give localDateTimeDiffUtc = +3 s.
	/// </summary>
	void OnGetTimeSuccess()
	{
		localDateTimeDiff = serverDateTime - DateTime.Now;
		localDateTimeDiffUtc = serverDateTime - DateTime.UtcNow;
	}

	/// <summary>
	/// Server-corrected UTC, the local UTC clock shifted by the last measured offset; before the
	/// first GetTime success the offset is zero, so this equals DateTime.UtcNow.
	/// </summary>
	public DateTime UtcNow
	{
		get { return DateTime.UtcNow + localDateTimeDiffUtc; }
	}

	/// <summary>
	/// Cached PlayerState resource, loaded by the first OnGetUserDataSuccess and reused afterwards.
	/// </summary>
	private TextAsset playerStateConfig;
	BotSettingsData botSettings;
	DeaditeSettingsData deaditeSettings;

	/// <summary>
	/// Starts with an empty BotSettingsData, so a missing resource leaves an empty settings object
	/// instead of null, and then replaces it with the Configs/Bots content if present.
	/// </summary>
	void GetBotData()
	{
		botSettings = new BotSettingsData();
		TextAsset botSettingsData = (TextAsset)UnityEngine.Resources.Load("Configs/Bots", typeof(TextAsset));
		if (botSettingsData != null)
        {
			botSettings = JsonConvert.DeserializeObject<BotSettingsData>(botSettingsData.text);
		}
	}

	/// <summary>
	/// CustomData of the catalog item wins; the resource is read only when catalogItems is not
	/// loaded or has no DeaditeSettings item.
	/// </summary>
	void GetDeaditeData()
	{
		deaditeSettings = new DeaditeSettingsData();
		var cloudSettings = GetItemFromCatalog("DeaditeSettings");
		if (cloudSettings != null)
		{
			deaditeSettings = JsonConvert.DeserializeObject<DeaditeSettingsData>(cloudSettings.CustomData);
			return;
		}
		TextAsset deaditeSettingsData = (TextAsset)UnityEngine.Resources.Load("Configs/Deadites", typeof(TextAsset));
		if (deaditeSettingsData != null)
		{
			deaditeSettings = JsonConvert.DeserializeObject<DeaditeSettingsData>(deaditeSettingsData.text);
		}
	}

	/// <summary>
	/// Previous settings object, saved by LoadDefaultPlayerSettings before it loads the defaults;
	/// no other method in this class assigns it.
	/// </summary>
	public PlayerSettingsData oldPlayerSettings;
	/// <summary>
	/// One cell of the AwardBoxes table, deserialized from catalog JSON; any key missing there
	/// leaves the field at its default.
	/// </summary>
	public class AwardBoxDataItem
    {
		public int Priority = 0;
		public int Frequency = 0;
		public string AwardType = string.Empty;
		public int Amount = 0;
	}
	
}

}
