// Stand-in of the Unity engine: Application and Screen, answering as an Android phone of the size
// and language the host set.
namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum SystemLanguage { English = 10, French = 14, German = 15, Russian = 30, Spanish = 34, Unknown = 42 }

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Every line written with Debug.</summary>
		public static event LogCallback logMessageReceived;

		internal static void RaiseLogMessage(string text, LogType type)
		{
			LogCallback listeners = logMessageReceived;
			if (listeners != null) listeners(text, string.Empty, type);
		}

		public static string version = "1.0.0";
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string bundleIdentifier = "com.cyronor.tunerlife";

		public static bool isEditor { get { return false; } }

		public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }

		/// <summary>There is no browser: the address is written to the log.</summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

		/// <summary>There is no renderer: nothing is captured.</summary>
		public static void CaptureScreenshot(string filename) { Debug.Log("CaptureScreenshot " + filename); }
	}

	public static class Screen
	{
		public static int width { get { return EngineHost.ScreenWidth; } }
		public static int height { get { return EngineHost.ScreenHeight; } }
	}
}
