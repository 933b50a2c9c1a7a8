/*
 * Keeps one shared, static set of race data that any code can read or write: the distance limit,
 * start time, lifecycle flags, both racers' distance and motion values, and their names, pages and
 * social profiles. Reset clears the timing, distance, flags and opponent motion values, but it
 * leaves the distance limit, bot flag, names, pages, IDs and profiles as they were.
 */
using UnityEngine;

using CyroNor.Social;

namespace CyroNor.TunerLife
{
	public class RaceState
	{
		// Settings        
		public static float mDistanceLimit;

		// Race statistics
		public static float mStartTime;
		
		public static bool mRaceInitialized = false;
		public static bool mRaceReady = false;
		public static bool mRaceStarted = false;
		public static bool mRaceFinished = false;
        public static bool mRaceEnded = false;
        public static bool mRaceFullyEnded = false;

		public static bool mOpponentIsBot = false;
		
		public static float RaceTime
		{
			get
			{
                // Elapsed seconds since mStartTime on Unity's clock, so mStartTime 10 and
                // Time.time 12.5 give 2.5; after Reset sets mStartTime to 0, this counts from game
                // start.
                return Time.time - mStartTime;
            }
		}

		public static float mDistance = 0;
        public static float mOpponentDistance = 0;
        public static float mOpponentVisualDistance = 0;

		public static float mOpponentSpeed = 0;
		public static float mOpponentAcceleration = 0;
        public static float mOpponentAccelAccel = 0;

        public static string mPlayerName;
        public static string mOpponentName;
        public static string mOpponentPage = null;
        public static string mPlayerPage = null;
        public static string mOpponentNetworkID = null;
        public static SocialUserProfile mPlayerNetworkData = null;
        public static SocialUserProfile mOpponentNetworkData = null;

		public static void Reset()
		{
			mStartTime = 0;
			mDistance = 0;
            mRaceInitialized = false;
            mRaceReady = false;
			mRaceStarted = false;
			mRaceFinished = false;
            mRaceEnded = false;
            mRaceFullyEnded = false;
			
            mOpponentDistance = 0;
            mOpponentVisualDistance = 0;
            
			mOpponentSpeed = 0;
			mOpponentAcceleration = 0;
            mOpponentAccelAccel = 0;
        }
	}
}
