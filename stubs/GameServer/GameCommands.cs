// Stand-in of the game's servers: the game commands, answered from the players kept in memory and
// the catalog (catalog.json beside this file). Each reply carries "type" (the command),
// "errorCode" ("ok" or an error code the client handles) and echoes "_clientTime".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TunerLife.GameServer
{
	/// <summary>One client link; Role is "common", "chat" or "race" once logged in.</summary>
	internal sealed class Connection
	{
		private readonly Action<string> mSend;

		public Connection(Action<string> send)
		{
			mSend = send;
		}

		public Account Account;
		public string Role;

		public void Send(JsonObject message)
		{
			mSend(message.ToJsonString());
		}
	}

	internal sealed class Account
	{
		public int Id;
		public string Name;
		public string Password;
		public string NetworkType;
		public string NetworkId;
		public string Platform;
		public string Lang;
		public int Gender;
		public int MoneyRU;
		public int MoneyEU;
		public int Reputation;
		public int Energy;
		/// <summary>Since when the energy below the maximum has been refilling.</summary>
		public DateTime EnergyTime;
		public int Level;
		public int LoginCount;
		public bool HasPayed;
		/// <summary>The network ("VK", "OD", "FB") this account is linked to and must log in through; set by hand in server.json.</summary>
		public string LinkedNetwork = null;
		public bool Idle;
		public JsonNode TutorialStage = new JsonObject();
		public JsonObject Info;
		public DateTime? LastDailyMoney;
		/// <summary>The UTC day of the last paid wall post.</summary>
		public DateTime? LastWallPost;
		public JsonArray Cars = new JsonArray();
		public int CarSlots;
		public int CurrentCarId;
		public int NextCarId = 1;
		public JsonArray Inventory = new JsonArray();
		public HashSet<int> UnlockedCars = new HashSet<int>();
		public int Elo = 1000;
		/// <summary>The best finish time in ms per race type (0 = 402 m, 1 = 1600 m); 0 is none yet.</summary>
		public int[] BestTimes = new int[2];
		/// <summary>The best finish time in ms per championship track id.</summary>
		public Dictionary<int, int> TrackTimes = new Dictionary<int, int>();
		/// <summary>The itemids of the paints and wheels bought.</summary>
		public HashSet<int> Parts = new HashSet<int>();
		/// <summary>The last customize.getKey key, good for one upload or delete of a drawing; null once used.</summary>
		public string UploadKey;
		/// <summary>The UTC day that EuroToday (EUR won in races and the lottery), ReputationToday and WinsToday (races won, for the daily quest) count.</summary>
		public DateTime GainsDay;
		public int EuroToday;
		public int ReputationToday;
		public int WinsToday;
		/// <summary>When the lottery's free turn was last used; null is never.</summary>
		public DateTime? FreeTurnTime;
		/// <summary>May chat.mute others; set by hand in server.json.</summary>
		public bool IsModerator;
		/// <summary>Has joined the game's group in the network, which user.checkGroupJoined asks; set by hand in server.json.</summary>
		public bool GroupJoined = false;
		/// <summary>The group quest is done and paid.</summary>
		public bool GroupQuestDone;
		/// <summary>Until when chat.say answers "muted"; null is never muted.</summary>
		public DateTime? MutedUntil;
		/// <summary>When the account was made; one kept from before counts from its first load with this field.</summary>
		public DateTime Registered = DateTime.UtcNow;
		/// <summary>The races settled, those won, and the metres driven in them; counted by RaceCommands.</summary>
		public int Races;
		public int Wins;
		public int Mileage;
		/// <summary>The badge level last announced per badge stringID.</summary>
		public Dictionary<string, int> BadgeLevels = new Dictionary<string, int>();
		/// <summary>Races won in the competition that began at CompetitionStart.</summary>
		public int CompetitionWins;
		public DateTime CompetitionStart;
		/// <summary>The UTC day that the garage action counts below are for.</summary>
		public DateTime GarageDay;
		public int MoneyReceivedToday;
		public int BeerSentToday;
		public int BeerReceivedToday;
		/// <summary>Until when the account is premium; null is never.</summary>
		public DateTime? PremiumUntil;
		/// <summary>The purchase tokens already credited by payment/google.notify.</summary>
		public HashSet<string> Payments = new HashSet<string>();
		/// <summary>When the account last logged in to common; a test may set it back.</summary>
		public DateTime LastLogin = DateTime.UtcNow;
		/// <summary>The invitations the player reported sent (invite.sent).</summary>
		public int InvitesSent;
		/// <summary>What others did to the player, newest first, at most 100: {id, type, date (unix seconds), value, other (account id)}.</summary>
		public JsonArray Log = new JsonArray();
	}

	internal sealed partial class GameCommands
	{
		/// <summary>Fills the reply and returns its errorCode; null sends no reply.</summary>
		private delegate string Handler(Connection connection, JsonObject args, JsonObject reply);

		private readonly GameServer mServer;
		private readonly JsonObject mCatalog;
		private readonly Dictionary<string, Handler> mHandlers;
		private readonly HashSet<string> mWithoutLogin = new HashSet<string> { "user.login", "user.register", "user.ping", "user.logout", "common/user.logout" };
		private readonly List<Account> mAccounts = new List<Account>();
		private readonly object mLock = new object();
		/// <summary>Messages to send once the handler's reply is out, in order.</summary>
		private readonly List<KeyValuePair<Connection, JsonObject>> mPushes = new List<KeyValuePair<Connection, JsonObject>>();
		private int mNextId = 1001;

		public GameCommands(GameServer server)
		{
			mServer = server;
			using (Stream stream = typeof(GameCommands).Assembly.GetManifestResourceStream("catalog.json"))
			{
				mCatalog = JsonNode.Parse(stream).AsObject();
			}
			mHandlers = new Dictionary<string, Handler>
			{
				{ "user.login", Login },
				{ "user.register", Register },
				{ "user.setInfo", SetInfo },
				{ "user.dailyMoney", DailyMoney },
				{ "user.setTutorialStage", (c, a, r) => { c.Account.TutorialStage = a["stage"]?.DeepClone() ?? new JsonObject(); return "ok"; } },
				{ "user.ping", Ok },
				{ "activity.active", (c, a, r) => { c.Account.Idle = false; return "ok"; } },
				{ "activity.idle", (c, a, r) => { c.Account.Idle = true; return "ok"; } },
				{ "user.logout", Logout },
				{ "common/user.logout", Logout },
				{ "user.info", UserInfo },
				{ "shop.get", ShopGet },
				{ "shop.buy", ShopBuy },
				{ "shop.buyCarSlot", ShopBuyCarSlot },
				{ "shop.unlock", ShopUnlock },
				{ "user.setCurrentCar", SetCurrentCar },
				{ "customize.buyMomentBonus", BuyMomentBonus },
				{ "customize.resetMomentBonus", (c, a, r) => Tune(c, car => { car["momentBonus"] = 0; return "ok"; }) },
				{ "customize.buyRPM", BuyRPM },
				{ "customize.setRPM", SetRPM },
				{ "customize.setMaxSpeed", SetMaxSpeed },
				{ "garage.install", GarageInstall },
				{ "customize.setDisks", SetDisks },
				{ "customize.getKey", GetKey },
				{ "chat.getChannels", ChatGetChannels },
			};
			AddRaceHandlers();
			AddPartyHandlers();
			AddChatHandlers();
			AddProfileHandlers();
			AddWalletHandlers();
			AddPdaHandlers();
		}

		private sealed class State
		{
			public int NextId;
			public List<Account> Accounts;
		}

		private static readonly JsonSerializerOptions StateOptions = new JsonSerializerOptions { IncludeFields = true };

		public void Load(string path)
		{
			if (path == null || !File.Exists(path)) return;
			State state = JsonSerializer.Deserialize<State>(File.ReadAllText(path), StateOptions);
			lock (mLock)
			{
				mNextId = state.NextId;
				mAccounts.Clear();
				mAccounts.AddRange(state.Accounts);
			}
		}

		/// <summary>Written aside and moved in place, so a reader of the file never finds it half written.</summary>
		private void Save()
		{
			if (mServer.StatePath == null) return;
			string written = mServer.StatePath + ".new";
			File.WriteAllText(written, JsonSerializer.Serialize(new State { NextId = mNextId, Accounts = mAccounts }, StateOptions));
			File.Move(written, mServer.StatePath, true);
		}

		/// <summary>Answers one message; called in arrival order per connection, so replies keep request order.</summary>
		public void Handle(Connection connection, string json)
		{
			JsonObject request;
			try
			{
				request = JsonNode.Parse(json) as JsonObject;
			}
			catch (JsonException)
			{
				request = null;
			}
			if (request == null)
			{
				connection.Send(new JsonObject { ["type"] = "error", ["errorCode"] = "badRequest" });
				return;
			}

			string command = Str(request, "type") ?? string.Empty;
			JsonObject reply = new JsonObject { ["type"] = command, ["errorCode"] = "ok" };
			string code;
			lock (mLock)
			{
				Handler handler;
				if (!mHandlers.TryGetValue(command, out handler))
				{
					code = "unknownCommand";
				}
				else if (connection.Account == null && !mWithoutLogin.Contains(command))
				{
					code = "notLoggedIn";
				}
				else
				{
					try
					{
						code = handler(connection, request, reply);
					}
					catch (Exception e)
					{
						mServer.WriteLog("[game] " + command + " failed: " + e);
						code = "serverError";
					}
					Save();
				}
			}
			reply["errorCode"] = code;
			JsonNode clientTime;
			if (request.TryGetPropertyValue("_clientTime", out clientTime) && clientTime != null)
			{
				reply["_clientTime"] = clientTime.DeepClone();
			}
			mServer.WriteLog("[" + (connection.Role ?? "new") + "] " + command + " -> " + (code ?? "no reply"));
			lock (mLock)
			{
				try
				{
					if (code != null)
					{
						connection.Send(reply);
					}
				}
				finally
				{
					SendPushes();
				}
			}
		}

		/// <summary>Queues a message for a connection; it goes out after the current reply.</summary>
		private void Push(Connection connection, JsonObject message)
		{
			mPushes.Add(new KeyValuePair<Connection, JsonObject>(connection, message));
		}

		private void SendPushes()
		{
			foreach (KeyValuePair<Connection, JsonObject> push in mPushes)
			{
				mServer.WriteLog("[push] " + push.Value["type"] + " -> " + push.Key.Account?.Id);
				try
				{
					push.Key.Send(push.Value);
				}
				catch (Exception)
				{
					// A closed connection misses its pushes.
				}
			}
			mPushes.Clear();
		}

		public void Closed(Connection connection)
		{
			lock (mLock)
			{
				LeaveRace(connection);
				connection.Account = null;
				mChatChannels.Remove(connection);
				mPool.RemoveAll(race => race.Sides[0].Common == connection);
				SendPushes();
				Save();
			}
		}

		#region Log-in and account

		private string Login(Connection connection, JsonObject args, JsonObject reply)
		{
			if (args.ContainsKey("raceID"))
			{
				string code = LoginById(connection, args, "race");
				if (code == "ok")
				{
					AttachRace(connection, Str(args, "raceID"));
				}
				return code;
			}
			string name = Str(args, "name");
			if (name == null && args.ContainsKey("id"))
			{
				string code = LoginById(connection, args, "chat");
				if (code == "ok")
				{
					AttachChat(connection);
				}
				return code;
			}

			// "$AN$" with loginNetworkID looks the player up by network; a plain name is the account name.
			Match network = Regex.Match(name ?? string.Empty, @"^\$(\w+)\$$");
			Account account = network.Success
				? FindByNetwork(network.Groups[1].Value, Str(args, "loginNetworkID"))
				: mAccounts.Find(a => a.Name == name);
			if (account == null)
			{
				return "userNotFound";
			}
			if (!string.Equals(account.Password, Str(args, "password"), StringComparison.OrdinalIgnoreCase))
			{
				return "wrongPassword";
			}
			if (!string.IsNullOrEmpty(account.LinkedNetwork))
			{
				reply["networktype"] = account.LinkedNetwork;
				return "userLinked";
			}

			connection.Account = account;
			connection.Role = "common";
			account.LoginCount++;
			account.Lang = Str(args, "lang") ?? account.Lang;
			account.Platform = Str(args, "platform") ?? account.Platform;
			account.Idle = false;

			reply["id"] = account.Id;
			reply["name"] = account.Name;
			reply["loginCount"] = account.LoginCount;
			reply["tutorialStage"] = account.TutorialStage.DeepClone();
			reply["hasPayed"] = account.HasPayed;
			reply["chatHost"] = "127.0.0.1";
			reply["chatPort"] = mServer.Port;
			// Inside the reply the client dispatches these before the login itself, and picks them up
			// once the login is handled: the running events, the daily money once a day, and the
			// come-back money after a day or more away.
			JsonArray notify = new JsonArray(new JsonObject { ["type"] = "calendar.events", ["errorCode"] = "ok", ["list"] = mCatalog["calendar"].DeepClone() });
			JsonObject daily = GrantDailyMoney(account);
			if (daily != null)
			{
				notify.Add(daily);
			}
			if (DateTime.UtcNow - account.LastLogin >= TimeSpan.FromDays(1))
			{
				JsonObject comeback = mCatalog["moneyOnReturn"].AsObject();
				account.MoneyRU += (int)comeback["moneyRU"];
				account.MoneyEU += (int)comeback["moneyEU"];
				notify.Add(new JsonObject
				{
					["type"] = "user.moneyOnReturn",
					["errorCode"] = "ok",
					["amountRU"] = (int)comeback["moneyRU"],
					["amountEU"] = (int)comeback["moneyEU"],
					["moneyRU"] = account.MoneyRU,
					["moneyEU"] = account.MoneyEU,
				});
			}
			reply["serverNotify"] = notify;
			account.LastLogin = DateTime.UtcNow;
			return "ok";
		}

		/// <summary>The chat and race servers' log-in: the user id and the same password, no name.</summary>
		private string LoginById(Connection connection, JsonObject args, string role)
		{
			int? id = Int(args, "id");
			Account account = mAccounts.Find(a => a.Id == id);
			if (account == null)
			{
				return "userNotFound";
			}
			if (!string.Equals(account.Password, Str(args, "password"), StringComparison.OrdinalIgnoreCase))
			{
				return "wrongPassword";
			}
			connection.Account = account;
			connection.Role = role;
			JsonObject info = args["info"] as JsonObject;
			if (info != null)
			{
				account.Info = (JsonObject)info.DeepClone();
			}
			return "ok";
		}

		private string Register(Connection connection, JsonObject args, JsonObject reply)
		{
			string name = Str(args, "name");
			string networkType = Str(args, "networktype") ?? string.Empty;
			string networkId = Str(args, "networkid") ?? string.Empty;
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(Str(args, "password")))
			{
				return "badParameters";
			}
			if (networkId.Length > 0 && FindByNetwork(networkType, networkId) != null)
			{
				return "networkidExists";
			}
			if (mAccounts.Exists(a => a.Name == name))
			{
				return "nameExists";
			}

			JsonObject start = mCatalog["start"].AsObject();
			mAccounts.Add(new Account
			{
				Id = mNextId++,
				Name = name,
				Password = Str(args, "password"),
				NetworkType = networkType,
				NetworkId = networkId,
				Gender = Int(args, "gender") ?? 0,
				Platform = Str(args, "platform"),
				MoneyRU = (int)start["moneyRU"],
				MoneyEU = (int)start["moneyEU"],
				Reputation = (int)start["reputation"],
				Energy = (int)start["energy"],
				CarSlots = (int)start["carSlots"],
				Level = 1,
				HasPayed = false,
			});
			return "ok";
		}

		private string Logout(Connection connection, JsonObject args, JsonObject reply)
		{
			LeaveRace(connection);
			connection.Account = null;
			connection.Role = null;
			return "ok";
		}

		private string SetInfo(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonObject data = args["data"] as JsonObject;
			if (data == null)
			{
				return "badParameters";
			}
			connection.Account.Info = (JsonObject)data.DeepClone();
			return "ok";
		}

		private string DailyMoney(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonObject daily = GrantDailyMoney(connection.Account);
			if (daily == null)
			{
				return "alreadyReceived";
			}
			foreach (KeyValuePair<string, JsonNode> field in daily)
			{
				if (field.Key != "type" && field.Key != "errorCode")
				{
					reply[field.Key] = field.Value.DeepClone();
				}
			}
			return "ok";
		}

		/// <summary>Once per UTC day: adds the daily money and returns the user.dailyMoney message, else null.</summary>
		private JsonObject GrantDailyMoney(Account account)
		{
			DateTime today = DateTime.UtcNow.Date;
			if (account.LastDailyMoney == today)
			{
				return null;
			}
			account.LastDailyMoney = today;
			JsonObject daily = mCatalog["dailyMoney"].AsObject();
			int amountRU = (int)daily["moneyRU"];
			int amountEU = (int)daily["moneyEU"];
			account.MoneyRU += amountRU;
			account.MoneyEU += amountEU;
			return new JsonObject
			{
				["type"] = "user.dailyMoney",
				["errorCode"] = "ok",
				["amountRU"] = amountRU,
				["amountEU"] = amountEU,
				["moneyRU"] = account.MoneyRU,
				["moneyEU"] = account.MoneyEU,
			};
		}

		/// <summary>The account's energy, a point back every refillSeconds while below the maximum.</summary>
		private int Energy(Account account)
		{
			JsonObject energy = mCatalog["energy"].AsObject();
			int max = (int)energy["max"];
			int refill = (int)energy["refillSeconds"];
			DateTime now = DateTime.UtcNow;
			if (account.Energy >= max)
			{
				account.EnergyTime = now;
				return account.Energy;
			}
			int points = (int)((now - account.EnergyTime).TotalSeconds / refill);
			account.Energy = Math.Min(max, account.Energy + points);
			account.EnergyTime = account.EnergyTime.AddSeconds(points * refill);
			return account.Energy;
		}

		private string UserInfo(Connection connection, JsonObject args, JsonObject reply)
		{
			int? id = Int(args, "id");
			string networkId = Str(args, "networkid");
			string networkType = Str(args, "networktype");
			Account account;
			if (id != null)
			{
				account = mAccounts.Find(a => a.Id == id);
			}
			else if (!string.IsNullOrEmpty(networkId))
			{
				account = FindByNetwork(networkType, networkId);
			}
			else
			{
				account = connection.Account;
			}

			if (account == null)
			{
				// Echoed so the client can tell which lookup failed.
				foreach (string key in new[] { "id", "networkid", "networktype" })
				{
					if (args[key] != null)
					{
						reply[key] = args[key].DeepClone();
					}
				}
				return "noSuchUser";
			}

			bool own = account == connection.Account;
			reply["name"] = account.Name;
			reply["id"] = account.Id;
			reply["infoUID"] = account.Id;
			reply["networkid"] = account.NetworkId;
			reply["networktype"] = account.NetworkType;
			reply["gender"] = account.Gender;
			reply["level"] = account.Level;
			reply["reputation"] = account.Reputation;
			reply["energy"] = Energy(account);
			reply["isModerator"] = account.IsModerator;
			reply["isPremium"] = PremiumLeft(account) > 0;
			reply["premiumLeft"] = PremiumLeft(account);
			CarSummary(account, reply);
			reply["cars"] = account.Cars.DeepClone();
			reply["inventory"] = account.Inventory.DeepClone();
			reply["moneyRU"] = account.MoneyRU;
			reply["moneyEU"] = account.MoneyEU;
			if (own)
			{
				reply["variables"] = new JsonArray();
				reply["carSlotPrice"] = mCatalog["carSlotPrice"].DeepClone();
				reply["grade3minPower"] = mCatalog["grade3minPower"].DeepClone();
				reply["parts"] = new JsonArray(account.Parts.Select(id => (JsonNode)id).ToArray());
			}
			return "ok";
		}

		private string SetCurrentCar(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			JsonObject car = FindCar(account, Int(args, "id"));
			if (car == null)
			{
				return "noSuchCar";
			}
			account.CurrentCarId = (int)car["id"];
			CarSummary(account, reply);
			return "ok";
		}

		/// <summary>The current car's fields of user.info; without one carName is empty and carID absent, so the client sees no car.</summary>
		private static void CarSummary(Account account, JsonObject reply)
		{
			JsonObject car = FindCar(account, account.CurrentCarId);
			if (car == null)
			{
				reply["carName"] = string.Empty;
				reply["carPower"] = 0;
				return;
			}
			reply["currentCarID"] = car["id"].DeepClone();
			reply["carID"] = car["modelID"].DeepClone();
			reply["carName"] = car["name"].DeepClone();
			reply["carPower"] = Gadget(account, "gadget_fuel") != null ? Num(car, "enginePower") * FuelPower : car["enginePower"].DeepClone();
			reply["carColorID"] = car["colorID"].DeepClone();
			reply["carDiskID"] = car["diskID"].DeepClone();
			reply["carVinylID"] = car["vinylID"].DeepClone();
			reply["carVinylSet"] = car["vinylSet"].DeepClone();
		}

		private static JsonObject FindCar(Account account, int? id)
		{
			foreach (JsonNode car in account.Cars)
			{
				if ((int)car["id"] == id)
				{
					return car.AsObject();
				}
			}
			return null;
		}

		#endregion

		#region Shop

		/// <summary>No groupID: the groups. With groupID: that group's items under the group's name.</summary>
		private string ShopGet(Connection connection, JsonObject args, JsonObject reply)
		{
			int? groupId = Int(args, "groupID");
			JsonArray groups = mCatalog["groups"].AsArray();
			if (groupId == null)
			{
				reply["groups"] = groups.DeepClone();
				return "ok";
			}

			JsonNode group = null;
			foreach (JsonNode candidate in groups)
			{
				if ((int)candidate["id"] == groupId)
				{
					group = candidate;
				}
			}
			if (group == null)
			{
				return "noSuchGroup";
			}
			string name = (string)group["name"];
			JsonArray items = (mCatalog[name] ?? new JsonArray()).DeepClone().AsArray();
			if (name == "cars")
			{
				foreach (JsonNode car in items)
				{
					car["isLocked"] = IsLocked(connection.Account, car);
				}
			}
			reply["groupID"] = groupId;
			reply["offset"] = Int(args, "offset") ?? 0;
			reply[name] = items;
			return "ok";
		}

		private string ShopBuy(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			int? itemId = Int(args, "id");
			JsonObject car = FindItem("cars", "itemid", itemId);
			JsonObject style = FindItem("colors", "itemid", itemId) ?? FindItem("disks", "itemid", itemId);
			JsonObject item = car ?? style ?? FindItem("gadgets", "itemid", itemId);
			if (item == null)
			{
				return "noSuchItem";
			}
			JsonObject attrs = item["attrs"].AsObject();
			int priceRU = Int(attrs, "priceRU") ?? 0;
			int priceEU = Int(attrs, "priceEU") ?? 0;

			if (car == null)
			{
				// A paint or wheels is bought once.
				if (style != null && account.Parts.Contains(itemId.Value))
				{
					return "ok";
				}
				if (!Pay(account, priceRU, priceEU))
				{
					return "notEnoughMoney";
				}
				if (style != null)
				{
					account.Parts.Add(itemId.Value);
					return "ok";
				}
				if (Str(item, "stringID") == "gadget_coffee")
				{
					account.Energy = (int)mCatalog["energy"]["max"];
				}
				AddGadget(account, item);
				return "ok";
			}

			if (account.Level < (Int(attrs, "minReputationLevel") ?? 0) && !account.UnlockedCars.Contains((int)car["id"]))
			{
				return "notEnoughReputation";
			}
			if (account.Cars.Count >= account.CarSlots)
			{
				return "tooManyCars";
			}
			if (!Pay(account, priceRU, priceEU))
			{
				return "notEnoughMoney";
			}
			int maxSpeed = (int)car["maxSpeed"];
			int engineMoment = (int)car["engineMoment"];
			JsonObject owned = new JsonObject
			{
				["id"] = account.NextCarId++,
				["modelID"] = (int)attrs["carID"],
				["name"] = (string)car["name"],
				["colorID"] = 1,
				["diskID"] = 1,
				["vinylID"] = 0,
				["vinylSet"] = false,
				["maxSpeed"] = maxSpeed,
				["modelMaxSpeed"] = maxSpeed,
				["enginePower"] = (int)car["enginePower"],
				["engineMoment"] = engineMoment,
				["mass"] = (int)car["mass"],
				["momentBase"] = engineMoment,
				["momentModel"] = engineMoment,
				["momentBonus"] = 0,
				["momentMax"] = engineMoment * 1.2,
				["momentAbsoluteMax"] = engineMoment * 1.5,
				["rpmMax"] = 6000,
				["rpmMaxModel"] = 6000,
				["rpmMaxMax"] = 0,
				["priceRU"] = priceRU,
				["priceEU"] = priceEU,
			};
			int reputation = Int(attrs, "reputation") ?? 0;
			account.Reputation += reputation;
			CountToday(account, reputation, 0);
			account.Cars.Add(owned);
			if (account.Cars.Count == 1)
			{
				account.CurrentCarId = (int)owned["id"];
			}
			return "ok";
		}

		private string ShopBuyCarSlot(Connection connection, JsonObject args, JsonObject reply)
		{
			if (!Pay(connection.Account, 0, (int)mCatalog["carSlotPrice"]))
			{
				return "notEnoughMoney";
			}
			connection.Account.CarSlots++;
			return "ok";
		}

		private string ShopUnlock(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			JsonObject car = FindItem("cars", "itemid", Int(args, "id"));
			if (car == null)
			{
				return "noSuchItem";
			}
			if (!IsLocked(account, car))
			{
				return "ok";
			}
			JsonObject attrs = car["attrs"].AsObject();
			int? parentId = Int(attrs, "parentID");
			JsonObject parent = parentId == null ? null : FindItem("cars", "id", parentId);
			if (parent != null && IsLocked(account, parent))
			{
				return "parentLocked";
			}
			if (!Pay(account, 0, (int)attrs["shopUnlockMoneyEU"]))
			{
				return "notEnoughMoney";
			}
			account.UnlockedCars.Add((int)car["id"]);
			return "ok";
		}

		/// <summary>Puts a gadget into the inventory, which keeps each one bought.</summary>
		private static void AddGadget(Account account, JsonObject gadget)
		{
			account.Inventory.Add(gadget.DeepClone());
		}

		/// <summary>A car with an unlock price stays locked until this player unlocks it.</summary>
		private static bool IsLocked(Account account, JsonNode car)
		{
			return Int(car["attrs"].AsObject(), "shopUnlockMoneyEU") > 0 && !account.UnlockedCars.Contains((int)car["id"]);
		}

		private JsonObject FindItem(string group, string key, int? value)
		{
			foreach (JsonNode item in mCatalog[group].AsArray())
			{
				if (Int(item.AsObject(), key) == value)
				{
					return item.AsObject();
				}
			}
			return null;
		}

		/// <summary>Takes the price if the account has it: priceRU in RU when above 0, else priceEU in EU.</summary>
		private static bool Pay(Account account, int priceRU, int priceEU)
		{
			if (priceRU > 0)
			{
				if (account.MoneyRU < priceRU)
				{
					return false;
				}
				account.MoneyRU -= priceRU;
				return true;
			}
			if (account.MoneyEU < priceEU)
			{
				return false;
			}
			account.MoneyEU -= priceEU;
			return true;
		}

		#endregion

		#region Tuning under the hood

		/// <summary>Changes the current car and answers the change's code; no car is noSuchCar.</summary>
		private static string Tune(Connection connection, Func<JsonObject, string> change)
		{
			JsonObject car = FindCar(connection.Account, connection.Account.CurrentCarId);
			return car == null ? "noSuchCar" : change(car);
		}

		/// <summary>A running sale's params for the event type, else null.</summary>
		private JsonObject Sale(string type)
		{
			foreach (JsonNode info in mCatalog["calendar"].AsArray())
			{
				if (Str(info.AsObject(), "type") == type)
				{
					return info["params"].AsObject();
				}
			}
			return null;
		}

		/// <summary>A chip raises the torque bonus by a step, as far as the car's maximum torque allows.</summary>
		private string BuyMomentBonus(Connection connection, JsonObject args, JsonObject reply)
		{
			return Tune(connection, car => {
				JsonObject tuning = mCatalog["tuning"].AsObject();
				double bonus = Num(car, "momentBonus") ?? 0;
				double maxBonus = Math.Round(((Num(car, "momentMax") ?? 0) / (Num(car, "momentBase") ?? 1) - 1) * 100, 2);
				if (bonus >= maxBonus)
				{
					return "maxAmountReached";
				}
				JsonObject sale = Sale("customize.buyMoment");
				if (!Pay(connection.Account, 0, Int(sale ?? tuning, sale != null ? "price" : "momentBonusPriceEU") ?? 0))
				{
					return "notEnoughMoney";
				}
				car["momentBonus"] = Math.Min(maxBonus, bonus + (Num(tuning, "momentBonusStep") ?? 0));
				return "ok";
			});
		}

		/// <summary>The rev limit the car may be set to: the model's until a step is bought.</summary>
		private static int RpmCeiling(JsonObject car)
		{
			int bought = Int(car, "rpmMaxMax") ?? 0;
			return bought == 0 ? Int(car, "rpmMaxModel") ?? 0 : bought;
		}

		/// <summary>Unlocks the next 1000 rpm step, up to 10000, at the price the game shows for it.</summary>
		private string BuyRPM(Connection connection, JsonObject args, JsonObject reply)
		{
			return Tune(connection, car => {
				int next = (RpmCeiling(car) / 1000 + 1) * 1000;
				if (next > 10000)
				{
					return "maxAmountReached";
				}
				// The game shows the sale price of the step at 5000 + 1000 i as price(i - 1).
				JsonObject sale = Sale("customize.buyRPM");
				int? price = sale != null ? Int(sale, "price" + (next / 1000 - 6)) : Int(mCatalog["tuning"]["rpmPriceEU"].AsObject(), next.ToString());
				if (!Pay(connection.Account, 0, price ?? 0))
				{
					return "notEnoughMoney";
				}
				car["rpmMaxMax"] = next;
				return "ok";
			});
		}

		private string SetRPM(Connection connection, JsonObject args, JsonObject reply)
		{
			int rpm = Int(args, "rpm") ?? 0;
			return Tune(connection, car => {
				if (rpm < Int(car, "rpmMaxModel") || rpm > RpmCeiling(car))
				{
					return "badParameters";
				}
				car["rpmMax"] = rpm;
				return "ok";
			});
		}

		/// <summary>The gear ratio sets the top speed within a tenth of the model's.</summary>
		private string SetMaxSpeed(Connection connection, JsonObject args, JsonObject reply)
		{
			int speed = Int(args, "maxSpeed") ?? 0;
			return Tune(connection, car => {
				int model = Int(car, "modelMaxSpeed") ?? 0;
				if (Math.Abs(speed - model) > model / 10)
				{
					return "badParameters";
				}
				car["maxSpeed"] = speed;
				return "ok";
			});
		}

		#endregion

		#region Styling

		/// <summary>Puts a paint or wheels the player bought on the current car.</summary>
		private string GarageInstall(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			JsonObject car = FindCar(account, account.CurrentCarId);
			if (car == null)
			{
				return "noCar";
			}
			int? itemId = Int(args, "id");
			JsonObject item = FindItem("colors", "itemid", itemId) ?? FindItem("disks", "itemid", itemId);
			if (item == null || !account.Parts.Contains(itemId.Value))
			{
				return "noSuchItem";
			}
			string field = item["attrs"]["colorID"] != null ? "colorID" : "diskID";
			car[field] = item["attrs"][field].DeepClone();
			return "ok";
		}

		/// <summary>Puts wheels on the current car by diskID: ones the player bought or already has on.</summary>
		private string SetDisks(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			JsonObject car = FindCar(account, account.CurrentCarId);
			if (car == null)
			{
				return "noCar";
			}
			int? diskId = Int(args, "diskID");
			if (Int(car, "diskID") != diskId && !mCatalog["disks"].AsArray().Any(disk => account.Parts.Contains((int)disk["itemid"]) && Int(disk["attrs"].AsObject(), "diskID") == diskId))
			{
				return "noSuchItem";
			}
			car["diskID"] = diskId;
			return "ok";
		}

		/// <summary>A new one-time key for the upload server; only the last one given is good.</summary>
		private static string GetKey(Connection connection, JsonObject args, JsonObject reply)
		{
			connection.Account.UploadKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
			reply["key"] = connection.Account.UploadKey;
			return "ok";
		}

		/// <summary>Uses up the account's upload key if it is the one given; false when it is not.</summary>
		public bool TakeUploadKey(int accountId, string key)
		{
			lock (mLock)
			{
				Account account = mAccounts.Find(a => a.Id == accountId);
				if (account == null || account.UploadKey == null || account.UploadKey != key)
				{
					return false;
				}
				account.UploadKey = null;
				Save();
				return true;
			}
		}

		#endregion

		#region Chat

		private string ChatGetChannels(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonArray list = new JsonArray();
			foreach (JsonNode channel in mCatalog["chatChannels"].AsArray())
			{
				list.Add(new JsonObject
				{
					["id"] = (int)channel["id"],
					["name"] = (string)channel["name"],
					["isAllowed"] = connection.Account.Level >= (int)channel["minLevel"],
				});
			}
			reply["list"] = list;
			return "ok";
		}

		#endregion

		private static string Ok(Connection connection, JsonObject args, JsonObject reply)
		{
			return "ok";
		}

		private Account FindByNetwork(string networkType, string networkId)
		{
			if (string.IsNullOrEmpty(networkId))
			{
				return null;
			}
			return mAccounts.Find(a => a.NetworkType == networkType && a.NetworkId == networkId);
		}

		/// <summary>A string or number member as text, else null.</summary>
		private static string Str(JsonObject obj, string key)
		{
			JsonValue value = obj[key] as JsonValue;
			if (value == null)
			{
				return null;
			}
			switch (value.GetValueKind())
			{
				case JsonValueKind.String:
					return value.GetValue<string>();
				case JsonValueKind.Number:
					return value.ToJsonString();
			}
			return null;
		}

		/// <summary>A number or numeric string member as int, else null.</summary>
		private static int? Int(JsonObject obj, string key)
		{
			double? number = Num(obj, key);
			return number == null ? (int?)null : (int)number.Value;
		}

		/// <summary>A number or numeric string member, else null.</summary>
		private static double? Num(JsonObject obj, string key)
		{
			JsonValue value = obj[key] as JsonValue;
			double number;
			if (value != null && (value.GetValueKind() == JsonValueKind.Number || value.GetValueKind() == JsonValueKind.String)
				&& double.TryParse(value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
			{
				return number;
			}
			return null;
		}
	}
}
