// Stand-in of the Unity engine: Debug writes to the player's log file (EngineHost.LogPath), never to
// the screen, and to the listeners of Application.logMessageReceived. String arrays, which the game logs a lot, are written joined.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Debug
	{
		private static readonly object sLock = new object();

		public static void Log(object message) { Write("Log", message); }

		public static void LogWarning(object message) { Write("Warning", message); }

		public static void LogError(object message) { Write("Error", message); }

		public static void LogException(Exception exception) { Write("Exception", exception); }

		private static void Write(string kind, object message)
		{
			IEnumerable<string> lines = message as IEnumerable<string>;
			string text = message is string || lines == null ? Convert.ToString(message) : string.Join(" ", lines);
			string path = EngineHost.LogPath;
			if (string.IsNullOrEmpty(path)) return;
			lock (sLock)
			{
				File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff") + " [" + kind + "] " + text + Environment.NewLine);
			}
			Application.RaiseLogMessage(text, kind == "Exception" ? LogType.Exception : kind == "Error" ? LogType.Error : kind == "Warning" ? LogType.Warning : LogType.Log);
		}
	}
}
