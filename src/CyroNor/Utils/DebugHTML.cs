namespace CyroNor.Utils
{
	/// <summary>
	/// Log lines for code outside UnityEngine's namespace; the parts of one call make one line,
	/// rich-text tags left in.
	/// </summary>
	public static class DebugHTML
	{
		public static void Log(params string[] parts)
		{
			UnityEngine.Debug.Log(string.Join(" ", parts));
		}
	}
}
