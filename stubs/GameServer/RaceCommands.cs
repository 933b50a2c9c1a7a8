// Stand-in of the game's servers: the races. A player waits in the pool for another with the same
// type and bet, or gets a bot after a few race.check ticks; championship tracks race the track's
// bot; a player challenges another one online, who accepts or refuses. A live pair's pushes go over
// each player's race connection once it has logged in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLife.GameServer
{
	internal sealed partial class GameCommands
	{
		/// <summary>A race, or while Sides[1] is null a player waiting in the pool.</summary>
		private sealed class Race
		{
			public int Id;
			public int Type;
			public int Bet;
			/// <summary>0 RUR, 1 EUR, 2 free.</summary>
			public int Currency;
			/// <summary>The account id the starter asked for; 0 is anyone.</summary>
			public int Opponent;
			public JsonObject Track;
			public bool Go;
			public Racer[] Sides = new Racer[2];
		}

		private sealed class Racer
		{
			/// <summary>Null for a bot.</summary>
			public Account Account;
			public Connection Common;
			/// <summary>The race-server connection, once logged in.</summary>
			public Connection Link;
			public JsonObject Car;
			/// <summary>A bot's catalog entry and botParams.</summary>
			public JsonObject Bot;
			public JsonObject BotParams;
			public bool Ready;
			/// <summary>The finish time in ms, null until finished; Order tells who finished first.</summary>
			public int? Time;
			public double Speed;
			public double TimeTo100;
			public int Order;
			/// <summary>Fired its nitro in this race.</summary>
			public bool Nitro;
			/// <summary>Races on its racing fuel, used up at the finish.</summary>
			public bool Fuel;
		}

		/// <summary>Racing fuel's power factor, which RaceMapPointWindow takes out of carPower.</summary>
		private const double FuelPower = 1.2;

		private readonly List<Race> mPool = new List<Race>();
		/// <summary>The race each account is in, by account id, from the start until race.finished.</summary>
		private readonly Dictionary<int, Race> mRacing = new Dictionary<int, Race>();
		private int mNextRaceId = 1;
		private int mFinishOrder;
		/// <summary>The pending challenges by the challenger's account id: Sides[0] the challenger, Opponent the challenged account id, Id the challengeID until Begin.</summary>
		private readonly Dictionary<int, Race> mChallenges = new Dictionary<int, Race>();
		private int mNextChallengeId = 1;
		/// <summary>Each account's last common connection, by account id.</summary>
		private readonly Dictionary<int, Connection> mCommon = new Dictionary<int, Connection>();

		private void AddRaceHandlers()
		{
			mHandlers["race.getCount"] = RaceGetCount;
			mHandlers["race.start"] = RaceStart;
			mHandlers["race.check"] = RaceCheck;
			mHandlers["race.ready"] = RaceReady;
			mHandlers["race.report"] = RaceReport;
			mHandlers["race.finish"] = RaceFinish;
			mHandlers["race.stop"] = RaceStop;
			mHandlers["track.get"] = TrackGet;
			mHandlers["track.start"] = TrackStart;
			mHandlers["race.challenge"] = RaceChallenge;
			mHandlers["race.accept"] = RaceAccept;
			mHandlers["race.refuse"] = RaceRefuse;

			// A challenge finds its target among the players logged in on common. An account that logs
			// in again drops its older link, which is told userDisconnecting.
			Handler login = mHandlers["user.login"];
			mHandlers["user.login"] = (connection, args, reply) =>
			{
				string code = login(connection, args, reply);
				if (code == "ok" && connection.Role == "common")
				{
					Connection older = Online(connection.Account);
					if (older != null && older != connection)
					{
						older.Account = null;
						Push(older, new JsonObject { ["type"] = "user.login", ["errorCode"] = "userDisconnecting" });
					}
					mCommon[connection.Account.Id] = connection;
				}
				return code;
			};
		}

		private JsonObject RaceCatalog
		{
			get { return mCatalog["race"].AsObject(); }
		}

		/// <summary>How many wait in the pool with each bet of the catalog, at most 5.</summary>
		private string RaceGetCount(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonObject list = new JsonObject();
			string[] currencies = { "RU", "EU" };
			for (int currency = 0; currency < currencies.Length; currency++)
			{
				foreach (JsonNode bet in RaceCatalog["bets"][currencies[currency]].AsArray())
				{
					list[bet.ToJsonString()] = Math.Min(5, mPool.Count(race => race.Bet == (int)bet && race.Currency == currency));
				}
			}
			reply["list"] = list;
			return "ok";
		}

		private string RaceStart(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			mPool.RemoveAll(pooled => pooled.Sides[0].Account == account);
			mChallenges.Remove(account.Id);
			Race race = NewRace(connection, args);
			race.Opponent = Int(args, "id") ?? 0;
			string code = CanRace(race, race.Sides[0]);
			if (code != "ok")
			{
				return code;
			}

			Race waiting = mPool.Find(pooled => pooled.Type == race.Type && pooled.Bet == race.Bet && pooled.Currency == race.Currency
				&& (pooled.Opponent == 0 || pooled.Opponent == account.Id) && (race.Opponent == 0 || race.Opponent == pooled.Sides[0].Account.Id));
			if (waiting != null)
			{
				mPool.Remove(waiting);
				code = CanRace(waiting, waiting.Sides[0]);
				if (code != "ok")
				{
					// The waiter can no longer pay: his start fails, this player waits instead.
					Push(waiting.Sides[0].Common, new JsonObject { ["type"] = "race.start", ["errorCode"] = code });
					waiting = null;
				}
			}
			if (waiting == null)
			{
				mPool.Add(race);
				return "inPool";
			}
			waiting.Sides[1] = race.Sides[0];
			Begin(waiting);
			Push(waiting.Sides[0], StartMessage(waiting, 0, new JsonObject { ["type"] = "race.start", ["errorCode"] = "ok" }));
			StartMessage(waiting, 1, reply);
			return "ok";
		}

		/// <summary>A race of the request's raceType, bet and betCurrency with the player as Sides[0].</summary>
		private static Race NewRace(Connection connection, JsonObject args)
		{
			int currency = Int(args, "betCurrency") ?? 0;
			Race race = new Race
			{
				Type = Int(args, "raceType") == 1 ? 1 : 0,
				Currency = currency,
				Bet = currency == 2 ? 0 : Math.Max(0, Int(args, "bet") ?? 0),
			};
			race.Sides[0] = new Racer { Account = connection.Account, Common = connection };
			return race;
		}

		/// <summary>Checks the racer's current car, energy, level for EUR and money for the bet; "ok" or the error code.</summary>
		private string CanRace(Race race, Racer racer)
		{
			Account account = racer.Account;
			racer.Car = FindCar(account, account.CurrentCarId);
			if (racer.Car == null)
			{
				return "noCar";
			}
			if (Energy(account) < (int)mCatalog["energy"]["race"])
			{
				return "notEnoughEnergy";
			}
			if (race.Currency == 1 && account.Level < (int)RaceCatalog["eurMinLevel"])
			{
				return "notEnoughReputation";
			}
			if ((race.Currency == 0 ? account.MoneyRU : race.Currency == 1 ? account.MoneyEU : 0) < race.Bet)
			{
				return "notEnoughMoney";
			}
			return "ok";
		}

		/// <summary>Sets the race up: a new id, each player's stake and energy taken, and his fuel's power on his car.</summary>
		private void Begin(Race race)
		{
			race.Id = mNextRaceId++;
			foreach (Racer racer in race.Sides.Where(side => side.Account != null))
			{
				Account account = racer.Account;
				// Fuel counts only on a championship track that allows it.
				racer.Fuel = Gadget(account, "gadget_fuel") != null && race.Track != null && !(bool)race.Track["fuelDisabled"];
				if (racer.Fuel)
				{
					racer.Car = racer.Car.DeepClone().AsObject();
					racer.Car["enginePower"] = Num(racer.Car, "enginePower") * FuelPower;
				}
				if (Energy(account) >= (int)mCatalog["energy"]["max"])
				{
					account.EnergyTime = DateTime.UtcNow;
				}
				account.Energy -= (int)mCatalog["energy"]["race"];
				Stake(race, account, -race.Bet);
				mRacing[account.Id] = race;
			}
		}

		private static void Stake(Race race, Account account, int amount)
		{
			if (race.Currency == 0)
			{
				account.MoneyRU += amount;
			}
			else if (race.Currency == 1)
			{
				account.MoneyEU += amount;
			}
		}

		/// <summary>Fills the race.start "ok" fields for one side into message and returns it.</summary>
		private JsonObject StartMessage(Race race, int side, JsonObject message)
		{
			Racer self = race.Sides[side];
			Racer other = race.Sides[1 - side];
			message["carSelf"] = self.Car.DeepClone();
			message["selfHasNitro"] = Gadget(self.Account, "gadget_nitro") != null && !(race.Track != null && (bool)race.Track["nitroDisabled"]);
			message["selfHasFuel"] = self.Fuel;
			message["nitroTime"] = RaceCatalog["nitroTime"].DeepClone();
			message["nitroForceBonus"] = RaceCatalog["nitroForceBonus"].DeepClone();
			message["raceType"] = race.Type;
			if (other.Account == null)
			{
				message["isBot"] = true;
				message["otherID"] = other.Bot["id"].DeepClone();
				message["otherNetworkID"] = other.Bot["networkid"].DeepClone();
				message["otherNetworkInfo"] = new JsonObject { ["id"] = other.Bot["networkid"].DeepClone(), ["first_name"] = other.Bot["name"].DeepClone(), ["last_name"] = "", ["photo_small"] = "" };
				message["carOther"] = null;
				message["botParams"] = other.BotParams.DeepClone();
				message["otherHasNitro"] = false;
				return message;
			}
			message["otherID"] = other.Account.Id;
			message["otherNetworkID"] = other.Account.NetworkId;
			message["otherNetworkInfo"] = NetworkInfo(other.Account);
			message["carOther"] = other.Car.DeepClone();
			message["otherHasNitro"] = Gadget(other.Account, "gadget_nitro") != null;
			message["raceID"] = race.Id;
			message["raceHost"] = "127.0.0.1";
			message["racePort"] = mServer.Port;
			return message;
		}

		/// <summary>The account's gadget of that stringID, else null.</summary>
		private static JsonNode Gadget(Account account, string stringId)
		{
			return account.Inventory.FirstOrDefault(gadget => Str(gadget.AsObject(), "stringID") == stringId);
		}

		/// <summary>The Info of user.setInfo, else the name as first_name; with the pictures the client loads
		/// as avatars (photo_small, photo_medium), empty when unknown.</summary>
		private static JsonObject NetworkInfo(Account account)
		{
			JsonObject info = account.Info != null
				? (JsonObject)account.Info.DeepClone()
				: new JsonObject { ["id"] = account.NetworkId, ["networktype"] = account.NetworkType, ["first_name"] = account.Name, ["last_name"] = "" };
			info["photo_small"] ??= string.Empty;
			info["photo_medium"] ??= string.Empty;
			return info;
		}

		/// <summary>A race push goes over the player's race connection once it logged in, else over common.</summary>
		private void Push(Racer racer, JsonObject message)
		{
			Push(racer.Link != null && racer.Link.Account != null ? racer.Link : racer.Common, message);
		}

		private void AttachRace(Connection connection, string raceId)
		{
			Race race;
			if (mRacing.TryGetValue(connection.Account.Id, out race) && race.Id.ToString() == raceId)
			{
				Side(race, connection.Account).Link = connection;
			}
		}

		private static Racer Side(Race race, Account account)
		{
			return race.Sides[0].Account == account ? race.Sides[0] : race.Sides[1];
		}

		private static Racer Other(Race race, Account account)
		{
			return race.Sides[0].Account == account ? race.Sides[1] : race.Sides[0];
		}

		/// <summary>A bot with its car and its full-throttle run over the race distance.</summary>
		private static Racer BotRacer(JsonObject bot, int raceType)
		{
			JsonObject car = bot["car"].AsObject();
			double distance = raceType == 1 ? 1600 : 402;
			double maxSpeed = (double)car["maxSpeed"] / 3.6;
			double power = (double)car["enginePower"] * 735.5;
			double mass = (double)car["mass"];
			double v = 0, d = 0, before = 0, timeTo100 = 0;
			int time = 0;
			JsonArray log = new JsonArray(new JsonObject { ["time"] = 0, ["distance"] = 0.0, ["speed"] = 0.0 });
			while (d < distance)
			{
				double a = Math.Min(9.81 * 0.8, power / (mass * Math.Max(v, 1)));
				v = Math.Min(maxSpeed, v + a * 0.1);
				before = d;
				d += v * 0.1;
				time += 100;
				if (timeTo100 == 0 && v >= 100 / 3.6)
				{
					timeTo100 = time / 1000.0;
				}
				log.Add(new JsonObject { ["time"] = time, ["distance"] = Math.Round(d, 3), ["speed"] = Math.Round(v, 3) });
			}
			JsonObject botParams = (JsonObject)car.DeepClone();
			botParams["log"] = log;
			return new Racer
			{
				Bot = bot,
				Car = car,
				BotParams = botParams,
				Ready = true,
				// The bot's result is known at once, so it counts as finished first.
				Time = (int)Math.Round(time - 100 + 100 * (distance - before) / (d - before)),
				Speed = v,
				TimeTo100 = timeTo100,
			};
		}

		/// <summary>A pooled player gets a bot once the checks reach poolChecks.</summary>
		private string RaceCheck(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			Race race = mPool.Find(pooled => pooled.Sides[0].Account == account);
			if (race == null)
			{
				return mRacing.ContainsKey(account.Id) ? "ok" : "notInPool";
			}
			if ((Int(args, "time") ?? 0) < (int)RaceCatalog["poolChecks"])
			{
				return "ok";
			}
			mPool.Remove(race);
			Racer racer = race.Sides[0];
			string code = CanRace(race, racer);
			if (code != "ok")
			{
				Push(racer, new JsonObject { ["type"] = "race.start", ["errorCode"] = code });
				return "ok";
			}
			// The bot whose car is nearest in power.
			int power = Int(racer.Car, "enginePower") ?? 0;
			JsonObject bot = mCatalog["bots"].AsArray().OrderBy(b => Math.Abs((int)b["car"]["enginePower"] - power)).First().AsObject();
			race.Sides[1] = BotRacer(bot, race.Type);
			Begin(race);
			Push(racer, StartMessage(race, 0, new JsonObject { ["type"] = "race.start", ["errorCode"] = "ok" }));
			return "ok";
		}

		/// <summary>The race.go push goes out once every side is ready; a bot always is.</summary>
		private string RaceReady(Connection connection, JsonObject args, JsonObject reply)
		{
			Race race;
			if (!mRacing.TryGetValue(connection.Account.Id, out race))
			{
				return "notInRace";
			}
			Side(race, connection.Account).Ready = true;
			if (!race.Go && race.Sides.All(side => side.Ready))
			{
				race.Go = true;
				foreach (Racer racer in race.Sides.Where(side => side.Account != null))
				{
					Push(racer, new JsonObject { ["type"] = "race.go", ["errorCode"] = "ok" });
				}
			}
			return "ok";
		}

		/// <summary>Relayed to a live opponent; never answered (an empty race.report resets the opponent). A report with nitro uses up the player's nitro.</summary>
		private string RaceReport(Connection connection, JsonObject args, JsonObject reply)
		{
			Race race;
			if (mRacing.TryGetValue(connection.Account.Id, out race))
			{
				Racer self = Side(race, connection.Account);
				if (args["nitro"] != null && !self.Nitro)
				{
					self.Nitro = true;
					connection.Account.Inventory.Remove(Gadget(connection.Account, "gadget_nitro"));
				}
				Racer other = Other(race, connection.Account);
				if (other.Account != null)
				{
					Push(other, new JsonObject
					{
						["type"] = "race.report",
						["errorCode"] = "ok",
						["distance"] = args["distance"]?.DeepClone(),
						["speed"] = args["speed"]?.DeepClone(),
						["accel"] = args["accel"]?.DeepClone(),
					});
				}
			}
			return null;
		}

		private string RaceFinish(Connection connection, JsonObject args, JsonObject reply)
		{
			Race race;
			if (!mRacing.TryGetValue(connection.Account.Id, out race))
			{
				return "notInRace";
			}
			Racer self = Side(race, connection.Account);
			Racer other = Other(race, connection.Account);
			if (self.Time != null)
			{
				return "ok";
			}
			self.Time = Int(args, "time") ?? 0;
			self.Speed = Num(args, "speed") ?? 0;
			self.TimeTo100 = Num(args, "timeTo100kph") ?? 0;
			self.Order = ++mFinishOrder;
			if (other.Account != null)
			{
				Push(other, new JsonObject { ["type"] = "race.otherFinished", ["errorCode"] = "ok" });
			}
			if (other.Time != null)
			{
				Settle(race);
			}
			return "ok";
		}

		/// <summary>Both results are in: pays the winner, moves reputation and Elo, then pushes the results.</summary>
		private void Settle(Race race)
		{
			Racer[] sides = race.Sides;
			int winner = sides[0].Time < sides[1].Time || (sides[0].Time == sides[1].Time && sides[0].Order < sides[1].Order) ? 0 : 1;
			int[] ratings = sides.Select(side => side.Account != null ? side.Account.Elo : 1000).ToArray();
			int[] newRatings = { NewRating(ratings[0], ratings[1], winner == 0), NewRating(ratings[1], ratings[0], winner == 1) };
			int[] gains = { (int)RaceCatalog[winner == 0 ? "reputationWin" : "reputationLose"], (int)RaceCatalog[winner == 1 ? "reputationWin" : "reputationLose"] };
			int commission = race.Currency == 2 ? 0 : (int)RaceCatalog["commission"];
			for (int i = 0; i < 2; i++)
			{
				Account account = sides[i].Account;
				if (account == null)
				{
					continue;
				}
				int time = sides[i].Time.Value;
				mRacing.Remove(account.Id);
				account.Elo = newRatings[i];
				account.Reputation += gains[i];
				CountToday(account, gains[i], i == winner && race.Currency == 1 ? race.Bet * (100 - 2 * commission) / 100 : 0);
				account.Races++;
				account.Mileage += race.Type == 1 ? 1600 : 402;
				if (i == winner)
				{
					account.Wins++;
					CompetitionWin(account, sides[i].Car);
				}
				if (time > 0 && (account.BestTimes[race.Type] == 0 || time < account.BestTimes[race.Type]))
				{
					account.BestTimes[race.Type] = time;
				}
				if (i == winner)
				{
					// The stake back plus the other stake less twice the commission percent.
					Stake(race, account, race.Bet + race.Bet * (100 - 2 * commission) / 100);
				}
				if (race.Track != null && i == winner)
				{
					TrackResult(race.Track, sides[i]);
				}
				Racer other = sides[1 - i];
				Push(sides[i], new JsonObject
				{
					["type"] = "race.finished",
					["errorCode"] = "ok",
					["bet"] = new JsonArray(race.Bet, race.Bet),
					["betCurrency"] = race.Currency,
					["betCommission"] = new JsonArray(commission, commission),
					["cars"] = new JsonArray(sides[i].Car["name"].DeepClone(), other.Car["name"].DeepClone()),
					["enginePower"] = new JsonArray(sides[i].Car["enginePower"].DeepClone(), other.Car["enginePower"].DeepClone()),
					["resultTime"] = new JsonArray(time, other.Time.Value),
					["finishSpeed"] = new JsonArray(sides[i].Speed, other.Speed),
					["timeTo100kph"] = new JsonArray(sides[i].TimeTo100, other.TimeTo100),
					["reputation"] = new JsonArray(gains[i], gains[1 - i]),
					["isWinner"] = i == winner,
					["ratings"] = new JsonArray(ratings[i], ratings[1 - i]),
					["newRatings"] = new JsonArray(newRatings[i], newRatings[1 - i]),
					["nitroUsed"] = new JsonArray(sides[i].Nitro, other.Nitro),
					["fuelUsed"] = new JsonArray(sides[i].Fuel, other.Fuel),
				});
				if (sides[i].Fuel)
				{
					account.Inventory.Remove(Gadget(account, "gadget_fuel"));
				}
				CheckBadges(account, sides[i].Common);
				if (i == winner)
				{
					DailyWin(account);
				}
				if (other.Account != null)
				{
					AddLog(account, i == winner ? "raceWin" : "raceLose", race.Currency == 0 ? race.Bet : 0, other.Account);
				}
			}
		}

		private int NewRating(int rating, int other, bool won)
		{
			double expected = 1 / (1 + Math.Pow(10, (other - rating) / 400.0));
			return (int)Math.Round(rating + (int)RaceCatalog["eloK"] * ((won ? 1 : 0) - expected));
		}

		/// <summary>A won track race: pays a better medal than the player had, crowns a time better than anyone's, and keeps the player's best.</summary>
		private void TrackResult(JsonObject track, Racer racer)
		{
			Account account = racer.Account;
			int id = (int)track["id"];
			int time = racer.Time.Value;
			int had;
			account.TrackTimes.TryGetValue(id, out had);
			int medal = Medal(track, time);
			if (medal > Medal(track, had))
			{
				JsonObject reward = track["rewards"][medal - 1].AsObject();
				JsonObject push = new JsonObject { ["type"] = "track.reward", ["errorCode"] = "ok", ["medal"] = medal };
				int amountRU = Int(reward, "moneyRU") ?? 0;
				int amountEU = Int(reward, "moneyEU") ?? 0;
				account.MoneyRU += amountRU;
				account.MoneyEU += amountEU;
				CountToday(account, 0, amountEU);
				if (amountRU > 0)
				{
					push["amountRU"] = amountRU;
				}
				if (amountEU > 0)
				{
					push["amountEU"] = amountEU;
				}
				Push(racer, push);
			}
			int best;
			if (time > 0 && mAccounts.All(other => !other.TrackTimes.TryGetValue(id, out best) || time < best))
			{
				Push(racer, new JsonObject { ["type"] = "track.isKing", ["errorCode"] = "ok", ["trackID"] = id });
			}
			if (time > 0 && (had == 0 || time < had))
			{
				account.TrackTimes[id] = time;
			}
		}

		/// <summary>0 to 3: the best medal whose time (bronze, silver, gold) the finish time is at or under.</summary>
		private static int Medal(JsonObject track, int time)
		{
			int medal = 0;
			JsonArray medals = track["medals"].AsArray();
			for (int i = 0; i < medals.Count; i++)
			{
				if (time > 0 && time <= (int)medals[i])
				{
					medal = i + 1;
				}
			}
			return medal;
		}

		/// <summary>Leaves the pool, or a race not yet gone (the stakes and energy back, a live opponent gets race.broken).</summary>
		private string RaceStop(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			bool pooled = mPool.RemoveAll(waiting => waiting.Sides[0].Account == account) > 0;
			// A pending challenge is withdrawn as well, unless its challenger is racing.
			bool withdrawn = !mRacing.ContainsKey(account.Id) && mChallenges.Remove(account.Id);
			if (pooled || withdrawn)
			{
				return "ok";
			}
			Race race;
			if (!mRacing.TryGetValue(account.Id, out race))
			{
				return "notInRace";
			}
			if (race.Go)
			{
				return "waitingCannotStop";
			}
			CallOff(race, account);
			return "ok";
		}

		/// <summary>Gives each player his stake and energy back and ends the race; the account's live opponent gets race.broken.</summary>
		private void CallOff(Race race, Account account)
		{
			int max = (int)mCatalog["energy"]["max"];
			foreach (Racer racer in race.Sides.Where(side => side.Account != null))
			{
				racer.Account.Energy = Math.Min(max, Energy(racer.Account) + (int)mCatalog["energy"]["race"]);
				Stake(race, racer.Account, race.Bet);
				mRacing.Remove(racer.Account.Id);
				if (racer.Account != account)
				{
					Push(racer, new JsonObject { ["type"] = "race.broken", ["errorCode"] = "ok" });
				}
			}
		}

		/// <summary>A racer whose common or race link logs out or closes before the result calls his race off.</summary>
		private void LeaveRace(Connection connection)
		{
			Race race;
			if (connection.Account != null && mRacing.TryGetValue(connection.Account.Id, out race)
				&& (Side(race, connection.Account).Common == connection || Side(race, connection.Account).Link == connection))
			{
				CallOff(race, connection.Account);
			}
		}

		/// <summary>The catalog tracks with this player's medal, and each track's king: the best time anyone has there.</summary>
		private string TrackGet(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonArray tracks = new JsonArray();
			JsonArray kings = new JsonArray();
			foreach (JsonNode node in mCatalog["tracks"].AsArray())
			{
				JsonObject track = (JsonObject)node.DeepClone();
				int id = (int)track["id"];
				int time;
				connection.Account.TrackTimes.TryGetValue(id, out time);
				track["medal"] = Medal(track, time);
				tracks.Add(track);
				Account king = mAccounts.Where(a => a.TrackTimes.ContainsKey(id)).OrderBy(a => a.TrackTimes[id]).FirstOrDefault();
				if (king != null)
				{
					kings.Add(new JsonObject
					{
						["trackID"] = id,
						["networkid"] = king.NetworkId,
						["networktype"] = king.NetworkType,
						["networkinfo"] = NetworkInfo(king),
						["level"] = king.Level,
						["resultTime"] = king.TrackTimes[id],
					});
				}
			}
			reply["tracks"] = tracks;
			reply["kings"] = kings;
			return "ok";
		}

		/// <summary>A championship race against the track's bot, free, pushed as race.start after the reply.</summary>
		private string TrackStart(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			JsonObject track = FindItem("tracks", "id", Int(args, "trackID"));
			if (track == null)
			{
				return "noSuchTrack";
			}
			if (account.Level < (int)track["minLevel"])
			{
				return "notEnoughReputation";
			}
			Race race = new Race { Type = (int)track["type"], Currency = 2, Track = track };
			race.Sides[0] = new Racer { Account = account, Common = connection };
			string code = CanRace(race, race.Sides[0]);
			if (code != "ok")
			{
				return code;
			}
			mPool.RemoveAll(pooled => pooled.Sides[0].Account == account);
			mChallenges.Remove(account.Id);
			race.Sides[1] = BotRacer(FindItem("bots", "id", Int(track, "bot")), race.Type);
			Begin(race);
			Push(race.Sides[0], StartMessage(race, 0, new JsonObject { ["type"] = "race.start", ["errorCode"] = "ok" }));
			return "ok";
		}

		/// <summary>The account's common connection while it is logged in there, else null.</summary>
		private Connection Online(Account account)
		{
			Connection connection;
			return account != null && mCommon.TryGetValue(account.Id, out connection) && connection.Account == account && connection.Role == "common" ? connection : null;
		}

		/// <summary>Challenges the player of networkid and networktype; he gets race.challenged, and a new challenge replaces the older one.</summary>
		private string RaceChallenge(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			Account target = FindByNetwork(Str(args, "networktype") ?? string.Empty, Str(args, "networkid"));
			Connection targetCommon = Online(target);
			if (targetCommon == null || target == account)
			{
				return "userNotOnline";
			}
			Race challenge = NewRace(connection, args);
			challenge.Opponent = target.Id;
			string code = CanRace(challenge, challenge.Sides[0]);
			if (code != "ok")
			{
				return code;
			}
			challenge.Id = mNextChallengeId++;
			mChallenges[account.Id] = challenge;
			JsonObject info = NetworkInfo(account);
			Push(targetCommon, new JsonObject
			{
				["type"] = "race.challenged",
				["errorCode"] = "ok",
				["challengeID"] = challenge.Id,
				["raceType"] = challenge.Type,
				["bet"] = challenge.Bet,
				["betCurrency"] = challenge.Currency,
				["networkid"] = account.NetworkId,
				["networktype"] = account.NetworkType,
				["name"] = (Str(info, "first_name") + " " + Str(info, "last_name")).Trim(),
				["networkinfo"] = info,
			});
			AddLog(target, "challenge", 0, account);
			return "ok";
		}

		/// <summary>The challenge of the echoed challengeID made to this player, else null; it goes with the challenger's closed connection.</summary>
		private Race FindChallenge(Connection connection, JsonObject args)
		{
			int? id = Int(args, "challengeID");
			Race challenge = mChallenges.Values.FirstOrDefault(pending => pending.Id == id && pending.Opponent == connection.Account.Id);
			// Closed() clears the connection's Account but leaves its Role; user.logout clears both.
			Connection common = challenge?.Sides[0].Common;
			if (common != null && common.Account == null && common.Role != null)
			{
				mChallenges.Remove(challenge.Sides[0].Account.Id);
				return null;
			}
			return challenge;
		}

		/// <summary>Starts the challenge as a live race, as the pool pairs two players.</summary>
		private string RaceAccept(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			Race challenge = FindChallenge(connection, args);
			if (challenge == null)
			{
				return "notChallenger";
			}
			Racer challenger = challenge.Sides[0];
			challenger.Common = Online(challenger.Account);
			if (challenger.Common == null)
			{
				return "challengerNotOnline";
			}
			if (mRacing.ContainsKey(challenger.Account.Id) || mPool.Exists(pooled => pooled.Sides[0].Account == challenger.Account))
			{
				return "challengerNotIdle";
			}
			Racer accepter = new Racer { Account = account, Common = connection };
			string code = CanRace(challenge, accepter);
			if (code != "ok")
			{
				return code;
			}
			mChallenges.Remove(challenger.Account.Id);
			code = CanRace(challenge, challenger);
			if (code != "ok")
			{
				// The challenger can no longer pay: his start fails.
				Push(challenger, new JsonObject { ["type"] = "race.start", ["errorCode"] = code });
				return "challengerNotIdle";
			}
			mChallenges.Remove(account.Id);
			mPool.RemoveAll(pooled => pooled.Sides[0].Account == account);
			challenge.Sides[1] = accepter;
			Begin(challenge);
			Push(challenger, StartMessage(challenge, 0, new JsonObject { ["type"] = "race.start", ["errorCode"] = "ok" }));
			Push(accepter, StartMessage(challenge, 1, new JsonObject { ["type"] = "race.start", ["errorCode"] = "ok" }));
			return "ok";
		}

		/// <summary>Drops the challenge; a challenger still logged in gets race.refused.</summary>
		private string RaceRefuse(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			Race challenge = FindChallenge(connection, args);
			if (challenge != null)
			{
				Account challenger = challenge.Sides[0].Account;
				mChallenges.Remove(challenger.Id);
				Connection common = Online(challenger);
				if (common != null)
				{
					Push(common, new JsonObject { ["type"] = "race.refused", ["errorCode"] = "ok", ["networkid"] = account.NetworkId, ["name"] = account.Name });
				}
			}
			return "ok";
		}
	}
}
