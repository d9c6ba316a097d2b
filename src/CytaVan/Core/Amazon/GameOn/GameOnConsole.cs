/*
 * Registers debug console commands that each call one GameOnAPI.Instance operation and log the
 * outcome through Unity's Debug from the success or error callback. The returned string only names
 * the call, and results show up in the log. Commands chain through ids kept on the instance.
 * 'gotmlist' stores a tournament id and a prize id. 'gotme' and 'gomlist' store a match id, and
 * 'gomlist' or 'gom' can replace the prize id. The detail, enter, score, attempts, leaderboard and
 * prize commands then read those ids, so a command that needs an id works only after an earlier
 * command's success callback has stored it. The leaderboard command also carries a paging token
 * from one call to the next.
 */
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using UnityEngine;

namespace CytaVan.Core.Amazon.GameOn
{
    public class GameOnConsole
    {
        /// <summary>
        /// Set from the first tournament in the last successful 'gotmlist' response. While it is
        /// empty, 'gotm' and 'gotme' refuse to run.
        /// </summary>
        private string lastTournamentId = string.Empty;
        /// <summary>
        /// Holds the prize id stored by whichever of 'gotmlist', 'gomlist' or 'gom' last found one;
        /// it is read by 'gopz', 'gocp' and 'goffp'.
        /// </summary>
        private string lastPrizeId = string.Empty;
        /// <summary>
        /// Filled by 'gotme' or by 'gomlist'. Every match command ('gom', 'gome', 'goss', 'goaa',
        /// 'gogl') refuses to run while it is empty.
        /// </summary>
        private string lastMatchId = string.Empty;
        /// <summary>
        /// Paging token from the last leaderboard response, passed to the next 'gogl'. It starts as
        /// null, so the first call passes null.
        /// </summary>
        private string nextLeaderboardPage;

        /// <summary>
        /// The commands exist in the console only after an instance has been constructed. Each
        /// keyword is bound to a handler that receives the argument array.
        /// </summary>
        public GameOnConsole ()
        {
            PribeZa.Debuger.Console.RegisterCommand ("goreg", CMDRegisterPlayer, "The registration of the player in Amazon GameOn.");
            PribeZa.Debuger.Console.RegisterCommand ("goauth", CMDAuthenticatePlayer, "The authentication of the player in Amazon GameOn.");

            PribeZa.Debuger.Console.RegisterCommand ("gotmlist", CMDGetTournaments, "Call this to get Amazon GameOn tournament list.");
            PribeZa.Debuger.Console.RegisterCommand ("gotm", CMDGetTournament, "Call this to get Amazon GameOn tournament details.");
            PribeZa.Debuger.Console.RegisterCommand ("gopz", CMDGetPrize, "Call this to get Amazon GameOn prize details.");
            PribeZa.Debuger.Console.RegisterCommand ("gotme", CMDEnterTournament, "Enter to the Amazon GameOn tournament.");


            PribeZa.Debuger.Console.RegisterCommand ("gomlist", CMDGetMatches, "Call this to get Amazon GameOn match list.");
            PribeZa.Debuger.Console.RegisterCommand ("gom", CMDGetMatch, "Call this to get Amazon GameOn match details.");
            PribeZa.Debuger.Console.RegisterCommand ("gome", CMDEnterMatch, "Enter to the Amazon GameOn match.");
            PribeZa.Debuger.Console.RegisterCommand ("goss", CMDSubmitScore, "Submit the Amazon GameOn match score.");
            PribeZa.Debuger.Console.RegisterCommand ("goaa", CMDAddAttempts, "Add the Amazon GameOn match attempts.");
            PribeZa.Debuger.Console.RegisterCommand ("gogl", CMDGetLeaderboard, "Get the Amazon GameOn match leaderboard.");
            PribeZa.Debuger.Console.RegisterCommand ("gocp", CMDClaimPrizes, "Claim the Amazon GameOn match prizes.");
            PribeZa.Debuger.Console.RegisterCommand ("goffp", CMDFulfillPrizes, "Fulfill the Amazon GameOn match prizes.");

        }

        /// <summary>
        /// Registers the player with no request data. Arguments are ignored, and the player token
        /// is only logged, not stored for later commands.
        /// </summary>
        private string CMDRegisterPlayer (string[] arguments)
        {
            GameOnAPI.Instance.RegisterPlayer (
                token => { 
                Debug.Log ("RegisterPlayer() playerToken = " + token);
            },
                error => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );
            return "RegisterPlayer()";
        }

        private string CMDAuthenticatePlayer (string[] arguments)
        {
            // The request carries the Photon player name and, when one is available, the device
            // push token.
            var request = new AuthenticatePlayerRequest();
            request.playerName = PhotonNetwork.playerName;
            string devicePushNotificationToken = CytaVanSdkBinding.Instance.AMPushServiceToken ();
            // With no push token yet, this asks the SDK to refresh it and authenticates without a
            // token; a later 'goauth' can pick up the refreshed value.
            if (string.IsNullOrEmpty (devicePushNotificationToken)) {
                CytaVanSdkBinding.Instance.AMPushServiceUpdateToken ();
            } else {
                request.devicePushNotificationToken = devicePushNotificationToken;
            }
            Debug.Log ("devicePushNotificationToken = " + devicePushNotificationToken);
	            
            GameOnAPI.Instance.AuthenticatePlayer (
                request,
                () => { 
                    Debug.Log ("AuthenticatePlayer() player is authenticated!");
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );
            return "AuthenticatePlayer()";
        }

        /// <summary>
        /// Index 0 of arguments is skipped, and the rest are read as key/value attribute pairs, so
        /// an array of [cmd, region, eu, mode, solo] sends {region: eu, mode: solo}.
        /// </summary>
        private string CMDGetTournaments (string[] arguments)
        {
            var attributes = new Dictionary<string, string>();
            // This needs at least one full pair. An odd count such as 4 arguments skips the last
            // key, which has no value, and a repeated key makes Add throw.
            if (arguments != null && arguments.Length >= 3) {
                for (int i = 1; i + 1 < arguments.Length; i += 2) {
                    attributes.Add (arguments [i], arguments [i+1]);
                }
            }

            GameOnAPI.Instance.GetTournaments (
                (response) => {
                    int numTournaments = (response.tournaments != null) ? response.tournaments.Count : 0;
                    if (numTournaments > 0) {
                        // Only the first tournament is remembered, even when the list holds
                        // several.
                        Tournament tournament = response.tournaments [0];
                        lastTournamentId = tournament.tournamentId;
                        if (tournament.prizeBundles != null && tournament.prizeBundles.Count > 0) {
                            // The prize is the last id of the last bundle. For example, bundles
                            // [A, B] with B.prizeIds [p1, p2] give p2.
                            PrizeBundle prizeBundle = tournament.prizeBundles [tournament.prizeBundles.Count - 1];
                            lastPrizeId = prizeBundle.prizeIds [prizeBundle.prizeIds.Count - 1];
                        }
                    }
                    Debug.Log ("GetTournaments() tournaments " + numTournaments);
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                },
                attributes
            );
            return "CMDGetTournaments()";
        }

        /// <summary>
        /// Needs a tournament id from 'gotmlist'. Extra arguments become attribute pairs just as in
        /// 'gotmlist', and the details response is only logged.
        /// </summary>
        private string CMDGetTournament (string[] arguments)
        {

            if (string.IsNullOrEmpty (lastTournamentId)) {
                return "lastTournamentId is null. You need to call 'gotmlist' first.";
            }

            var attributes = new Dictionary<string, string>();
            if (arguments != null && arguments.Length >= 3) {
                for (int i = 1; i + 1 < arguments.Length; i += 2) {
                    attributes.Add (arguments [i], arguments [i+1]);
                }
            }

            GameOnAPI.Instance.GetTournamentDetails (
                lastTournamentId,
                (response) => {
                    Debug.Log ("GetTournamentDetails() is successfully completed.");
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                },
                attributes
            );
            return "CMDGetTournament()";
        }

        /// <summary>
        /// Looks up whichever prize id was stored last, which may come from a tournament bundle, a
        /// match bundle or an awarded prize.
        /// </summary>
        private string CMDGetPrize (string[] arguments)
        {
            if (string.IsNullOrEmpty (lastPrizeId)) {
                return "lastPrizeId is null. You need to call 'gotmlist' first.";
            }
            GameOnAPI.Instance.GetPrizeDetails (
                lastPrizeId,
                (response) => {
                    Debug.Log ("GetPrizeDetails() is successfully completed.");
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );
            return "CMDGetPrize()";
        }

        /// <summary>
        /// Enters the tournament stored by 'gotmlist' and does not read its arguments.
        /// </summary>
        private string CMDEnterTournament(string[]arguments){
            if (string.IsNullOrEmpty (lastTournamentId)) {
                return "lastTournamentId is null. You need to call 'gotmlist' first.";
            }

            GameOnAPI.Instance.EnterTournament (
                lastTournamentId,
                (response) => {
                    // Storing the returned match id lets 'gom', 'gome', 'goss', 'goaa' and 'gogl'
                    // follow without running 'gomlist'.
                    lastMatchId = response.matchId;
                    Debug.Log ("EnterTournament() is successfully completed. lastMatchId = " + lastMatchId);
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );
           

            return "CMDEnterTournament()";
        }

        /// <summary>
        /// Arguments become attribute pairs just as in 'gotmlist'. Only the matches list of the
        /// response is read; playerMatches is ignored.
        /// </summary>
        private string CMDGetMatches (string[] arguments)
        {
            var attributes = new Dictionary<string, string>();
            if (arguments != null && arguments.Length >= 3) {
                for (int i = 1; i + 1 < arguments.Length; i += 2) {
                    attributes.Add (arguments [i], arguments [i+1]);
                }
            }

            GameOnAPI.Instance.GetMatches (
                (response) => {
                    int numMatches = (response.matches != null) ? response.matches.Count : 0;
                    if (numMatches > 0) {
                        // Unlike 'gotmlist', this keeps the last entry of the list. For three
                        // matches [m1, m2, m3], m3 is used.
                        Match match = response.matches [response.matches.Count - 1];
                        if (match.prizeBundles != null && match.prizeBundles.Count > 0) {
                            PrizeBundle prizeBundle = match.prizeBundles [match.prizeBundles.Count - 1];
                            // The prize is chosen the same way as in 'gotmlist' and overwrites any
                            // id stored earlier by other commands.
                            lastPrizeId = prizeBundle.prizeIds [prizeBundle.prizeIds.Count - 1];
                        }

                        // Set even when the match has no prize bundles, in which case lastPrizeId
                        // keeps its earlier value.
                        lastMatchId = match.matchId;
                    }
                    Debug.Log ("GetMatches() matches " + numMatches);
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                },
                attributes
            );
            return "CMDGetMatches()";
        }

        /// <summary>
        /// Fetches details for the stored match. Arguments become attribute pairs just as in
        /// 'gotmlist'.
        /// </summary>
        private string CMDGetMatch(string[] arguments)
        {
            if (string.IsNullOrEmpty (lastMatchId)) {
                return "lastMatchId is null. You need to call 'gomlist' first.";
            }

            var attributes = new Dictionary<string, string>();
            if (arguments != null && arguments.Length >= 3) {
                for (int i = 1; i + 1 < arguments.Length; i += 2) {
                    attributes.Add (arguments [i], arguments [i+1]);
                }
            }

            GameOnAPI.Instance.GetMatchDetails (
                lastMatchId,
                (response) => {
                    if (response.awardedPrizes != null && response.awardedPrizes.Count > 0) {
                        // The last awarded prize replaces lastPrizeId, so a following 'gocp' or
                        // 'goffp' acts on it. With no awarded prizes, the earlier id stays.
                        lastPrizeId = response.awardedPrizes [response.awardedPrizes.Count - 1].awardedPrizeId; 
                    }
                    Debug.Log ("GetMatchDetails() is successfully completed.");
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                },
                attributes
            );
            return "CMDGetMatch()";
        }

        /// <summary>
        /// Enters the stored match with no player attributes from the console; the response is only
        /// logged.
        /// </summary>
        private string CMDEnterMatch(string[] arguments)
        {
            if (string.IsNullOrEmpty (lastMatchId)) {
                return "lastMatchId is null. You need to call 'gomlist' first.";
            }

            GameOnAPI.Instance.EnterMatch (
                lastMatchId,
                (response) => {
                    Debug.Log ("EnterMatch() is successfully completed.");
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );
            return "CMDEnterMatch()";
        }

        private string CMDSubmitScore (string[] arguments)
        {
            if (string.IsNullOrEmpty (lastMatchId)) {
                return "lastMatchId is null. You need to call 'gomlist' first.";
            }
            // A fixed score of 25 is sent each time, and arguments are not read.
            long submitScore = 25;
            GameOnAPI.Instance.SubmitScore (
                lastMatchId,
                submitScore,
                (response) => {
                    // Logs the score from the response rather than the value that was sent.
                    Debug.Log ("SubmitScore() is successfully completed. score = " + response.score);
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );
            return "CMDSubmitScore()";
        }

        private string CMDAddAttempts (string[] arguments)
        {
            if (string.IsNullOrEmpty (lastMatchId)) {
                return "lastMatchId is null. You need to call 'gomlist' first.";
            }
            // Each call asks for 2 more attempts on the stored match; arguments are not read.
            int addAttempts = 2;
            GameOnAPI.Instance.AddAttempts (
                lastMatchId,
                addAttempts,
                (response) => {
                    Debug.Log ("AddAttempts() is successfully completed. attemptsRemaining = " + response.attemptsRemaining);
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );
            return "CMDAddAttempts()";
        }

        /// <summary>
        /// Arguments become attribute pairs, and the stored page token goes in as the last
        /// argument, so repeated calls with the same match move through pages.
        /// </summary>
        private string CMDGetLeaderboard (string[] arguments)
        {
            if (string.IsNullOrEmpty (lastMatchId)) {
                return "lastMatchId is null. You need to call 'gomlist' first.";
            }

            var attributes = new Dictionary<string, string>();
            if (arguments != null && arguments.Length >= 3) {
                for (int i = 1; i + 1 < arguments.Length; i += 2) {
                    attributes.Add (arguments [i], arguments [i+1]);
                }
            }

            GameOnAPI.Instance.GetLeaderboard (
                lastMatchId,
                (response) => {
                    Debug.Log ("GetLeaderboard() is successfully completed.");
                    // Stored only on success, so after an error the next call passes the same
                    // token again. A null next makes the following call pass null.
                    nextLeaderboardPage = response.next;
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                },
                attributes,
                nextLeaderboardPage
            );
            return "CMDGetLeaderboard()";
        }

        /// <summary>
        /// Claims only the one stored prize id. The response's failed ids and prizes are not read,
        /// only success is logged.
        /// </summary>
        private string CMDClaimPrizes (string[] arguments)
        {
            if (string.IsNullOrEmpty (lastPrizeId)) {
                return "lastPrizeId is null. You need to call 'gotmlist' first.";
            }

            var request = new ClaimPrizeListRequest();
            request.awardedPrizeIds = new List<string> ();
            request.awardedPrizeIds.Add (lastPrizeId);
            GameOnAPI.Instance.ClaimPrizes (
                request,
                (response) => {
                    Debug.Log ("ClaimPrizes() is successfully completed.");
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );

            return "CMDClaimPrizes()";
        }

        /// <summary>
        /// Sends the same single-id list as 'gocp', built as FulfillPrizeListRequest, which adds no
        /// fields to ClaimPrizeListRequest.
        /// </summary>
        private string CMDFulfillPrizes (string[] arguments)
        {
            if (string.IsNullOrEmpty (lastPrizeId)) {
                return "lastPrizeId is null. You need to call 'gotmlist' first.";
            }

            var request = new FulfillPrizeListRequest();
            request.awardedPrizeIds = new List<string> ();
            request.awardedPrizeIds.Add (lastPrizeId);
            GameOnAPI.Instance.FulfillPrizes (
                request,
                (response) => {
                    Debug.Log ("FulfillPrizes() is successfully completed.");
                },
                (error) => { 
                    Debug.LogWarningFormat ("GameOnAPIError({0}): {1}", error.code, error.message);
                }
            );

            return "CMDFulfillPrizes()";
        }
    }
}
