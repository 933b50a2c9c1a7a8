/*
 * Client-side race session driven by server messages. Start, StartFreeRace and the challenge
 * methods send requests, and the race.start reply fills the player and opponent cars, nitro
 * values, distance and flags; for a bot opponent the car is overlaid with botParams. After
 * StartRace a timer polls race.check every 3000 ms until a start result, failure or Stop halts it.
 * During a race, Report sends the player's telemetry scaled by 100, and OnRaceReport writes the
 * opponent's telemetry, divided by 100, into mCarOpponent. Finished, broken and stopped replies
 * clear the flags and opponent network data, and each step is announced through named events on
 * the server.
 */
using System;
using System.Collections;
using System.Timers;
using Debug = CyroNor.Utils.DebugHTML;

namespace CyroNor.TunerLife.Net
{
	public class Race : ServerModule
	{
		/// <summary>
		/// mDistance gets DISTANCE_LONG for a long race (raceType above 0) and DISTANCE_SHORT
		/// otherwise.
		/// </summary>
		public const int DISTANCE_LONG = 1600;
		public const int DISTANCE_SHORT = 402;


		//--------------------------------------------------------------------------------------------------
		//	Fields
		//--------------------------------------------------------------------------------------------------
		protected ExpandoObject mCarPlayer;
		/// <summary>
		/// Opponent car taken from carOther and overlaid by bot parameters for bots; OnRaceReport
		/// writes live distance, speed and acceleration into it during the race.
		/// </summary>
		protected ExpandoObject mCarOpponent;
		/// <summary>
		/// When true, opponent reports from the server are ignored; finished, broken and stop
		/// replies reset it.
		/// </summary>
		protected bool mOpponentIsBot;
		/// <summary>
		/// The botParams log array in a bot race, null for a live opponent.
		/// </summary>
		protected ArrayList mBotLog;

		protected int mDistance;

		/// <summary>
		/// Kept as a string because otherID may arrive as a number.
		/// </summary>
		protected string mOpponentUserID = string.Empty;
		protected string mOpponentNetworkID = string.Empty;

		// Actual only while competition initializating stage. Need for cancel competition
		internal int mRaceServerID = -1;
		
		// Network info of opponent (when race to 'others' users)
		protected ExpandoObject mOpponentNetworkInfo;

		/// <summary>
		/// The whole race.challenged message, sent back unchanged as the payload of Accept or
		/// Refuse.
		/// </summary>
		protected ExpandoObject mChallengeData;
		/// <summary>
		/// Created on the first StartRace and reused afterwards; it polls race.check until stopped.
		/// </summary>
		protected Timer mCheckTimer;
		/// <summary>
		/// Count of polls since the last StartRace, sent as time in each race.check.
		/// </summary>
		protected int mCheckTime;

		/// <summary>
		/// Public fields set by callers; within this class only championship_challenge is read and
		/// championship_player_use_fuel is written.
		/// </summary>
		public int championship_trackID;
		public int championship_last_count_medal;
		public bool championship_challenge;
		public bool championship_nitro_disabled;
		public bool championship_player_use_fuel;


		//--------------------------------------------------------------------------------------------------
		//	Constructor
		//--------------------------------------------------------------------------------------------------
		public Race(Server server) : base(server)
		{
		}


		//--------------------------------------------------------------------------------------------------
		//	Methods
		//--------------------------------------------------------------------------------------------------
		protected bool mInitialized;
		/// <summary>
		/// mInitialized is true only after a successful race.start reply. mActive is also true
		/// while waiting in the pool and after race.ready, and it gates Report.
		/// </summary>
		protected bool mActive;


		/// <summary>
		/// Nitro duration, converted in OnRaceStart from the server's milliseconds.
		/// </summary>
		public float nitroTime
		{
			get; // in s
			private set;
		}

		/// <summary>
		/// Nitro force multiplier: 1 plus the server's percent bonus.
		/// </summary>
		public float nitroForceCoef
		{
			get;
			private set;
		}

		//--------------------------------------------------------------------------------------------------
		//	Responses
		//--------------------------------------------------------------------------------------------------
		protected override void OnResponse(ExpandoObject data)
		{
			// race.finish and track.start have empty handlers, and types not listed are ignored.
			switch((string)data["type"])
			{
				case "race.start":
					OnRaceStart(data);
					break;

				case "race.ready":
					OnRaceReady(data);
					break;

				case "race.go":
					OnRaceGo(data);
					break;

				case "race.broken":
					OnRaceBroken(data);
					break;

				case "race.stop":
					OnRaceStop(data);
					break;

				case "race.report":
					OnRaceReport(data);
					break;

				case "race.finish":
					OnRaceFinish(data);
					break;

				case "race.finished":
					OnRaceFinished(data);
					break;

				case "race.otherFinished":
					OnRaceOtherFinished(data);
					break;

				case "race.challenge":
					OnRaceChallenge(data);
					break;

				case "race.challenged":
					OnRaceChallenged(data);
					break;

				case "race.accept":
					OnRaceAccept(data);
					break;

				case "race.refused":
					OnRaceRefused(data);
					break;

				case "race.getCount":
					OnCountActivity(data);
					break;

				case "race.check":
					OnRaceCheck(data);
					break;

				case "track.get":
					OnTracksGet(data);
					break;

				case "track.start":
					OnTrackStart(data);
					break;

				case "track.reward":
					OnTrackReward(data);
					break;

				case "track.isKing":
					OnTrackIsKing(data);
					break;
			}
		}


		private void OnRaceStart(ExpandoObject data)
		{
			string errorCode = (string)data["errorCode"];
			if(errorCode == "ok")
			{
				// A reply without raceServerID resets it to -1 so a previous race's id is not
				// reused.
				if(data.HasMember("raceServerID"))
					mRaceServerID = (int)data["raceServerID"];
				else
					mRaceServerID = -1;

				// Convert.ToString accepts a number or a string and gives an empty string for
				// null.
				mOpponentUserID = System.Convert.ToString(data["otherID"]);

				// Network id and info are overwritten only when present; otherwise they keep the
				// values the finished, broken and stop handlers reset.
				if(data.HasMember("otherNetworkID"))
					mOpponentNetworkID = (string)data["otherNetworkID"];
					
				if(data.HasMember("otherNetworkInfo"))
					mOpponentNetworkInfo = (ExpandoObject)data["otherNetworkInfo"];

				// Recomputed on every successful start: true only for a championship challenge
				// where selfHasFuel is true.
				championship_player_use_fuel = false;
				if(championship_challenge && (bool)data["selfHasFuel"])
					championship_player_use_fuel = true;

				mCarPlayer = (ExpandoObject)data["carSelf"];
				mCarOpponent = (ExpandoObject)data["carOther"];
				// A missing or false isBot gives a live opponent.
				mOpponentIsBot = data.HasMember("isBot") && (bool)data["isBot"];
				Debug.Log("[RACE] mOpponentIsBot " + System.Convert.ToString(mOpponentIsBot));

				if(mOpponentIsBot)
				{
					ExpandoObject bot_params = (ExpandoObject)data["botParams"];
					// The log entry is kept apart; every other bot parameter replaces the matching
					// opponent car field.
					mBotLog = (ArrayList)bot_params["log"];
					// overrite car data by bot params.
					if(mCarOpponent == null) mCarOpponent = new ExpandoObject();
					foreach(string key in bot_params.GetDynamicMemberNames())
					{
						if(key != "log")
						{
							mCarOpponent[key] = bot_params[key];
						}
					}

					// With no opponent network id, the bot takes the player's car name and model.
					if(mOpponentNetworkID == string.Empty)
					{
						mCarOpponent["name"] = Global.Server.Pers.Info["carName"];
						mCarOpponent["modelID"] = mCarPlayer["modelID"];
					}

					// add default model and color from config if not exist
					if(!mCarOpponent.HasMember("colorID") || (int)mCarOpponent["colorID"] <= 0)
					{
						mCarOpponent["colorID"] = 1;
					}

					// diskID follows the same rule as colorID: missing or not positive becomes 1.
					if(!mCarOpponent.HasMember("diskID") || (int)mCarOpponent["diskID"] <= 0)
					{
						mCarOpponent["diskID"] = 1;
					}
				}
				else
				{
					mBotLog = null;
				}

				// Nitro flags are set after the bot overlay, so bot parameters cannot override
				// them.
				mCarPlayer["nitro"] = data["selfHasNitro"];
				mCarOpponent["nitro"] = data["otherHasNitro"];

				// Milliseconds to seconds: a nitroTime of 2500 gives 2.5.
				nitroTime = System.Convert.ToSingle(data["nitroTime"]) * 0.001f;

				// A nitroForceBonus of 20 gives a coefficient of 1.2.
				nitroForceCoef = 1 + System.Convert.ToSingle(data["nitroForceBonus"]) * 0.01f;

				// The server's raceType overrides the distance StartRace chose locally.
				mDistance = (int)data["raceType"] > 0 ? DISTANCE_LONG : DISTANCE_SHORT;

				mInitialized = true;
				mActive = true;

				// The player's engine power is copied into the Pers profile as carPower.
				mServer.Pers.Info["carPower"] = mCarPlayer["enginePower"];

				// Polling stops once the race is set. RaceInitialized then fires here only for a
				// bot or when the reply has no raceHost field; otherwise no event is raised.
				if(mCheckTimer != null)
					mCheckTimer.Stop();

				// if opponent is bot, initialize immediate
				if(mOpponentIsBot || !data.HasMember("raceHost"))
					mServer.DispatchEvent("RaceInitialized", null);
			}
			else if(errorCode == "inPool")
			{
				// Waiting in the pool: not initialized but active, and the check timer keeps
				// polling.
				mInitialized = false;
				mActive = true;

				mServer.DispatchEvent("RaceInPool", null);
			}
			else if(errorCode == "notEnoughReputation")
			{
				// Both this case and the generic failure below stop polling before reporting.
				if(mCheckTimer != null)
					mCheckTimer.Stop();
				mServer.DispatchEvent("RaceNotEnoughReputation", null);
			}
			else
			{
				if(mCheckTimer != null)
					mCheckTimer.Stop();
				mServer.DispatchEvent("RaceInitFailed", data);
			}
		}

		private void OnRaceReady(ExpandoObject data)
		{
			string errorCode = (string)data["errorCode"];
			// Only an ok reply reactivates the race; other codes change nothing.
			if(errorCode == "ok")
			{
				mActive = true;
			}
		}

		private void OnRaceGo(ExpandoObject data)
		{
			mServer.DispatchEvent("RaceStarted", null);
		}

		private void OnRaceBroken(ExpandoObject data)
		{
			// Flags and opponent network data are cleared, while the car objects, bot log and
			// mOpponentUserID stay until the next race.start.
			Debug.Log("[Race] OnRaceBroken");
			mInitialized = false;
			mActive = false;

			mOpponentNetworkID = string.Empty;
			mOpponentNetworkInfo = null;
			mOpponentIsBot = false;

			mServer.DispatchEvent("RaceBroken", data);
		}

		private void OnRaceStop(ExpandoObject data)
		{
			string errorCode = (string)data["errorCode"];
			// waitingCannotStop leaves every flag as it was and raises no event.
			if(errorCode == "waitingCannotStop")
			{
				// can not stop
				return;
			}

			mInitialized = false;
			mActive = false;

			mOpponentNetworkID = string.Empty;
			mOpponentNetworkInfo = null;
			mOpponentIsBot = false;

			mServer.DispatchEvent("RaceCanceled", null);
		}

		private void OnRaceReport(ExpandoObject data)
		{
			// Reports about a bot opponent are ignored.
			if(mOpponentIsBot) return;

			float distance = System.Convert.ToSingle(data["distance"]); //Distance
			float speed = System.Convert.ToSingle(data["speed"]); //SpeedometerSpeed
			float acceleration = System.Convert.ToSingle(data["accel"]); //Speedometer Acceleration

			// distance and speed set to 0 at race start...
			if(distance >= 0f || speed >= 0f)
			{
				// Values arrive scaled by 100, as Report sends them, so a speed of 2750 becomes
				// 27.5.
				mCarOpponent["distance"] = distance / 100f;
				mCarOpponent["speed"] = speed / 100f;
				mCarOpponent["acceleration"] = acceleration / 100f;

				mServer.DispatchEvent("RaceReport", data);
			}
		}

		private void OnRaceFinish(ExpandoObject data)
		{
		}

		private void OnRaceFinished(ExpandoObject data)
		{
			// Same reset as a broken race; the reply is passed on as RaceFinished.
			mInitialized = false;
			mActive = false;

			mOpponentNetworkID = string.Empty;
			mOpponentNetworkInfo = null;
			mOpponentIsBot = false;

			mServer.DispatchEvent("RaceFinished", data);
		}

		private void OnRaceOtherFinished(ExpandoObject data)
		{
			mServer.DispatchEvent("RaceOpponentFinished", data);
		}

		//-------------------------------------------------------------------------------------

		private void OnRaceChallenge(ExpandoObject data)
		{
			// An ok reply raises nothing. Two known failures get their own events, and any other
			// code raises RaceInitFailed.
			string errorCode = (string)data["errorCode"];
			if(errorCode == "userNotOnline")
			{
				mServer.DispatchEvent("RaceChallengeOffline", null);
			}
			else if(errorCode == "userInTop")
			{
				mServer.DispatchEvent("RaceChallengeInTop", null);
			}
			else if (errorCode != "ok")
			{
				mServer.DispatchEvent("RaceInitFailed", data);
			}
		}

		private void OnRaceChallenged(ExpandoObject data)
		{
			Debug.Log("[Race] OnRaceChallenged");
			// Stored so Accept and Refuse can send it back; a challenger is always a live player.
			mChallengeData = data;
			mOpponentIsBot = false;
			mServer.DispatchEvent("RaceChallenged", data);
		}

		private void OnRaceAccept(ExpandoObject data)
		{
			string errorCode = (string)data["errorCode"];
			// Only notChallenger raises an event; other replies are ignored.
			if(errorCode == "notChallenger")
			{
				mServer.DispatchEvent("RaceChallengeCanceled", null);
			}
		}

		private void OnRaceRefused(ExpandoObject data)
		{
			mServer.DispatchEvent("RaceChallengeRefused", data);
		}

		private void OnCountActivity(ExpandoObject data)
		{
			mServer.DispatchEvent("RaceActivityReceived", data);

		}

		private void OnRaceCheck(ExpandoObject data)
		{
			string errorCode = (string)data["errorCode"];
			// notInPool stops polling and is reported as RaceBroken with isTimeout true; other
			// codes leave the timer running.
			if(errorCode == "notInPool")
			{
				if(mCheckTimer != null)
					mCheckTimer.Stop();

				ExpandoObject result_data = new ExpandoObject();
				result_data["isTimeout"] = true;
				mServer.DispatchEvent("RaceBroken", result_data);
			}
		}

		private void OnTracksGet(ExpandoObject data)
		{
			// Needs an ok reply that carries tracks; otherwise no event is raised.
			if((string)data["errorCode"] == "ok" && data.HasMember("tracks"))
			{
				ArrayList tracks = (ArrayList)data["tracks"];

				if(data.HasMember("kings"))
				{
					ArrayList kings = (ArrayList)data["kings"];

					// Each track gets, as kingOfTrack, the king entry with a matching trackID and
					// a non-empty networkid, and with several matches the last one wins. Tracks
					// are changed in place inside data, which is then dispatched.
					foreach(ExpandoObject track in tracks)
					{
						int track_id = (int)track["id"];

						foreach(ExpandoObject trackinfo in kings)
						{
							if(track_id == (int)trackinfo["trackID"])
							{
								if((string)trackinfo["networkid"] != string.Empty)
								{
									track["kingOfTrack"] = trackinfo;
								}
							}
						}
					}
				}

				mServer.DispatchEvent("RaceTracksListReceived", data);
			}
		}

		private void OnTrackStart(ExpandoObject data)
		{
		}

		private void OnTrackReward(ExpandoObject data)
		{
			mServer.DispatchEvent("RaceTrackRewarded", data);
		}

		private void OnTrackIsKing(ExpandoObject data)
		{
			mServer.DispatchEvent("RaceTrackKingRewarded", data);
		}

		//--------------------------------------------------------------------------------------------------
		//	Requests
		//--------------------------------------------------------------------------------------------------
		public void Start(bool long_distance, int bet, bool currency_eur)
		{
			Start(long_distance, bet, currency_eur, 0);
		}

		public void Start(bool long_distance, int bet, bool currency_eur, int opponent_id)
		{
			// The currency code is 1 for EUR and 0 otherwise; StartFreeRace uses 2 with a bet of
			// 0.
			StartRace(long_distance, bet, currency_eur ? 1 : 0, opponent_id);
		}

		public void StartFreeRace(bool long_distance)
		{
			StartRace(long_distance, 0, 2, 0);
		}

		protected void StartRace(bool long_distance, int bet, int currency, int opponent_id)
		{
			// Clears mInitialized and sets mDistance before the reply arrives; the reply's
			// raceType may then change mDistance.
			mInitialized = false;

			mDistance = long_distance ? DISTANCE_LONG : DISTANCE_SHORT;

			ExpandoObject data = new ExpandoObject();
			data["raceType"] = (long_distance ? 1 : 0); //raceType
			data["bet"] = bet;
			data["betCurrency"] = currency;
			// A non-positive opponent id is sent as 0.
			data["id"] = (opponent_id > 0 ? opponent_id : 0);

			mServer.Request("race.start", data);

			// The timer and its handler are created only once, so the handler is never attached
			// twice.
			if(mCheckTimer == null)
			{
				mCheckTimer = new Timer(3000);
				mCheckTimer.Elapsed += new ElapsedEventHandler(OnCheckTimer);
			}

			// Resetting the count and restarting the timer begins a fresh 3000 ms interval: the
			// first race.check goes out at 3 s with time 1, and the next at 6 s with time 2.
			mCheckTime = 0;
			mCheckTimer.Stop();
			mCheckTimer.Start();
		}

		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread, so this request is sent from a
		/// different thread than the one that started the race.
		/// </summary>
		private void OnCheckTimer(object sender, EventArgs e)
		{
			mCheckTime++;
			
			ExpandoObject data = new ExpandoObject();
			data["time"] = mCheckTime;

			mServer.Request("race.check", data);
		}

		public void Challenge(bool long_distance, int bet, bool currency_eur, string opponent_network_id, string opponent_network_type)
		{
			ChallengeRace(long_distance, bet, currency_eur ? 1 : 0, opponent_network_id, opponent_network_type);
		}

		public void ChallengeFreeRace(bool long_distance, string opponent_network_id, string opponent_network_type)
		{
			ChallengeRace(long_distance, 0, 2, opponent_network_id, opponent_network_type);
		}

		public void ChallengeRace(bool long_distance, int bet, int currency, string opponent_network_id, string opponent_network_type)
		{
			// Unlike StartRace, this starts no polling and leaves mInitialized as it is.
			mDistance = long_distance ? DISTANCE_LONG : DISTANCE_SHORT;

			ExpandoObject data = new ExpandoObject();
			data["raceType"] = (long_distance ? 1 : 0); //raceType
			data["bet"] = bet;
			data["betCurrency"] = currency;
			data["networkid"] = opponent_network_id;
			data["networktype"] = opponent_network_type;

			mServer.Request("race.challenge", data);
		}

		public void Accept()
		{
			mServer.Request("race.accept", mChallengeData);
		}

		public void Refuse()
		{
			mServer.Request("race.refuse", mChallengeData);
		}

		public void Ready()
		{
			mServer.Request("race.ready");
		}

		public void Report(float racetime, float distance, float speed, float acceleration, int rpm, bool nitro)
		{
			// Sent only while mActive. Time becomes rounded milliseconds (12.3456 s gives 12346).
			// Distance, speed and acceleration are scaled by 100 and truncated (10.567 gives
			// 1056), and nitro is sent only when true.
			if(mActive)
			{
				ExpandoObject data = new ExpandoObject();
				data["time"] = System.Convert.ToUInt32(racetime * 1000f);
				data["distance"] = (int)(distance * 100);
				data["speed"] = (int)(speed * 100);
				data["accel"] = (int)(acceleration * 100);
				data["rpm"] = rpm;
				
				if(nitro)
					data["nitro"] = true;
				
				mServer.Request("race.report", data);
			}
		}

		public void Stop()
		{
			// Polling stops and mActive clears at once; mInitialized is cleared only when the
			// race.stop reply arrives.
			if(mCheckTimer != null)
				mCheckTimer.Stop();

			mServer.Request("race.stop");

			mActive = false;
		}

		public void Finish(ArrayList race_log, float time, float speed, float timeTo100kmh)
		{
			ExpandoObject data = new ExpandoObject();
			data["log"] = race_log;
			data["speed"] = speed;
			data["timeTo100kph"] = timeTo100kmh;
			// Time is sent as rounded milliseconds, while speed and timeTo100kph go unscaled.
			data["time"] = System.Convert.ToUInt32(time * 1000f);
			
			mServer.Request("race.finish", data);
		}

		

		public void RequestCountActivity()
		{
			mServer.Request("race.getCount");
		}

		public void RequestTracksList()
		{
			mServer.Request("track.get");
		}

		public void StartTrack()
		{
			StartTrack(0);
		}

		public void StartTrack(int id)
		{
			ExpandoObject data = new ExpandoObject();
			// A non-positive id, including the 0 from the overload without arguments, is sent as
			// 0.
			data["trackID"] = (id > 0 ? id : 0);

			mServer.Request("track.start", data);
		}

		public void SetBotID(int id)
		{
			ExpandoObject data = new ExpandoObject();
			data["botID"] = id;

			mServer.Request("race.setBotID", data);
		}

		//--------------------------------------------------------------------------------------------------
		//	Getters / Setters
		//--------------------------------------------------------------------------------------------------
		public ExpandoObject CarPlayer { get { return mCarPlayer; } }

		/// <summary>
		/// Returns the live object that OnRaceReport keeps updating.
		/// </summary>
		public ExpandoObject CarOpponent { get { return mCarOpponent; } }

		public bool OpponentIsBot { get { return mOpponentIsBot; } }

		public int Distance { get { return mDistance; } }

		public string OpponentUserID { get { return mOpponentUserID; } }

		public string OpponentNetworkID { get { return mOpponentNetworkID; } }

		public ExpandoObject OpponentNetworkInfo { get { return mOpponentNetworkInfo; } }

		public bool Initialized { get { return mInitialized; } }

		/// <summary>
		/// Callers may set Active directly, which gates Report.
		/// </summary>
		public bool Active { get { return mActive; } set { mActive = value; } }

		public ArrayList BotLog { get { return mBotLog; } set { mBotLog = value; } }
	}
}
