// Stand-in of the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath,
// written by Save (and when the player quits).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> sValues;
		private static string sLoadedFrom;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		private static Dictionary<string, object> Values
		{
			get
			{
				if (sValues != null && sLoadedFrom == FilePath) return sValues;
				sLoadedFrom = FilePath;
				sValues = new Dictionary<string, object>();
				if (File.Exists(FilePath))
				{
					Dictionary<string, JsonElement> stored = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath));
					foreach (KeyValuePair<string, JsonElement> p in stored)
					{
						JsonElement e = p.Value;
						if (e.ValueKind == JsonValueKind.String) sValues[p.Key] = e.GetString();
						else if (e.TryGetInt32(out int i)) sValues[p.Key] = i;
						else sValues[p.Key] = e.GetSingle();
					}
				}
				return sValues;
			}
		}

		private static T Get<T>(string key, T defaultValue)
		{
			lock (typeof(PlayerPrefs))
			{
				object value;
				return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
			}
		}

		private static void Set(string key, object value)
		{
			lock (typeof(PlayerPrefs)) Values[key] = value;
		}

		public static string GetString(string key) { return Get(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }

		public static bool HasKey(string key)
		{
			lock (typeof(PlayerPrefs)) return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (typeof(PlayerPrefs)) Values.Remove(key);
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
			}
		}
	}
}
