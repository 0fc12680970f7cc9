// Stand-in for the GameSparks backend (player store and the game's cloud-code events): one account in a JSON file; it stores and answers, no game rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace GameSparks.Core {
	internal static class Backend {
		const int KeptEvents = 100, KeptGameLogs = 10;
		static readonly string[] Guarded = { "coins", "science", "cardPacks" };
		static readonly string[] StatKeys = { "score", "wins", "losses", "abandons", "ties" };
		static readonly string[] Identity = { "userName", "displayName", "userId", "salt", "passwordHash", "authToken", "email", "created" };
		static readonly Dictionary<string, object> Constants = new Dictionary<string, object> {
			{ "MinimumAPIVersion", 1 }, { "aiTime", 20 }, { "result", "success" }
		};
		const string AccountKeys = "science cardPacks packsSinceEpic unlockedCards flags unlockedRivals currentQuests completedIntroQuests tutorialsCompleted"
			+ " created lastQuestTime lastQuestDismissTime lastMonthlyStatsRewardTime ownedCampaigns completedMPGames completedSoloGames customEmotes"
			+ " admin vendors now aiTime MinimumAPIVersion !MonthStats !Alliance";

		// event key → { what it does to the account, what its reply's scriptData carries }.
		// field+attr adds, field-attr subtracts, field=attr sets (field=@now: server time), field<attr appends once to a list,
		// !Name is a composite step below. A reply key reads the account, else "now" or a constant; !Name fills several.
		// A change leaving coins, science or cardPacks below zero is refused and nothing is stored.
		static readonly Dictionary<string, string[]> Events = new Dictionary<string, string[]> {
			{ "SaveEmail", new[] { "email=email", "" } },
			{ "AddCoins", new[] { "coins+coins", "coins" } },
			{ "AddVendor", new[] { "vendors<vendor", "" } },
			{ "VersionCheck", new[] { "", "MinimumAPIVersion" } },
			{ "AddScience", new[] { "science+science", "science" } },
			{ "ResetUser", new[] { "!ResetUser", "" } },
			{ "SetTutorialCompleted", new[] { "tutorialsCompleted<tutorialID", "" } },
			{ "AddFlag", new[] { "flags<flag", "flags" } },
			{ "CraftCard", new[] { "science-science unlockedCards<cardID", "science unlockedCards" } },
			{ "BuyCardPack", new[] { "coins-coins cardPacks+cardPacks", "coins cardPacks" } },
			{ "BuyCampaign", new[] { "coins-coins !BuyCampaign", "coins ownedCampaigns" } },
			{ "AddCustomEmote", new[] { "coins-coins !AddCustomEmote", "customEmotes coins" } },
			{ "SetCompletedCampaignLevel", new[] { "!CampaignLevel", "ownedCampaigns" } },
			{ "ClaimCampaignReward", new[] { "!CampaignLevel", "ownedCampaigns" } },
			{ "SetRivalData", new[] { "science-scienceCost !SetRivalData", "science unlockedRivals" } },
			{ "OpenCardPack", new[] { "!OpenCardPack", "cardPacks packsSinceEpic science unlockedCards unlockedRivals" } },
			{ "SetCurrentQuests", new[] { "!SetCurrentQuests completedIntroQuests<completedIntroQuestID lastQuestTime=lastQuestTime lastQuestDismissTime=lastQuestDismissTime", "completedIntroQuests" } },
			{ "SaveGameLog", new[] { "!SaveGameLog", "" } },
			{ "SaveMetrics", new[] { "!SaveMetrics", "" } },
			{ "GetUserStats", new[] { "", "!MonthStats" } },
			{ "UpdateUserStats", new[] { "score+score wins+wins losses+losses abandons+abandons ties+ties", "" } },
			{ "ClaimMonthlyStatsReward", new[] { "science+science lastMonthlyStatsRewardTime=@now", "lastMonthlyStatsRewardTime science" } },
			{ "AllianceCreate", new[] { "!AllianceCreate", "!Alliance" } },
			{ "AllianceInvite", new[] { "!NoSuchPlayer", "!Alliance" } },
			{ "AllianceRequestMembership", new[] { "!NoSuchAlliance", "!Alliance" } },
			{ "AllianceJoin", new[] { "!NoSuchAlliance", "!Alliance" } },
			{ "AllianceRemoveInvite", new[] { "!NoSuchInvite", "!Alliance" } },
			{ "AllianceQuit", new[] { "!AllianceQuit", "!Alliance" } },
			{ "AllianceGetMyData", new[] { "", "!Alliance" } },
			{ "AllianceUpdatePlay", new[] { "!AllianceUpdatePlay", "!Alliance" } },
			{ "AllianceCheat", new[] { "!AllianceCheat", "!Alliance" } },
			{ "AllianceChangeMember", new[] { "!AllianceChangeMember", "!Alliance" } },
			{ "AllianceCollectReward", new[] { "!AllianceCollectReward", "!Alliance coins" } },
			{ "AllianceListAlliances", new[] { "!AllianceList", "result" } },
			{ "TestPopulateLeaderboard", new[] { "!NotAvailable", "result" } },
			{ "GetRecentEvents", new[] { "", "!RecentEvents" } },
		};

		/// <summary>
		/// Each request is answered from one local JSON account that is read again from disk on
		/// every call, whereas GameSparks keeps its players on its own servers.
		/// </summary>
		internal static Dictionary<string, object> Handle(string requestClass, Dictionary<string, object> request, string session) {
			Dictionary<string, object> account = Load();
			if (requestClass == "RegistrationRequest") return Register(account, request);
			if (requestClass == "AuthenticationRequest") return Authenticate(account, request);
			// Kongregate sign-in always fails in this stub, unlike GameSparks, which authenticates
			// the Kongregate user.
			if (requestClass == "KongregateConnectRequest") return Error("gameAuthToken", "NOTAUTHENTICATED", null);
			Dictionary<string, object> noScript = requestClass == "LogEventRequest" ? new Dictionary<string, object>() : null;
			if (account == null || session == null || Str(account, "authToken") != session) return Error("authentication", "NOTAUTHORIZED", noScript);
			if (RollStats(account)) Save(account);
			Dictionary<string, object> attributes = Dict(request, "attributes") ?? new Dictionary<string, object>();
			Dictionary<string, object> script = new Dictionary<string, object>();
			if (requestClass == "AccountDetailsRequest") {
				Fill(AccountKeys, account, attributes, script);
				return new Dictionary<string, object> {
					{ "@class", ".AccountDetailsResponse" }, { "displayName", Str(account, "displayName") }, { "userId", Str(account, "userId") },
					{ "currency1", Int(account, "coins") }, { "scriptData", script }
				};
			}
			string[] spec;
			string eventKey = Str(request, "eventKey");
			if (eventKey == null || !Events.TryGetValue(eventKey, out spec)) return Error("eventKey", "INVALID", noScript);
			Dictionary<string, object> changed = (Dictionary<string, object>)GSData.Copy(account);
			string refused = Apply(spec[0], changed, attributes, script);
			if (refused != null) return Error(refused.Substring(0, refused.IndexOf('=')), refused.Substring(refused.IndexOf('=') + 1), noScript);
			Save(changed);
			Fill(spec[1], changed, attributes, script);
			return new Dictionary<string, object> { { "@class", ".LogEventResponse" }, { "scriptData", script } };
		}

		static string Apply(string steps, Dictionary<string, object> account, Dictionary<string, object> attributes, Dictionary<string, object> script) {
			foreach (string step in Words(steps)) {
				if (step[0] == '!') {
					string refused = Composite(step.Substring(1), account, attributes, script);
					if (refused != null) return refused;
					continue;
				}
				int i = step.IndexOfAny(new[] { '+', '-', '=', '<' });
				string field = step.Substring(0, i), attribute = step.Substring(i + 1);
				object value = attribute == "@now" ? Now() : Get(attributes, attribute);
				if (value == null) continue;
				switch (step[i]) {
					case '+': account[field] = Int(account, field) + ToInt(value); break;
					case '-': account[field] = Int(account, field) - ToInt(value); break;
					case '=': account[field] = value; break;
					case '<': AddOnce(List(account, field), value); break;
				}
			}
			foreach (string field in Guarded) if (Int(account, field) < 0) return field + "=INSUFFICIENT";
			return null;
		}

		static string Composite(string name, Dictionary<string, object> account, Dictionary<string, object> attributes, Dictionary<string, object> script) {
			Dictionary<string, object> data = Dict(attributes, "data");
			switch (name) {
				case "ResetUser":
					Dictionary<string, object> fresh = NewProgress();
					foreach (string key in Identity) if (account.ContainsKey(key)) fresh[key] = account[key];
					account.Clear();
					foreach (KeyValuePair<string, object> kv in fresh) account[kv.Key] = kv.Value;
					return null;
				case "BuyCampaign": {
					Dictionary<string, object> campaign = Entry(List(account, "ownedCampaigns"), "campaignID", Str(attributes, "campaignID"), true);
					campaign["numParts"] = ToInt(Get(attributes, "numParts"));
					if (!campaign.ContainsKey("levelCompleted")) campaign["levelCompleted"] = -1;
					if (!campaign.ContainsKey("levelClaimed")) campaign["levelClaimed"] = -1;
					return null;
				}
				case "CampaignLevel": {
					Dictionary<string, object> campaign = Entry(List(account, "ownedCampaigns"), "campaignID", Str(attributes, "campaignID"), false);
					if (campaign == null) return "campaignID=NOT_OWNED";
					foreach (string key in new[] { "levelCompleted", "levelClaimed" }) if (attributes.ContainsKey(key)) campaign[key] = ToInt(attributes[key]);
					return null;
				}
				case "AddCustomEmote": {
					string emote = Str(attributes, "emote") ?? "";
					List<object> emotes = List(account, "customEmotes");
					int slot = emote == "" ? -1 : emotes.IndexOf("");
					if (slot >= 0) emotes[slot] = emote; else emotes.Add(emote);
					return null;
				}
				case "SetRivalData": {
					if (data == null) return "data=REQUIRED";
					string rivalID = Str(attributes, "rivalID") ?? Str(data, "rivalID");
					data["rivalID"] = rivalID;
					Replace(List(account, "unlockedRivals"), "rivalID", data);
					return null;
				}
				case "OpenCardPack": {
					if (data == null) return "data=REQUIRED";
					account["cardPacks"] = Int(account, "cardPacks") - 1;
					account["packsSinceEpic"] = Get(data, "hasEpic") is bool epic && epic ? 0 : Int(account, "packsSinceEpic") + 1;
					if (Get(data, "science") != null) account["science"] = ToInt(Get(data, "science"));
					foreach (object card in List(data, "cardIDs")) AddOnce(List(account, "unlockedCards"), card);
					foreach (object rival in List(data, "rivalDatas")) if (rival is Dictionary<string, object> r) Replace(List(account, "unlockedRivals"), "rivalID", r);
					return null;
				}
				case "SetCurrentQuests": {
					Dictionary<string, object> quests = Dict(attributes, "currentQuests");
					if (quests != null) account["currentQuests"] = List(quests, "quests");
					return null;
				}
				case "SaveGameLog":
					Keep(List(account, "gameLogs"), new Dictionary<string, object> { { "id", Get(attributes, "id") }, { "data", data } }, KeptGameLogs);
					return null;
				case "SaveMetrics":
					if (data != null) foreach (string kind in new[] { "userEvents", "gameEvents" }) foreach (object e in List(data, kind)) Keep(List(account, kind), e, KeptEvents);
					// A finished game counts as the client counts it: game types 2 and 3 are multiplayer, 1 and 5 solo.
					foreach (object e in List(data, "userEvents")) {
						Dictionary<string, object> userEvent = e as Dictionary<string, object>;
						if (Str(userEvent, "category") != "FinishedGame") continue;
						string sc = Str(userEvent, "sc");
						string counter = sc == "2" || sc == "3" ? "completedMPGames" : sc == "1" || sc == "5" ? "completedSoloGames" : null;
						if (counter != null) account[counter] = Int(account, counter) + 1;
					}
					return null;
				case "AllianceCreate": {
					Dictionary<string, object> alliance = Dict(account, "alliance");
					if (alliance == null) {
						Dictionary<string, object> self = new Dictionary<string, object> {
							{ "playerId", Str(account, "userId") }, { "playerName", Str(account, "displayName") }, { "memberStatus", 3 }, { "timeWonToday", 0 }, { "timeWonYesterday", 0 }
						};
						account["alliance"] = alliance = new Dictionary<string, object> {
							{ "allianceId", NewId() }, { "allianceName", Str(attributes, "allianceName") }, { "allianceOwnerName", Str(account, "displayName") },
							{ "owner", Str(account, "userId") }, { "numMembers", 1 }, { "members", new List<object> { self } }
						};
					}
					alliance["allianceDescription"] = Str(attributes, "allianceDescription");
					return null;
				}
				case "AllianceQuit":
					if (!account.Remove("alliance")) script["result"] = "You are not in an alliance";
					return null;
				case "AllianceUpdatePlay":
					foreach (Dictionary<string, object> member in Members(account)) if (Str(member, "playerId") == Str(account, "userId")) member["timeWonToday"] = Now();
					return null;
				case "AllianceCheat":
					// The debug cheat: every member counts as having won yesterday, so today's reward can be collected.
					foreach (Dictionary<string, object> member in Members(account)) member["timeWonYesterday"] = Today() - 1;
					return null;
				case "AllianceCollectReward": {
					// Once a day (allianceCollectTime): 5 coins (AllianceRewardType.COINS) for each member who won yesterday.
					int won = 0;
					foreach (Dictionary<string, object> member in Members(account)) if (Yesterday(Int(member, "timeWonToday")) || Yesterday(Int(member, "timeWonYesterday"))) won++;
					if (Dict(account, "alliance") == null) script["result"] = "You are not in an alliance";
					else if (Int(account, "allianceCollectTime") >= Today()) script["result"] = "The reward was already collected today";
					else if (won == 0) script["result"] = "No one won yesterday";
					else { account["coins"] = Int(account, "coins") + 5 * won; account["allianceCollectTime"] = Now(); }
					return null;
				}
				case "AllianceChangeMember": {
					// memberStatus -1 removes the member or dismisses the request; any other status is set.
					Dictionary<string, object> alliance = Dict(account, "alliance");
					List<object> members = List(alliance, "members");
					Dictionary<string, object> member = Entry(members, "playerId", Str(attributes, "userIdToModify"), false);
					int status = ToInt(Get(attributes, "memberStatus"));
					if (member == null) script["result"] = "No such player";
					else if (status < 0) members.Remove(member);
					else member["memberStatus"] = status;
					if (alliance != null) alliance["numMembers"] = members.FindAll(m => Int(m as Dictionary<string, object>, "memberStatus") <= 3).Count;
					return null;
				}
				case "AllianceList":
					script["allianceList"] = Dict(account, "alliance") == null ? new List<object>() : new List<object> { GSData.Copy(account["alliance"]) };
					return null;
				case "NoSuchPlayer": script["result"] = "No such player"; return null;
				case "NoSuchAlliance": script["result"] = Dict(account, "alliance") == null ? "No such alliance" : "You are already in an alliance"; return null;
				case "NoSuchInvite": script["result"] = "No such invite"; return null;
				case "NotAvailable": script["result"] = "Not available"; return null;
			}
			throw new InvalidOperationException("GameSparks stand-in: no step " + name);
		}

		static void Fill(string keys, Dictionary<string, object> account, Dictionary<string, object> attributes, Dictionary<string, object> script) {
			foreach (string key in Words(keys)) {
				if (key == "!MonthStats") {
					Dictionary<string, object> month = Str(attributes, "monthType") == "previous" ? Dict(account, "previousMonthStats") ?? new Dictionary<string, object>() : account;
					bool ranked = false;
					foreach (string stat in StatKeys) {
						script[stat] = Int(month, stat);
						ranked |= Int(month, stat) != 0;
					}
					script["position"] = script["leaderboardEntryCount"] = ranked ? 1 : 0;
					if (!script.ContainsKey("result")) script["result"] = "success";
				} else if (key == "!Alliance") {
					Dictionary<string, object> alliance = Dict(account, "alliance");
					if (alliance != null) {
						script["allianceDoc"] = GSData.Copy(alliance);
						script["allianceData"] = new Dictionary<string, object> { { "allianceId", Str(alliance, "allianceId") }, { "allianceCollectTime", Int(account, "allianceCollectTime") } };
					}
					script["allianceInvites"] = new List<object>();
					if (!script.ContainsKey("result")) script["result"] = "success";
				} else if (key == "!RecentEvents") {
					List<object> events = List(account, "userEvents"), results = new List<object>();
					int count = Get(attributes, "count") == null ? 20 : ToInt(Get(attributes, "count"));
					for (int i = events.Count - 1; i >= 0 && results.Count < count; i--) {
						Dictionary<string, object> e = events[i] as Dictionary<string, object> ?? new Dictionary<string, object>();
						results.Add(new Dictionary<string, object> {
							{ "timestamp", DateTimeOffset.FromUnixTimeSeconds(Int(e, "timestamp")).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
							{ "userName", Str(account, "userName") }, { "category", Str(e, "category") }, { "sc", Str(e, "sc") }, { "value", Int(e, "value") }
						});
					}
					script["results"] = results;
				} else if (!script.ContainsKey(key)) {
					object value = account.ContainsKey(key) ? account[key] : key == "now" ? Now() : Get(Constants, key);
					script[key] = GSData.Copy(value);
				}
			}
		}

		static Dictionary<string, object> Register(Dictionary<string, object> account, Dictionary<string, object> request) {
			string userName = Str(request, "userName"), password = Str(request, "password");
			if (string.IsNullOrEmpty(userName)) return Error("userName", "REQUIRED", null);
			if (string.IsNullOrEmpty(password)) return Error("password", "REQUIRED", null);
			// Only one account is stored: registering any other name overwrites it when the new
			// account is saved, while GameSparks keeps every registered player; a name counts as
			// taken only when it matches the stored one.
			if (account != null && Str(account, "userName") == userName) return Error("USERNAME", "TAKEN", null);
			account = NewProgress();
			string salt = NewId();
			account["userName"] = userName;
			account["displayName"] = Str(request, "displayName") ?? userName;
			account["userId"] = NewId();
			account["salt"] = salt;
			account["passwordHash"] = Hash(salt, password);
			account["authToken"] = NewId();
			Save(account);
			return Session(account, true);
		}

		static Dictionary<string, object> Authenticate(Dictionary<string, object> account, Dictionary<string, object> request) {
			string password = Str(request, "password");
			// Likewise only the stored account can log in here; GameSparks checks the name against
			// all of its players.
			if (account == null || Str(account, "userName") != Str(request, "userName") || Hash(Str(account, "salt"), password) != Str(account, "passwordHash"))
				return Error("DETAILS", "UNRECOGNISED", null);
			account["authToken"] = NewId();
			Save(account);
			return Session(account, false);
		}

		static Dictionary<string, object> Session(Dictionary<string, object> account, bool newPlayer) {
			return new Dictionary<string, object> {
				{ "@class", newPlayer ? ".RegistrationResponse" : ".AuthenticationResponse" }, { "authToken", Str(account, "authToken") },
				{ "userId", Str(account, "userId") }, { "displayName", Str(account, "displayName") }, { "newPlayer", newPlayer }
			};
		}

		static Dictionary<string, object> Error(string key, string value, Dictionary<string, object> script) {
			Dictionary<string, object> reply = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { key, value } } } };
			if (script != null) reply["scriptData"] = script;
			return reply;
		}

		internal static string StoredSession(out string userId) {
			Dictionary<string, object> account = Load();
			userId = account == null ? null : Str(account, "userId");
			return account == null ? null : Str(account, "authToken");
		}

		internal static void EndSession() {
			Dictionary<string, object> account = Load();
			if (account != null && account.Remove("authToken")) Save(account);
		}

		static Dictionary<string, object> NewProgress() {
			Dictionary<string, object> account = new Dictionary<string, object> {
				{ "created", Now() }, { "statsMonth", Month(0) }, { "previousMonthStats", new Dictionary<string, object>() }, { "admin", false }
			};
			foreach (string key in Words("coins science cardPacks packsSinceEpic lastQuestTime lastQuestDismissTime lastMonthlyStatsRewardTime completedMPGames completedSoloGames score wins losses abandons ties"))
				account[key] = 0;
			foreach (string key in Words("unlockedCards flags unlockedRivals currentQuests completedIntroQuests tutorialsCompleted customEmotes ownedCampaigns vendors"))
				account[key] = new List<object>();
			account["unlockedRivals"] = new List<object> { new Dictionary<string, object> { { "rivalID", "ziana" }, { "xp", 2 }, { "pinnedCards", new List<object>() } } };
			return account;
		}

		static bool RollStats(Dictionary<string, object> account) {
			if (Str(account, "statsMonth") == Month(0)) return false;
			Dictionary<string, object> previous = new Dictionary<string, object>();
			if (Str(account, "statsMonth") == Month(-1)) foreach (string stat in StatKeys) previous[stat] = Int(account, stat);
			foreach (string stat in StatKeys) account[stat] = 0;
			account["previousMonthStats"] = previous;
			account["statsMonth"] = Month(0);
			return true;
		}

		static Dictionary<string, object> Load() {
			string path = GS.AccountFile;
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
			Dictionary<string, object> account;
			try {
				account = GSData.Parse(File.ReadAllText(path));
			} catch (Exception e) {
				Debug.LogError("GameSparks stand-in: cannot read the account file " + path + ": " + e.Message);
				return null;
			}
			foreach (KeyValuePair<string, object> kv in NewProgress()) if (!account.ContainsKey(kv.Key)) account[kv.Key] = kv.Value;
			return account;
		}

		static void Save(Dictionary<string, object> account) {
			string path = GS.AccountFile;
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(dir);
			string temp = path + ".tmp";
			File.WriteAllText(temp, JsonConvert.SerializeObject(account, Formatting.Indented));
			File.Move(temp, path, true);
		}

		static IEnumerable<string> Words(string s) { return s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); }
		static object Get(Dictionary<string, object> d, string key) { object v; return d != null && key != null && d.TryGetValue(key, out v) ? v : null; }
		static string Str(Dictionary<string, object> d, string key) { return Get(d, key) as string; }
		static int Int(Dictionary<string, object> d, string key) { return ToInt(Get(d, key)); }
		static Dictionary<string, object> Dict(Dictionary<string, object> d, string key) { return Get(d, key) as Dictionary<string, object>; }

		static List<object> List(Dictionary<string, object> d, string key) {
			if (Get(d, key) is List<object> list) return list;
			list = new List<object>();
			if (d != null) d[key] = list;
			return list;
		}

		static int ToInt(object v) {
			if (v is int || v is long || v is double) return Convert.ToInt32(v);
			int n;
			return v is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0;
		}

		static void AddOnce(List<object> list, object value) { if (!list.Contains(value)) list.Add(value); }

		static void Keep(List<object> list, object value, int max) {
			list.Add(value);
			if (list.Count > max) list.RemoveRange(0, list.Count - max);
		}

		static Dictionary<string, object> Entry(List<object> list, string idKey, string id, bool add) {
			foreach (object o in list) if (o is Dictionary<string, object> d && Str(d, idKey) == id) return d;
			if (!add) return null;
			Dictionary<string, object> entry = new Dictionary<string, object> { { idKey, id } };
			list.Add(entry);
			return entry;
		}

		static void Replace(List<object> list, string idKey, Dictionary<string, object> entry) {
			for (int i = 0; i < list.Count; i++) {
				if (list[i] is Dictionary<string, object> d && Str(d, idKey) == Str(entry, idKey)) {
					list[i] = entry;
					return;
				}
			}
			list.Add(entry);
		}

		static int Now() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		static int Today() { return Now() - Now() % 86400; }
		static bool Yesterday(int time) { return time >= Today() - 86400 && time < Today(); }
		static IEnumerable<Dictionary<string, object>> Members(Dictionary<string, object> account) {
			foreach (object m in List(Dict(account, "alliance"), "members")) if (m is Dictionary<string, object> member) yield return member;
		}
		static string Month(int offset) { return DateTime.UtcNow.AddMonths(offset).ToString("yyyy-MM", CultureInfo.InvariantCulture); }
		static string NewId() { return Guid.NewGuid().ToString("N").Substring(0, 24); }

		static string Hash(string salt, string password) {
			using (SHA256 sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + ":" + password)));
		}
	}
}
