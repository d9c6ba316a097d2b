using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core.Amazon.GameOn;
using EvmeTra.UI.Popups;

/// <summary>
/// Tournament side of the main scene, on the object of MainSceneConnection. On the first
/// HideLoading it signs the player in to GameOn (registering once), picks the tournament the menus
/// show, finds the player's match in it and loads its leaderboard, keeping the loader up until
/// that is done; then it shows the results of a finished tournament the player left. The
/// tournament, the match and the leaderboard are static, so the battle scene reads them too.
/// </summary>
public class GameOnManager : MonoBehaviour
{
    /// <summary>
    /// Player level needed to enter a tournament.
    /// </summary>
    public static int requiredLevel = 5;

    /// <summary>
    /// The player's match in the current tournament; empty until the player enters it. Scores
    /// are submitted to it.
    /// </summary>
    public static string currentMatchId = string.Empty;

    /// <summary>
    /// Set by the popups when the player leaves a finished tournament, cleared when its results
    /// popup opens; while it is set, the next start shows those results even if they were shown
    /// before.
    /// </summary>
    public static bool resultsInProcess;

    public static TournamentInfo CurrentTournamentInfo { get; private set; }
    public static GetMatchLeaderboardResponse LeaderboardInfo { get; private set; }

    private static string _matchTournamentId;
    private static string _resultsShownFor;

    public event Action<TournamentInfo> OnTournamentInfoUpdated;
    public event Action<GetMatchLeaderboardResponse> OnLeaderboardInfoUpdated;

    private bool _started;
    private bool _starting;

    public TournamentInfo currentTournamentInfo { get { return CurrentTournamentInfo; } }
    public GetMatchLeaderboardResponse leaderboardInfo { get { return LeaderboardInfo; } }

    /// <summary>
    /// The name the leaderboard shows for this player: the nickname and kill sign as JSON, read
    /// back by TournamentNicknameData.DeserializeJson.
    /// </summary>
    public string NickName
    {
        get
        {
            var data = new TournamentNicknameData();
            data.NickName = PhotonNetwork.playerName;
            PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
            if (settings != null)
            {
                data.KillSignImgName = settings.Progress.KillSign;
                data.KillSignColor = settings.Progress.KillSignColor;
            }
            return JsonConvert.SerializeObject(data);
        }
    }

    /// <summary>
    /// True while GameOn is loading, so the caller keeps its loader up; the first call starts
    /// the loading, and its end calls MainSceneConnection.HideLoading again.
    /// </summary>
    public bool StartGameOn()
    {
        if (!_started)
        {
            _started = _starting = true;
            if (GameOnAPI.Instance.PlayerRegistred)
                Authenticate();
            else
                GameOnAPI.Instance.RegisterPlayer(token => Authenticate(), Fail);
        }
        return _starting;
    }

    /// <summary>
    /// Enters the current tournament (once; its match becomes currentMatchId) and then its match,
    /// which uses one attempt.
    /// </summary>
    public void EnterMatch(Action onSuccess, Action onFail)
    {
        TournamentInfo info = CurrentTournamentInfo;
        if (info == null)
        {
            if (onFail != null) onFail();
            return;
        }

        Action<GameOnAPIError> failed = error =>
        {
            Debug.LogWarning("GameOnManager: " + error);
            if (onFail != null) onFail();
        };
        Action enter = () => GameOnAPI.Instance.EnterMatch(currentMatchId, response =>
        {
            if (onSuccess != null) onSuccess();
        }, failed);

        if (!string.IsNullOrEmpty(currentMatchId) && _matchTournamentId == info.tournamentId)
        {
            enter();
            return;
        }
        GameOnAPI.Instance.EnterTournament(info.tournamentId, response =>
        {
            SetMatch(response.tournamentId, response.matchId);
            enter();
        }, failed);
    }

    /// <summary>
    /// Loads a page of the current match's leaderboard (with the player's own place) into
    /// leaderboardInfo and raises OnLeaderboardInfoUpdated. Without a match there is no
    /// leaderboard: null is raised.
    /// </summary>
    public void GetLeaderboard(Action<GetMatchLeaderboardResponse> onDone, int offset, int limit)
    {
        if (string.IsNullOrEmpty(currentMatchId))
        {
            SetLeaderboard(null);
            if (onDone != null) onDone(null);
            return;
        }

        var attributes = new Dictionary<string, string>();
        attributes.Add("offset", offset.ToString());
        attributes.Add("limit", limit.ToString());
        GameOnAPI.Instance.GetLeaderboard(currentMatchId, response =>
        {
            SetLeaderboard(response);
            if (onDone != null) onDone(response);
        }, error =>
        {
            // The last leaderboard stays as it was.
            Debug.LogWarning("GameOnManager: " + error);
            if (onDone != null) onDone(null);
        }, attributes);
    }

    private void Authenticate()
    {
        var request = new AuthenticatePlayerRequest();
        request.playerName = NickName;
        GameOnAPI.Instance.AuthenticatePlayer(request, LoadTournaments, Fail);
    }

    private void LoadTournaments()
    {
        GameOnAPI.Instance.GetTournaments(response =>
        {
            SetTournament(Pick(response.tournaments));
            GameOnAPI.Instance.GetMatches(matches =>
            {
                List<Match> list = matches.matches ?? new List<Match>();
                Match current = CurrentTournamentInfo == null ? null : list.Find(m => m.tournamentId == CurrentTournamentInfo.tournamentId);
                if (current != null)
                    SetMatch(current.tournamentId, current.matchId);
                else
                    SetMatch(null, string.Empty);
                GetLeaderboard(board =>
                {
                    Finish();
                    ShowResults(list);
                }, 0, 25);
            }, Fail);
        }, Fail);
    }

    /// <summary>
    /// The player's own tournament when it is listed, else the running one that ends first, else
    /// the next to start; null when none is left.
    /// </summary>
    private static TournamentInfo Pick(List<Tournament> tournaments)
    {
        PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
        string own = settings != null ? settings.Tournament.currentTournament : string.Empty;
        DateTime now = DateTime.Now;
        TournamentInfo best = null;
        foreach (Tournament tournament in tournaments ?? new List<Tournament>())
        {
            TournamentInfo info = new TournamentInfo(tournament);
            if (info.dateEnd <= now)
                continue;
            if (info.tournamentId == own)
                return info;
            bool running = info.dateStart <= now;
            if (best == null
                || (running && (best.dateStart > now || info.dateEnd < best.dateEnd))
                || (!running && best.dateStart > now && info.dateStart < best.dateStart))
                best = info;
        }
        return best;
    }

    /// <summary>
    /// Opens the results popup for the tournament the player left (lastTournament) once its match
    /// has ended: the match details carry the awarded prizes, the leaderboard the final place.
    /// Left as ended while its match is still open, it has no results yet: the results-in-process
    /// popup says so.
    /// </summary>
    private void ShowResults(List<Match> matches)
    {
        PlayerSettingsData settings = PlayFabManager.Instance.PlayerSettings;
        if (settings == null || string.IsNullOrEmpty(settings.Tournament.lastTournament))
            return;
        Match match = matches.Find(m => m.tournamentId == settings.Tournament.lastTournament);
        if (match == null || (!resultsInProcess && _resultsShownFor == match.tournamentId))
            return;
        if (ToDateTime(match.dateEnd) > DateTime.Now)
        {
            PopupTournamentResultsInProcessView inProcess = PopupManager.Instance.GetRegisteredPopup<PopupTournamentResultsInProcessView>();
            if (resultsInProcess && inProcess != null)
                inProcess.gameObject.SetActive(true);
            return;
        }

        Action<GameOnAPIError> failed = error => Debug.LogWarning("GameOnManager: " + error);
        GameOnAPI.Instance.GetMatchDetails(match.matchId, details =>
        {
            GameOnAPI.Instance.GetLeaderboard(match.matchId, board =>
            {
                PopupTournamentCompletedView popup = PopupManager.Instance.GetRegisteredPopup<PopupTournamentCompletedView>();
                if (popup == null || popup.gameObject.activeSelf)
                    return;
                _resultsShownFor = match.tournamentId;
                popup.matchDetailsResponse = details;
                popup.OnLeaderboardInfoUpdated(board);
                popup.gameObject.SetActive(true);
            }, failed);
        }, failed);
    }

    private void Fail(GameOnAPIError error)
    {
        Debug.LogWarning("GameOnManager: " + error);
        Finish();
    }

    private void Finish()
    {
        _starting = false;
        // The scene may have changed while GameOn answered.
        if (this == null)
            return;
        MainSceneConnection connection = GetComponent<MainSceneConnection>();
        if (connection != null)
            connection.HideLoading();
    }

    private void SetMatch(string tournamentId, string matchId)
    {
        _matchTournamentId = tournamentId;
        currentMatchId = matchId;
    }

    private void SetTournament(TournamentInfo info)
    {
        CurrentTournamentInfo = info;
        if (OnTournamentInfoUpdated != null) OnTournamentInfoUpdated(info);
    }

    private void SetLeaderboard(GetMatchLeaderboardResponse info)
    {
        LeaderboardInfo = info;
        if (OnLeaderboardInfoUpdated != null) OnLeaderboardInfoUpdated(info);
    }

    private static DateTime ToDateTime(long unixMilliseconds)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(unixMilliseconds).LocalDateTime;
    }

    /// <summary>
    /// A GameOn tournament as the menus read it: local dates and the parsed metadata.
    /// </summary>
    public class TournamentInfo
    {
        public string tournamentId;
        public string title;
        public DateTime dateStart;
        public DateTime dateEnd;
        public List<PrizeBundle> prizeBundles;
        public TournamentMetadata metadata;

        public TournamentInfo(Tournament tournament)
        {
            tournamentId = tournament.tournamentId;
            title = tournament.title;
            dateStart = ToDateTime(tournament.dateStart);
            dateEnd = ToDateTime(tournament.dateEnd);
            prizeBundles = tournament.prizeBundles ?? new List<PrizeBundle>();
            if (!string.IsNullOrEmpty(tournament.metadata))
            {
                try
                {
                    var settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    metadata = JsonConvert.DeserializeObject<TournamentMetadata>(tournament.metadata, settings);
                }
                catch (JsonException)
                {
                    Debug.LogWarning("GameOnManager: the metadata of " + tournamentId + " is not JSON.");
                }
            }
        }
    }

    /// <summary>
    /// The tournament's metadata (a JSON text set on the service): the universes a tournament
    /// allows and the name of its GameMode.
    /// </summary>
    public class TournamentMetadata
    {
        public List<int> unlockedUniverses = new List<int>();
        public string gameMode;
    }

    /// <summary>
    /// What a leaderboard name holds: the nickname and the kill sign with its colour.
    /// </summary>
    public class TournamentNicknameData
    {
        public string NickName;
        public string KillSignImgName;
        public string KillSignColor;

        /// <summary>
        /// Null when the text is not such a JSON object (a plain name, say).
        /// </summary>
        public static TournamentNicknameData DeserializeJson(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<TournamentNicknameData>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
