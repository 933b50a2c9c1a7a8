// Stand-in of the game's servers: the party boards and the slot machine. Prizes are drawn from the
// catalog's weighted lottery table; the latest big wins and the super winner live in memory only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLife.GameServer
{
	internal sealed partial class GameCommands
	{
		/// <summary>The client's lever prices: kind 0 costs LotteryPriceEU, kind 1 LotteryPriceRU.</summary>
		private const int LotteryPriceEU = 1;
		private const int LotteryPriceRU = 10000;

		private readonly Random mRandom = new Random();
		/// <summary>The latest gamble.get winnersList rows, oldest first, at most 10.</summary>
		private readonly List<JsonObject> mWinners = new List<JsonObject>();
		/// <summary>Who won the biggest prize so far, the rarest by the table's weight; null before any.</summary>
		private Account mSuperWinner;
		private int mSuperWeight;

		private void AddPartyHandlers()
		{
			mHandlers["user.rating"] = UserRating;
			mHandlers["gamble.get"] = GambleGet;
			mHandlers["gamble.roll"] = GambleRoll;
		}

		/// <summary>Adds to the account's counts of today, first restarting them when the UTC day has changed.</summary>
		private static void CountToday(Account account, int reputation, int euro)
		{
			if (account.GainsDay != DateTime.UtcNow.Date)
			{
				account.GainsDay = DateTime.UtcNow.Date;
				account.EuroToday = 0;
				account.ReputationToday = 0;
				account.WinsToday = 0;
			}
			account.ReputationToday += reputation;
			account.EuroToday += euro;
		}

		private static JsonObject Rating(Account account, int rating)
		{
			return new JsonObject { ["networkinfo"] = NetworkInfo(account), ["rating"] = rating, ["name"] = account.Name };
		}

		/// <summary>Up to 6 rows by the value, highest first; times fastest first and only players who have one.</summary>
		private JsonArray Board(Func<Account, int> value, bool times)
		{
			IEnumerable<Account> ranked = times ? mAccounts.Where(a => value(a) > 0).OrderBy(value) : mAccounts.OrderByDescending(value);
			return new JsonArray(ranked.Take(6).Select(a => (JsonNode)Rating(a, value(a))).ToArray());
		}

		private string UserRating(Connection connection, JsonObject args, JsonObject reply)
		{
			Account self = connection.Account;
			foreach (Account account in mAccounts)
			{
				CountToday(account, 0, 0);
			}
			Account king = mAccounts.OrderByDescending(a => a.Reputation).First();
			reply["king"] = Rating(king, king.Reputation);
			reply["eloRatings"] = Board(a => a.Elo, false);
			reply["euroRatings"] = Board(a => a.ReputationToday, false);
			reply["ratings"] = Board(a => a.Reputation, false);
			foreach (int type in new[] { 0, 1 })
			{
				reply["races" + type] = Board(a => a.BestTimes[type], true);
				reply["bestRaceResult" + type] = self.BestTimes[type];
			}
			reply["eloRating"] = self.Elo;
			reply["reputationGainedToday"] = self.ReputationToday;
			return "ok";
		}

		/// <summary>Whole seconds until the free turn is due; 0 when it is.</summary>
		private int FreeTurnLeft(Account account)
		{
			if (account.FreeTurnTime == null)
			{
				return 0;
			}
			double left = (int)mCatalog["lottery"]["freeTurnSeconds"] - (DateTime.UtcNow - account.FreeTurnTime.Value).TotalSeconds;
			return Math.Max(0, (int)Math.Ceiling(left));
		}

		/// <summary>The free turn's countdown and the winners; before any big win there is no super winner.</summary>
		private string GambleGet(Connection connection, JsonObject args, JsonObject reply)
		{
			reply["timeLeft"] = FreeTurnLeft(connection.Account);
			if (mSuperWinner != null)
			{
				reply["superWinner"] = new JsonObject { ["networkinfo"] = NetworkInfo(mSuperWinner), ["reputation"] = mSuperWinner.Reputation };
			}
			reply["winnersList"] = new JsonArray(mWinners.Select(winner => winner.DeepClone()).ToArray());
			return "ok";
		}

		/// <summary>Takes the stake of kind 0 (EUR) or 1 (RUR), or uses the free turn (2), then draws and credits one prize.</summary>
		private string GambleRoll(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			int? kind = Int(args, "kind");
			if (kind == 2)
			{
				if (FreeTurnLeft(account) > 0)
				{
					return "gambleTimeoutNotFinished";
				}
				account.FreeTurnTime = DateTime.UtcNow;
			}
			else if (kind != 0 && kind != 1)
			{
				return "badParameters";
			}
			else if (!Pay(account, kind == 1 ? LotteryPriceRU : 0, LotteryPriceEU))
			{
				return "notEnoughMoney";
			}

			JsonArray table = mCatalog["lottery"]["prizes"].AsArray();
			int roll = mRandom.Next(table.Sum(entry => (int)entry["weight"]));
			// The entry whose share of the summed weights the roll falls into.
			JsonObject drawn = table.First(entry => (roll -= (int)entry["weight"]) < 0).AsObject();
			string type = Str(drawn, "type");
			int amount = Int(drawn, "amount") ?? 0;
			JsonObject prize = new JsonObject { ["type"] = type };
			foreach (string key in new[] { "id", "amount" })
			{
				if (drawn[key] != null)
				{
					prize[key] = drawn[key].DeepClone();
				}
			}
			switch (type)
			{
				case "moneyRU":
					account.MoneyRU += amount;
					break;
				case "moneyEU":
					account.MoneyEU += amount;
					CountToday(account, 0, amount);
					break;
				case "reputation":
					account.Reputation += amount;
					CountToday(account, amount, 0);
					break;
				case "item":
					AddGadget(account, mCatalog["gadgets"].AsArray().First(gadget => Str(gadget.AsObject(), "stringID") == Str(drawn, "stringID")).AsObject());
					break;
				case "garageSlot":
					account.CarSlots++;
					break;
			}

			bool big = type == "garageSlot" || (type == "moneyRU" && amount >= 100000) || (type == "moneyEU" && amount >= 10);
			if (big)
			{
				mWinners.Add(new JsonObject { ["networkinfo"] = NetworkInfo(account), ["time"] = DateTime.UtcNow.ToString("HH:mm", CultureInfo.InvariantCulture), ["prize"] = prize.DeepClone() });
				if (mWinners.Count > 10)
				{
					mWinners.RemoveAt(0);
				}
				int weight = (int)drawn["weight"];
				if (mSuperWinner == null || weight < mSuperWeight)
				{
					mSuperWinner = account;
					mSuperWeight = weight;
				}
			}
			if (type != "nothing")
			{
				prize["addToWinners"] = big;
			}
			reply["prizes"] = new JsonArray(prize);
			return "ok";
		}
	}
}
