/*
 * Tracks the current tournament or rent-car event from server messages. A calendar.events reply
 * picks the first event of type race.competition or rent.car and sets the event's car, level,
 * reward and time fields, with Available true only for a competition. Rating replies of either
 * kind rebuild a list sorted by rating, plus winner data, own points and time left. Winner
 * messages raise TournamentWon. Request asks only for competition.rating.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CyroNor.TunerLife.Net
{
	public class Tournament : ServerModule
	{
		//--------------------------------------------------------------------------------------------------
		//	Fields
		//--------------------------------------------------------------------------------------------------
		public bool Available { get; private set; }

		public int CarModelID { get; private set; }

		public int MinLevel { get; private set; }

		/// <summary>
		/// Null until the first ok rating reply, then replaced by a new list on each one.
		/// </summary>
		public List<ExpandoObject> RatingList { get; private set; }

		public WinnerData Winner { get; private set; }

		public int MyPoints { get; private set; }

		public string EventCarName { get; private set; }

		public string EventRewardCarName { get; private set; }

		public int EventRewardMoneyRUR { get; private set; }

		public int EventRewardMoneyEUR { get; private set; }

		/// <summary>
		/// Taken from the event params' time value.
		/// </summary>
		public int EventTimeout { get; private set; }
		
		/// <summary>
		/// Taken from timeLeft in the rating reply.
		/// </summary>
		public int NextRewardTimeout { get; private set; }

		//--------------------------------------------------------------------------------------------------
		//	Constructor
		//--------------------------------------------------------------------------------------------------			
		public Tournament(Server server) : base(server)
		{
			Available = false;
			MinLevel = 0;
		}

		//--------------------------------------------------------------------------------------------------
		//	Methods
		//--------------------------------------------------------------------------------------------------
		public void Request()
		{
			mServer.Request("competition.rating");
		}

		//--------------------------------------------------------------------------------------------------
		//	Responses
		//--------------------------------------------------------------------------------------------------		
		protected override void OnResponse(ExpandoObject data)
		{
			switch((string)data["type"])
			{
				case "competition.rating":
				case "rent.rating":
					OnResponseRating(data);
					break;

				case "competition.winner":
				case "rent.winner":
					OnResponseWinner(data);
					break;

				case "calendar.events":
					OnResponseCalendarEvents(data);
					break;
			}
		}

		private void OnResponseCalendarEvents(ExpandoObject data)
		{
			string errorCode = (string)data["errorCode"];
			if(errorCode == "ok" && data.HasMember("list"))
			{
				ArrayList eventsList = (ArrayList)data["list"];
				// A tournament no longer listed has ended.
				Available = false;

				// Only the first matching event is used. If none matches, Available stays false
				// and the other fields keep their previous values.
				foreach(ExpandoObject eventInfo in eventsList)
				{
					string eventName = (string)eventInfo["type"];

					if(eventName == "race.competition" || eventName == "rent.car")
					{
						// A rent.car event leaves Available false but still fills the fields and
						// raises TournamentAvailable.
						Available = eventName == "race.competition";

						ExpandoObject eventParams = (ExpandoObject)eventInfo["params"];

						CarModelID = (int)eventParams["modelID"];
						// minLevel defaults to 0 and modelName to an empty string when absent.
						MinLevel = eventParams.HasMember("minLevel") ? (int)eventParams["minLevel"] : 0;
						EventCarName = eventParams.HasMember("modelName") ? (string)eventParams["modelName"] : string.Empty;

						// For a rent car the reward car is the event car itself.
						EventRewardCarName = (eventName == "rent.car") ? EventCarName : (string)eventParams["rewardModelName"];
						EventRewardMoneyRUR = (int)eventParams["rewardMoneyRU"];
						EventRewardMoneyEUR = (int)eventParams["rewardMoneyEU"];

						EventTimeout = (int)eventParams["time"];

						mServer.DispatchEvent("TournamentAvailable", null);
						break;
					}
				}
			}
		}

		private void OnResponseRating(ExpandoObject data)
		{
			string errorCode = (string)data["errorCode"];
			if(errorCode == "ok")
			{
				RatingList = new List<ExpandoObject>();
				foreach(ExpandoObject eo in (ArrayList)data["top"])
				{
					RatingList.Add(eo);
				}

				// Sorted by rating, highest first: ratings 10, 30 and 20 come out as 30, 20, 10.
				RatingList.Sort((ExpandoObject x, ExpandoObject y) => 
				{
					return (int)y["rating"] - (int)x["rating"];
				});

				// A new WinnerData is built on each reply, so earlier references keep the old
				// winner.
				Winner = new WinnerData();
				Winner.networkID = (string)data["winnerNetworkID"];
				Winner.networkInfo = (ExpandoObject)data["winnerNetworkInfo"];
				Winner.level = (int)data["winnerLevel"];

				MyPoints = (int)data["points"];

				NextRewardTimeout = (int)data["timeLeft"];

				mServer.DispatchEvent("TournamentRating", data);
			}
		}

		private void OnResponseWinner(ExpandoObject data)
		{
			// The winner payload is not passed on.
			mServer.DispatchEvent("TournamentWon", null);
		}

		//--------------------------------------------------------------------------------------------------
		//	Internal data classes
		//--------------------------------------------------------------------------------------------------
		public class WinnerData
		{
			/// <summary>
			/// Winner fields copied from winnerNetworkID, winnerNetworkInfo and winnerLevel in a
			/// rating reply.
			/// </summary>
			public string networkID;
			public ExpandoObject networkInfo;
			public int level;
		}
	}
}
