/*
 * Connects the client to the game servers over up to three links and turns the servers' replies
 * into events. The common link is built in the constructor. The chat link is built from the common
 * server's login reply, and a race link is built for each race.start reply. Request picks a link
 * by command name, and all replies come back to OnResponse. OnResponse handles login, registration
 * and race start itself, raises shared error events, then forwards each reply and its embedded
 * notifications through DataReceived. A static field holds the newest instance, and building a new
 * Server disconnects the previous one.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using Debug = CyroNor.Utils.DebugHTML;

namespace CyroNor.TunerLife.Net
{
	/// <summary>
	/// Server class.
	/// </summary>
	public class Server
	{
		// Event handler
		public delegate void ServerEventHandler(DataEventArgs e);

		// Events
		public event ServerEventHandler DataReceived;
		public event ServerEventHandler ConnectionSucceeded;
		public event ServerEventHandler ConnectionFailed;
		public event ServerEventHandler LoginSucceeded;
		public event ServerEventHandler LoginFailed;
		public event ServerEventHandler LoggedOut;
		public event ServerEventHandler RegistrationFailed;
		//
		// User events
		//
		public event ServerEventHandler RoomListUpdated;
		public event ServerEventHandler RoomJoined;
		public event ServerEventHandler RoomJoinError;
		public event ServerEventHandler UserListChanged;
		public event ServerEventHandler FriendsUpdated;
		public event ServerEventHandler InactiveFriendsUpdated;
		public event ServerEventHandler UserInfoReceived;
		public event ServerEventHandler UserInfoReceiveError;

		//
		// Pers events
		//
		public event ServerEventHandler PersInfoUpdated;
		public event ServerEventHandler PersNewLevel;
		public event ServerEventHandler ShopUpdated;
		public event ServerEventHandler ShopItemBought;
		public event ServerEventHandler ShopCarSold;
		public event ServerEventHandler ShopNoMoneyForCar;
		public event ServerEventHandler ShopOnlyRentedCar;
		public event ServerEventHandler ShopTooManyCars;
		public event ServerEventHandler ShopCarSlotBought;
		public event ServerEventHandler ShopCarSlotLimitReached;
		public event ServerEventHandler ShopCarUnlock;
		public event ServerEventHandler NotEnoughtMoney;
		public event ServerEventHandler NotEnoughtEnergy;
		public event ServerEventHandler NotEnoughtReputation;
		public event ServerEventHandler BankUpdated;
		public event ServerEventHandler ItemActivated;
		public event ServerEventHandler ItemActivateError;
		public event ServerEventHandler ItemBuyError;
		public event ServerEventHandler ItemStolen;
		public event ServerEventHandler ItemFastInstallPerformed;
		public event ServerEventHandler ItemFastInstallFailed;
		public event ServerEventHandler ChatMessageReceived;
		public event ServerEventHandler ChatInitialMessagesReceived;
		public event ServerEventHandler ChatMuted;
		public event ServerEventHandler ChatUserMuted;
		public event ServerEventHandler ChatMuteError;
		public event ServerEventHandler ChatChannelChanged;
		public event ServerEventHandler ChatChannelChangeError;
		public event ServerEventHandler ChatChannelList;
		public event ServerEventHandler SettingsUpdated;
		//
		// Garage events
		//
		public event ServerEventHandler GarageGiveMoneySucceeded;
		public event ServerEventHandler GarageGiveMoneyFailed;
		public event ServerEventHandler GarageGiveBeerSucceeded;
		public event ServerEventHandler GarageGiveBeerFailed;
		public event ServerEventHandler GaragePunctureTireSucceeded;
		public event ServerEventHandler GaragePunctureTireFailed;
		public event ServerEventHandler GarageIncReputationSucceeded;
		public event ServerEventHandler GarageDecReputatiobSucceeded;
		public event ServerEventHandler GarageIncReputationFailed;
		public event ServerEventHandler GarageDecReputationFailed;
		public event ServerEventHandler GarageCallCopsSucceeded;
		public event ServerEventHandler GarageCallCopsFailed;
		public event ServerEventHandler GarageStealSucceeded;
		public event ServerEventHandler GarageStealFailed;
		public event ServerEventHandler MoneyReceived;
		public event ServerEventHandler BeerReceived;
		public event ServerEventHandler TirePunctured;
		public event ServerEventHandler ReputationIncreased;
		public event ServerEventHandler ReputationDecreased;
		public event ServerEventHandler CopsCalled;
		//
		// Race events
		//
		public event ServerEventHandler RaceInitialized;
		public event ServerEventHandler RaceInPool;
		public event ServerEventHandler RaceInitFailed;
		public event ServerEventHandler RaceStarted;
		public event ServerEventHandler RaceBroken;
		public event ServerEventHandler RaceCanceled;
		public event ServerEventHandler RaceReport;
		public event ServerEventHandler RaceFinished;
		public event ServerEventHandler RaceOpponentFinished;
		public event ServerEventHandler RaceChallenged;
		public event ServerEventHandler RaceChallengeRefused;
		public event ServerEventHandler RaceChallengeCanceled;
		public event ServerEventHandler RaceChallengeOffline;
		public event ServerEventHandler RaceChallengeInTop;
		public event ServerEventHandler RaceNotEnoughReputation;
		public event ServerEventHandler RaceActivityReceived;
		public event ServerEventHandler RaceTracksListReceived;
		public event ServerEventHandler RaceTrackRewarded;
		public event ServerEventHandler RaceTrackKingRewarded;
		public event ServerEventHandler RaceTrackInitFailed;
		public event ServerEventHandler RaceEnginePowerTooHigh;
		//
		// Quests events
		//
		public event ServerEventHandler QuestsUpdated;
		public event ServerEventHandler QuestCompleted;
		//
		// Group events
		//
		public event ServerEventHandler GroupJoinFailed;
		public event ServerEventHandler GroupJoined;
		//
		// FriendsInvite events
		//
		public event ServerEventHandler FriendsInviteRewarded;
		//
		// Bank events
		//
		public event ServerEventHandler BankConvertPerformed;
		//
		// Ratings event
		//
		public event ServerEventHandler RatingReceived;
		//
		// Calendar events
		//
		public event ServerEventHandler CalendarUpdated;
		public event ServerEventHandler DailyMoneyReceived;
		public event ServerEventHandler ComebackMoneyReceived;
		//
		// Gamble events
		//
		public event ServerEventHandler GambleUpdated;
		public event ServerEventHandler GambleRollPerformed;
		public event ServerEventHandler GambleTimeoutNotFinished;
		//
		// FriendSender events
		//
		public event ServerEventHandler InactiveFriendInvited;
		public event ServerEventHandler InactiveFriendInviteFailed;
		public event ServerEventHandler NewFriendInvited;
		//
		// Tournament Events
		//
		public event ServerEventHandler TournamentAvailable;
		public event ServerEventHandler TournamentWon;
		public event ServerEventHandler TournamentRating;
		//
		// Payment events
		//
		public event ServerEventHandler PremiumBought;
		//
		// Idle timer events
		//
		public event ServerEventHandler IdleTimerTicked;
		//
		// Networks events
		//
		public event ServerEventHandler NetworkBalanceReceived;    // network_balance
		public event ServerEventHandler UserNetworkInfoReceived;

		//
		// Payment events
		//
		public event ServerEventHandler PaymentVerificationSucceeded;
		public event ServerEventHandler PaymentVerificationFailed;

		//
		// Debug
		//
		public event ServerEventHandler LogUpdated;

		//
		// mInstance - singleton instance
		//
		private static Server mInstance = null;
		/// <summary>
		/// Login payload last built by LoginMD5; it is static, so every instance shares it, and
		/// OnReloginTimer resends this same object on each tick.
		/// </summary>
		public static ExpandoObject dataLogin;

		/// <summary>
		/// If set before LoginMD5, this object becomes dataLogin itself, so its name, password,
		/// loginNetworkID, lang and platform fields are overwritten in place.
		/// </summary>
		public ExpandoObject AuxLoginData;

		private string mLoginName = string.Empty;
		/// <summary>
		/// Hashed password, or empty, kept from the last login so the chat and race logins can send
		/// it again.
		/// </summary>
		private string mLoginPasswordMD5 = string.Empty;
		/// <summary>
		/// Set from the "id" of a successful common login reply; the chat and race logins send it
		/// as "id".
		/// </summary>
		private string mUserID = string.Empty;
		private string mLocale;
		/// <summary>
		/// Created on the first userDisconnecting login reply; it fires every second until a later
		/// user.login reply stops and disposes it.
		/// </summary>
		private Timer mReloginTimer;

		ServerParameters mServerParams;
		ServerCommunicator mCommunicatorCommon;
		ServerCommunicator mCommunicatorChat;
		ServerCommunicator mCommunicatorRace;

		/// <summary>
		/// Allows one fallback to the IPv6 host for the common link; OnConnection and the fallback
		/// attempt both clear it, so later failures are reported at once.
		/// </summary>
		bool mTryIPv6OnFail = true;

		/// <summary>
		/// Plain password from RegisterUser, read by OnRegister when registration succeeds.
		/// </summary>
		string mRegPassword;
		private string mRaceID;

		private int mNetworkType;
		/// <summary>
		/// Sent to the server by SetUserNetworkData and again as "info" in every chat login.
		/// </summary>
		private object mUserNetworkData;

		Pers mPers;
		Chat mChat;
		Race mRace;
		PDALog mPDALog;
		Payment mPayment;
		Tournament mTournament;

		//============================================
		// Constructor
		//============================================
		public Server(ServerParameters server_params)
		{
			// Disconnecting the earlier instance clears mInstance, and the next line then points
			// it at this one.
			if (mInstance != null)
				mInstance.Disconnect ();
			mInstance = this;

			mServerParams = server_params;
			mLocale = server_params.Locale;

			// Only the common link exists at first; the chat and race links are built later from
			// server replies.
			mCommunicatorCommon = new ServerCommunicator ();
			mCommunicatorCommon.Init (server_params.Host, server_params.Port);
			mCommunicatorCommon.ConnectionSucceeded += OnConnection;
			mCommunicatorCommon.ConnectionFailed += OnConnectionFailed;
			mCommunicatorCommon.ConnectionLost += OnConnectionLost;
			mCommunicatorCommon.DataReceived += OnResponse;
			// Lag reads the value this measurement produces.
			mCommunicatorCommon.MeasureLag = true;

			mNetworkType = server_params.NetworkType;

			// Each module gets this server so it can send requests and raise the events declared
			// here.
			mPers = new Pers (this);
			mRace = new Race (this);
			mChat = new Chat (this);
			mPDALog = new PDALog (this);
			mPayment = new Payment (this);
			mTournament = new Tournament (this);
		}

		//============================================
		// internal
		//============================================
		internal void DispatchEvent(Delegate handler)
		{
			DispatchEvent(handler, null);
		}

		/// <summary>
		/// Calls each subscriber in turn through DynamicInvoke, with a new DataEventArgs for each
		/// one; data may be null, as the one-argument overload passes. A null handler means nobody
		/// subscribed, so nothing happens. An exception in one subscriber comes out wrapped in
		/// TargetInvocationException, and later subscribers are not called.
		/// </summary>
		internal void DispatchEvent(Delegate handler, ExpandoObject data)
		{
			if (handler != null)
			{
				Delegate[] list = handler.GetInvocationList();
				foreach (Delegate d in list) {
					d.DynamicInvoke (new DataEventArgs (data));
				}
			}
		}

		/// <summary>
		/// A field-like event is stored in a private instance field of the same name, so event_name
		/// must be spelled exactly as an event here, such as "RaceStarted". A name that matches no
		/// field does nothing.
		/// </summary>
		internal void DispatchEvent(string event_name, ExpandoObject data)
		{
			System.Reflection.FieldInfo fi = GetType().GetField(event_name, System.Reflection.BindingFlags.NonPublic  
			                  | System.Reflection.BindingFlags.Instance);

			if (fi != null)
			{
				Debug.Log(new string[]{"DispatchEvent_2()"});

				var multicast = (MulticastDelegate)fi.GetValue(this);
				if (multicast != null) {
					Delegate[] list = multicast.GetInvocationList ();
					foreach (Delegate d in list) {
						d.DynamicInvoke (new DataEventArgs (data));
					}
				}
			}
		}

		//
		// DebugLog
		//
		public string DebugLog
		{
			get
			{
				// Reads the common link's log, or empty when there is no common link.
				return mCommunicatorCommon == null ? string.Empty : mCommunicatorCommon.DebugLog;
			}

			set
			{
				if (mCommunicatorCommon != null)
					mCommunicatorCommon.DebugLog = value;
			}
		}


		public int NetworkType
		{
			get{ return mNetworkType; }
		}

		//============================================
		// Server request
		//============================================
		public void Request(string cmd)
		{
			Request (cmd, null);
		}

		public void Request(string cmd, ExpandoObject args)
		{
			// user.register is logged without its arguments, so the plain password it carries
			// stays out of the log.
			if (args == null || cmd == "user.register") {
				Debug.Log (new string[] {
				"<b><i><color=lime>request:</color></i> " + cmd + "</b>\n\n"
				});
			} else {
				Debug.Log (new string[] {
				"<b><i><color=lime>request:</color></i> " + cmd + "</b> " + args.ToJSONString () + "\n\n"});
			}

			// Routing: chat.* commands except chat.mute go to the chat link whenever it exists.
			// The four race commands go to the race link only once it is logged in. Everything
			// else, including these commands when their link is missing, goes to the common link
			// if it is connected. With no usable link the request is dropped without notice.
			if (mCommunicatorChat != null && cmd.StartsWith ("chat.") && cmd != "chat.mute") {
				mCommunicatorChat.Request (cmd, args);
			} else if (mCommunicatorRace != null && mCommunicatorRace.LoggedIn
					&& (cmd == "race.ready" || cmd == "race.report" || cmd == "race.stop" || cmd == "race.finish")) {
				mCommunicatorRace.Request (cmd, args);
			} else if (mCommunicatorCommon != null && mCommunicatorCommon.Connected) {
				mCommunicatorCommon.Request (cmd, args);
			}
		}

		public void Login(string name, string pwd)
		{
			Login (name, pwd, string.Empty);
		}

		//
		//
		//
		public void Login(string name, string pwd, string network_id)
		{
			Debug.Log (new string[]{"[Server] Login()"});
			// A non-empty password is sent as its MD5 hex string; an empty one stays empty.
			LoginMD5 (name, pwd.Length > 0 ? CalculateMD5Hash (pwd) : string.Empty, network_id);
		}

		public void LoginMD5(string name, string md5pwd)
		{
			LoginMD5(name, md5pwd, string.Empty);
		}

		//
		//
		//
		public void LoginMD5(string name, string md5pwd, string network_id)
		{
			Debug.Log (new string[]{"[Server] LoginMD5()"});
			// Logging in again under the same name while logged in sends nothing.
			if (LoggedIn && mLoginName == name)
				return;

			mLoginName = name;
			mLoginPasswordMD5 = md5pwd;

			dataLogin = (AuxLoginData != null)? AuxLoginData : new ExpandoObject ();
			dataLogin["name"] = name;
			dataLogin["password"] = md5pwd;
			dataLogin["loginNetworkID"] = network_id;
			dataLogin["lang"] = mLocale;
			dataLogin["platform"] = Platforms.Current;

			Debug.Log (new string[]{"[Server] LoginMD5() name= " + name});
			// The payload stays in dataLogin after sending, so the relogin timer can resend it.
			if (mCommunicatorCommon != null) {
				mCommunicatorCommon.Login (dataLogin);
			}
		}

		// Обработчик таймера перелогинивания
		void OnReloginTimer (object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so this resend runs off
			// the caller's thread once a second.
			if (dataLogin != null && mCommunicatorCommon != null) {
				mCommunicatorCommon.Login (dataLogin);
			}
		}

		//
		//
		//
		public void NotifyActivated()
		{
			// Only sent while the common link reports a login.
			if (LoggedIn)
				this.Request ("activity.active");
		}

		//
		//
		//
		public void NotifyDeactivated()
		{
			if (LoggedIn)
				this.Request ("activity.idle");
		}

		//
		//
		//
		public void Logout()
		{
			// Logs out the race, chat and common links in that order; the links themselves are
			// kept.
			if (mCommunicatorRace != null)
				mCommunicatorRace.Logout ();
			if (mCommunicatorChat != null)
				mCommunicatorChat.Logout ();
			if (mCommunicatorCommon != null)
				mCommunicatorCommon.Logout ();
		}

		//
		//
		//
		public void Connect()
		{
			if (mCommunicatorCommon != null)
				mCommunicatorCommon.Connect (false);
		}

		public void Reconnect()
		{
			// Handlers are unhooked around Disconnect so that connection events the common link
			// raises during teardown do not reach this object. They are hooked again before the
			// new connect.
			mCommunicatorCommon.ConnectionSucceeded -= OnConnection;
			mCommunicatorCommon.ConnectionFailed -= OnConnectionFailed;
			mCommunicatorCommon.ConnectionLost -= OnConnectionLost;
			mCommunicatorCommon.DataReceived -= OnResponse;
			// Disconnect clears mInstance; OnConnection sets it again once the reconnect succeeds.
			Disconnect ();
			
			mCommunicatorCommon.ConnectionSucceeded += OnConnection;
			mCommunicatorCommon.ConnectionFailed += OnConnectionFailed;
			mCommunicatorCommon.ConnectionLost += OnConnectionLost;
			mCommunicatorCommon.DataReceived += OnResponse;
			mCommunicatorCommon.Connect (false);
		}

		//
		//
		//
		public void Disconnect()
		{
			// Read before logging out, so ConnectionFailed fires only if the common link was
			// connected; disconnecting an idle server raises nothing.
			bool was_connected = Connected;

			Logout ();

			if (mCommunicatorRace != null)
				mCommunicatorRace.Disconnect ();
			if (mCommunicatorChat != null)
				mCommunicatorChat.Disconnect ();
			if (mCommunicatorCommon != null)
				mCommunicatorCommon.Disconnect ();

			mInstance = null;

			Debug.Log (new string[]{"<b>DISCONNECT called</b>"});

			if (was_connected)
				DispatchEvent(ConnectionFailed);
		}

		//
		//
		//
		public void DisconnectRace()
		{
			if (mCommunicatorRace != null) {
				// Sends race.logout straight to the race link, bypassing Request's routing. The
				// link object is kept, unlike in DestroyRaceCommunicator.
				mCommunicatorRace.Request ("race.logout");
				mCommunicatorRace.Disconnect ();
			}
		}

		//
		//
		//
		public void SetUserNetworkData(ExpandoObject info)
		{
			// A null value is stored without sending anything, so later chat logins send a null
			// "info".
			mUserNetworkData = info;

			if (mUserNetworkData != null) {
				ExpandoObject args = new ExpandoObject();
				args["data"] = mUserNetworkData;

				this.Request ("user.setInfo", args);
			}
		}

		//
		//
		//
		public bool Connected
		{
			get{ return mCommunicatorCommon != null && mCommunicatorCommon.Connected; }
		}

		//
		//
		//
		public bool LoggedIn
		{
			get{ return mCommunicatorCommon != null && mCommunicatorCommon.LoggedIn; }
		}

		//
		//
		//
		public bool RaceConnected
		{
			get{ return mCommunicatorRace != null && mCommunicatorRace.Connected; }
		}

		//
		//
		//
		public int Lag
		{
			get
			{
				return mCommunicatorCommon.Lag;
			}
		}

		//
		//
		//
		void OnConnection(object sender, DataEventArgs args)
		{
			// Restores the static instance after Disconnect or Reconnect cleared it.
			if (mInstance == null) {
				mInstance = this;
			}

			// After any successful connection, a later failure goes straight to ConnectionFailed
			// with no IPv6 retry.
			mTryIPv6OnFail = false;

			DispatchEvent (ConnectionSucceeded);
		}

		//
		//
		//
		void OnChatConnection(object sender, DataEventArgs args)
		{
			// Chat login reuses the id and hashed password from the common login. OnLogin also
			// calls this with null arguments when the chat link is connected but not logged in.
			ExpandoObject data = new ExpandoObject ();
			data ["id"] = mUserID;
			data ["password"] = mLoginPasswordMD5;
			data ["lang"] = mLocale;
			data ["info"] = mUserNetworkData;
			Debug.Log (new string[] {
				"[Chat] Login id= " + mUserID
			});
			mCommunicatorChat.Login( data );
		}

		//
		//
		//
		void OnConnectionFailed(object sender, DataEventArgs args)
		{
			Debug.Log(new string[]{"<b>Server OnConnectionFailed</b> mTryIPv6OnFail=" + mTryIPv6OnFail.ToString()});

			// Shared by the common and chat links. Failure is reported at once if the fallback is
			// used up or no IPv6 host is configured.
			if (!mTryIPv6OnFail || String.IsNullOrEmpty(mServerParams.Host6))
			{
				DispatchEvent(ConnectionFailed);
				return;
			}

			// Trace: the first IPv4 failure of the common link with Host6 set schedules the retry.
			// The retry clears the flag, so an IPv6 failure then takes the branch above and raises
			// ConnectionFailed.
			if (sender == mCommunicatorCommon && mTryIPv6OnFail && !String.IsNullOrEmpty(mServerParams.Host6))
			{
				// A one-shot timer, due in 1 ms with no period, runs the retry on a thread-pool
				// thread outside this callback. The variable is declared first so the callback can
				// dispose its own timer.
				System.Threading.Timer timer = null;
				timer = new System.Threading.Timer((obj) =>
							
					{
						Debug.Log(new[]{"Trying IPv6"});
						mTryIPv6OnFail = false;
						mCommunicatorCommon.Init6(mServerParams.Host6, mServerParams.Port6);
						mCommunicatorCommon.Connect(true);
						timer.Dispose();
					},
					null, 1, System.Threading.Timeout.Infinite);
			}
		}

		//
		//
		//
		void OnConnectionLost(object sender, DataEventArgs args)
		{
			// The common and chat links both report loss here as ConnectionFailed; the race link
			// does not subscribe to loss.
			Debug.Log(new string[]{"<b>Server OnConnectionLost</b>"});

			DispatchEvent(ConnectionFailed);
		}

		//
		// OnLogin
		//
		void OnLogin(ExpandoObject data)
		{
			// Login counts as successful when errorCode starts with "ok", so "ok" and any code
			// beginning with it pass.
			if (data != null && ((string)data["errorCode"]).IndexOf("ok") == 0)
			{
				if( data.HasMember("name") && data["name"] != string.Empty )
				{
					// The name returned by the server replaces the one used to log in, so
					// MyLoginName shows the server's form.
					mLoginName = Convert.ToString(data["name"]);
				}
				mUserID = Convert.ToString(data["id"]);
				// A missing tutorialStage is replaced by an empty object, so Pers.Info always
				// holds one after login.
				mPers.Info["tutorialStage"] = data["tutorialStage"];
				if(mPers.Info["tutorialStage"] == null)
				{
					mPers.Info["tutorialStage"] = new ExpandoObject();
				}

				//
				//
				if( data.HasMember("chatHost") && (int)data["chatPort"] > 0 )
				{
					// A chat link aimed at a different host or port is unhooked, logged out,
					// disconnected and dropped, so a new one is built below.
					if (mCommunicatorChat != null && (mCommunicatorChat.ServerAddress != (string)data["chatHost"] || mCommunicatorChat.ServerPort != (int)data["chatPort"]))
					{
						mCommunicatorChat.ConnectionSucceeded -= OnChatConnection;
						mCommunicatorChat.ConnectionFailed -= OnConnectionFailed;
						mCommunicatorChat.ConnectionLost -= OnConnectionLost;
						mCommunicatorChat.DataReceived -= OnResponse;
						mCommunicatorChat.Logout();
						mCommunicatorChat.Disconnect();
						mCommunicatorChat = null;
					}

					if (mCommunicatorChat == null) {
						mCommunicatorChat = new ServerCommunicator ();
						// The IPv6 chat address is used only when the common link is on IPv6 and
						// the reply has both chatHost6 and chatPort6.
						if (mCommunicatorCommon.IsIPv6 && data.HasMember ("chatHost6") && data.HasMember ("chatPort6"))
							mCommunicatorChat.Init6 ((string)data ["chatHost6"], (int)data ["chatPort6"]);
						else
							mCommunicatorChat.Init ((string)data ["chatHost"], (int)data ["chatPort"]);
						mCommunicatorChat.ConnectionSucceeded += OnChatConnection; 
						mCommunicatorChat.ConnectionFailed += OnConnectionFailed;
						mCommunicatorChat.ConnectionLost += OnConnectionLost;
						mCommunicatorChat.DataReceived += OnResponse;
					}

					// The chat link connects the same way the common link did: over WebSocket if
					// the common link did, otherwise over a plain connection. A link that is
					// connected but not logged in logs in at once.
					if (!mCommunicatorChat.Connected) {
						if (mCommunicatorCommon.ConnectedViaWebSocket)
							mCommunicatorChat.ConnectWebSocket ();
						else
							mCommunicatorChat.Connect (false);
					} else if (!mCommunicatorChat.LoggedIn) {
						OnChatConnection (null, null);
					}
				}

				// LoginSucceeded carries no data; LoginFailed passes the whole reply.
				DispatchEvent(LoginSucceeded);
			}
			else
			{
				DispatchEvent(LoginFailed, data);
			}
		}

		//
		//
		//
		protected void OnResponse(object sender, DataEventArgs e)
		{
			// All three links deliver here; the sender tells which one replied and is shown in the
			// log as race, chat or common.
			if (e == null)
				return;

			ExpandoObject data = e.Data;
			if (data != null) {
				string response = (string)data ["type"];
				string error = (string)data ["errorCode"];
				string server = (sender == mCommunicatorRace? "race" : (sender == mCommunicatorChat? "chat" : "common"));
					Debug.Log (new string[] {
			"===> <b><i><color=blue>" + server + "</color></i> " + response + " (" + error + ")</b> " + data.ToJSONString () + "\n\n"
					});

				// Error and debug replies stop here: no error events and no DataReceived.
				if (response == "error" || response == "debug") {
					return;
				}

				//
				// Check response
				//
				switch (response) {
				case "user.login":
					// The common server is still dropping the old session. All links log out and
					// the stored login is resent every second. The return keeps this reply from
					// being forwarded.
					if (error == "userDisconnecting") {
						Logout ();

						if (mReloginTimer == null ) {
							mReloginTimer = new Timer (1000);
							mReloginTimer.AutoReset = true;
							mReloginTimer.Elapsed += OnReloginTimer;
						}
						mReloginTimer.Stop ();
						mReloginTimer.Start ();
						return;
					} else {
						// A log-in, or the common server refusing the retry, ends the retries.
						if ((error == "ok" || sender == mCommunicatorCommon) && mReloginTimer != null) {
							mReloginTimer.Stop ();
							mReloginTimer.Dispose ();
							mReloginTimer = null;
						}

						if (sender == mCommunicatorCommon) {
							OnLogin (data);
						} else if (sender == mCommunicatorChat) {
							if (error == "ok") {
								Debug.Log (new string[] {"ok"});
							}
							if (error == "userNotOnline") {
								Debug.Log (new string[] {"userNotOnline"});
							}
							// The channel list is requested after any chat login reply, whatever
							// its error code.
							mChat.RequestChannelList ();
						} else if (sender == mCommunicatorRace) {
							// RaceInitialized needs both a successful race login and the race
							// module's own state to be initialized.
							if (error == "ok" && mRace.Initialized)
								DispatchEvent (RaceInitialized);
						}
					}
					break;
				case "user.logout":
					DispatchEvent (LoggedOut);
					break;
				//
				case "user.register":
					OnRegister (data);
					break;

				case "race.broken":
				case "race.finished":
					// The race link is torn down, but the reply is still forwarded through
					// DataReceived below.
					DestroyRaceCommunicator ();
					break;
				}
				//
				//
				// common errors
				//
				if (error == "notEnoughMoney") {
					DispatchEvent (NotEnoughtMoney);
				} else if (error == "notEnoughEnergy") {
					DispatchEvent (NotEnoughtEnergy);
				} else if (error == "notEnoughReputation" && response != "garage.giveMoney" && response != "race.start") {
					DispatchEvent (NotEnoughtReputation);
				}
				//
				//
				//
				if (data.HasMember("serverNotify")) {
					// Each embedded notification goes out as its own DataReceived before the reply
					// itself. A server.notify reply delivers only its embedded list.
					foreach (ExpandoObject notif in data["serverNotify"] as ArrayList) {
						DispatchEvent (DataReceived, notif);
					}
				}
				if (response != "server.notify")
					DispatchEvent(DataReceived, data);
				// The race server is joined only once the race module has taken the race from
				// race.start: its login reply, on the race link's own thread, asks mRace.Initialized.
				if (response == "race.start")
					OnRaceStart (data);
			}
		}

		//
		//
		//
		public void RegisterUser(string name, string password, bool gender_male, string network_id = "")
		{
			// The name and plain password are kept for OnRegister, which logs in with them when
			// the server accepts the registration.
			mLoginName = name;
			mRegPassword = password;
			ExpandoObject data = new ExpandoObject();
			data["name"] = name;
			data["password"] = password;
			data["register"] = true;
			// Gender is sent as 1 for male and 0 otherwise; the network type is sent as its string
			// id.
			data["gender"] = gender_male ? 1 : 0;
			data ["networktype"] = CyroNor.Social.SocialNetworkType.GetNetworkStringID(mNetworkType);
			data ["networkid"] = network_id;
			data["platform"] = Platforms.Current;
			this.Request("user.register", data);
		}

		//
		//
		//
		void OnRegister(ExpandoObject data)
		{
			// On success the Pers is flagged as just registered before the login starts.
			string error = Convert.ToString(data["errorCode"]);
			if (error == "ok")
			{
				mPers.JustRegistered = true;
				if (mRegPassword == string.Empty)
					Login(mLoginName, mRegPassword);
				else
					LoginMD5(mLoginName, mRegPassword);

			}

			else
			{
				// The failure code goes to RegistrationFailed under the "data" key.
				ExpandoObject wrapper = new ExpandoObject();
				wrapper["data"] = Convert.ToString(data["errorCode"]);

				DispatchEvent(RegistrationFailed, wrapper);
			}
		}

		void OnRaceStart (ExpandoObject data)
		{
			var error = (string)data["errorCode"];

			// Any earlier race link is destroyed first, so the check below always builds a fresh
			// link. Bot races and replies without raceHost get no race link.
			if (error == "ok") {
				DestroyRaceCommunicator();

				if( !data.HasMember("isBot") || !(bool)data["isBot"] )
				{
					mRaceID = Convert.ToString (data ["raceID"]);

					if (data.HasMember ("raceHost")) {
						if (mCommunicatorRace == null) {
							mCommunicatorRace = new ServerCommunicator ();
							// The race link turns off PingAlive and subscribes only to connect and
							// data. Its failures and losses reach no handler here.
							mCommunicatorRace.PingAlive = false;
							mCommunicatorRace.ConnectionSucceeded += OnRaceServerConnected;
							mCommunicatorRace.DataReceived += OnResponse;
						}
						// The IPv6 race address is used only when the common link is on IPv6 and
						// both raceHost6 and racePort6 are present.
						if (mCommunicatorCommon.IsIPv6 && data.HasMember ("raceHost6") && data.HasMember ("racePort6"))
							mCommunicatorRace.Init6 (Convert.ToString (data ["raceHost6"]), Convert.ToInt32 (data ["racePort6"]));
						else
							mCommunicatorRace.Init (Convert.ToString (data ["raceHost"]), Convert.ToInt32 (data ["racePort"]));
						if (mCommunicatorCommon.ConnectedViaWebSocket)
							mCommunicatorRace.ConnectWebSocket ();
						else
							mCommunicatorRace.Connect (false);
					}
				}
			}
		}

		private void DestroyRaceCommunicator ()
		{
			if (mCommunicatorRace != null) {
				// Unhooking first stops late replies from the old link reaching OnResponse after
				// it is dropped.
				mCommunicatorRace.DataReceived -= OnResponse;
				mCommunicatorRace.Disconnect ();
				mCommunicatorRace = null;
			}
		}

		//
		//
		//
		void OnRaceServerConnected(object sender, DataEventArgs args)
		{
			// The handler detaches itself, so a race link sends its login at most once.
			mCommunicatorRace.ConnectionSucceeded -= OnRaceServerConnected;

			ExpandoObject data = new ExpandoObject();
			data["id"] = mUserID;
			data["password"] = mLoginPasswordMD5;
			data["lang"] = mLocale;
			data["raceID"] = mRaceID;
			data["platform"] = Platforms.Current;
			// migrateServerID is sent only when the race module holds a non-negative server id.
			if (mRace.mRaceServerID >= 0) {
				data["migrateServerID"] = mRace.mRaceServerID;
			}
			mCommunicatorRace.Login(data);
		}

		//
		// Getters
		//
		public string MyLoginName
		{
			get{ return mLoginName; }
		}

		//
		//
		//
		public Pers Pers
		{
			get{ return mPers; }
		}

		//
		//
		//
		public Race Race
		{
			get{ return mRace; }
		}

		//
		//
		//
		public string Locale
		{
			get{ return mLocale; }
		}

		//
		//
		//
		public Chat Chat
		{
			get{ return mChat; }
		}
		//
		//
		//
		public PDALog PDALog
		{
			get{ return mPDALog; }
		}

		//
		//
		//
		public Payment Payment
		{
			get{ return mPayment; }
		}

		//
		//
		//
		public Tournament Tournament
		{
			get{ return mTournament; }
		}

		//============================================
		//============================================
		public static string CalculateMD5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			// ASCII
			MD5 md5 = MD5.Create();
			// Encoding.ASCII turns each non-ASCII character into '?', so passwords that differ
			// only in such characters give the same hash.
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);
			md5.Dispose();

			// step 2, convert byte array to hex string
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
			    // "x2" writes each byte as two lowercase hex digits, so byte 10 becomes "0a" and
			    // the 16-byte hash becomes 32 characters.
			    sb.Append(hash[i].ToString("x2"));
			}
			return sb.ToString();
		}

		//============================================
		// Chat communicator response
		//============================================
		protected void OnChatResponse(object sender, DataEventArgs e)
		{
			// Handles a reply the same way as OnResponse, but here a chat login reply is not
			// forwarded.
			if (e == null)
				return;

			ExpandoObject data = e.Data;
			if (data != null) {
				string response = (string)data ["type"];
				string error = (string)data ["errorCode"];
				if (response == "error" || response == "debug") {
					return;
				}

				if (response == "user.login") {
					Debug.Log(new[]{"chat login: " + error});
					// A successful chat login asks for chat.getChannels through Request, which
					// routes chat.* commands to the chat link when it exists.
					if (error == "ok") {
						this.Request ("chat.getChannels");
					}
				} else {
					DispatchEvent (DataReceived, data);
				}

				// Here, unlike in OnResponse, only embedded notifications that carry a "type" are
				// forwarded.
				if (data.HasMember("serverNotify")) {
					ArrayList notif_list = (ArrayList)data ["serverNotify"];
					foreach (object rawnotif in notif_list) {
						ExpandoObject notif = (ExpandoObject)rawnotif;
						if (notif.HasMember ("type")) {
							DispatchEvent (DataReceived, notif);
						}
					}
				}
			}
		}
	}
}
