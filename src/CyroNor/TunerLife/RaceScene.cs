/*
 * Runs one race from the request to the result. Start resets RaceState, registers a listener for
 * each server race event and sends one request, chosen from the globals. The RaceInitialized
 * answer fills RaceState and sends ready, and RaceStarted opens the gate that both this Update and
 * CarPlayerController check. Each frame, Update moves the opponent, refreshes the labels and
 * either finishes the race or reports progress. Every failure answer goes through Back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyroNor.Social;
using CyroNor.TunerLife.Net;
using CyroNor.Utils;

namespace CyroNor.TunerLife
{
	/// <summary>
	/// The "Race" scene: starts the race the globals describe (a championship track, a bet or a
	/// free race), sends ready once the server has set it up, runs it to the finish line with the
	/// player's car against the opponent's reports or the bot's log, and shows the result. A race
	/// that can't be run goes back to the garage, with its message.
	/// </summary>
	public class RaceScene : ServerEventQueueMonoBehaviour
	{
		/// <summary>How often the player's progress is reported, in seconds.</summary>
		public const float REPORT_INTERVAL = 0.5f;

		public CarPlayerController carPlayer;
		public ResultWindow resultWindow;
		public UILabel labelTime;
		public UILabel labelSpeed;
		public UILabel labelDistance;
		public UILabel labelOpponentDistance;

		/// <summary>
		/// The opponent's run, filled from reports or the bot log and handed to the result window
		/// at the finish.
		/// </summary>
		private readonly RaceCarParameters mOpponent = new RaceCarParameters();
		private float mNextReport;
		/// <summary>
		/// Set by the first Back; later calls return at once, so a second failure event loads no
		/// second scene and queues no second message.
		/// </summary>
		private bool mLeaving;
		/// <summary>
		/// Each listener is kept so OnDestroy can remove that same delegate; otherwise the server
		/// would keep calling this destroyed scene's handlers.
		/// </summary>
		private Server.ServerEventHandler mRaceInitializedHandler;
		private Server.ServerEventHandler mRaceStartedHandler;
		private Server.ServerEventHandler mRaceFinishedHandler;
		private Server.ServerEventHandler mRaceTrackRewardedHandler;
		private Server.ServerEventHandler mRaceTrackKingRewardedHandler;
		private Server.ServerEventHandler mRaceInitFailedHandler;
		private Server.ServerEventHandler mRaceNotEnoughReputationHandler;
		private Server.ServerEventHandler mNotEnoughtReputationHandler;
		private Server.ServerEventHandler mNotEnoughtMoneyHandler;
		private Server.ServerEventHandler mNotEnoughtEnergyHandler;
		private Server.ServerEventHandler mRaceBrokenHandler;
		private Server.ServerEventHandler mRaceCanceledHandler;
		private Server.ServerEventHandler mRaceChallengeOfflineHandler;
		private Server.ServerEventHandler mRaceChallengeInTopHandler;
		private Server.ServerEventHandler mRaceChallengeCanceledHandler;
		private Server.ServerEventHandler mRaceChallengeRefusedHandler;
		private Server.ServerEventHandler mRaceOpponentFinishedHandler;

		/// <summary>A challenge accepted in the garage: the scene joins it.</summary>
		public static bool acceptChallenge;

		private static Race race
		{
			get { return Global.Server.Race; }
		}

		IEnumerator Start()
		{
			// Reset before anything reads RaceState; Restart reloads this scene, which brings it
			// back here.
			RaceState.Reset();
			// The listeners are added before any request below is sent, so no answer can arrive
			// unheard.
			Global.Server.RaceInitialized += mRaceInitializedHandler = CreateQueuedListener(OnRaceInitialized);
			Global.Server.RaceStarted += mRaceStartedHandler = CreateQueuedListener(OnRaceStarted);
			Global.Server.RaceFinished += mRaceFinishedHandler = CreateQueuedListener(OnRaceFinished);
			Global.Server.RaceTrackRewarded += mRaceTrackRewardedHandler = CreateQueuedListener(OnRaceTrackRewarded);
			Global.Server.RaceTrackKingRewarded += mRaceTrackKingRewardedHandler = CreateQueuedListener(OnRaceTrackKingRewarded);
			Global.Server.RaceInitFailed += mRaceInitFailedHandler = CreateQueuedListener(OnRaceInitFailed);
			Global.Server.RaceNotEnoughReputation += mRaceNotEnoughReputationHandler = CreateQueuedListener(OnRaceNotEnoughReputation);
			Global.Server.NotEnoughtReputation += mNotEnoughtReputationHandler = CreateQueuedListener(OnNotEnoughtReputation);
			Global.Server.NotEnoughtMoney += mNotEnoughtMoneyHandler = CreateQueuedListener(OnNotEnoughtMoney);
			// The out-of-energy window waits for the garage by itself.
			Global.Server.NotEnoughtEnergy += mNotEnoughtEnergyHandler = CreateQueuedListener(OnRaceLeft);
			Global.Server.RaceBroken += mRaceBrokenHandler = CreateQueuedListener(OnRaceLeft);
			Global.Server.RaceCanceled += mRaceCanceledHandler = CreateQueuedListener(OnRaceLeft);
			Global.Server.RaceChallengeOffline += mRaceChallengeOfflineHandler = CreateQueuedListener(OnRaceChallengeOffline);
			Global.Server.RaceChallengeInTop += mRaceChallengeInTopHandler = CreateQueuedListener(OnRaceChallengeInTop);
			Global.Server.RaceChallengeCanceled += mRaceChallengeCanceledHandler = CreateQueuedListener(OnRaceChallengeCanceled);
			Global.Server.RaceChallengeRefused += mRaceChallengeRefusedHandler = CreateQueuedListener(OnRaceChallengeRefused);
			Global.Server.RaceOpponentFinished += mRaceOpponentFinishedHandler = CreateQueuedListener(OnRaceOpponentFinished);

			if (acceptChallenge)
			{
				// Cleared at once, like challenge_user_network_id below, so a Restart falls
				// through to the later branches. For example, a restarted bet challenge becomes a
				// plain race.Start with the same distance and bet.
				acceptChallenge = false;
				race.Accept();
			}
			else if (Global.challenge_user_network_id != string.Empty)
			{
				// A positive bet makes a paid challenge; zero or less makes a free one.
				if (Global.race_bet > 0)
					race.Challenge(Global.race_distance_long, Global.race_bet, Global.race_bet_eur, Global.challenge_user_network_id, Global.challenge_user_network_type);
				else
					race.ChallengeFreeRace(Global.race_distance_long, Global.challenge_user_network_id, Global.challenge_user_network_type);
				Global.challenge_user_network_id = string.Empty;
			}
			else if (race.championship_challenge)
				race.StartTrack(race.championship_trackID);
			else if (Global.race_bet > 0)
				race.Start(Global.race_distance_long, Global.race_bet, Global.race_bet_eur);
			else
				race.StartFreeRace(Global.race_distance_long);

			// The result window finds its labels in its own Start, so it is hidden after that.
			yield return null;
			resultWindow.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			Global.Server.RaceInitialized -= mRaceInitializedHandler;
			Global.Server.RaceStarted -= mRaceStartedHandler;
			Global.Server.RaceFinished -= mRaceFinishedHandler;
			Global.Server.RaceTrackRewarded -= mRaceTrackRewardedHandler;
			Global.Server.RaceTrackKingRewarded -= mRaceTrackKingRewardedHandler;
			Global.Server.RaceInitFailed -= mRaceInitFailedHandler;
			Global.Server.RaceNotEnoughReputation -= mRaceNotEnoughReputationHandler;
			Global.Server.NotEnoughtReputation -= mNotEnoughtReputationHandler;
			Global.Server.NotEnoughtMoney -= mNotEnoughtMoneyHandler;
			Global.Server.NotEnoughtEnergy -= mNotEnoughtEnergyHandler;
			Global.Server.RaceBroken -= mRaceBrokenHandler;
			Global.Server.RaceCanceled -= mRaceCanceledHandler;
			Global.Server.RaceChallengeOffline -= mRaceChallengeOfflineHandler;
			Global.Server.RaceChallengeInTop -= mRaceChallengeInTopHandler;
			Global.Server.RaceChallengeCanceled -= mRaceChallengeCanceledHandler;
			Global.Server.RaceChallengeRefused -= mRaceChallengeRefusedHandler;
			Global.Server.RaceOpponentFinished -= mRaceOpponentFinishedHandler;
		}

		void OnRaceInitialized(DataEventArgs e)
		{
			// Everything the race needs is copied into RaceState before race.Ready.
			RaceState.mDistanceLimit = race.Distance;
			RaceState.mOpponentIsBot = race.OpponentIsBot;
			RaceState.mOpponentNetworkID = race.OpponentNetworkID;
			// A viewer profile must be set by now, since its names build mPlayerName below.
			RaceState.mPlayerNetworkData = SocialNetwork.ViewerProfile;
			// When FromObject can't build a profile, or there is no network info at all, the
			// opponent is named by the "name" of his car instead.
			RaceState.mOpponentNetworkData = race.OpponentNetworkInfo != null ? SocialUserProfile.FromObject(race.OpponentNetworkInfo) : null;
			RaceState.mPlayerName = Global.PrepareName(RaceState.mPlayerNetworkData.first_name + "\n" + RaceState.mPlayerNetworkData.last_name);
			RaceState.mOpponentName = RaceState.mOpponentNetworkData != null
				? Global.PrepareName(RaceState.mOpponentNetworkData.first_name + "\n" + RaceState.mOpponentNetworkData.last_name)
				: Convert.ToString(race.CarOpponent["name"]);
			RaceState.mRaceInitialized = true;
			race.Ready();
			RaceState.mRaceReady = true;
		}

		void OnRaceStarted(DataEventArgs e)
		{
			// Setting mRaceStarted opens the gate of this Update and of
			// CarPlayerController.Update.
			RaceState.mStartTime = Time.time;
			RaceState.mRaceStarted = true;
		}

		void OnRaceFinished(DataEventArgs e)
		{
			// mRaceEnded marks the server's result; mRaceFinished, set in Update, marks the player
			// reaching the line.
			RaceState.mRaceEnded = true;
			resultWindow.mPlayerCarParams = carPlayer.parameters;
			resultWindow.mOpponentCarParams = mOpponent;
			resultWindow.Clear();
			resultWindow.Show(e.Data);
		}

		/// <summary>
		/// A live opponent is at the line, which his last report falls short of.
		/// </summary>
		void OnRaceOpponentFinished(DataEventArgs e)
		{
			// Update reads a live opponent only once distance exists, so this also shows him at
			// the line.
			race.CarOpponent["distance"] = RaceState.mDistanceLimit;
		}

		void OnRaceTrackRewarded(DataEventArgs e)
		{
			resultWindow.FillTrackWin(e.Data);
		}

		void OnRaceTrackKingRewarded(DataEventArgs e)
		{
			resultWindow.FillTrackKing(e.Data);
		}

		void OnRaceInitFailed(DataEventArgs e)
		{
			// "notEnoughMoney" gives NOT_ENOUGH_MONEY, "notEnoughEnergy" gives no message, and any
			// other code gives RACE_TRACK_INIT_FAILED.
			Back((string)e.Data["errorCode"] == "notEnoughMoney" ? "NOT_ENOUGH_MONEY" : (string)e.Data["errorCode"] == "notEnoughEnergy" ? null : "RACE_TRACK_INIT_FAILED");
		}

		void OnRaceNotEnoughReputation(DataEventArgs e)
		{
			Back("RACE_NOT_ENOUGH_REPUTATION");
		}

		void OnNotEnoughtReputation(DataEventArgs e)
		{
			Back("RACE_TRACK_NOT_ENOUGH_REPUTATION");
		}

		void OnNotEnoughtMoney(DataEventArgs e)
		{
			Back("NOT_ENOUGH_MONEY");
		}

		void OnRaceLeft(DataEventArgs e)
		{
			Back(null);
		}

		void OnRaceChallengeOffline(DataEventArgs e)
		{
			Back("RACE_CHALLENGE_OFFLINE");
		}

		void OnRaceChallengeInTop(DataEventArgs e)
		{
			Back("RACE_CHALLENGE_IN_TOP");
		}

		void OnRaceChallengeCanceled(DataEventArgs e)
		{
			Back("RACE_CHALLENGE_CANCELED");
		}

		void OnRaceChallengeRefused(DataEventArgs e)
		{
			Back("RACE_CHALLENGE_REFUSED");
		}

		void Update()
		{
			// Comes before the started check, so it runs on every frame, including before the
			// start and after the finish.
			ProcessEventQueue();
			if (!RaceState.mRaceStarted || RaceState.mRaceFinished) return;

			float time = RaceState.RaceTime;
			// A bot follows its log. A live opponent is read only after his first report puts
			// distance into CarOpponent, and until then the opponent's distance keeps its earlier
			// value.
			if (race.OpponentIsBot)
				MoveBot(time);
			else if (race.CarOpponent.HasMember("distance"))
			{
				RaceState.mOpponentDistance = Convert.ToSingle(race.CarOpponent["distance"]);
				mOpponent.mSpeed = Convert.ToSingle(race.CarOpponent["speed"]);
			}

			labelTime.text = time.ToString("F2");
			labelSpeed.text = TextUtil.GetMaxSpeedInt(Mathf.RoundToInt(carPlayer.parameters.mSpeed * 3.6f));
			// Both distances are capped at the limit for display; at a limit of 400 m, 403.7 m
			// shows as "400 / 400".
			labelDistance.text = Mathf.FloorToInt(Mathf.Min(RaceState.mDistance, RaceState.mDistanceLimit)) + " / " + RaceState.mDistanceLimit;
			labelOpponentDistance.text = Mathf.FloorToInt(Mathf.Min(RaceState.mOpponentDistance, RaceState.mDistanceLimit)).ToString();

			if (RaceState.mDistance >= RaceState.mDistanceLimit)
			{
				// This stops both this Update and CarPlayerController, so Finish is sent only
				// once.
				RaceState.mRaceFinished = true;
				race.Finish(carPlayer.log, time, carPlayer.parameters.mSpeed, carPlayer.parameters.Reached100kmhTime);
			}
			else if (time >= mNextReport)
			{
				// Adding the interval, rather than setting it to time plus the interval, keeps
				// reports on a fixed grid. After reports at 0 s and then 1.3 s, the next one is
				// due at 1.0 s, so the next frame reports again and moves it to 1.5 s. No report
				// goes out on the finishing frame.
				mNextReport += REPORT_INTERVAL;
				race.Report(time, RaceState.mDistance, carPlayer.parameters.mSpeed, carPlayer.acceleration, carPlayer.rpm, carPlayer.Nitro);
			}
		}

		/// <summary>
		/// The bot is where its log has it at the race time: the last sample reached.
		/// </summary>
		void MoveBot(float time)
		{
			// Scans the log from its start on every frame and takes each sample up to the race
			// time, so the samples must be in rising time order. At 1.25 s, a sample at 1200 ms is
			// taken and one at 1300 ms ends the loop.
			foreach (ExpandoObject sample in race.BotLog)
			{
				if (Convert.ToSingle(sample["time"]) > time * 1000f) break;
				RaceState.mOpponentDistance = Convert.ToSingle(sample["distance"]);
				mOpponent.mSpeed = Convert.ToSingle(sample["speed"]);
				// Recorded once, from the first sample at 100 km/h or more, converted from ms to
				// seconds.
				if (mOpponent.Reached100kmhTime == 0f && mOpponent.mSpeed >= CarPlayerController.SPEED_100KMH)
					mOpponent.Reached100kmhTime = Convert.ToSingle(sample["time"]) / 1000f;
			}
		}

		/// <summary>
		/// The same race again.
		/// </summary>
		public void Restart()
		{
			// Start runs again with the globals as they stand now.
			SceneLoader.Load("Race");
		}

		/// <summary>
		/// Cancels the race before its start.
		/// </summary>
		public void Stop()
		{
			race.Stop();
		}

		public void BackToGarage()
		{
			Back(null);
		}

		/// <summary>
		/// Back to the garage, which asks for the player's data again; the message, when there is
		/// one, shows there.
		/// </summary>
		void Back(string messageKey)
		{
			if (mLeaving) return;
			mLeaving = true;
			if (messageKey != null)
			{
				DC_Message message = new DC_Message();
				message.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
				message.text = LocaleManager.GetString(messageKey);
				// This scene is replaced by "Main", which is loaded below, so the message is
				// queued as a callback for that scene.
				SceneLoader.AddCallback("Main", () => GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message));
			}
			GarageScene.raceFinished = true;
			SceneLoader.Load("Main");
		}
	}
}
