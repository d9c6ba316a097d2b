// Stand-in for the title's server scripts (CloudScript, not in the code): each function the
// client calls answers in the shape the client parses, and does on the back-end's state what its
// name says (grants items or currency, writes player data, statistics, friends, invitations).
// Prices, rewards and the app version come from the title data and the catalog's custom data; a
// shop item, crate or pack taken with gold or credits is charged its catalog price (a blueprint
// the price of the catalog's "blueprints" entry, which the black market shows for it); a pack
// marked BuyOneTime in its custom data is given once.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.StandIn
{
    internal static class CloudScript
    {
        /// <summary>The reward kinds in the order the client numbers them in getReward's id.</summary>
        private static readonly string[] AwardKinds = { "Unknow", "ArmorKit", "WeaponKit", "Blueprint", "Parts", "Credits", "Golds", "Grenade", "MedKit" };

        private static readonly string[] NoTags = new string[0];

        private static readonly Dictionary<string, Func<Account, JObject, object>> Functions = new Dictionary<string, Func<Account, JObject, object>>
        {
            // session and profile
            ["getVersion"] = (a, p) => new JObject { ["version"] = Backend.Title("AppVersion", "") }.ToString(Formatting.None),
            ["checkAlreadyLoggedIn"] = (a, p) => (string)p["sessionTicket"] != a.SessionTicket,
            ["canChangeNickname"] = CanChangeNickname,
            ["setPlayerLastRoomName"] = (a, p) => { a.LastRoom = (string)p["roomName"]; return true; },
            ["userOnlineStatusEXT"] = (a, p) => Json(Other(p, "targetPlayfabId"), OnlineStatus),
            ["getAnotherPlayerInfo"] = (a, p) => Json(Other(p, "id"), AnotherInfo),
            ["getPlayerInfo"] = (a, p) => Json(Other(p, "id"), t => PlayerInfo(a, t)),
            // friends
            ["requestFriend"] = (a, p) => Befriend(a, p, new[] { "outgoing" }, new[] { "incoming", "showNotification", "showNotificationIcon" }),
            ["acceptFriend"] = (a, p) => Befriend(a, p, NoTags, NoTags),
            ["blockFriend"] = (a, p) => Befriend(a, p, new[] { "blocked" }, new[] { "blocker" }),
            ["blockPlayer"] = (a, p) => Befriend(a, p, new[] { "blocked", "notFriend" }, new[] { "blocker", "notFriend" }),
            ["unblockPlayer"] = (a, p) => Befriend(a, p, Tags(a, p).Contains("notFriend") ? null : NoTags, NoTags),
            ["removeFriend"] = (a, p) => Befriend(a, p, null, null),
            ["resetFriendNotificationTags"] = ResetNotificationTags,
            // match invitations
            ["invitePlayer"] = Invite,
            ["acceptInvitation"] = AcceptInvitation,
            ["applyInvitation"] = (a, p) => { var s = (string)p["playerInvitation"]; a.Invitation = string.IsNullOrEmpty(s) ? null : JObject.Parse(s); return true; },
            ["resetInvitation"] = ResetInvitation,
            ["checkInvitation"] = (a, p) => a.Invitation == null ? null : a.Invitation.ToString(Formatting.None),
            // match results
            ["matchEnded"] = (a, p) => { MatchStats(a, "", p); SetStat(a, "Rating", Math.Max(0, Backend.Stat(a, "Rating") + Int(p, "rating"))); return true; },
            ["tnm_matchEnded"] = (a, p) => { MatchStats(a, "TNM_", p); return true; },
            ["ed_matchEnded"] = (a, p) => { MaxStat(a, "ED_BestScore", Int(p, "newScore")); return true; },
            ["tnm_reset"] = (a, p) => { foreach (var k in a.Statistics.Keys.Where(k => k.StartsWith("TNM_")).ToList()) a.Statistics[k] = 0; return true; },
            // rewards
            ["levelUpReward"] = (a, p) => { var r = TitleJson("LevelUpReward") as JObject ?? new JObject(); AddCurrencies(a, r); return r.ToString(Formatting.None); },
            ["dailyBonus"] = DailyBonus,
            ["getReward"] = GetReward,
            ["addFreeCurrency"] = (a, p) => { AddCurrencies(a, TitleJson("FreeCurrency") as JObject); Backend.Grant(a, "free_currency", 1, false); return true; },
            ["getTournamentSkin"] = TournamentSkin,
            ["makeHTTPClaimPrizes"] = ClaimPrizes,
            // items
            ["addItem"] = (a, p) => { Charge(a, (string)p["container"] == "Blueprint" ? "blueprints" : (string)p["itemId"]); GrantKind(a, (string)p["container"], (string)p["itemId"], Int(p, "getCount"), Int(p, "gunId", -1)); return true; },
            ["addCrateItems"] = (a, p) => { Charge(a, (string)p["crateId"]); GrantList(a, p); return true; },
            ["addLeagueCrateItems"] = (a, p) => { GrantList(a, p); return true; },
            ["addFreeCrateItems"] = (a, p) => { GrantList(a, p); Backend.Grant(a, (string)p["crateId"], 1, false); return true; },
            ["getFreePack"] = (a, p) => { if ((bool?)Config((string)p["packId"])?["BuyOneTime"] == true && a.Inventory.Any(i => i.ItemId == (string)p["packId"])) return false; Charge(a, (string)p["packId"]); OwnPack(a, (string)p["packId"]); Backend.Grant(a, (string)p["packId"], 1, true); return true; },
            ["blackMarketAddNew"] = (a, p) => { Backend.Grant(a, (string)p["id"], 1, false); return true; },
            // gold spent on progress
            ["getTrial"] = (a, p) => Backend.TryPay(a, "GD", Int(Config((string)p["itemId"]), "TrialPrice")) ? int.Parse(Backend.Title("TrialTimeMinutes", "60")) : 0,
            ["buyConsumablesPack"] = BuyConsumablesPack,
            ["unlockAwardBoxes"] = (a, p) => Backend.TryPay(a, "GD", int.Parse(Backend.Title("AwardBoxesPrice", "15"))) ? int.Parse(Backend.Title("AwardBoxesCount", "3")) : 0,
            ["accelerateItemNow"] = AccelerateItemNow,
            ["upgradeItem"] = UpgradeItem
        };

        internal static object Run(string name, object parameter)
        {
            Func<Account, JObject, object> function;
            // An unknown or null function name only logs a warning here and yields null. PlayFab's
            // service instead answers such a call with a CloudScriptNotFound error in the result's
            // Error field.
            if (name == null || !Functions.TryGetValue(name, out function))
            {
                UnityEngine.Debug.LogWarning("[stand-in] PlayFab server script '" + name + "' does not exist");
                return null;
            }
            var p = parameter == null ? new JObject() : JObject.FromObject(parameter);
            // Only a BackendException is caught here and turned into null after a warning, and any
            // other exception leaves Run. On PlayFab, a script that throws is reported as a
            // JavascriptException error in the result.
            try { return function(Backend.Current, p); }
            catch (BackendException e)
            {
                UnityEngine.Debug.LogWarning("[stand-in] PlayFab server script '" + name + "': " + e.Message);
                return null;
            }
        }

        // ---------------------------------------------------------------- helpers

        private static int Int(JObject o, string key, int fallback = 0)
        {
            var v = o == null ? null : o[key];
            return v == null || v.Type == JTokenType.Null ? fallback : (int)v;
        }

        private static JToken TitleJson(string key)
        {
            try { return JToken.Parse(Backend.Title(key, "null")); }
            catch (JsonException) { return null; }
        }

        /// <summary>The catalog item's custom data as JSON, null when absent.</summary>
        private static JObject Config(string itemId)
        {
            var item = Backend.Find(itemId);
            return item == null || string.IsNullOrEmpty(item.CustomData) ? null : JObject.Parse(item.CustomData);
        }

        private static Account Other(JObject p, string key)
        {
            return Backend.FindAccount((string)p[key]);
        }

        private static object Json(Account a, Func<Account, JObject> make)
        {
            return a == null ? null : make(a).ToString(Formatting.None);
        }

        private static string Currency(string s)
        {
            if (s == "GD" || s == "Golds" || s == "Gold" || s == "item_gold") return "GD";
            if (s == "CS" || s == "Credits" || s == "Credit" || s == "item_credits") return "CS";
            return null;
        }

        /// <summary>Takes the shop item's listed price (its first price above zero) from the
        /// player's balance; an item without one is free.</summary>
        private static void Charge(Account a, string itemId)
        {
            var item = Backend.Find(itemId);
            var price = item == null ? default(KeyValuePair<string, uint>) : item.VirtualCurrencyPrices.FirstOrDefault(c => c.Value > 0);
            if (price.Key != null) Backend.Pay(a, price.Key, (int)price.Value);
        }

        /// <summary>A pack that holds its contents in a container stays in the inventory once
        /// opened, so the client sees it owned (a bundle's grant keeps it itself).</summary>
        private static void OwnPack(Account a, string packId)
        {
            var pack = Backend.Find(packId);
            if (pack != null && pack.Container != null) Backend.Grant(a, packId, 1, false);
        }

        private static void AddCurrencies(Account a, JObject amounts)
        {
            foreach (var c in (amounts ?? new JObject()).Properties()) Backend.AddCurrency(a, c.Name, (int)c.Value);
        }

        private static void SetStat(Account a, string name, int value) { a.Statistics[name] = value; }

        private static void MaxStat(Account a, string name, int value) { SetStat(a, name, Math.Max(value, Backend.Stat(a, name))); }

        private static void AddStat(Account a, string name, int value) { SetStat(a, name, Backend.Stat(a, name) + value); }

        private static void MatchStats(Account a, string prefix, JObject p)
        {
            AddStat(a, prefix + "NumOfBattles", 1);
            AddStat(a, prefix + "NumOfKills", Int(p, "kills"));
            AddStat(a, prefix + "NumOfDeaths", Int(p, "deaths"));
            AddStat(a, prefix + ((bool?)p["victory"] == true ? "NumOfWins" : "NumOfLesions"), 1);
            MaxStat(a, prefix + "BestScore", Int(p, "score"));
            MaxStat(a, prefix + "MaxKills", Int(p, "kills"));
        }

        private static void AddProgress(Account a, string field, int count)
        {
            var progress = Backend.ReadData(a, "Progress") as JObject ?? new JObject();
            progress[field] = Int(progress, field) + count;
            Backend.WriteData(a, "Progress", progress);
        }

        /// <summary>The saved state of a weapon (an entry of the "Weapons" list, found by item id
        /// or gun id) or of another item (the "Items" entry of its id), made when missing.</summary>
        private static JObject State(Account a, string itemId, int gunId, out JToken all)
        {
            var item = Backend.Find(itemId);
            if (gunId >= 0 || (item != null && item.Tags.Contains("Weapon")))
            {
                if (gunId < 0) gunId = Int(Config(itemId), "GunID", -1);
                if (string.IsNullOrEmpty(itemId))
                    itemId = Backend.Catalog.Where(i => i.Tags.Contains("Weapon")).Select(i => i.ItemId).FirstOrDefault(id => Int(Config(id), "GunID", -1) == gunId);
                var list = Backend.ReadData(a, "Weapons") as JArray ?? new JArray();
                var entry = list.OfType<JObject>().FirstOrDefault(e => (itemId != null && (string)e["ItemID"] == itemId) || (gunId >= 0 && Int(e, "GunID", -1) == gunId));
                if (entry == null) list.Add(entry = new JObject { ["ItemID"] = itemId, ["GunID"] = gunId });
                all = list;
                return entry;
            }
            var items = Backend.ReadData(a, "Items") as JObject ?? new JObject();
            var state = items[itemId] as JObject;
            if (state == null) items[itemId] = state = new JObject { ["ItemID"] = itemId };
            all = items;
            return state;
        }

        private static void SaveState(Account a, JToken all)
        {
            Backend.WriteData(a, all is JArray ? "Weapons" : "Items", all);
        }

        /// <summary>Gives what a reward, crate slot or shop line names: a currency, kits, parts,
        /// grenades, medkits, blueprints (in the saved item state), a consumable pack's contents,
        /// or the catalog item itself.</summary>
        private static void GrantKind(Account a, string kind, string itemId, int count, int gunId)
        {
            if (count <= 0) return;
            var currency = Currency(kind) ?? Currency(itemId);
            if (currency != null)
            {
                Backend.AddCurrency(a, currency, count);
                return;
            }
            switch (kind)
            {
                case "WeaponKit": case "WeaponKits": AddProgress(a, "WeaponKits", count); return;
                case "ArmorKit": case "ArmorKits": AddProgress(a, "ArmorKits", count); return;
                case "Part": case "Parts": case "PartItem": AddProgress(a, "Parts", count); return;
                case "Grenade": case "Grenades": AddProgress(a, "Grenades", count); return;
                case "MedKit": case "MedKits": case "Medikit": AddProgress(a, "MedKits", count); return;
                case "Blueprint": case "WeaponBlueprint": case "ArmorBlueprint":
                    if (string.IsNullOrEmpty(itemId) && gunId < 0) return;
                    JToken all;
                    var state = State(a, itemId, gunId, out all);
                    state["Blueprints"] = Int(state, "Blueprints") + count;
                    SaveState(a, all);
                    return;
            }
            var item = Backend.Find(itemId);
            if (item != null && item.Tags.Contains("ContainerItem"))
            {
                var pack = Config(itemId);
                GrantKind(a, (string)pack["packItemID"], null, Int(pack, "packItemCount") * count, -1);
                return;
            }
            Backend.Grant(a, itemId, count, true);
        }

        private static void GrantList(Account a, JObject p)
        {
            var ids = p["itemIDs"] as JArray ?? new JArray();
            var types = p["types"] as JArray;
            var counts = p["counts"] as JArray;
            for (int i = 0; i < ids.Count; i++)
                GrantKind(a, types == null ? null : (string)types[i], (string)ids[i], counts == null ? 1 : (int)counts[i], -1);
        }

        // ---------------------------------------------------------------- players and friends

        private static JObject AnotherInfo(Account t)
        {
            var progress = Backend.ReadData(t, "Progress") as JObject;
            return new JObject
            {
                ["CurrentLevel"] = Int(progress, "CurrentLevel"),
                ["Rating"] = Backend.Stat(t, "Rating"),
                ["KillSign"] = progress == null ? "" : (string)progress["KillSign"] ?? "",
                ["KillSignColor"] = progress == null ? "" : (string)progress["KillSignColor"] ?? "",
                ["AvatarUrl"] = t.AvatarUrl ?? "",
                ["Name"] = t.DisplayName ?? ""
            };
        }

        private static JObject OnlineStatus(Account t)
        {
            return new JObject { ["isOnline"] = t == Backend.Current || t.Online, ["room"] = t.LastRoom ?? "", ["playerInfo"] = AnotherInfo(t) };
        }

        private static JObject PlayerInfo(Account a, Account t)
        {
            List<string> tags;
            a.Friends.TryGetValue(t.PlayFabId, out tags);
            var ranked = Backend.Ranking("Rating", Backend.Accounts);
            return new JObject
            {
                ["onlineStatus"] = OnlineStatus(t),
                ["progress"] = Backend.ReadData(t, "Progress"),
                ["info"] = Backend.ReadData(t, "Info"),
                ["facebookInfo"] = t.FacebookId == null ? null : new JObject { ["FacebookId"] = t.FacebookId },
                ["titleInfo"] = new JObject { ["DisplayName"] = t.DisplayName, ["AvatarUrl"] = t.AvatarUrl },
                ["statistics"] = new JArray(t.Statistics.Select(s => new JObject { ["StatisticName"] = s.Key, ["Value"] = s.Value })),
                ["rating"] = Backend.Stat(t, "Rating"),
                ["rating100"] = ranked.Count == 0 ? 0 : Backend.Stat(ranked[Math.Min(99, ranked.Count - 1)], "Rating"),
                ["rank"] = ranked.IndexOf(t) + 1,
                ["isFriend"] = Backend.IsFriend(a, t),
                ["friendTags"] = tags == null ? null : new JArray(tags)
            };
        }

        private static List<string> Tags(Account a, JObject p)
        {
            List<string> tags;
            return a.Friends.TryGetValue((string)p["friendId"] ?? "", out tags) ? tags : new List<string>();
        }

        /// <summary>Sets the friendship's tags on both sides; null tags end it.</summary>
        private static object Befriend(Account a, JObject p, string[] mine, string[] theirs)
        {
            var f = Other(p, "friendId");
            if (f == null || f == a) return false;
            if (mine == null)
            {
                a.Friends.Remove(f.PlayFabId);
                f.Friends.Remove(a.PlayFabId);
                return true;
            }
            a.Friends[f.PlayFabId] = mine.ToList();
            f.Friends[a.PlayFabId] = theirs.ToList();
            return true;
        }

        private static object ResetNotificationTags(Account a, JObject p)
        {
            bool all = (bool?)p["all"] == true;
            foreach (var id in (p["friendIds"] as JArray ?? new JArray()).Select(t => (string)t))
            {
                List<string> tags;
                if (!a.Friends.TryGetValue(id ?? "", out tags)) continue;
                tags.Remove("showNotification");
                if (all) tags.Remove("showNotificationIcon");
            }
            return true;
        }

        private static object CanChangeNickname(Account a, JObject p)
        {
            var progress = Backend.ReadData(a, "Progress") as JObject ?? new JObject();
            if ((bool?)progress["NicknameChanged"] != true)
            {
                progress["NicknameChanged"] = true;
                Backend.WriteData(a, "Progress", progress);
                return 0;
            }
            return Backend.TryPay(a, "GD", int.Parse(Backend.Title("NicknamePrice", "50"))) ? 1 : -1;
        }

        // ---------------------------------------------------------------- invitations

        private static IEnumerable<string> SocketNames() { return new[] { "socket1", "socket2", "socket3" }; }

        private static bool Empty(JToken t) { return t == null || t.Type == JTokenType.Null; }

        /// <summary>The inviter's invitation (made when missing) gets the target in a free socket;
        /// the inviter and the target share it.</summary>
        private static object Invite(Account a, JObject p)
        {
            var target = (string)p["targetPlayfabId"];
            var inv = a.Invitation != null && (string)a.Invitation["inviter"] == a.PlayFabId ? a.Invitation : new JObject { ["inviter"] = a.PlayFabId };
            inv["region"] = p["targetRegion"];
            inv["room"] = p["roomName"];
            if (!SocketNames().Any(s => !Empty(inv[s]) && (string)inv[s]["playFabId"] == target))
            {
                var free = SocketNames().FirstOrDefault(s => Empty(inv[s]));
                if (free == null) return null;
                inv[free] = new JObject { ["playFabId"] = target, ["state"] = "invited" };
            }
            a.Invitation = inv;
            var invited = Backend.FindAccount(target);
            if (invited != null) invited.Invitation = inv;
            return inv.ToString(Formatting.None);
        }

        private static object AcceptInvitation(Account a, JObject p)
        {
            var inv = a.Invitation;
            if (inv == null) return null;
            foreach (var s in SocketNames())
                if (!Empty(inv[s]) && (string)inv[s]["playFabId"] == a.PlayFabId) inv[s]["state"] = "accepted";
            return inv.ToString(Formatting.None);
        }

        private static object ResetInvitation(Account a, JObject p)
        {
            var inv = a.Invitation;
            if (inv == null) return null;
            if ((bool?)p["allSockets"] != false)
            {
                a.Invitation = null;
                return null;
            }
            foreach (var s in SocketNames())
                if ((bool?)p[s] == true) inv[s] = null;
            return inv.ToString(Formatting.None);
        }

        // ---------------------------------------------------------------- rewards and gold spent

        private static object DailyBonus(Account a, JObject p)
        {
            if (a.LastDailyBonus.Date == Backend.Now.Date) return 0;
            var amounts = TitleJson("DailyBonus") as JArray;
            if (amounts == null || amounts.Count == 0) return 0;
            int day = Math.Max(1, Int(p, "day"));
            Backend.AddCurrency(a, "CS", (int)amounts[(day - 1) % amounts.Count]);
            a.LastDailyBonus = Backend.Now;
            return 1;
        }

        /// <summary>The id is (kind * 10000 + amount) * 2312, as the client makes it.</summary>
        private static object GetReward(Account a, JObject p)
        {
            int id = Int(p, "id");
            if (id <= 0 || id % 2312 != 0) return 0;
            int code = id / 2312, kind = code / 10000;
            if (kind < 1 || kind >= AwardKinds.Length) return 0;
            GrantKind(a, AwardKinds[kind], (string)p["itemId"], code % 10000, Int(p, "gunId", -1));
            return 3;
        }

        /// <summary>The first skin of the prize container that the player lacks, or "".</summary>
        private static object TournamentSkin(Account a, JObject p)
        {
            var box = Backend.Find("TournamentRewardsPrizesSkins");
            var skin = box == null || box.Container == null ? null : box.Container.ItemContents.FirstOrDefault(s => !a.Inventory.Exists(i => i.ItemId == s));
            if (skin == null) return "";
            Backend.Grant(a, skin, 1, false);
            return skin;
        }

        /// <summary>Claims the awarded tournament prizes at the tournament service with the
        /// player's session; each claimed prize names the game's prize container, whose items the
        /// player gets, or 1500 gold for each one already held, and its currencies.</summary>
        private static object ClaimPrizes(Account a, JObject p)
        {
            var ids = (p["prizesList"] as JArray ?? new JArray()).Select(x => (string)x).ToArray();
            var reply = GameOn.StandIn.Server.Claim((string)p["sessionKey"], (string)p["sessionId"], ids);
            if (reply == null) return null;
            foreach (var prize in JObject.Parse(reply)["prizes"])
            {
                var box = Backend.Find((string)prize["prizeInfo"]);
                foreach (var item in box == null || box.Container == null ? new List<string>() : box.Container.ItemContents)
                {
                    if (a.Inventory.Exists(i => i.ItemId == item)) Backend.AddCurrency(a, "GD", 1500);
                    else Backend.Grant(a, item, 1, false);
                }
                if (box != null && box.Container != null) Backend.AddCurrencies(a, box.Container.VirtualCurrencyContents);
            }
            return reply;
        }

        /// <summary>A pack of grenades or medkits (the catalog's "grenade_pack_big" or
        /// "medkit_pack_big"), or one more slot for them, for gold.</summary>
        private static object BuyConsumablesPack(Account a, JObject p)
        {
            var type = (string)p["type"] ?? "";
            var item = Backend.Find(type.ToLowerInvariant() + "_pack_big");
            if (item == null) return 0;
            var pack = Config(item.ItemId);
            uint gold;
            item.VirtualCurrencyPrices.TryGetValue("GD", out gold);
            bool slot = (bool?)p["slot"] == true;
            if (!Backend.TryPay(a, "GD", slot ? Int(pack, "slotPrice") : (int)gold)) return 0;
            if (slot)
            {
                var slots = Backend.ReadData(a, "Slots") as JObject ?? new JObject();
                int n = Int(slots, type, 1) + 1;
                slots[type] = n;
                Backend.WriteData(a, "Slots", slots);
                return n;
            }
            int count = Int(pack, "packItemCount");
            AddProgress(a, type + "s", count);
            return count;
        }

        /// <summary>Completes the item's blueprints for its accelerate price.</summary>
        private static object AccelerateItemNow(Account a, JObject p)
        {
            var itemId = (string)p["itemId"];
            var config = Config(itemId);
            if (config == null || !Backend.TryPay(a, "GD", Int(config, "AccelerateNowPrice"))) return false;
            JToken all;
            var state = State(a, itemId, -1, out all);
            state["Blueprints"] = Math.Max(Int(state, "Blueprints"), Int(config, "BlueprintsNeeded"));
            SaveState(a, all);
            return true;
        }

        /// <summary>Takes the price of the item's next upgrade level; the client then raises the
        /// level in its saved state.</summary>
        private static object UpgradeItem(Account a, JObject p)
        {
            var itemId = (string)p["itemId"];
            var config = Config(itemId);
            if (config == null) return false;
            JToken all;
            int level = Int(State(a, itemId, -1, out all), "UpgradeLevel");
            var upgrades = config["Upgrade"] as JArray ?? new JArray();
            int price = level < upgrades.Count ? Int(upgrades[level] as JObject, "UpgradeNowPrice") : 0;
            return Backend.TryPay(a, "GD", price);
        }
    }
}
