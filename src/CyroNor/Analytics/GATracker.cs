// Stand-in of the analytics service (Google Analytics): there is no such service here, so the game's
// tracker only writes what it is told in the log.
namespace CyroNor.Analytics
{
	public static class GATracker
	{
		public static void SetUserID(string id)
		{
		}

		public static void TrackEvent(string category, string action, string label = null, long value = 0)
		{
			UnityEngine.Debug.Log("[GATracker] " + category + "/" + action + "/" + label + "/" + value);
		}
	}
}
