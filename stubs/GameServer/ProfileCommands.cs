// Stand-in of the game's servers: the profile's statistics and badges, the tournament, the wall post's
// reward and the actions on another player's garage. Badges and the tournament count what
// RaceCommands keeps on the account; the tournament is the catalog calendar's "race.competition",
// begun at midnight UTC.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLife.GameServer
{
	internal sealed partial class GameCommands
	{
		/// <summary>When the running competition began, at midnight UTC: a day's competition; wins counted before it are not its points.</summary>
		private DateTime mCompetitionStart
		{
			get { return DateTime.UtcNow.Date; }
		}

		private void AddProfileHandlers()
		{
			mHandlers["badge.get"] = BadgeGet;
			mHandlers["user.postWall"] = PostWall;
			mHandlers["competition.rating"] = CompetitionRating;
			mHandlers["garage.giveMoney"] = GiveMoney;
			mHandlers["garage.giveBeer"] = GiveBeer;
			mHandlers["garage.punctureTire"] = (c, a, r) => Prank(c, a, "punctureTire");
			mHandlers["garage.callCops"] = (c, a, r) => Prank(c, a, "callCops");
			mHandlers["garage.steal"] = Steal;
		}

		#region Badges

		/// <summary>The player's statistics and each catalog badge's progress.</summary>
		private string BadgeGet(Connection connection, JsonObject args, JsonObject reply)
		{
			int? id = Int(args, "id");
			Account account = id == null ? connection.Account : mAccounts.Find(a => a.Id == id);
			if (account == null)
			{
				return "noSuchUser";
			}
			reply["id"] = account.Id;
			reply["raceCount"] = account.Races;
			reply["raceWinPercentage"] = account.Races == 0 ? 0 : (int)Math.Round(100.0 * account.Wins / account.Races);
			reply["age"] = (int)(DateTime.UtcNow - account.Registered).TotalDays;
			reply["bestRaceResult0"] = account.BestTimes[0];
			reply["bestRaceResult1"] = account.BestTimes[1];
			// The stand-in keeps no start reaction.
			reply["raceReactionTime"] = 0;
			reply["raceMileage"] = Math.Round(account.Mileage / 1000.0, 1);
			reply["badges"] = new JsonArray(mCatalog["badges"].AsArray().Select(badge => (JsonNode)Badge(account, badge.AsObject(), new JsonObject())).ToArray());
			return "ok";
		}

		/// <summary>Fills into the badge's stringID, name, note, level (thresholds reached), count and countMax (the next threshold, else the last).</summary>
		private static JsonObject Badge(Account account, JsonObject badge, JsonObject into)
		{
			int count = BadgeCount(account, Str(badge, "stat"));
			JsonArray levels = badge["levels"].AsArray();
			int level = levels.Count(threshold => count >= (int)threshold);
			into["stringID"] = badge["stringID"].DeepClone();
			into["name"] = badge["name"].DeepClone();
			into["note"] = badge["note"].DeepClone();
			into["level"] = level;
			into["count"] = count;
			into["countMax"] = (int)levels[Math.Min(level, levels.Count - 1)];
			return into;
		}

		private static int BadgeCount(Account account, string stat)
		{
			switch (stat)
			{
				case "races":
					return account.Races;
				case "wins":
					return account.Wins;
				case "reputation":
					return account.Reputation;
			}
			return 0;
		}

		/// <summary>Pushes badge.received for each badge whose level rose since last announced; RaceCommands calls it after a result.</summary>
		private void CheckBadges(Account account, Connection connection)
		{
			foreach (JsonNode node in mCatalog["badges"].AsArray())
			{
				JsonObject push = Badge(account, node.AsObject(), new JsonObject { ["type"] = "badge.received", ["errorCode"] = "ok" });
				string stringId = (string)push["stringID"];
				int level = (int)push["level"];
				int had;
				account.BadgeLevels.TryGetValue(stringId, out had);
				if (level > had)
				{
					account.BadgeLevels[stringId] = level;
					if (connection != null)
					{
						Push(connection, push);
					}
				}
			}
		}

		#endregion

		#region Tournament

		/// <summary>Whole seconds until the competition of these params ends, time hours after it began; 0 once over.</summary>
		private int CompetitionLeft(JsonObject competition)
		{
			double left = (mCompetitionStart.AddHours(Int(competition, "time") ?? 0) - DateTime.UtcNow).TotalSeconds;
			return Math.Max(0, (int)Math.Ceiling(left));
		}

		private int CompetitionPoints(Account account)
		{
			return account.CompetitionStart == mCompetitionStart ? account.CompetitionWins : 0;
		}

		/// <summary>A won race counts while the competition runs, from its minLevel and, when modelID is above 0, in that car model.</summary>
		private void CompetitionWin(Account account, JsonObject car)
		{
			JsonObject competition = Sale("race.competition");
			if (competition == null || CompetitionLeft(competition) == 0 || account.Level < (Int(competition, "minLevel") ?? 0))
			{
				return;
			}
			int model = Int(competition, "modelID") ?? 0;
			if (model > 0 && (car == null || Int(car, "modelID") != model))
			{
				return;
			}
			account.CompetitionWins = CompetitionPoints(account) + 1;
			account.CompetitionStart = mCompetitionStart;
		}

		/// <summary>Up to 6 players by their competition wins, the leader, the player's own wins and the time left.</summary>
		private string CompetitionRating(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonObject competition = Sale("race.competition");
			if (competition == null)
			{
				return "noCompetition";
			}
			List<Account> ranked = mAccounts.Where(a => CompetitionPoints(a) > 0).OrderByDescending(CompetitionPoints).ToList();
			reply["top"] = new JsonArray(ranked.Take(6).Select(a => (JsonNode)new JsonObject { ["rating"] = CompetitionPoints(a), ["networkinfo"] = NetworkInfo(a) }).ToArray());
			Account leader = ranked.FirstOrDefault();
			reply["winnerNetworkID"] = leader != null ? leader.NetworkId : string.Empty;
			reply["winnerNetworkInfo"] = leader != null ? NetworkInfo(leader) : null;
			reply["winnerLevel"] = leader != null ? leader.Level : 0;
			reply["points"] = CompetitionPoints(connection.Account);
			reply["timeLeft"] = CompetitionLeft(competition);
			return "ok";
		}

		#endregion

		#region Another player's garage

		private JsonObject GarageCatalog
		{
			get { return mCatalog["garage"].AsObject(); }
		}

		/// <summary>Among the first topPlaces by reputation with at least topMinReputation.</summary>
		private bool IsTopPlayer(Account account)
		{
			return account.Reputation >= (int)GarageCatalog["topMinReputation"]
				&& mAccounts.OrderByDescending(a => a.Reputation).Take((int)GarageCatalog["topPlaces"]).Contains(account);
		}

		/// <summary>Starts the account's garage counts afresh when the UTC day has changed.</summary>
		private static void GarageToday(Account account)
		{
			if (account.GarageDay != DateTime.UtcNow.Date)
			{
				account.GarageDay = DateTime.UtcNow.Date;
				account.MoneyReceivedToday = 0;
				account.BeerSentToday = 0;
				account.BeerReceivedToday = 0;
			}
		}

		/// <summary>The other player acted on, by id or else by networkid and networktype; "ok" or the error code.</summary>
		/// <summary>A post on the player's wall pays the catalog's postWall once per UTC day; answers the fields asked for in get.</summary>
		private string PostWall(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			if (account.LastWallPost != DateTime.UtcNow.Date)
			{
				account.LastWallPost = DateTime.UtcNow.Date;
				account.MoneyRU += (int)mCatalog["postWall"]["moneyRU"];
				account.MoneyEU += (int)mCatalog["postWall"]["moneyEU"];
			}
			reply["moneyRU"] = account.MoneyRU;
			reply["moneyEU"] = account.MoneyEU;
			reply["reputation"] = account.Reputation;
			return "ok";
		}

		private string GarageTarget(Connection connection, JsonObject args, out Account target)
		{
			int? id = Int(args, "id");
			target = id != null ? mAccounts.Find(a => a.Id == id) : FindByNetwork(Str(args, "networktype") ?? string.Empty, Str(args, "networkid"));
			if (target == null)
			{
				return "noSuchUser";
			}
			if (target == connection.Account)
			{
				return "badParameters";
			}
			if (IsTopPlayer(target))
			{
				return "userInTop";
			}
			GarageToday(connection.Account);
			GarageToday(target);
			return "ok";
		}

		/// <summary>Moves amount RUR (giveMoneyRU when not given) to the other player, within what he may receive today.</summary>
		private string GiveMoney(Connection connection, JsonObject args, JsonObject reply)
		{
			Account self = connection.Account;
			Account target;
			string code = GarageTarget(connection, args, out target);
			if (code != "ok")
			{
				return code;
			}
			int amount = Int(args, "amount") ?? (int)GarageCatalog["giveMoneyRU"];
			if (amount <= 0)
			{
				return "badParameters";
			}
			if (self.Reputation < (int)GarageCatalog["giveMoneyMinReputation"])
			{
				return "notEnoughReputation";
			}
			if (target.MoneyReceivedToday + amount > (int)GarageCatalog["moneyReceivedMax"])
			{
				return "moneyReceivedMax";
			}
			if (!Pay(self, amount, 0))
			{
				return "notEnoughMoney";
			}
			target.MoneyRU += amount;
			target.MoneyReceivedToday += amount;
			reply["amount"] = amount;
			AddLog(target, "giveMoney", amount, self);
			return "ok";
		}

		/// <summary>A beer gives the other player beerReputation, within the day's beers sent and received.</summary>
		private string GiveBeer(Connection connection, JsonObject args, JsonObject reply)
		{
			Account self = connection.Account;
			Account target;
			string code = GarageTarget(connection, args, out target);
			if (code != "ok")
			{
				return code;
			}
			if (self.BeerSentToday >= (int)GarageCatalog["beerSentMax"])
			{
				return "beerSentMax";
			}
			if (target.BeerReceivedToday >= (int)GarageCatalog["beerReceivedMax"])
			{
				return "beerReceivedMax";
			}
			int reputation = (int)GarageCatalog["beerReputation"];
			self.BeerSentToday++;
			target.BeerReceivedToday++;
			target.Reputation += reputation;
			CountToday(target, reputation, 0);
			AddLog(target, "giveBeer", 0, self);
			return "ok";
		}

		/// <summary>Punctured tires or the cops (the prank): costs the player prankEnergy, the other player loses the catalog's prank + "Reputation" (not below 0).</summary>
		private string Prank(Connection connection, JsonObject args, string prank)
		{
			Account self = connection.Account;
			Account target;
			string code = GarageTarget(connection, args, out target);
			if (code != "ok")
			{
				return code;
			}
			int energy = (int)GarageCatalog["prankEnergy"];
			if (Energy(self) < energy)
			{
				return "notEnoughEnergy";
			}
			self.Energy -= energy;
			target.Reputation = Math.Max(0, target.Reputation - (int)GarageCatalog[prank + "Reputation"]);
			AddLog(target, prank, 0, self);
			return "ok";
		}

		/// <summary>Uses up the crowbar to take stealPercent of the other player's RUR, at most stealMaxRU.</summary>
		private string Steal(Connection connection, JsonObject args, JsonObject reply)
		{
			Account self = connection.Account;
			Account target;
			string code = GarageTarget(connection, args, out target);
			if (code != "ok")
			{
				return code;
			}
			JsonNode crowbar = self.Inventory.FirstOrDefault(gadget => Str(gadget.AsObject(), "stringID") == "gadget_crowbar");
			if (crowbar == null)
			{
				return "noSuchItem";
			}
			int stolen = Math.Min((int)GarageCatalog["stealMaxRU"], (int)((long)target.MoneyRU * (int)GarageCatalog["stealPercent"] / 100));
			if (stolen <= 0)
			{
				return "nothingToSteal";
			}
			self.Inventory.Remove(crowbar);
			target.MoneyRU -= stolen;
			self.MoneyRU += stolen;
			reply["moneyStolen"] = stolen;
			AddLog(target, "steal", stolen, self);
			return "ok";
		}

		#endregion
	}
}
