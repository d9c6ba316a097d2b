using System.Collections.Generic;

namespace CytaVan.Core.Amazon.GameOn
{
    public class AuthenticatePlayerRequest {
        public string playerName = string.Empty;
        /// <summary>
        /// The null defaults mark optional fields, while string.Empty marks the ones the request
        /// always carries.
        /// </summary>
        public string encryptedPayload = null;
        public string playerToken = null;
        public string devicePushNotificationToken = null;
        public string deviceOSType = string.Empty;
        public string appBuildType = string.Empty;
    };

    public class AuthenticatePlayerResponse {
        public string sessionApiKey = string.Empty;
        public string sessionId = string.Empty;
        /// <summary>
        /// The expiration is a numeric timestamp; this type does not show its unit.
        /// </summary>
        public long sessionExpirationDate;
    };

    public class RegisterPlayerRequest {
        public string encryptedPayload;
    };

    // request body for join a tournament
    public class EnterTournamentRequest {
        public string accessKey;
        public Dictionary<string, string> playerAttributes;
    };

    // request body for join a match
    public class EnterMatchRequest {
        public Dictionary<string, string> playerAttributes;
    };

    // request body for match submit score
    public class SubmitScoreRequest {
        public long score;
    };

    // response body for match submit score
    public class SubmitScoreResponse {
        public long score;
    };


    public class AddAttemptsRequest {
        public int addAttempts;
    };

    public class AddAttemptsResponse {
        public int attemptsRemaining;
    };

    // response body for device registration
    public class RegisterPlayerResponse {
        public string encryptedPlayerToken = string.Empty;
        public string playerToken = string.Empty;
        public string externalPlayerId = string.Empty;
    };

    // represents a bundle of prizes
    // used by Tournament and Match
    public class PrizeBundle {
        public string title = string.Empty;
        public string description;
        public string imageUrl;
        /// <summary>
        /// The console reads the last entry of this list and assumes it is non-null and non-empty
        /// whenever the bundle exists.
        /// </summary>
        public List<string> prizeIds;
        /// <summary>
        /// rankFrom and rankTo give the rank range that wins this bundle.
        /// </summary>
        public int rankFrom;
        public int rankTo;
    };

    // represents the response body of /tournaments/{tournament_id}
    public class Tournament {
        public string winType = string.Empty;
        public string scoreType = string.Empty;
        public bool canEnter;
        public long dateEnd;
        public long dateStart;
        public string title = string.Empty;
        public string imageUrl;
        public int matchesPerPlayer;
        public int playerAttemptsPerMatch;
        public int playersPerMatch;
        public string tournamentId = string.Empty;
        public List<PrizeBundle> prizeBundles;
        public bool hasAccessKey;
        public string accessKey;
        public string subtitle;
        public string description;
        public string metadata;
        public string creatorPlayerName;
        public string creatorExternalPlayerId;
    };

    // represents the response body of /tournaments/{tournament_id}
    // by developers
    public class GetDeveloperTournamentDetailsResponse : Tournament {
        public string tournamentState = string.Empty;
    };

    // entering a match is a common operation
    public class EnterResponse {
        public int attemptsRemaining;
        public string metadata;
        public string matchId = string.Empty;
        public string tournamentId = string.Empty;
    };

    // response body for join a tournament
    public class EnterTournamentResponse : EnterResponse {
    };

    // represents the response body of /match/{match_id}/enter
    public class EnterMatchResponse : EnterResponse {
    };

    // represents the response body of /prizes/{prize_id}
    public class GetPrizeDetailsResponse {
        public long dateCreated;
        /// <summary>
        /// A nullable value lets a missing expiration be told apart from a zero one.
        /// </summary>
        public long? dateOfExpiration;
        public string description;
        public string imageUrl;
        public string prizeId = string.Empty;
        public string prizeInfoType = string.Empty;
        public string title = string.Empty;
    };

    // represents the response body of /list_tournaments
    public class GetDeveloperTournamentListResponse {
        public List<Tournament> tournaments;
    };

    // represents a single match info
    public class Match : Tournament {
        public string matchId = string.Empty;
        public int? attemptsRemaining;
    };

    // represents a single player generated match info
    public class PlayerGeneratedMatch : Match {
    };

    // represents the response body of /list_matches
    public class GetMatchListResponse {
        public List<Match> matches;
        /// <summary>
        /// The console only reads matches and ignores playerMatches.
        /// </summary>
        public List<PlayerGeneratedMatch> playerMatches;
    };

    // represents a single awarded prize
    // used in multiple response bodies
    // where awarded prizes are presented to the player
    public class AwardedPrize {
        public string awardedPrizeId = string.Empty;
        public string status = string.Empty;
        public string prizeTitle = string.Empty;
    };

    // represents the response body of /match/{match_id}
    public class GetMatchDetailsResponse {
        public string matchId = string.Empty;
        /// <summary>
        /// The nullable values here are null when the service leaves the field out, for example
        /// when no score has been recorded yet.
        /// </summary>
        public int? attemptsRemaining;
        public List<AwardedPrize> awardedPrizes;
        public bool canEnter;
        public long? highScore;
        public long? highScoreDate;
        public long? lastScore;
        public long? lastScoreDate;
        public string playerName;
        public long? score;
        public long? scoreDate;
        public Tournament tournamentDetails;
    };

    // represents a single leaderboard item
    // leaderboards are presented for a single match
    public class LeaderboardItem {
        public int rank;
        public string externalPlayerId = string.Empty;
        public string playerName = string.Empty;
        /// <summary>
        /// The score is an int here, while the submitted score is a long.
        /// </summary>
        public int score;
        public bool? isCurrentPlayer;
    };

    // represents the response body of /match/{match_id}/leaderboard
    // additionally, used as the response body of /match/{match_id}/leaderboard/{submit_score_response_id}
    public class GetMatchLeaderboardResponse {
        public LeaderboardItem currentPlayer;
        public List<LeaderboardItem> leaderboard;
        public List<LeaderboardItem> neighbors;
        /// <summary>
        /// This is the paging token for the following request; null or empty means there are no
        /// more pages.
        /// </summary>
        public string next;
    };

    // represents the request body of /claim_prize_list
    // additionally, used as the request body of /fulfill_prize_list
    public class ClaimPrizeListRequest {
        public List<string> awardedPrizeIds;
    };

    // represents a single claimed prize
    // used in the response body of /claim_prize_list
    public class Prize {
        public string matchId = string.Empty;
        public string prizeInfoType = string.Empty;
        public string encryptedPrizeInfo;
        public string prizeInfo;
        public string status = string.Empty;
    };

    // represents the response body of /claim_prize_list
    // additionally, used as the response body of /fulfill_prize_list
    public class ClaimPrizeListResponse {
        public string externalPlayerId;
        /// <summary>
        /// This lists the ids that were not processed, so a successful response can still contain
        /// per-prize failures.
        /// </summary>
        public List<string> failedAwardedPrizeIds;
        public List<Prize> prizes;
    };

    // represents the request body of /fulfill_prize_list
    // this type is just a formality
    // but kept here for consistency
    public class FulfillPrizeListRequest : ClaimPrizeListRequest {
    };

    // this type is just a formality
    // but kept here for consistency
    // and to enable backwards compatibility
    public class FulfillPrizeListResponse : ClaimPrizeListResponse {
    };
}
