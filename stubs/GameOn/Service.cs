// Stand-in for the GameOn tournament service's state and REST endpoints: registered players and
// their sessions, a seeded tournament schedule (one running, one upcoming), one match per
// tournament with each player's entry, attempts and scores, the leaderboard built from the
// scores, and the prizes awarded by rank when a tournament ends, with their claim and fulfilment.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameOn.StandIn
{
    internal sealed class Service
    {
        internal struct Reply
        {
            public int Status;
            public string Body;
        }

        private sealed class Player
        {
            public string Id;
            public string Token;
            public string Name = string.Empty;
        }

        private sealed class Entry
        {
            public Player Player;
            public int Attempts;
            public long? Best, BestDate, Last, LastDate;
            public long Order;
        }

        private sealed class Bundle
        {
            public string PrizeId;
            public int From, To;
        }

        private sealed class Prize
        {
            public string Id, Title, Description;
        }

        private sealed class Tournament
        {
            public string Id, Title, Description, Metadata;
            public long Start, End;
            public int Attempts;
            public List<Bundle> Bundles = new List<Bundle>();
            public List<Entry> Entries = new List<Entry>();
            public bool Settled;
            public string MatchId { get { return "match-" + Id; } }
        }

        private sealed class Award
        {
            public string Id, Status;
            public Prize Prize;
            public Player Player;
            public Tournament Tournament;
        }

        /// <summary>Tokens this service hands out start with this; one from an earlier run of the
        /// service (kept in the client's prefs) is taken back as that player's.</summary>
        private const string TokenPrefix = "gameon-token-";
        private const long Day = 24L * 60 * 60 * 1000;

        // What the server keeps between runs (Server.Keep); sessions last one run.
        [JsonProperty] private readonly List<Player> _players = new List<Player>();
        private readonly Dictionary<string, KeyValuePair<Player, long>> _sessions = new Dictionary<string, KeyValuePair<Player, long>>();
        [JsonProperty] private readonly List<Tournament> _tournaments = new List<Tournament>();
        [JsonProperty] private readonly List<Prize> _prizes = new List<Prize>();
        [JsonProperty] private readonly List<Award> _awards = new List<Award>();
        [JsonProperty] private long _order;

        public Service()
        {
            long now = Now();
            // A prize's title names the game's prize container in the back-end's catalog.
            _prizes.Add(new Prize { Id = "prize-1", Title = "gameon_container_1", Description = "First place" });
            _prizes.Add(new Prize { Id = "prize-2", Title = "gameon_container_2", Description = "Second and third places" });
            _prizes.Add(new Prize { Id = "prize-3", Title = "gameon_container_3", Description = "Places 4 to 25" });
            Seed("tournament-1", "Weekly Tournament", now - Day, now + 6 * Day, "{\"unlockedUniverses\":[0,1],\"gameMode\":\"FFA\"}");
            Seed("tournament-2", "Next Weekly Tournament", now + 7 * Day, now + 14 * Day, "{\"unlockedUniverses\":[1],\"gameMode\":\"TDM\"}");
        }

        private void Seed(string id, string title, long start, long end, string metadata)
        {
            var t = new Tournament { Id = id, Title = title, Description = title, Start = start, End = end, Metadata = metadata, Attempts = 1000 };
            t.Bundles.Add(new Bundle { PrizeId = "prize-1", From = 1, To = 1 });
            t.Bundles.Add(new Bundle { PrizeId = "prize-2", From = 2, To = 3 });
            t.Bundles.Add(new Bundle { PrizeId = "prize-3", From = 4, To = 25 });
            _tournaments.Add(t);
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        internal static Reply Fail(int status, string message)
        {
            return new Reply { Status = status, Body = JsonConvert.SerializeObject(new { message = message }) };
        }

        private static Reply Ok(object body)
        {
            return new Reply { Status = 200, Body = JsonConvert.SerializeObject(body) };
        }

        // ---------------------------------------------------------------- control (tests)

        public void SetSchedule(string tournamentId, DateTime start, DateTime end)
        {
            var t = FindTournament(tournamentId);
            if (t == null) throw new ArgumentException("No tournament " + tournamentId);
            t.Start = new DateTimeOffset(start.ToUniversalTime()).ToUnixTimeMilliseconds();
            t.End = new DateTimeOffset(end.ToUniversalTime()).ToUnixTimeMilliseconds();
        }

        public void SetAttempts(string tournamentId, int attempts)
        {
            var t = FindTournament(tournamentId);
            if (t == null) throw new ArgumentException("No tournament " + tournamentId);
            t.Attempts = attempts;
        }

        public void AddScore(string tournamentId, string playerName, long score, string token)
        {
            var t = FindTournament(tournamentId);
            if (t == null) throw new ArgumentException("No tournament " + tournamentId);
            if (token == null) token = TokenPrefix + Guid.NewGuid().ToString("N");
            var player = new Player { Id = token.Substring(TokenPrefix.Length), Token = token, Name = playerName };
            _players.Add(player);
            var entry = new Entry { Player = player, Attempts = t.Attempts };
            t.Entries.Add(entry);
            Score(entry, score);
        }

        // ---------------------------------------------------------------- requests

        public Reply Handle(string method, string path, NameValueCollection query, string apiKey, string sessionId, string body)
        {
            var parts = path.Trim('/').Split('/');
            var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            foreach (var t in _tournaments) Settle(t);

            if (parts[0] == "players" && parts.Length == 2 && method == "POST")
            {
                if (string.IsNullOrEmpty(apiKey)) return Fail(401, "Missing X-Api-Key.");
                if (parts[1] == "register") return Register(json);
                if (parts[1] == "auth") return Authenticate(json);
            }

            Player player = SessionPlayer(apiKey, sessionId);
            if (player == null) return Fail(401, "The session is missing, unknown or expired.");

            if (parts[0] == "tournaments")
            {
                if (parts.Length == 1 && method == "GET")
                    return Ok(new { tournaments = _tournaments.Where(x => x.End > Now()).Select(x => TournamentJson(x)).ToList() });
                var t = FindTournament(parts[1]);
                if (t == null) return Fail(404, "No tournament " + parts[1]);
                if (parts.Length == 2 && method == "GET")
                {
                    var details = TournamentJson(t);
                    details["tournamentState"] = State(t);
                    return Ok(details);
                }
                if (parts.Length == 3 && parts[2] == "enter" && method == "POST") return EnterTournament(t, player);
            }
            else if (parts[0] == "matches")
            {
                if (parts.Length == 1 && method == "GET")
                    return Ok(new { matches = _tournaments.Where(x => EntryOf(x, player) != null).Select(x => MatchJson(x, player)).ToList(), playerMatches = new object[0] });
                var t = _tournaments.FirstOrDefault(x => x.MatchId == parts[1]);
                if (t == null) return Fail(404, "No match " + parts[1]);
                var entry = EntryOf(t, player);
                if (parts.Length == 2 && method == "GET") return MatchDetails(t, player, entry);
                if (parts.Length == 3 && parts[2] == "leaderboard" && method == "GET") return Leaderboard(t, player, query);
                if (parts.Length == 3)
                {
                    if (entry == null) return Fail(403, "The player has not entered this tournament.");
                    if (parts[2] == "attempts" && method == "POST")
                    {
                        entry.Attempts += (int)json["addAttempts"];
                        return Ok(new { attemptsRemaining = entry.Attempts });
                    }
                    if (!Live(t)) return Fail(400, "The match is not running.");
                    if (parts[2] == "enter" && method == "POST")
                    {
                        if (entry.Attempts <= 0) return Fail(403, "No attempts left.");
                        entry.Attempts--;
                        return Ok(EnterJson(t, entry));
                    }
                    if (parts[2] == "score" && method == "PUT")
                    {
                        long score = (long)json["score"];
                        Score(entry, score);
                        return Ok(new { score = score });
                    }
                }
            }
            else if (parts[0] == "prizes" && parts.Length == 2)
            {
                if (method == "POST" && parts[1] == "claim") return ChangeAwards(json, player, "UNCLAIMED", "CLAIMED");
                if (method == "POST" && parts[1] == "fulfill") return ChangeAwards(json, player, "CLAIMED", "FULFILLED");
                var prize = _prizes.FirstOrDefault(x => x.Id == parts[1]);
                if (method == "GET" && prize != null)
                    return Ok(new { prizeId = prize.Id, title = prize.Title, description = prize.Description, imageUrl = (string)null, prizeInfoType = "TEXT", dateCreated = 0L, dateOfExpiration = (long?)null });
                if (method == "GET") return Fail(404, "No prize " + parts[1]);
            }
            return Fail(404, "No endpoint " + method + " " + path);
        }

        private Reply Register(JObject json)
        {
            // An encrypted registration payload gets a 400 in this stub, whereas the GameOn
            // service accepts one for registration under its advanced security.
            if (json["encryptedPayload"] != null) return Fail(400, "Encrypted registration is not served here.");
            var player = new Player { Id = Guid.NewGuid().ToString("N"), Token = TokenPrefix + Guid.NewGuid().ToString("N") };
            _players.Add(player);
            return Ok(new { playerToken = player.Token, externalPlayerId = player.Id });
        }

        private Reply Authenticate(JObject json)
        {
            string token = (string)json["playerToken"];
            if (string.IsNullOrEmpty(token)) return Fail(400, "playerToken is required.");
            var player = _players.FirstOrDefault(x => x.Token == token);
            // Here a token that was never registered is still taken as a player's when it carries
            // the prefix, and the player is created on the spot; the service answers a token it
            // does not know with an error.
            if (player == null && token.StartsWith(TokenPrefix, StringComparison.Ordinal))
            {
                player = new Player { Id = token.Substring(TokenPrefix.Length), Token = token };
                _players.Add(player);
            }
            if (player == null) return Fail(401, "Unknown player token.");
            player.Name = (string)json["playerName"] ?? string.Empty;
            string key = Guid.NewGuid().ToString("N"), id = Guid.NewGuid().ToString("N");
            long expires = Now() + Day;
            _sessions[key + "|" + id] = new KeyValuePair<Player, long>(player, expires);
            return Ok(new { sessionApiKey = key, sessionId = id, sessionExpirationDate = expires });
        }

        private Player SessionPlayer(string apiKey, string sessionId)
        {
            KeyValuePair<Player, long> session;
            if (apiKey == null || sessionId == null || !_sessions.TryGetValue(apiKey + "|" + sessionId, out session)) return null;
            return session.Value > Now() ? session.Key : null;
        }

        private Reply EnterTournament(Tournament t, Player player)
        {
            if (!Live(t)) return Fail(400, "The tournament is not running.");
            var entry = EntryOf(t, player);
            if (entry == null)
            {
                entry = new Entry { Player = player, Attempts = t.Attempts };
                t.Entries.Add(entry);
            }
            return Ok(EnterJson(t, entry));
        }

        private Reply MatchDetails(Tournament t, Player player, Entry entry)
        {
            var awarded = _awards.Where(x => x.Tournament == t && x.Player == player)
                .Select(x => new { awardedPrizeId = x.Id, status = x.Status, prizeTitle = x.Prize.Title }).ToList();
            return Ok(new
            {
                matchId = t.MatchId,
                attemptsRemaining = entry == null ? (int?)null : entry.Attempts,
                awardedPrizes = awarded,
                canEnter = Live(t),
                highScore = entry == null ? null : entry.Best,
                highScoreDate = entry == null ? null : entry.BestDate,
                lastScore = entry == null ? null : entry.Last,
                lastScoreDate = entry == null ? null : entry.LastDate,
                playerName = player.Name,
                score = entry == null ? null : entry.Best,
                scoreDate = entry == null ? null : entry.BestDate,
                tournamentDetails = TournamentJson(t)
            });
        }

        /// <summary>Players ranked by their best score (ties: who reached it first). Query: offset
        /// and limit (default 0 and 25) page the list; currentPlayerNeighbors=N adds the N places
        /// above and below the player.</summary>
        private Reply Leaderboard(Tournament t, Player player, NameValueCollection query)
        {
            var ranked = Ranking(t);
            int offset = Math.Max(0, Number(query["offset"], 0));
            int limit = Math.Max(1, Number(query["limit"], 25));
            int near = Number(query["currentPlayerNeighbors"], 0);
            Func<int, JObject> item = i => JObject.FromObject(new
            {
                rank = i + 1,
                externalPlayerId = ranked[i].Player.Id,
                playerName = ranked[i].Player.Name,
                score = ranked[i].Best.Value,
                isCurrentPlayer = ranked[i].Player == player
            });
            int mine = ranked.FindIndex(x => x.Player == player);
            var reply = new JObject();
            reply["currentPlayer"] = mine < 0 ? null : item(mine);
            reply["leaderboard"] = new JArray(Enumerable.Range(offset, Math.Max(0, Math.Min(limit, ranked.Count - offset))).Select(item));
            if (near > 0 && mine >= 0)
            {
                int from = Math.Max(0, mine - near);
                reply["neighbors"] = new JArray(Enumerable.Range(from, Math.Min(ranked.Count, mine + near + 1) - from).Select(item));
            }
            reply["next"] = offset + limit < ranked.Count ? "/matches/" + t.MatchId + "/leaderboard?offset=" + (offset + limit) + "&limit=" + limit : null;
            return Ok(reply);
        }

        private Reply ChangeAwards(JObject json, Player player, string from, string to)
        {
            var ids = json["awardedPrizeIds"] as JArray;
            if (ids == null) return Fail(400, "awardedPrizeIds is required.");
            var failed = new List<string>();
            var prizes = new List<object>();
            foreach (string id in ids.Select(x => (string)x))
            {
                var award = _awards.FirstOrDefault(x => x.Id == id && x.Player == player && x.Status == from);
                if (award == null)
                {
                    failed.Add(id);
                    continue;
                }
                award.Status = to;
                prizes.Add(new { matchId = award.Tournament.MatchId, prizeInfoType = "TEXT", prizeInfo = award.Prize.Title, status = to });
            }
            return Ok(new { externalPlayerId = player.Id, failedAwardedPrizeIds = failed, prizes = prizes });
        }

        // ---------------------------------------------------------------- helpers

        private Tournament FindTournament(string id)
        {
            return _tournaments.FirstOrDefault(x => x.Id == id);
        }

        private static Entry EntryOf(Tournament t, Player player)
        {
            return t.Entries.FirstOrDefault(x => x.Player == player);
        }

        private static bool Live(Tournament t)
        {
            long now = Now();
            return t.Start <= now && now < t.End;
        }

        private static string State(Tournament t)
        {
            return Live(t) ? "LIVE" : t.End <= Now() ? "ENDED" : "UPCOMING";
        }

        private static int Number(string text, int fallback)
        {
            int n;
            return int.TryParse(text, out n) ? n : fallback;
        }

        private void Score(Entry entry, long score)
        {
            long now = Now();
            entry.Last = score;
            entry.LastDate = now;
            if (entry.Best == null || score > entry.Best)
            {
                entry.Best = score;
                entry.BestDate = now;
                entry.Order = ++_order;
            }
        }

        private static List<Entry> Ranking(Tournament t)
        {
            return t.Entries.Where(x => x.Best != null).OrderByDescending(x => x.Best).ThenBy(x => x.Order).ToList();
        }

        /// <summary>Once a tournament has ended, each ranked player gets the prizes of the bundle
        /// whose rank range holds their place.</summary>
        private void Settle(Tournament t)
        {
            if (t.Settled || t.End > Now()) return;
            t.Settled = true;
            var ranked = Ranking(t);
            for (int i = 0; i < ranked.Count; i++)
            {
                foreach (var bundle in t.Bundles.Where(b => b.From <= i + 1 && i + 1 <= b.To))
                    _awards.Add(new Award { Id = "award-" + (_awards.Count + 1), Status = "UNCLAIMED", Prize = _prizes.First(p => p.Id == bundle.PrizeId), Player = ranked[i].Player, Tournament = t });
            }
        }

        private JObject TournamentJson(Tournament t)
        {
            return JObject.FromObject(new
            {
                tournamentId = t.Id,
                title = t.Title,
                subtitle = (string)null,
                description = t.Description,
                imageUrl = (string)null,
                dateStart = t.Start,
                dateEnd = t.End,
                canEnter = Live(t),
                winType = "HIGHEST_SCORE",
                scoreType = "INDIVIDUAL",
                matchesPerPlayer = 1,
                playerAttemptsPerMatch = t.Attempts,
                playersPerMatch = 0,
                hasAccessKey = false,
                metadata = t.Metadata,
                prizeBundles = t.Bundles.Select(b =>
                {
                    var prize = _prizes.First(p => p.Id == b.PrizeId);
                    return new { title = prize.Title, description = prize.Description, imageUrl = (string)null, prizeIds = new[] { prize.Id }, rankFrom = b.From, rankTo = b.To };
                }).ToList()
            });
        }

        private JObject MatchJson(Tournament t, Player player)
        {
            var match = TournamentJson(t);
            match["matchId"] = t.MatchId;
            match["attemptsRemaining"] = EntryOf(t, player).Attempts;
            return match;
        }

        private static object EnterJson(Tournament t, Entry entry)
        {
            return new { attemptsRemaining = entry.Attempts, metadata = t.Metadata, matchId = t.MatchId, tournamentId = t.Id };
        }
    }
}
