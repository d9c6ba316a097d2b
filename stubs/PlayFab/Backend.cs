// Stand-in for the PlayFab back-end (a server, not rebuilt): the title's accounts with what their
// clients wrote (logins, display name, currencies, inventory, user data, statistics, friends),
// and the title data, news, starting currencies, a few other players and the catalog "Alpha_14"
// seeded from seed.json beside this file. The player keeps the accounts in a file of the server's
// own (Keep): loaded at start and written after each call, so a later launch finds them. Tests
// read and drive it here: the current account, the calls received, a reset, a failure on demand.
// It is cleared on Engine.ResetHook.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine.StandIn;

namespace PlayFab.StandIn
{
    /// <summary>One player of the title, as the server keeps it.</summary>
    public sealed class Account
    {
        public string PlayFabId;
        public string DisplayName;
        public string AvatarUrl;
        public DateTime Created;
        public bool Banned;
        public string Password;
        public string SessionTicket;
        public uint DataVersion;
        /// <summary>Sign-in ids by kind: CustomId, AndroidDeviceId, IOSDeviceId, Google (the
        /// server auth code), Facebook (the access token; FacebookId is the user it stands for),
        /// GameCenter, Username.</summary>
        public readonly Dictionary<string, string> Logins = new Dictionary<string, string>();
        public readonly Dictionary<string, int> Currencies = new Dictionary<string, int>();
        public readonly List<ItemInstance> Inventory = new List<ItemInstance>();
        public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        public readonly Dictionary<string, int> Statistics = new Dictionary<string, int>();
        /// <summary>Friend's PlayFab id to the tags of the friendship (incoming, outgoing,
        /// blocked, ...; none for a confirmed friend).</summary>
        public readonly Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
        public JObject Invitation;
        public string LastRoom;
        /// <summary>Playing now on another device (the signed-in player here is online too).</summary>
        public bool Online;
        public DateTime LastDailyBonus;

        [JsonIgnore]
        public string FacebookId { get { string token; return Logins.TryGetValue("Facebook", out token) ? Facebook.Unity.FB.UserOf(token) : null; } }
    }

    /// <summary>A call the client made: the API's name and its request.</summary>
    public sealed class Call
    {
        public string Api;
        public object Request;

        public override string ToString()
        {
            var script = Request as ExecuteCloudScriptRequest;
            return script != null ? Api + "/" + script.FunctionName : Api;
        }
    }

    public sealed class BackendException : Exception
    {
        public readonly PlayFabError Error;

        public BackendException(PlayFabError error) : base(error.ErrorMessage)
        {
            Error = error;
        }
    }

    public static class Backend
    {
        public const string CatalogVersion = "Alpha_14";

        private static readonly List<Account> _accounts = new List<Account>();
        private static readonly Dictionary<string, PlayFabError> _failures = new Dictionary<string, PlayFabError>();
        private static JObject _seed;
        private static string _catalogJson;
        private static List<CatalogItem> _catalog;
        private static int _nextId;
        private static string _stateFile;

        /// <summary>Every call received since the last reset, in order.</summary>
        public static readonly List<Call> Calls = new List<Call>();

        /// <summary>The title data: the values the server scripts read (app version, rewards,
        /// prices), from the seed.</summary>
        public static readonly Dictionary<string, string> TitleData = new Dictionary<string, string>();

        /// <summary>Added to the server's clock, so a test can let cool-downs and expirations
        /// run out.</summary>
        public static TimeSpan ClockOffset;

        /// <summary>The account of the session, null while the client is not logged in.</summary>
        public static Account Current { get; private set; }

        public static IReadOnlyList<Account> Accounts { get { return _accounts; } }

        public static DateTime Now { get { return DateTime.UtcNow + ClockOffset; } }

        static Backend()
        {
            Engine.ResetHook += Reset;
            Reset();
        }

        // ---------------------------------------------------------------- test API

        /// <summary>Forgets every account, session, call and planned failure, and loads the seed
        /// again.</summary>
        public static void Reset()
        {
            _stateFile = null;
            _accounts.Clear();
            _failures.Clear();
            Calls.Clear();
            TitleData.Clear();
            ClockOffset = TimeSpan.Zero;
            Current = null;
            _nextId = 0;
            _seed = LoadSeed();
            var catalog = _seed["catalog"] as JArray ?? new JArray();
            foreach (var item in catalog.OfType<JObject>())
            {
                var custom = item["CustomData"];
                if (custom != null && custom.Type != JTokenType.String && custom.Type != JTokenType.Null)
                    item["CustomData"] = custom.ToString(Formatting.None);
            }
            _catalogJson = catalog.ToString(Formatting.None);
            _catalog = JsonConvert.DeserializeObject<List<CatalogItem>>(_catalogJson);
            foreach (var p in (_seed["titleData"] as JObject ?? new JObject()).Properties())
                TitleData[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None);
            foreach (var p in (_seed["players"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var a = AddAccount((string)p["DisplayName"]);
                a.AvatarUrl = (string)p["AvatarUrl"];
                foreach (var s in (p["Statistics"] as JObject ?? new JObject()).Properties()) a.Statistics[s.Name] = (int)s.Value;
                foreach (var d in (p["Data"] as JObject ?? new JObject()).Properties())
                    a.Data[d.Name] = new UserDataRecord { Value = d.Value.Type == JTokenType.String ? (string)d.Value : d.Value.ToString(Formatting.None), Permission = UserDataPermission.Public };
            }
        }

        /// <summary>Keeps the server's state (its accounts) in the file: loads it when there is one,
        /// and writes it after each call from now on.</summary>
        public static void Keep(string file)
        {
            _stateFile = file;
            if (!File.Exists(file)) return;
            var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(file));
            _accounts.Clear();
            _accounts.AddRange(state.Accounts);
            _nextId = state.NextId;
        }

        internal static void Save()
        {
            if (_stateFile != null) File.WriteAllText(_stateFile, JsonConvert.SerializeObject(new State { NextId = _nextId, Accounts = _accounts }, Formatting.Indented));
        }

        private sealed class State
        {
            public int NextId;
            public List<Account> Accounts;
        }

        /// <summary>Makes the next call of the API (or of the server script of that name) fail
        /// with the error.</summary>
        public static void FailNext(string api, PlayFabErrorCode error = PlayFabErrorCode.ServiceUnavailable, string message = null)
        {
            _failures[api] = Error(error, message ?? error.ToString(), null);
        }

        /// <summary>A player that exists on the server without a session here (an opponent, a
        /// friend), with the title's starting currencies.</summary>
        public static Account AddAccount(string displayName)
        {
            var a = new Account { PlayFabId = "5EED" + (++_nextId).ToString("X12"), DisplayName = displayName, Created = Now };
            foreach (var c in (_seed["currencies"] as JObject ?? new JObject()).Properties()) a.Currencies[c.Name] = (int)c.Value;
            _accounts.Add(a);
            return a;
        }

        public static Account FindAccount(string playFabId)
        {
            return string.IsNullOrEmpty(playFabId) ? null : _accounts.Find(a => a.PlayFabId == playFabId);
        }

        /// <summary>Ends the session, as when the ticket expires.</summary>
        public static void LogOut()
        {
            Current = null;
        }

        // ---------------------------------------------------------------- calls and errors

        internal static PlayFabError Record(string api, object request)
        {
            Calls.Add(new Call { Api = api, Request = request });
            var script = request as ExecuteCloudScriptRequest;
            PlayFabError e;
            if (script != null && script.FunctionName != null && _failures.TryGetValue(script.FunctionName, out e))
            {
                _failures.Remove(script.FunctionName);
                return e;
            }
            if (_failures.TryGetValue(api, out e))
            {
                _failures.Remove(api);
                return e;
            }
            return null;
        }

        private static PlayFabError Error(PlayFabErrorCode code, string message, string detailKey)
        {
            var details = new Dictionary<string, List<string>>();
            if (detailKey != null) details[detailKey] = new List<string> { message };
            int http = code == PlayFabErrorCode.NotAuthenticated ? 401 : code == PlayFabErrorCode.ServiceUnavailable ? 503 : code == PlayFabErrorCode.APIClientRequestRateLimitExceeded ? 429 : 400;
            return new PlayFabError { Error = code, ErrorMessage = message, ErrorDetails = details, HttpCode = http };
        }

        internal static BackendException Fail(PlayFabErrorCode code, string message, string detailKey = null)
        {
            return new BackendException(Error(code, message, detailKey));
        }

        private static JObject LoadSeed()
        {
            var dir = Path.GetDirectoryName(typeof(Backend).Assembly.Location) ?? AppContext.BaseDirectory;
            foreach (var file in new[] { Path.Combine(dir, "PlayFab", "seed.json"), Path.Combine(AppContext.BaseDirectory, "PlayFab", "seed.json") })
                if (File.Exists(file)) return JObject.Parse(File.ReadAllText(file));
            UnityEngine.Debug.LogWarning("[stand-in] PlayFab/seed.json not found: the title has no catalog or title data");
            return new JObject();
        }

        // ---------------------------------------------------------------- sign-in and account

        internal static LoginResult Login(string kind, string id, bool create)
        {
            if (string.IsNullOrEmpty(id)) throw Fail(PlayFabErrorCode.InvalidParams, kind + " is required", kind);
            string v;
            var a = _accounts.Find(x => x.Logins.TryGetValue(kind, out v) && v == id);
            if (a == null)
            {
                if (!create) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                a = AddAccount(null);
                a.Logins[kind] = id;
            }
            return SignIn(a);
        }

        internal static LoginResult LoginWithPassword(string username, string password)
        {
            if (string.IsNullOrEmpty(username)) throw Fail(PlayFabErrorCode.InvalidParams, "Username is required", "Username");
            if (string.IsNullOrEmpty(password)) throw Fail(PlayFabErrorCode.InvalidParams, "Password is required", "Password");
            string v;
            var a = _accounts.Find(x => x.Logins.TryGetValue("Username", out v) && v == username);
            if (a == null) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
            if (a.Password != password) throw Fail(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
            return SignIn(a);
        }

        private static LoginResult SignIn(Account a)
        {
            if (a.Banned) throw Fail(PlayFabErrorCode.AccountBanned, "The account is banned");
            a.SessionTicket = a.PlayFabId + "-" + (++_nextId).ToString("X8");
            Current = a;
            return new LoginResult { PlayFabId = a.PlayFabId, SessionTicket = a.SessionTicket };
        }

        internal static T Link<T>(string kind, string id, bool force, T result)
        {
            if (string.IsNullOrEmpty(id)) throw Fail(PlayFabErrorCode.InvalidParams, kind + " is required", kind);
            string v;
            var other = _accounts.Find(x => x != Current && x.Logins.TryGetValue(kind, out v) && v == id);
            if (other != null)
            {
                if (!force) throw Fail(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This " + kind + " account is linked to another player");
                other.Logins.Remove(kind);
            }
            Current.Logins[kind] = id;
            return result;
        }

        internal static T Unlink<T>(string kind, T result)
        {
            if (!Current.Logins.Remove(kind)) throw Fail(PlayFabErrorCode.AccountNotLinked, "No " + kind + " account is linked");
            return result;
        }

        internal static Account FindForInfo(string playFabId, string displayName)
        {
            var a = !string.IsNullOrEmpty(playFabId) ? FindAccount(playFabId)
                : !string.IsNullOrEmpty(displayName) ? _accounts.Find(x => string.Equals(x.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                : Current;
            if (a == null) throw Fail(PlayFabErrorCode.AccountNotFound, "Account not found");
            return a;
        }

        internal static UserAccountInfo AccountInfo(Account a)
        {
            return new UserAccountInfo
            {
                PlayFabId = a.PlayFabId,
                Created = a.Created,
                TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName, AvatarUrl = a.AvatarUrl },
                FacebookInfo = a.FacebookId == null ? null : new UserFacebookInfo { FacebookId = a.FacebookId }
            };
        }

        internal static string SetDisplayName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 25) throw Fail(PlayFabErrorCode.InvalidParams, "The display name must have 3 to 25 characters", "DisplayName");
            if (_accounts.Exists(x => x != Current && string.Equals(x.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                throw Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");
            Current.DisplayName = name;
            return name;
        }

        // ---------------------------------------------------------------- friends and leaderboards

        internal static bool IsFriend(Account a, Account b)
        {
            List<string> tags;
            return a.Friends.TryGetValue(b.PlayFabId, out tags) && !tags.Any(t => t == "incoming" || t == "outgoing" || t == "blocked" || t == "blocker" || t == "notFriend");
        }

        private static PlayerProfileModel Profile(Account a)
        {
            return new PlayerProfileModel { PlayerId = a.PlayFabId, AvatarUrl = a.AvatarUrl };
        }

        internal static List<FriendInfo> FriendsList(bool withProfile)
        {
            return Current.Friends.Select(p =>
            {
                var f = FindAccount(p.Key);
                return new FriendInfo
                {
                    FriendPlayFabId = p.Key,
                    TitleDisplayName = f == null ? null : f.DisplayName,
                    Tags = new List<string>(p.Value),
                    FacebookInfo = f == null || f.FacebookId == null ? null : new UserFacebookInfo { FacebookId = f.FacebookId },
                    Profile = withProfile && f != null ? Profile(f) : null
                };
            }).ToList();
        }

        internal static List<FacebookPlayFabIdPair> FacebookPairs(List<string> facebookIds)
        {
            return (facebookIds ?? new List<string>())
                .Select(id => new { id, a = _accounts.Find(x => x.FacebookId == id) })
                .Where(x => x.a != null)
                .Select(x => new FacebookPlayFabIdPair { FacebookId = x.id, PlayFabId = x.a.PlayFabId })
                .ToList();
        }

        public static int Stat(Account a, string name)
        {
            int v;
            return a.Statistics.TryGetValue(name, out v) ? v : 0;
        }

        /// <summary>The accounts that hold the statistic, best first.</summary>
        internal static List<Account> Ranking(string stat, IEnumerable<Account> pool)
        {
            return pool.Where(a => a.Statistics.ContainsKey(stat)).OrderByDescending(a => a.Statistics[stat]).ToList();
        }

        internal static GetLeaderboardResult Leaderboard(string stat, bool friendsOnly, string aroundId, int start, int? max)
        {
            if (string.IsNullOrEmpty(stat)) throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required", "StatisticName");
            var pool = friendsOnly ? _accounts.Where(a => a == Current || IsFriend(Current, a)) : _accounts;
            var ranked = Ranking(stat, pool);
            int count = Math.Max(1, Math.Min(max ?? 10, 100));
            if (aroundId != null)
            {
                var who = FindAccount(aroundId);
                if (who == null) throw Fail(PlayFabErrorCode.AccountNotFound, "Account not found");
                if (!ranked.Contains(who)) ranked.Add(who);
                start = Math.Max(0, Math.Min(ranked.IndexOf(who) - count / 2, ranked.Count - count));
            }
            start = Math.Max(0, start);
            return new GetLeaderboardResult
            {
                Leaderboard = ranked.Skip(start).Take(count).Select((a, i) => new PlayerLeaderboardEntry
                {
                    PlayFabId = a.PlayFabId,
                    DisplayName = a.DisplayName,
                    StatValue = Stat(a, stat),
                    Position = start + i,
                    Profile = Profile(a)
                }).ToList()
            };
        }

        // ---------------------------------------------------------------- player data

        internal static GetPlayerCombinedInfoResultPayload CombinedInfo(GetPlayerCombinedInfoRequestParams p)
        {
            var a = Current;
            Prune(a);
            return new GetPlayerCombinedInfoResultPayload
            {
                AccountInfo = p.GetUserAccountInfo ? AccountInfo(a) : null,
                UserData = p.GetUserData ? UserData(a, null) : null,
                UserVirtualCurrency = p.GetUserVirtualCurrency ? new Dictionary<string, int>(a.Currencies) : null,
                PlayerStatistics = p.GetPlayerStatistics ? a.Statistics.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList() : null,
                PlayerProfile = p.GetPlayerProfile ? Profile(a) : null,
                UserInventory = p.GetUserInventory ? a.Inventory.Select(i => i.Copy()).ToList() : null
            };
        }

        internal static Dictionary<string, UserDataRecord> UserData(Account a, List<string> keys)
        {
            return a.Data.Where(d => keys == null || keys.Count == 0 || keys.Contains(d.Key))
                .ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value.Value, Permission = d.Value.Permission });
        }

        internal static uint UpdateUserData(Dictionary<string, string> data, List<string> keysToRemove, UserDataPermission permission)
        {
            foreach (var d in data ?? new Dictionary<string, string>())
            {
                if (d.Value == null) Current.Data.Remove(d.Key);
                else Current.Data[d.Key] = new UserDataRecord { Value = d.Value, Permission = permission };
            }
            foreach (var key in keysToRemove ?? new List<string>()) Current.Data.Remove(key);
            return ++Current.DataVersion;
        }

        /// <summary>The user data value parsed as JSON, null when absent or not JSON.</summary>
        internal static JToken ReadData(Account a, string key)
        {
            UserDataRecord r;
            if (!a.Data.TryGetValue(key, out r) || string.IsNullOrEmpty(r.Value)) return null;
            try { return JToken.Parse(r.Value); }
            catch (JsonException) { return null; }
        }

        internal static void WriteData(Account a, string key, JToken value)
        {
            UserDataRecord r;
            a.Data.TryGetValue(key, out r);
            a.Data[key] = new UserDataRecord { Value = value.ToString(Formatting.None), Permission = r != null ? r.Permission : UserDataPermission.Public };
            a.DataVersion++;
        }

        internal static string Title(string key, string fallback)
        {
            string v;
            return TitleData.TryGetValue(key, out v) ? v : fallback;
        }

        internal static List<TitleNewsItem> News(int count)
        {
            var news = JsonConvert.DeserializeObject<List<TitleNewsItem>>((_seed["news"] ?? new JArray()).ToString()) ?? new List<TitleNewsItem>();
            return news.OrderByDescending(n => n.Timestamp).Take(Math.Max(0, count)).ToList();
        }

        // ---------------------------------------------------------------- catalog, inventory, currencies

        /// <summary>The backend's own copy of a catalog item (not to hand out), or null.</summary>
        public static CatalogItem Find(string itemId)
        {
            return itemId == null ? null : _catalog.Find(i => i.ItemId == itemId);
        }

        internal static IEnumerable<CatalogItem> Catalog { get { return _catalog; } }

        /// <summary>A fresh copy of the catalog each time: the client changes the lists it gets.</summary>
        internal static List<CatalogItem> CatalogCopy(string version)
        {
            return string.IsNullOrEmpty(version) || version == CatalogVersion
                ? JsonConvert.DeserializeObject<List<CatalogItem>>(_catalogJson)
                : new List<CatalogItem>();
        }

        /// <summary>Gives the catalog item: an instance in the inventory (a consumable stacks its
        /// uses and usage period on the instance held), and a bundle's items and currencies; an
        /// opened container gives its contents instead of itself.</summary>
        public static List<ItemInstance> Grant(Account a, string itemId, int count, bool openContainers)
        {
            var granted = new List<ItemInstance>();
            var item = Find(itemId);
            if (item == null) return granted;
            Prune(a);
            for (int n = 0; n < count; n++)
            {
                if (openContainers && item.Container != null)
                {
                    foreach (var c in item.Container.ItemContents) granted.AddRange(Grant(a, c, 1, true));
                    AddCurrencies(a, item.Container.VirtualCurrencyContents);
                    continue;
                }
                granted.Add(AddInstance(a, item));
                if (item.Bundle != null)
                {
                    foreach (var b in item.Bundle.BundledItems) granted.AddRange(Grant(a, b, 1, openContainers));
                    AddCurrencies(a, item.Bundle.BundledVirtualCurrencies);
                }
            }
            return granted;
        }

        private static ItemInstance AddInstance(Account a, CatalogItem item)
        {
            var c = item.Consumable;
            bool consumable = c.UsageCount.HasValue || c.UsagePeriod.HasValue;
            var held = consumable ? a.Inventory.Find(i => i.ItemId == item.ItemId) : null;
            if (held == null)
            {
                held = new ItemInstance { ItemId = item.ItemId, ItemClass = item.ItemClass, ItemInstanceId = (++_nextId).ToString("X16"), RemainingUses = (int?)c.UsageCount };
                if (c.UsagePeriod.HasValue) held.Expiration = Now.AddSeconds(c.UsagePeriod.Value);
                a.Inventory.Add(held);
            }
            else
            {
                if (c.UsageCount.HasValue) held.RemainingUses = (held.RemainingUses ?? 0) + (int)c.UsageCount.Value;
                if (c.UsagePeriod.HasValue) held.Expiration = (held.Expiration > Now ? held.Expiration.Value : Now).AddSeconds(c.UsagePeriod.Value);
            }
            return held;
        }

        /// <summary>Drops the instances whose usage period is over.</summary>
        private static void Prune(Account a)
        {
            a.Inventory.RemoveAll(i => i.Expiration.HasValue && i.Expiration.Value <= Now);
        }

        internal static List<ItemInstance> Purchase(string itemId, string currency, int price, string version)
        {
            var item = string.IsNullOrEmpty(version) || version == CatalogVersion ? Find(itemId) : null;
            if (item == null) throw Fail(PlayFabErrorCode.ItemNotFound, "Item " + itemId + " is not in catalog " + version, "ItemId");
            uint listed;
            if (currency == null || !item.VirtualCurrencyPrices.TryGetValue(currency, out listed) || listed != price)
                throw Fail(PlayFabErrorCode.InvalidParams, "Item " + itemId + " does not cost " + price + " " + currency, "Price");
            Pay(Current, currency, price);
            return Grant(Current, itemId, 1, false).Select(i => i.Copy()).ToList();
        }

        internal static void Consume(string instanceId, int count)
        {
            Prune(Current);
            var held = Current.Inventory.Find(i => i.ItemInstanceId == instanceId);
            if (held == null) throw Fail(PlayFabErrorCode.ItemNotFound, "No item instance " + instanceId, "ItemInstanceId");
            if (count < 1) throw Fail(PlayFabErrorCode.InvalidParams, "ConsumeCount must be positive", "ConsumeCount");
            if (held.RemainingUses > count) held.RemainingUses -= count;
            else Current.Inventory.Remove(held);
        }

        internal static ModifyUserVirtualCurrencyResult ChangeCurrency(string currency, int amount)
        {
            if (currency == null || !Current.Currencies.ContainsKey(currency)) throw Fail(PlayFabErrorCode.InvalidParams, "Unknown virtual currency " + currency, "VirtualCurrency");
            if (amount < 0) Pay(Current, currency, -amount);
            else Current.Currencies[currency] += amount;
            return new ModifyUserVirtualCurrencyResult { VirtualCurrency = currency, Balance = Current.Currencies[currency] };
        }

        internal static void Pay(Account a, string currency, int price)
        {
            int balance;
            if (!a.Currencies.TryGetValue(currency, out balance)) throw Fail(PlayFabErrorCode.InvalidParams, "Unknown virtual currency " + currency, "VirtualCurrency");
            if (balance < price) throw Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds: " + balance + " " + currency + ", " + price + " needed");
            a.Currencies[currency] = balance - price;
        }

        internal static bool TryPay(Account a, string currency, int price)
        {
            try { Pay(a, currency, price); return true; }
            catch (BackendException) { return false; }
        }

        public static void AddCurrency(Account a, string currency, int amount)
        {
            int balance;
            a.Currencies.TryGetValue(currency, out balance);
            a.Currencies[currency] = balance + amount;
        }

        internal static void AddCurrencies(Account a, Dictionary<string, uint> amounts)
        {
            foreach (var c in amounts ?? new Dictionary<string, uint>()) AddCurrency(a, c.Key, (int)c.Value);
        }

        /// <summary>Accepts a receipt that the store produced (any non-empty one) and grants the
        /// catalog item whose id is the receipt's product id, when the catalog has it.</summary>
        internal static EmptyResponse ValidateReceipt(string receipt)
        {
            if (string.IsNullOrEmpty(receipt)) throw Fail(PlayFabErrorCode.InvalidReceipt, "The receipt is empty", "Receipt");
            // The store is never asked here, unlike PlayFab, which checks the receipt with the
            // store before it grants anything. The product id is read from the receipt's own JSON,
            // as given or after base64 decoding, matching a key such as productId or product_id in
            // any case. A receipt with no such id still passes, but Find(null) gives null, so
            // nothing is granted.
            var productId = ProductIdOf(receipt);
            if (Find(productId) != null) Grant(Current, productId, 1, true);
            return new EmptyResponse();
        }

        private static string ProductIdOf(string receipt)
        {
            string decoded = null;
            try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(receipt)); }
            catch (FormatException) { }
            foreach (var text in new[] { receipt, decoded })
            {
                if (text == null) continue;
                try
                {
                    var o = JToken.Parse(text) as JObject;
                    var id = o == null ? null : o.Properties().FirstOrDefault(p => p.Name.Replace("_", "").Equals("productid", StringComparison.OrdinalIgnoreCase));
                    if (id != null) return (string)id.Value;
                }
                catch (JsonException) { }
            }
            return null;
        }
    }
}
