// Stand-in of the game's servers: the PDA's quests, friends and log. The quests are the catalog's
// daily one (races won in the UTC day), its group one (GroupJoined set by hand) and the starter pack;
// a met quest pays at once and pushes quest.completed. "Friends" are the other kept players of the
// same network type. The log keeps what others did to the player; each entry carries the other
// player's network info in Haxe's serialization format, which the client reads with HaxeUnserializer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TunerLife.GameServer
{
	internal sealed partial class GameCommands
	{
		private void AddPdaHandlers()
		{
			mHandlers["quest.get"] = QuestGet;
			mHandlers["user.checkGroupJoined"] = CheckGroupJoined;
			mHandlers["user.checkInactive"] = CheckInactive;
			mHandlers["friend.getEnergyInvites"] = (c, a, r) => { r["list"] = new JsonArray(Others(c.Account).Select(NetworkInfo).ToArray<JsonNode>()); return "ok"; };
			mHandlers["common/invite.sent"] = (c, a, r) => { c.Account.InvitesSent++; return "ok"; };
			mHandlers["user.checkOnline"] = CheckOnline;
			mHandlers["common/friendsBlob.get"] = (c, a, r) => { r["blob"] = new JsonArray(Others(c.Account).Select(o => (JsonNode)o.NetworkId).ToArray()).ToJsonString(); return "ok"; };
			mHandlers["log.get"] = LogGet;
		}

		private JsonObject QuestCatalog(string name)
		{
			return mCatalog["quests"][name].AsObject();
		}

		/// <summary>The other kept players of the account's network type.</summary>
		private IEnumerable<Account> Others(Account account)
		{
			return mAccounts.Where(a => a != account && a.NetworkType == account.NetworkType);
		}

		#region Quests

		/// <summary>The daily quest (done or not), the group quest until done, and the starter-pack quest while it runs
		/// (starterPackSeconds from registration) and the player has not paid.</summary>
		private string QuestGet(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			CountToday(account, 0, 0);
			JsonObject daily = QuestCatalog("daily");
			int wins = (int)daily["wins"];
			JsonArray quests = new JsonArray();
			quests.Add(Quest(2, daily, true, new JsonObject
			{
				["type"] = "raceWin",
				["name"] = string.Empty,
				["value"] = Math.Min(account.WinsToday, wins),
				["maxValue"] = wins,
				["condValue"] = wins,
			}));
			if (!account.GroupQuestDone)
			{
				JsonObject group = QuestCatalog("group");
				quests.Add(Quest(3, group, false, new JsonObject { ["type"] = "snsGroup", ["name"] = group["name"].DeepClone(), ["value"] = group["group"].DeepClone() }));
			}
			int left = (int)mCatalog["starterPackSeconds"] - (int)(DateTime.UtcNow - account.Registered).TotalSeconds;
			if (left > 0 && !account.HasPayed)
			{
				quests.Add(new JsonObject
				{
					["id"] = 1,
					["tags"] = new JsonArray("starter_pack"),
					// Shown by its own button on the garage, not as a card of the phone.
					["isVisible"] = false,
					["isDaily"] = false,
					["note"] = "Starter pack",
					["results"] = new JsonArray(),
					["vars"] = new JsonArray(new JsonObject { ["type"] = "timer", ["value"] = left }),
				});
			}
			reply["questAmount"] = quests.Count(quest => (bool)quest["isVisible"]) - (account.WinsToday >= wins ? 1 : 0);
			reply["timeLeft"] = (int)(DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalSeconds;
			reply["userQuests"] = quests;
			return "ok";
		}

		/// <summary>A quest.get entry of a catalog quest with its one task.</summary>
		private static JsonObject Quest(int id, JsonObject quest, bool daily, JsonObject task)
		{
			return new JsonObject
			{
				["id"] = id,
				["isVisible"] = true,
				["isDaily"] = daily,
				["note"] = quest["note"].DeepClone(),
				["tags"] = new JsonArray(),
				["results"] = QuestResults(quest),
				["vars"] = new JsonArray(task),
			};
		}

		/// <summary>The catalog quest's prize as the client reads it: an "attr" result per money kind it pays.</summary>
		private static JsonArray QuestResults(JsonObject quest)
		{
			JsonArray results = new JsonArray();
			foreach (string name in new[] { "moneyRU", "moneyEU" })
			{
				if (quest[name] != null)
				{
					results.Add(new JsonObject { ["type"] = "attr", ["name"] = name, ["value"] = (int)quest[name] });
				}
			}
			return results;
		}

		/// <summary>Pays the catalog quest's prize, then pushes quest.completed to the common connection when there is one.</summary>
		private void CompleteQuest(Account account, JsonObject quest, Connection common)
		{
			account.MoneyRU += Int(quest, "moneyRU") ?? 0;
			account.MoneyEU += Int(quest, "moneyEU") ?? 0;
			if (common != null)
			{
				Push(common, new JsonObject
				{
					["type"] = "quest.completed",
					["errorCode"] = "ok",
					["name"] = quest["name"].DeepClone(),
					["results"] = QuestResults(quest),
					["quest"] = new JsonObject { ["name"] = quest["name"].DeepClone(), ["results"] = QuestResults(quest) },
				});
			}
		}

		/// <summary>Counts a race won today; the win that reaches the daily quest's wins meets it. RaceCommands calls it for each winner.</summary>
		private void DailyWin(Account account)
		{
			JsonObject daily = QuestCatalog("daily");
			CountToday(account, 0, 0);
			account.WinsToday++;
			if (account.WinsToday == (int)daily["wins"])
			{
				CompleteQuest(account, daily, Online(account));
			}
		}

		/// <summary>Meets the group quest once the player has joined the group (GroupJoined); "notInGroup" until then.</summary>
		private string CheckGroupJoined(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			if (account.GroupQuestDone)
			{
				return "ok";
			}
			if (!account.GroupJoined)
			{
				return "notInGroup";
			}
			account.GroupQuestDone = true;
			CompleteQuest(account, QuestCatalog("group"), connection);
			return "ok";
		}

		#endregion

		#region Friends

		/// <summary>The others not logged in for inactiveDays or more, each with its whole days away.</summary>
		private string CheckInactive(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonArray list = new JsonArray();
			foreach (Account other in Others(connection.Account))
			{
				int days = (int)(DateTime.UtcNow - other.LastLogin).TotalDays;
				if (days >= (int)mCatalog["inactiveDays"])
				{
					JsonObject info = NetworkInfo(other);
					info["days"] = days;
					list.Add(info);
				}
			}
			reply["list"] = list;
			return "ok";
		}

		/// <summary>Whether each listed networkid of a kept player is logged in to common, with his reputation; unknown ids are left out.</summary>
		private string CheckOnline(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonArray list = new JsonArray();
			foreach (JsonNode id in args["list"] as JsonArray ?? new JsonArray())
			{
				Account other = FindByNetwork(connection.Account.NetworkType, id?.ToString());
				if (other != null)
				{
					list.Add(new JsonObject { ["networkid"] = other.NetworkId, ["on"] = Online(other) != null, ["rating"] = other.Reputation });
				}
			}
			reply["list"] = list;
			return "ok";
		}

		#endregion

		#region Log

		/// <summary>Puts an entry on top of the account's log, keeping the newest 100; other is who did it.</summary>
		private static void AddLog(Account account, string type, int value, Account other)
		{
			account.Log.Insert(0, new JsonObject
			{
				["id"] = account.Log.Count > 0 ? (int)account.Log[0]["id"] + 1 : 1,
				["type"] = type,
				["date"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
				["value"] = value,
				["other"] = other.Id,
			});
			while (account.Log.Count > 100)
			{
				account.Log.RemoveAt(100);
			}
		}

		/// <summary>Up to 20 log entries from offset, newest first; infostr holds {data: the other player's network info}.</summary>
		private string LogGet(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonArray list = new JsonArray();
			foreach (JsonNode entry in connection.Account.Log.Skip(Math.Max(0, Int(args, "offset") ?? 0)).Take(20))
			{
				Account other = mAccounts.Find(a => a.Id == (int)entry["other"]);
				list.Add(new JsonObject
				{
					["id"] = entry["id"].DeepClone(),
					["type"] = entry["type"].DeepClone(),
					["date"] = entry["date"].DeepClone(),
					["value"] = entry["value"].DeepClone(),
					["infostr"] = Haxe(new JsonObject { ["data"] = other != null ? NetworkInfo(other) : null }),
				});
			}
			reply["list"] = list;
			return "ok";
		}

		/// <summary>Haxe's serialization of objects, strings, ints and booleans; anything else (floats, arrays) is written as null.</summary>
		private static string Haxe(JsonNode node)
		{
			if (node is JsonObject obj)
			{
				return "o" + string.Concat(obj.Select(field => HaxeString(field.Key) + Haxe(field.Value))) + "g";
			}
			int number;
			switch ((node as JsonValue)?.GetValueKind())
			{
				case JsonValueKind.String:
					return HaxeString(node.GetValue<string>());
				case JsonValueKind.Number:
					return node.AsValue().TryGetValue(out number) ? "i" + number : "n";
				case JsonValueKind.True:
					return "t";
				case JsonValueKind.False:
					return "f";
			}
			return "n";
		}

		/// <summary>"y", the length of the URL-encoded text, ":" and the text.</summary>
		private static string HaxeString(string text)
		{
			string encoded = Uri.EscapeDataString(text);
			return "y" + encoded.Length + ":" + encoded;
		}

		#endregion
	}
}
