/*
 * Process-wide static game state and helpers: the active Server, garage and challenge context,
 * race settings, a cached money number format, the rating-to-level curve and small string helpers.
 * The fields are plain public statics that other modules assign and read directly. PrepareName
 * depends on AppConfig.locale and Translit. InOtherGarage compares against the logged-in player's
 * info held by Server.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Globalization;
using CyroNor.Social;
using CyroNor.TunerLife.Net;

namespace CyroNor.TunerLife {
	public class Global {
		#region Variables

		public static int mOtherGarageCarIndex = 0;
		public static bool mAcceptChallenge = false;

		public const string EUR_COLOR_TEXT = "[01bdfe]";

		//platform dependent parameters
		public static Server Server { get; internal set; }
		public static string mGarageUserNetworkId = String.Empty; // network_id of user whose garage player currently visiting
		public static string mCurrentUserId = String.Empty; // user_id of user whose garage player currently visiting
		public static string challenge_user_network_id = String.Empty;
		public static string challenge_user_network_type = String.Empty;


		public static string imageProxyURL = String.Empty;
		public static string mGameHost = String.Empty;
		/// <summary>
		/// Appended by AppConfig.GetVinylImagePath to vinyl image URLs.
		/// </summary>
		public static string AntiCacheURLSuffix = String.Empty;

		/// <summary>
		/// TextUtil divides speeds by this for the "en" locale.
		/// </summary>
		public const float KM_PER_MILE = 1.609344f;

		public static bool race_distance_long;
		public static int race_bet;
		public static bool race_bet_eur;

		public static UnitySocialAPIProvider mGameCenterSocialProvider = null;

		//stuff
		public static bool ignore_daily_bonus;


		/// <summary>
		/// Cache behind MoneyFormatter; null until the first read.
		/// </summary>
		protected static System.Globalization.NumberFormatInfo mMoneyFormatter;

		#endregion

		#region Game logic

		/// <summary>
		/// Walks levels 1 to 199 and returns the level just below the first one whose threshold
		/// reaches rating, never less than 1. Levels 1 and 2 share a threshold, so any rating up to
		/// it, including 0, gives 1. A rating above limit(2) but at most limit(3) passes i = 1 and
		/// 2 and returns 2 at i = 3. The last line only runs above limit(199).
		/// </summary>
		public static int CalculateUserLevel(double rating) {
			double prevLimit = 0;
			double limit = 0;
			for (int i = 1; i < 200; ++i) {
				limit = CalculateUserLevelLimit (i);
				if (limit < rating) prevLimit = limit;
				else return Math.Max(1,i-1);
			}
			return (rating > 0) ? 1 : 0;
		}

		/// <summary>
		/// Gives the rating threshold for a level from a fixed closed-form curve, rounded to the
		/// nearest integer. Non-positive levels give 0, and level 1 is computed as level 2.
		/// </summary>
		public static int CalculateUserLevelLimit(int level) {
			if (level <= 0) return 0;
			if (level < 2) level = 2;
			return (int)Math.Round(0.7512296897 + -0.0461680489014829 * level + 16.5796791334275 * Math.Pow(level*0.3682732157+3.6366230544, 3.6650945438));
		}
		#endregion

		#region Getters

		public static string WALL_POST_IMAGES_PATH;

		public static System.Xml.XmlNode postImagesConfig;

		public static int RepetiteveRaceWinsCount;
		/// <summary>
		/// Lazily builds an en-US number format with zero decimal digits, shared by every money
		/// string: 1234567 formatted with "N" becomes "1,234,567". A freshly constructed
		/// CultureInfo is used so that its NumberFormat can be modified.
		/// </summary>
		public static System.Globalization.NumberFormatInfo MoneyFormatter {
			get {
				if (mMoneyFormatter == null) {
					CultureInfo cul = new CultureInfo ("en-US", false); 
					mMoneyFormatter = cul.NumberFormat;
					mMoneyFormatter.NumberDecimalDigits = 0;
				}
				return mMoneyFormatter;
			}
		}

		/// <summary>
		/// Returns true only when a garage owner is set and differs from the logged-in player's
		/// network id. Any exception while reading the player's info makes it false.
		/// </summary>
		public static bool InOtherGarage {
			get {
				try {
					return mGarageUserNetworkId != String.Empty && mGarageUserNetworkId != Convert.ToString(Server.Pers.Info["networkid"]);
				} catch (Exception) {
				}
				return false;
			}
		}

		/// <summary>
		/// Formats seconds as hh:mm:ss with each part padded to two digits, so 3725 gives
		/// "01:02:05". Hours are not capped: 360000 gives "100:00:00".
		/// </summary>
		public static string TimeToString(int seconds)
		{ 
			int Hrs = seconds / 3600; // Извлекаем часты, и которые укладываются в часы 
			int Min = (seconds - (Hrs * 3600)) / 60; // Извлекаем оставшиеся минуты
			int Sec = seconds % 60; // Извлекаем оставшиеся секунды
			return Hrs.ToString ("d2") + ":" + Min.ToString ("d2") + ":" + Sec.ToString ("d2");
		}

		/// <summary>
		/// Only the "ru" locale keeps the name as is; every other locale, including an empty one,
		/// gets the Latin transliteration.
		/// </summary>
		public static string PrepareName(string name) {
			return AppConfig.locale != "ru" ? Translit.Transliterate(name) : name;
		}

		#endregion
	}
}
