// Stand-in of the analytics service (Google Analytics): there is no such service here, so the game's
// tracker only records what it is told, in Events and in the log.
using System.Collections.Generic;

namespace CyroNor.Analytics
{
	public static class GATracker
	{
		public static string UserID { get; private set; }

		public static readonly List<string> Events = new List<string>();

		public static void SetUserID(string id)
		{
			UserID = id;
		}

		public static void TrackEvent(string category, string action, string label = null, long value = 0)
		{
			string text = category + "/" + action + "/" + label + "/" + value;
			lock (Events) Events.Add(text);
			UnityEngine.Debug.Log("[GATracker] " + text);
		}
	}
}
