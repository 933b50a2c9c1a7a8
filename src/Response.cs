/*
 * Handles the server's replies and several social-network callbacks for the game client, turning
 * them into GameEventDispatcher events, follow-up requests and message windows. Server replies
 * reach OnDataUpdated through the listener that Init builds with CreateQueuedListener, and Update
 * calls ProcessEventQueue each frame. A single-command wait gate orders the login sequence. While
 * waitCommand names a reply type, replies of other types are parked in bufferCommands and replayed
 * later, and RunCommandFromBuffer either pulls a parked reply of a given type or arms the gate for
 * it. Login runs user.login, then shop.get until ShopModule reports loaded, then user.info, which
 * starts the game scene and the friend polling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CyroNor;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using CyroNor.Social;
using CyroNor.Utils;
using CyroNor.Analytics;

public class Response : ServerEventQueueMonoBehaviour
{
	/// <summary>
	/// Time.realtimeSinceStartup, in seconds, at the last non-null reply reaching OnDataUpdated,
	/// including replies that are then parked in the buffer.
	/// </summary>
	public static float LastResponseTime { get; private set; }

	/// <summary>
	/// Set by Init and cleared by OnDestroy; being static, it holds the server of the instance
	/// initialized last.
	/// </summary>
	public static Server server;
	/// <summary>
	/// Read by the shop.buy branches. It is never assigned a car in this class, only reset to null
	/// after a purchase succeeds or fails.
	/// </summary>
	public static DC_ShopCar bought_car;
	/// <summary>
	/// Set to true when a reply fails with errorCode userNotFound; nothing in this class resets it.
	/// </summary>
	public static bool userNotFound;

	/// <summary>
	/// Parsed from a user.login reply that carries chatHost or tutorialStage; its name and id are
	/// later used for tracking and for Server.dataLogin.
	/// </summary>
	public static DC_UserLogin userLogin;

	bool userInfoLoaded;
	bool shopLoaded;
	bool shopGroupsLoaded;
	bool loadGarage;
	/// <summary>
	/// Reused for every error and success window; title, text and error are rewritten before each
	/// use.
	/// </summary>
	DC_Message message;
	bool inRace;
	/// <summary>
	/// Becomes true at the first successful user.info, so the scene switch, friend polling and
	/// tournament request happen once.
	/// </summary>
	bool startGame;
	/// <summary>
	/// Guards the one-time copy of the login id into Server.dataLogin.
	/// </summary>
	bool chatConnected;
	/// <summary>
	/// Reply type being waited for; empty means no wait is open.
	/// </summary>
	string waitCommand;
	/// <summary>
	/// Replies that arrived while waitCommand named another type, kept in arrival order.
	/// </summary>
	List<ExpandoObject> bufferCommands;
	/// <summary>
	/// Kept so OnDestroy can remove exactly the delegate that Init added.
	/// </summary>
	Server.ServerEventHandler mQueuedDataReceivedListener;

	/// <summary>
	/// Uids from the friends blob reply; null until that reply arrives.
	/// </summary>
	List<string> mWebFriendsUids;

	void Awake ()
	{
		// Created here, before Init subscribes, so OnDataUpdated can park replies from the very
		// first one.
		bufferCommands = new List<CyroNor.ExpandoObject> ();
		message = new DC_Message ();
	}

	/// <summary>
	/// Must run after Awake. It stores the server, routes its replies through the queued listener
	/// and hooks the social-network events that OnDestroy unhooks.
	/// </summary>
	public void Init (Server _server)
	{
		Debug.Log (MITStaticExtensions.SetFormating ("Response Init", "color:yellow"));

		server = _server;
		server.DataReceived += mQueuedDataReceivedListener = CreateQueuedListener(OnDataUpdated);

		SocialNetwork.FriendsEvent += OnFriends;
		SocialNetwork.ApplicationFriendsEvent += OnAppFriends;
		SocialNetwork.InvitableFriendsEvent += OnInvitableFriends;

		SocialNetwork.WallPostEvent += OnWallPost;

		SocialNetwork.UsersInvitedEvent += OnSocUsersInvited;
		SocialNetwork.UsersRequestSentEvent += OnSocUsersRequestSent;
		SocialNetwork.ErrorEvent += OnSocNetError;

		// If the server is already logged in, nothing is awaited and replies are handled as they
		// come.
		waitCommand = server.LoggedIn ? string.Empty : "user.login";
	}
	/// <summary>
	/// ProfilesEvent is removed here too, because OnWebAppFriendsProfiles stays subscribed until a
	/// profile from the blob list arrives.
	/// </summary>
	void OnDestroy ()
	{
		if ( (server != null) && (mQueuedDataReceivedListener != null) )
		{
			server.DataReceived -= mQueuedDataReceivedListener;
			mQueuedDataReceivedListener = null;
		}
		server = null;

		SocialNetwork.FriendsEvent -= OnFriends;
		SocialNetwork.ApplicationFriendsEvent -= OnAppFriends;
		SocialNetwork.InvitableFriendsEvent -= OnInvitableFriends;

		SocialNetwork.WallPostEvent -= OnWallPost;

		SocialNetwork.UsersInvitedEvent -= OnSocUsersInvited;
		SocialNetwork.UsersRequestSentEvent -= OnSocUsersRequestSent;
		SocialNetwork.ErrorEvent -= OnSocNetError;
		SocialNetwork.ProfilesEvent -= OnWebAppFriendsProfiles;
	}

	private void Update()
	{
		ProcessEventQueue();
	}

	/// <summary>
	/// Reports the reply type as ComAdd, with the user name appended for user.info, before the
	/// ExpandoObject overload decides whether to run or park the reply.
	/// </summary>
	void OnDataUpdated (DataEventArgs e)
	{
		string typeStr = (string)e.Data["type"];
		if (typeStr == "user.info")
		{
			typeStr += " " + (string)e.Data["name"];
		}

		GameEventDispatcher.GameEvent(ClientEvent.ComAdd, typeStr);
		OnDataUpdated(e.Data);
	}
	/// <summary>
	/// Main dispatcher, also called back by RunCommandFromBuffer and the replay coroutines. A null
	/// payload is ignored without touching the timestamp or the wait gate.
	/// </summary>
	void OnDataUpdated (ExpandoObject data)
	{
		if (data == null)
			return;

		LastResponseTime = Time.realtimeSinceStartup;

		string typeStr = (string)data ["type"];
		string errorCode = (string)data ["errorCode"];
		Debug.Log ("[Response] " + typeStr + " - " + errorCode + data.ToJSONString ());

		// A reply that is not the awaited one waits in the buffer; the awaited one ends the wait.
		if (!string.IsNullOrEmpty(waitCommand) && (typeStr != waitCommand))
		{
			Debug.Log (MITStaticExtensions.SetFormating ("waitCommand = " + waitCommand + " is not empty. Received: " + typeStr, "color:#006400;style:b"));
			bufferCommands.Add (data);
			return;
		}
		// Reaching this point with typeStr equal to waitCommand means the awaited reply came, so
		// the gate opens before it is handled; a handler below may arm it again through
		// RunCommandFromBuffer.
		if (typeStr == waitCommand)
			waitCommand = string.Empty;

		string typeStrWithName = typeStr;
		if (typeStr == "user.info")
			typeStrWithName += " " + (string)data ["name"];
			
		GameEventDispatcher.GameEvent (ClientEvent.ComRun, typeStrWithName + " " + waitCommand);

		// Any errorCode other than null or ok takes this path. Every exit from it returns, so the
		// buffer replay at the end of the method does not run for error replies.
		if ((errorCode != null) && (errorCode != "ok"))
		{
			// message is one shared instance, also used for success messages. Its text is cleared
			// here and set by the switch below, so stale text is not shown for a later error.
			message.title = LocaleManager.GetString ("SYSTEM_MESSAGE_HEADER");
			message.text = string.Empty;
			message.error = errorCode;
			Debug.Log (MITStaticExtensions.SetFormating ("ERROR: " + errorCode + " IN " + typeStr, "color:red;style:b"));
			// A failed purchase drops bought_car and tells listeners the purchase failed.
			if (typeStr == "shop.buy")
			{
				bought_car = null;
				GameEventDispatcher.GameEvent (ClientEvent.ResponseShopBuy, false);
			}
			// Cases that return handle the error silently or by their own action; cases that break
			// only set message.text for the shared display further down.
			switch (errorCode)
			{
			// Calls Login on the first MainApp found in the scene.
			case "networkidExists":
				Object.FindObjectOfType<MainApp> ().Login ();
				return;
			case "noSuchUser":
				return;
			case "userNotFound":
				// Re-arms the wait for user.login: a parked login reply is handled now, otherwise
				// replies are parked until one arrives.
				userNotFound = true;
				RunCommandFromBuffer ("user.login");
				return;
			case "userLinked":
				// With networktype present the key gets a suffix, so networktype x gives
				// SOCNET_AUTH_NEEDED_x; without it the base key is used.
				string networkType = data.HasMember("networktype") ? ("_" + (string)data["networktype"]) : string.Empty;
				message.text = LocaleManager.GetString ("SOCNET_AUTH_NEEDED" + networkType);
				GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message, (System.Action)MergeAccounts.ShowLoginScreen);

				PlayerPrefs.SetInt ("ask_login_network", 1);
				return;
			case "notInPool":
			case "inPool":
			case "notInRace":
				return;
			case "waitingCannotStop":
				return;
			case "notIdle":
				return;
			case "noPoints":
				return;
			case "tooManyCars":
				message.text = LocaleManager.GetString ("CARSHOP_TOO_MANY_CARS");
				// The window's callback raises ErrorCodeTooManyCars through ShowBuySlotCar.
				GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message, (System.Action)ShowBuySlotCar);
				return;
			case "notEnoughEnergy":
				NotEnoughEnergyWindow.Show();
				Request.GetUserInfo ();
				return;
			case "notEnoughMoney":
				message.text = LocaleManager.GetString ("NOT_ENOUGH_MONEY");
                break;
            case "notEnoughMoneyForNewCar":
                message.text = LocaleManager.GetString("CARSHOP_CAR_SELL_NO_MONEY");
                break;
            case "notEnoughReputation":
                // The same code maps to a different text for garage.giveMoney, for race.start, and
                // for any other request type.
                if (typeStr == "garage.giveMoney")
				{
					message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_MONEY_FAIL_REPUTATION");
				}
				else if (typeStr == "race.start")
				{
					message.text = LocaleManager.GetString ("RACE_NOT_ENOUGH_REPUTATION");
				}
				else
				{
					message.text = LocaleManager.GetString ("NOT_ENOUGH_REPUTATION");
				}
				break;
			case "moneyReceivedMax":
				message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_MONEY_LIMIT");
				break;
			case "userInTop":
				// For request types other than the four listed, the text stays empty and no window
				// is shown.
				if (typeStr == "garage.giveMoney")
				{
					message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_MONEY_FAIL_IN_TOP");
				}
				else if (typeStr == "garage.giveBeer")
				{
					message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_BEER_FAIL_IN_TOP");
				}
				else if (typeStr == "garage.callCops")
				{
					message.text = LocaleManager.GetString ("GARAGE_OTHER_CALL_COPS_FAIL_IN_TOP");
				}
				else if (typeStr == "garage.punctureTire")
				{
					message.text = LocaleManager.GetString ("GARAGE_OTHER_PUNCTURE_TIRES_FAIL_IN_TOP");
				}
				break;
			case "beerSentMax":
				message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_BEER_LIMIT");
				break;
			case "beerReceivedMax":
				message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_BEER_LIMIT");
				break;
			case "parentLocked":
				message.text = LocaleManager.GetString ("CARSHOP_CAR_UNLOCK_PARENT_LOCKED");
				break;
			case "maxAmountReached":
				return;
			case ";)":
				return;
			case "notInGroup":
				message.text = LocaleManager.GetString ("GROUP_JOINED_FAILED");
				break;
			}

			// Race challenge errors use their own texts and a callback that loads the Main scene.
			// This block always returns, so text set by the first switch is not shown through the
			// generic path, and codes not listed here show nothing.
			if ((typeStr == "race.challenge") || (typeStr == "race.accept"))
			{
				switch (errorCode)
				{
				case "userNotOnline":
					message.text = LocaleManager.GetString ("RACE_CHALLENGE_OFFLINE");
					GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message, (System.Action)LoadSceneGarage);
					break;
				case "notEnoughReputation":
					message.text = LocaleManager.GetString ("NOT_ENOUGH_REPUTATION");
					GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, (System.Action)LoadSceneGarage);
					break;
				case "notEnoughMoney":
					message.text = LocaleManager.GetString ("NOT_ENOUGH_MONEY");
					GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, (System.Action)LoadSceneGarage);
					break;
				case "userInTop":
					message.text = LocaleManager.GetString ("RACE_CHALLENGE_IN_TOP");
					GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, (System.Action)LoadSceneGarage);
					break;
				case "notChallenger":
				case "challengerNotIdle":
				case "challengerNotOnline":
					message.text = LocaleManager.GetString ("RACE_CHALLENGE_CANCELED");
					GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, (System.Action)LoadSceneGarage);
					break;
				}
				return;
			}

			// Steal failures go to listeners as GarageStealFailed with the raw code instead of a
			// window.
			if (typeStr == "garage.steal")
			{
				GameEventDispatcher.GameEvent(ClientEvent.GarageStealFailed, errorCode);
				return;
			}

			if ((message != null) && !string.IsNullOrEmpty (message.text))
			{
				// Text is cleared after showing, so the shared message starts the next reply
				// without it.
				GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message);
				message.text = string.Empty;
			}
			return;
		}
		
		// Success path. Many branches only request fresh user info so that balances and items
		// follow the server.
		switch (typeStr)
		{
		case "race.start":
			inRace = true;
			break;
		case "race.finished":
			inRace = false;
			break;
				
		case "user.login":
			// userLogin is replaced only when the reply carries chatHost or tutorialStage; the
			// Wallet is initialized at the same time.
			if (data.HasMember("chatHost") || data.HasMember("tutorialStage"))
			{
				userLogin = DataClass.Parse<DC_UserLogin>(data);
				Object.FindObjectOfType<Wallet> ().Init ();
			}
			
			// With loginCount present and no race connection, the login chain continues: a parked
			// daily money reply is handled without arming the wait, then shop.get is requested and
			// awaited.
			if (!Global.Server.RaceConnected && data.HasMember("loginCount"))
			{
				RunCommandFromBuffer("user.dailyMoney", false);

				server.Request ("shop.get");
				// If a shop.get reply is already parked it is handled at once; otherwise the gate
				// waits for one.
				RunCommandFromBuffer("shop.get");

				GATracker.TrackEvent ("Page", "Login", userLogin.name + "[" + userLogin.id.ToString() + "]");
			}
			break;
		case "user.setInfo":
			break;
		case "shop.get":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseShopGet, data);
			// The first shop.get reply triggers GetShopItems, whose five group requests come back
			// here as shop.get replies too.
			if (!shopGroupsLoaded)
			{
				shopGroupsLoaded = true;
				GetShopItems ();
			}
			// Until ShopModule reports loaded, the gate waits for another shop.get; once it is
			// loaded, the player is set up and user.info is awaited.
			if (ShopModule.loaded)
			{
				Player.SetPlayer();
				RunCommandFromBuffer ("user.info");
			}
			else
			{
				RunCommandFromBuffer ("shop.get");
			}
			break;
		case "user.info":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseUserInfo, data);
			// Only the first user.info starts the game: the main garage scene, the app friend
			// request, periodic polling through GetOnline and the tournament request.
			if (!startGame)
			{
				startGame = true;
				GameEventDispatcher.GameEvent (ClientEvent.SceneSet, GarageSceneType.Main);
				SocialNetwork.Provider.RequestAppFriends ();
				StartCoroutine (GetOnline ());
				if (!chatConnected)
				{
					chatConnected = true;
					// Uses userLogin, so an earlier login reply carrying chatHost or tutorialStage
					// is needed here.
					Server.dataLogin["id"] = userLogin.id;
				}
				Global.Server.Tournament.Request ();
			}
			break;
		case "user.moneyOnReturn":
			UIComebackWindow.dataReturn = DataClass.Parse<DC_Return> (data);
			break;
		case "user.dailyMoney":
			// While Global.ignore_daily_bonus is set, the reply is dropped.
			if (!Global.ignore_daily_bonus)
			{
				UIDailyBonus.userDailyMoney = DataClass.Parse<DC_UserDailyMoney> (data);
				GameEventDispatcher.GameEvent(ClientEvent.ResponseDailyMoney);
			}
			break;
		case "user.level":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseUserLevel, data);
			break;
		case "user.list":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseUserList, data);
			break;
		case "chat.add":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseChatAdd, data);
			break;
		case "chat.getNetworkInfo":
			DC_ChatMessage dcchat = DataClass.Parse<DC_ChatMessage>(data);
            // Only replies that carry networkInfo update User and notify listeners.
            if (dcchat.networkInfo != null)
            {
                User.SetNetworkInfo(dcchat.networkInfo);
                GameEventDispatcher.GameEvent(ClientEvent.ResponseChatGetNetworkInfo, dcchat.networkInfo);
            }
			break;
		case "chat.mute":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseChatMute, data);
			break;
		case "chat.muted":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseChatMuted, data);
			break;
		case "user.rating":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseUserRating, data);
			break;
		case "customize.getKey":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseCustomizeGetKey, data);
			break;
		case "calendar.events":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseCalendarEvents, data);
			break;
		case "shop.unlock":
			Request.GetUserInfo ();
			Request.ShopGetCarList ();
			break;
		case "shop.buy":
			Request.GetUserInfo ();
			GameEventDispatcher.GameEvent (ClientEvent.ResponseShopBuy, true);
			// When bought_car is present, the part list is reloaded and the purchase window is
			// shown once before the field is cleared.
			if (bought_car != null)
			{
                Request.ShopGetPartList();
				GameEventDispatcher.GameEvent (ClientEvent.CarShopWindowBuyedShow, bought_car);
				bought_car = null;
			}
			break;
        case "shop.sellCar":
            Request.GetUserInfo();
            break;
        case "user.setCurrentCar":
			Request.GetUserInfo ();
            Request.ShopGetPartList();
            break;
		case "garage.giveMoney":
			Request.GetUserInfo ();
			// Refreshes both the player and Player.curFriend, whose id and nt select the friend's
			// info.
			Request.GetUserInfo (Player.curFriend.id, Player.curFriend.nt);
			message.title = LocaleManager.GetString ("SYSTEM_MESSAGE_HEADER");
			message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_MONEY_SUCCESS");
			GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message);

			GATracker.TrackEvent ("Common", "Other garage action", "Give Money");
			break;
		case "garage.giveBeer":
			Request.GetUserInfo (Player.curFriend.id, Player.curFriend.nt);
			message.title = LocaleManager.GetString ("SYSTEM_MESSAGE_HEADER");
			message.text = LocaleManager.GetString ("GARAGE_OTHER_GIVE_BEER_SUCCESS");
			GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message);

			GATracker.TrackEvent ("Common", "Other garage action", "Give Beer");
			break;
		case "garage.punctureTire":
			Request.GetUserInfo (Player.curFriend.id, Player.curFriend.nt);
			message.title = LocaleManager.GetString ("SYSTEM_MESSAGE_HEADER");
			message.text = LocaleManager.GetString ("GARAGE_OTHER_PUNCTURE_TIRES_SUCCESS");
			GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message);

			GATracker.TrackEvent ("Common", "Other garage action", "Puncture Tires");
			break;
		case "garage.callCops":
			Request.GetUserInfo (Player.curFriend.id, Player.curFriend.nt);
			message.title = LocaleManager.GetString ("SYSTEM_MESSAGE_HEADER");
			message.text = LocaleManager.GetString ("GARAGE_OTHER_CALL_COPS_SUCCESS");
			GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, message);

			GATracker.TrackEvent ("Common", "Other garage action", "Call Cops");
			break;
		case "garage.upgrade":
			Request.GetUserInfo();
			break;
		case "customize.setRPM":
			Request.GetUserInfo();
			break;
        case "customize.buyRPM":
            Request.GetUserInfo();
            break;
        case "customize.setMaxSpeed":
			GATracker.TrackEvent ("Page", "Open", "Max Speed change");
			Request.GetUserInfo();
			break;
		case "garage.install":
			Request.GetUserInfo();
			break;
		case "garage.repair":
		case "garage.repairAll":
            // Resets Player.buyItemID and applies the reply's fields to the user info directly
            // instead of requesting it again.
            Player.buyItemID = 0;
            Player.UserInfo.UpdateFields(data, true);
            break;
		case "garage.steal":
			// moneyStolen is converted to a long for the tracker value.
			GATracker.TrackEvent ("Common", "Steal", "Steal Succeeded", System.Convert.ToInt64(data["moneyStolen"]));
			GameEventDispatcher.GameEvent (ClientEvent.GarageStealSucceeded, data);
			Request.GetUserInfo ();
			break;
		case "customize.buyMomentBonus":
			GATracker.TrackEvent ("Common", "CPU apply");
			Request.GetUserInfo ();
			break;
		case "customize.resetMomentBonus":
			GATracker.TrackEvent ("Common", "CPU revert");
			Request.GetUserInfo ();
			break;
        case "shop.buyCarSlot":
            Request.GetUserInfo();
            break;
        case "customize.setDisks":
            Request.GetUserInfo();
            break;
        case "premium.buy":
			Request.GetUserInfo();
			break;
		case "gamble.get":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseGambleGet, data);
			break;
		case "gamble.roll":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseGambleRoll, data);
			break;
		case "quest.get":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseQuestGet, data);
			break;
		case "quest.completed":
			// hasFailed picks the failed or completed event; either way quests and user info are
			// reloaded.
			if (data.HasMember("hasFailed") && System.Convert.ToBoolean(data["hasFailed"]))
			{
				GameEventDispatcher.GameEvent (ClientEvent.ResponseQuestFailed, data);
			}
			else
			{
				GameEventDispatcher.GameEvent (ClientEvent.ResponseQuestCompleted, data);
				QuestCompleteWindow.Show (data);
			}
			Request.QuestGet ();
			Request.GetUserInfo();
			break;
		case "friend.getEnergyInvites":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseFriendGetEnergyInvites, data);
			break;
		case "user.checkInactive":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseUserCheckInactive, data);
			break;
		case "vinyl.get":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseVinylGet, data);
			break;
		case "race.challenged":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseRaceChallenged, data);
			break;
		case "race.getCount":
			GameEventDispatcher.GameEvent (ClientEvent.ResponseRaceGetCount, data);
			break;
		case "user.checkOnline":
			// Each reply is one portion of online states. The counter goes down by one per reply,
			// and CheckOnlineAllPortionsReceived fires when it reaches exactly zero.
			DC_CheckOnlineGet dc_online = DataClass.Parse<DC_CheckOnlineGet>(data);
			foreach (DC_CheckOnlineGetItem item in dc_online.list)
			{
				User.SetOnline (item.networkid, item.on, item.rating);
			}
			Request.CheckOnlinePortionsCount --;
			if (Request.CheckOnlinePortionsCount == 0)
			{
				GameEventDispatcher.GameEvent (ClientEvent.CheckOnlineAllPortionsReceived);
			}
			break;
		case "user.postWall":
			Request.GetUserInfo ();
			break;
		case "common/friendsBlob.get":
			string blob = data["blob"] as string;
			// Strips brackets and quotes, then splits on commas, so the blob ["11","22"] becomes
			// 11,22 and then the uids 11 and 22. For [] the result is one empty string, so
			// OnWebAppFriends still gets a one-element array.
			blob = blob.Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty);
			string[] uids = blob.Split(',');
			OnWebAppFriends(uids);
			break;
		case "bank.convert":
		case "bank.convertNetwork":
			Request.GetUserInfo ();
			// moneyRU and moneyEU must be boxed ints; any other boxed type makes the casts throw.
			BalanceIncreasedWindow.Show ((int) data["moneyRU"], (int) data["moneyEU"]);
			break;
		case "badge.get":
			GameEventDispatcher.GameEvent (ClientEvent.BadgeGet, data);
			break;
		case "badge.received":
			AchievementReachedWindow.Show (data);
			break;
		}
			
		// Parked replies are replayed only after a successful reply leaves no wait open.
		if ((waitCommand == string.Empty) && (bufferCommands.Count > 0))
			StartCoroutine (StartBufferCommands ());
	}
		
	/// <summary>
	/// Returns true if a parked reply of type comName was found and handled. With wait, the gate is
	/// cleared first so that reply is not parked again, and it is armed for comName when none is
	/// found. Without wait the gate is untouched, so the reply runs only if no other wait is open.
	/// </summary>
	bool RunCommandFromBuffer (string comName , bool wait = true)
	{
		if (wait)
		{
			waitCommand = string.Empty;
		}
		foreach (ExpandoObject item in bufferCommands)
		{
			string compStr = (string)item ["type"];
			if (compStr == comName)
			{
				// The loop returns right after this removal, so the enumeration never continues
				// over the changed list.
				bufferCommands.Remove (item);
				OnDataUpdated (item);
				return true;
			}
		}
		if (wait)
		{
			waitCommand = comName;
		}
		return false;
	}
		
	/// <summary>
	/// Handles one reply through OnDataUpdated after 0.1 seconds.
	/// </summary>
	IEnumerator StartCommand (ExpandoObject obj)
	{
		yield return new WaitForSeconds (0.1f);
		OnDataUpdated (obj);
	}
		
	/// <summary>
	/// Drains the buffer from the front, one reply every 0.5 seconds. A replayed reply can arm a
	/// new wait; later replies of other types are then parked again at the end of the list, and the
	/// loop keeps cycling until the awaited reply arrives.
	/// </summary>
	IEnumerator StartBufferCommands ()
	{
		while (bufferCommands.Count > 0)
		{
			ExpandoObject obj = bufferCommands [0];
			bufferCommands.RemoveAt (0);
			OnDataUpdated (obj);
			yield return new WaitForSeconds (0.5f);
		}
	}

	/// <summary>
	/// Callback for race error windows; loads the scene named Main.
	/// </summary>
	void LoadSceneGarage ()
	{
		SceneLoader.Load ("Main");
	}

	void ShowBuySlotCar ()
	{
		GameEventDispatcher.GameEvent (ClientEvent.ErrorCodeTooManyCars);
	}

	/// <summary>
	/// Stores every profile in e.Data["data"] as a friend, then reports ResponseGetFriends.
	/// </summary>
	void OnFriends (DataEventArgs e)
	{
		Debug.Log (">>>> OnFriends:" + (e != null && e.Data != null ? e.Data.ToJSONString () : "null"));
		foreach (SocialUserProfile profile in (IList)e.Data ["data"])
		{
			DC_User user = User.SetUser (profile);
			user.friend = true;
		}

		GameEventDispatcher.GameEvent (ClientEvent.ResponseGetFriends);

		// Providers without ISocNetInvitableFriendsRequester get ResponseGetInvitableFriends here,
		// the same event OnInvitableFriends raises.
		if (!(SocialNetwork.Provider is ISocNetInvitableFriendsRequester))
		{
			GameEventDispatcher.GameEvent (ClientEvent.ResponseGetInvitableFriends);
		}
	}

	void OnAppFriends (DataEventArgs e)
	{
		Debug.Log (">>>> OnAppFriends");
		// The event is raised before the checks, so listeners hear it even when the list is empty
		// or missing.
		GameEventDispatcher.GameEvent (ClientEvent.ResponseGetAppFriends);

		if ( (e == null) || (e.Data == null) || (e.Data ["data"] == null) || (((IList)e.Data ["data"]).Count < 1)) 
			return;
			
		foreach (SocialUserProfile profile in (IList)e.Data["data"])
		{
			DC_User user = User.SetUser (profile, false, true);
			user.friend = true;
			user.friendApp = true;
		}
		List<DC_User> app_friends = User.GetAppFriends ();
		Debug.Log (MITStaticExtensions.SetFormating ("OnAppFriends: " + app_friends.Count, "color:magenta"));
		DC_CheckOnlineSend dc_check = new DC_CheckOnlineSend ();
		dc_check.list = new List<string>();
		// Sends the app friends' network ids in chunks of at most 50, so 120 friends give requests
		// of 50, 50 and 20. The same DC_CheckOnlineSend and list are refilled for each chunk.
		while (app_friends.Count > 0)
		{
			int count = app_friends.Count;
			if (count > 50)
				count = 50;
			dc_check.count = count;
			dc_check.list.Clear();
			for (int i = 0; i < count; i++)
			{
				dc_check.list.Add (app_friends[i].networkInfo.id);
			}
			app_friends.RemoveRange (0, count);
			Request.UserCheckOnline (dc_check);
		}


		// On VK the web friends list is fetched once, since mWebFriendsUids is set
		// when it arrives.
		if (mWebFriendsUids == null && SocialNetwork.NetworkType == SocialNetworkType.VKONTAKTE)
		{
			server.Request("common/friendsBlob.get");
		}
	}

	/// <summary>
	/// Keeps the uids and requests their profiles, subscribing OnWebAppFriendsProfiles, which
	/// removes itself once a matching profile arrives.
	/// </summary>
	private void OnWebAppFriends(string[] uids)
	{
		mWebFriendsUids = new List<string>(uids);
		if (uids.Length > 0)
		{
			SocialNetwork.ProfilesEvent += OnWebAppFriendsProfiles;
			SocialNetwork.RequestProfiles(uids);
		}
	}

	/// <summary>
	/// Every profile received is stored through User.SetUser, but only those in mWebFriendsUids are
	/// marked as app friends. Batches without a match leave the handler subscribed; after a match,
	/// one online check covers the whole uid list with count left unset.
	/// </summary>
	private void OnWebAppFriendsProfiles(DataEventArgs e)
	{
		bool requested = false;
		foreach (SocialUserProfile profile in (IList) e.Data["data"])
		{
			DC_User user = User.SetUser(profile, false, true);
			if (mWebFriendsUids.Contains(profile.id))
			{
				user.friend = true;
				user.friendApp = true;
				requested = true;
			}
		}
		if (requested)
		{
			SocialNetwork.ProfilesEvent -= OnWebAppFriendsProfiles;
			Request.UserCheckOnline(new DC_CheckOnlineSend() {list = mWebFriendsUids});
		}
	}

	/// <summary>
	/// Invitable friends are stored as friends who are not app friends.
	/// </summary>
	void OnInvitableFriends(DataEventArgs e)
	{
		Debug.Log (">>>> OnInvitableFriends");
		foreach (SocialUserProfile profile in (IList)e.Data ["data"])
		{
			DC_User user = User.SetUser (profile, false, true);
			user.friend = true;
			user.friendApp = false;
		}
		GameEventDispatcher.GameEvent (ClientEvent.ResponseGetInvitableFriends);
	}
	/// <summary>
	/// Asks for app friends 1 second after starting and then every 3000 seconds; each answer runs
	/// OnAppFriends and new online checks. Unity stops the loop when this object's GameObject is
	/// destroyed or deactivated.
	/// </summary>
	IEnumerator GetOnline ()
	{
		yield return new WaitForSeconds (1f);
		while (true)
		{
			SocialNetwork.Provider.RequestAppFriends ();
			yield return new WaitForSeconds (3000f);
		}
	}

	void OnWallPost (DataEventArgs e)
	{
		// Only a successful post sends user.postWall with the money and reputation fields; that
		// reply then triggers a user info refresh.
		bool result = System.Convert.ToBoolean (e.Data ["result"]);
		if (result)
		{
			ExpandoObject reqdata = new ExpandoObject ();
			reqdata ["get"] = new string[]{ "moneyRU", "moneyEU", "reputation" };
			server.Request ("user.postWall", reqdata);
		}
	}

	/// <summary>
	/// Both invite callbacks report common/invite.sent through Global.Server rather than the static
	/// server field.
	/// </summary>
	private void OnSocUsersInvited(DataEventArgs e)
	{
		Global.Server.Request ("common/invite.sent");
	}

	private void OnSocUsersRequestSent(DataEventArgs e)
	{
		Global.Server.Request ("common/invite.sent");
	}

	void OnSocNetError (DataEventArgs e)
	{
		// Only VK errors are handled. Error code 15 with a message is shown to the
		// player. "error_code" must be a boxed int.
		if (SocialNetwork.NetworkType.Equals (SocialNetworkType.VKONTAKTE) && e != null && e.Data != null)
		{
			int errorCode = (int) e.Data["error_code"];
			if (errorCode == 15 && e.Data.HasMember("error_msg"))
			{
				// The error text is passed as a plain string, not through the shared DC_Message.
				GameEventDispatcher.GameEvent (ClientEvent.WindowMessageShow, (string) e.Data["error_msg"]);
			}
		}
	}

	/// <summary>
	/// Requests offset 0 of five shop groups in the order gadgets, parts, disks, colors, cars,
	/// reusing one request object and changing only groupID between calls.
	/// </summary>
	void GetShopItems ()
	{
		ExpandoObject req = new ExpandoObject ();
		req ["offset"] = 0;
		req ["groupID"] = ShopModule.GetGroupID ("gadgets");
		server.Request ("shop.get", req);
		req ["groupID"] = ShopModule.GetGroupID ("parts");
		server.Request ("shop.get", req);
		req ["groupID"] = ShopModule.GetGroupID ("disks");
		server.Request ("shop.get", req);
		req ["groupID"] = ShopModule.GetGroupID ("colors");
		server.Request ("shop.get", req);
		req ["groupID"] = ShopModule.GetGroupID ("cars");
		server.Request ("shop.get", req);
	}
}
