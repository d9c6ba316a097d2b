/*
 * Fetches PlayFab leaderboards (global, friends, and around a player for both) and reports them
 * through OnLeaderboardListLoaded. Each response is cached per statistic and variant. A later call
 * with fromCache true answers synchronously from the cache when the cached page covers the
 * requested range. Two busy flags, one for the plain and friend calls and one for the
 * around-player calls, make a call return silently while another call of its group is in flight.
 * The error handler clears both flags and forwards all errors except rate-limit errors to
 * OnPlayFabError.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace CytaVan.Common.Utils.PlayFab
{
	public class PlayFabGameService : MonoBehaviour
	{
		public Action<string> OnPlayFabError;
		/// <summary>
		/// Arguments are the statistic name, the entries, an around-player flag and a friends-only
		/// flag.
		/// </summary>
		public Action<string, List<PlayerLeaderboardEntry>, bool, bool> OnLeaderboardListLoaded;
		/// <summary>
		/// True while a GetLeaderboard or GetFriendLeaderboard request is pending; either call
		/// returns without any callback while it is set.
		/// </summary>
		private bool LeaderboardIsLoading;
		/// <summary>
		/// The same guard for the two around-player requests.
		/// </summary>
		private bool LeaderboardAroundPlayerIsLoading;

		/// <summary>
		/// One stored response: the window it was requested with and the rows returned.
		/// </summary>
		private class CachedLeaderboard
		{
			public int StartPosition;
			public int MaxResultsCount;
			public List<PlayerLeaderboardEntry> list;
			public DateTime timestamp = new DateTime();
		}
		
		// Simple cache
		private Dictionary<string, CachedLeaderboard> cachedLeaderboards = new Dictionary<string, CachedLeaderboard>();
		/// <summary>
		/// Suffixes appended to statName to form cache keys, e.g. "Score" + "_AroundPlayer" +
		/// "_Friends"; the plain leaderboard uses statName alone.
		/// </summary>
		private string aroundPlayerText = "_AroundPlayer";
		private string friendsText = "_Friends";
		
		/// <summary>
		/// Returns true only when fromCache is set and the cache holds a non-empty list for the
		/// range, and in that case fires OnLeaderboardListLoaded first, with flags taken from which
		/// suffixes are non-empty. Otherwise the caller goes on to ask the server.
		/// </summary>
		private bool CheckCache(string statName, int startPosition, int maxResultsCount, bool fromCache, string aroundPlayer, string friends)
		{
			if (cachedLeaderboards.ContainsKey(statName + aroundPlayer + friends))
			{
				// Get from cache
				List<PlayerLeaderboardEntry> list = GetCachedList(statName + aroundPlayer + friends, startPosition, maxResultsCount);
				
				if (list != null && list.Count > 0 && fromCache)
				{
					if (OnLeaderboardListLoaded != null)
						OnLeaderboardListLoaded(statName, list, (aroundPlayer != string.Empty), (friends != string.Empty));
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The cached rows from startPosition on, at most maxResultsCount of them, or null when the
		/// cached page does not cover that range.
		/// </summary>
		private List<PlayerLeaderboardEntry> GetCachedList(string key, int startPosition, int maxResultsCount)
		{
			// Indexes directly, so the key must exist; CheckCache checks this before calling.
			CachedLeaderboard cachedLeaderboard = cachedLeaderboards[key];
			List<PlayerLeaderboardEntry> list = null;
			// An exact window match returns the cached list object itself, not a copy.
			if (cachedLeaderboard.StartPosition == startPosition && cachedLeaderboard.MaxResultsCount == maxResultsCount)
			{
				list = cachedLeaderboard.list;
			}
			else if (cachedLeaderboard.StartPosition <= startPosition && cachedLeaderboard.MaxResultsCount >= maxResultsCount + (startPosition - cachedLeaderboard.StartPosition))
			{
				// Covers a sub-window: cached start 0 and count 100 with a request for start 10
				// and count 20 passes, since 100 >= 20 + 10. Rows with Position >= 10 are kept,
				// then the first 20. This relies on each entry's Position using the same numbering
				// as the start position.
				list = cachedLeaderboard.list.FindAll(l => l.Position >= startPosition);
				if (list.Count > maxResultsCount)
					list = list.GetRange(0, maxResultsCount);
			}
			return list;
		}

		/// <summary>
		/// The key is whatever string arrives as statName, already suffixed by the caller. A new
		/// response replaces the previous one for that key, whatever range it had.
		/// </summary>
		private void CacheLeaderboard(string statName, int startPosition, int maxResultsCount, List<PlayerLeaderboardEntry> list)
		{
			CachedLeaderboard cachedLeaderboard = null;
			if (!cachedLeaderboards.TryGetValue(statName, out cachedLeaderboard))
			{
				cachedLeaderboard = new CachedLeaderboard();
				cachedLeaderboards.Add(statName, cachedLeaderboard);
			}
			
			cachedLeaderboard.list = list;
			cachedLeaderboard.timestamp = DateTime.UtcNow;
			cachedLeaderboard.StartPosition = startPosition;
			cachedLeaderboard.MaxResultsCount = maxResultsCount;
		}
		
		public void GetLeaderboard(string statName, int startPosition, int maxResultsCount, bool fromCache = false)
		{
			if (LeaderboardIsLoading || CheckCache(statName, startPosition, maxResultsCount, fromCache, string.Empty, string.Empty))
				return;

			GetLeaderboardRequest request = new GetLeaderboardRequest();
			request.MaxResultsCount = maxResultsCount;
			request.StartPosition = startPosition;
			request.StatisticName = statName;
			request.ProfileConstraints = new PlayerProfileViewConstraints()
			{
				ShowAvatarUrl = true,
				ShowDisplayName = true,
			};

			// Set just before sending; cleared in the success callback or in
			// OnPlayFabCallbackError.
			LeaderboardIsLoading = true;
			PlayFabClientAPI.GetLeaderboard(request,
				(GetLeaderboardResult result) =>
				{
					CacheLeaderboard(statName, startPosition, maxResultsCount, result.Leaderboard);
					LeaderboardIsLoading = false;

					if (OnLeaderboardListLoaded != null)
						OnLeaderboardListLoaded(statName, result.Leaderboard, false, false);
				}, OnPlayFabCallbackError);
		}
		
		/// <summary>
		/// Friend version of GetLeaderboard with an optional OnSuccess that receives the list on a
		/// cache hit and after a server response. On a cache hit, OnLeaderboardListLoaded has
		/// already fired inside CheckCache.
		/// </summary>
		public void GetFriendLeaderboard(string statName, int startPosition, int maxResultsCount, bool fromCache = false, Action<List<PlayerLeaderboardEntry>> OnSuccess = null)
		{
			if (LeaderboardIsLoading)
				return;
			if (CheckCache(statName, startPosition, maxResultsCount, fromCache, string.Empty, friendsText))
			{
				if (OnSuccess != null)
					OnSuccess(GetCachedList(statName + friendsText, startPosition, maxResultsCount));
				return;
			}

			GetFriendLeaderboardRequest request = new GetFriendLeaderboardRequest();
			request.MaxResultsCount = maxResultsCount;
			request.StartPosition = startPosition;
			request.StatisticName = statName;
			request.ProfileConstraints = new PlayerProfileViewConstraints()
			{
				ShowAvatarUrl = true,
				ShowDisplayName = true,
			};

			LeaderboardIsLoading = true;

			PlayFabClientAPI.GetFriendLeaderboard(request,
				(result) =>
				{
					CacheLeaderboard(statName + friendsText, startPosition, maxResultsCount, result.Leaderboard);
					LeaderboardIsLoading = false;

					if (OnSuccess != null)
						OnSuccess(result.Leaderboard);

					if (OnLeaderboardListLoaded != null)
						OnLeaderboardListLoaded(statName, result.Leaderboard, false, true);
				}, OnPlayFabCallbackError);
		}
		
		public void GetLeaderboardAroundPlayer(string statName, string playFabId, int maxResultsCount, bool fromCache = false)
		{
			// Around-player results are cached and looked up with start position 0, so only
			// maxResultsCount tells cached windows apart.
			if (LeaderboardAroundPlayerIsLoading || CheckCache(statName, 0, maxResultsCount, fromCache, aroundPlayerText, string.Empty))
				return;

			GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest();
			request.MaxResultsCount = maxResultsCount;
			request.PlayFabId = playFabId;
			request.StatisticName = statName;
			request.ProfileConstraints = new PlayerProfileViewConstraints()
			{
				ShowAvatarUrl = true,
				ShowDisplayName = true,
			};

			LeaderboardAroundPlayerIsLoading = true;
			PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
				(result) =>
				{
					CacheLeaderboard(statName + aroundPlayerText, 0, maxResultsCount, result.Leaderboard);
					LeaderboardAroundPlayerIsLoading = false;

					if (OnLeaderboardListLoaded != null)
						OnLeaderboardListLoaded(statName, result.Leaderboard, true, false);
				}, OnPlayFabCallbackError);
		}
		
		public void GetFriendLeaderboardAroundPlayer(string statName, string playFabId, int maxResultsCount, bool fromCache = false)
		{
			if (LeaderboardAroundPlayerIsLoading || CheckCache(statName, 0, maxResultsCount, fromCache, aroundPlayerText, friendsText))
				return;

			GetFriendLeaderboardAroundPlayerRequest request = new GetFriendLeaderboardAroundPlayerRequest();
			request.MaxResultsCount = maxResultsCount;
			request.PlayFabId = playFabId;
			request.StatisticName = statName;
			request.ProfileConstraints = new PlayerProfileViewConstraints()
			{
				ShowAvatarUrl = true,
				ShowDisplayName = true,
			};

			LeaderboardAroundPlayerIsLoading = true;
			PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(request,
				(result) =>
				{
					CacheLeaderboard(statName + aroundPlayerText + friendsText, 0, maxResultsCount, result.Leaderboard);
					LeaderboardAroundPlayerIsLoading = false;

					if (OnLeaderboardListLoaded != null)
						OnLeaderboardListLoaded(statName, result.Leaderboard, true, true);
				}, OnPlayFabCallbackError);
		}
		
		/// <summary>
		/// Shared by all four requests and given only the error, so it clears both busy flags; a
		/// failure in one group therefore also frees the other.
		/// </summary>
		private void OnPlayFabCallbackError(PlayFabError error)
       	{
			LeaderboardIsLoading = false;
			LeaderboardAroundPlayerIsLoading = false;

       		string message = error.ErrorMessage;
       		Debug.LogWarningFormat("<b><color=red>{0}</color></b>", "PlayFabGameService::OnPlayFabCallbackError " + message);
       		// Rate-limit errors are logged but not passed to OnPlayFabError.
       		if (error.Error == PlayFabErrorCode.APIClientRequestRateLimitExceeded)
			{
				return;
			}

       		if (OnPlayFabError != null)
       			OnPlayFabError(message);
       	}
	}
}
