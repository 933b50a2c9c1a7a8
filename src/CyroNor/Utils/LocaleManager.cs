using System.Collections.Generic;
using System.Text;

namespace CyroNor.Utils
{
	/// <summary>
	/// Holds the localized strings. Each SetLocaleData call merges a .properties text (key=value
	/// lines) into what is already loaded, so login.properties and then strings.properties can both
	/// be in use.
	/// </summary>
	public static class LocaleManager
	{
		private static readonly Dictionary<string, string> mStrings = new Dictionary<string, string>();

		public static void SetLocaleData(string data)
		{
			string[] lines = data.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].TrimStart();
				if (line.Length == 0 || line[0] == '#' || line[0] == '!') continue;
				// A line ending in an odd number of backslashes goes on in the next line.
				while (EndsWithContinuation(line) && i + 1 < lines.Length)
					line = line.Substring(0, line.Length - 1) + lines[++i].TrimStart();
				int sep = line.IndexOfAny(new[] { '=', ':' });
				if (sep < 0) continue;
				mStrings[Unescape(line.Substring(0, sep).Trim())] = Unescape(line.Substring(sep + 1).TrimStart());
			}
		}

		private static bool EndsWithContinuation(string line)
		{
			int count = 0;
			for (int i = line.Length - 1; i >= 0 && line[i] == '\\'; i--) count++;
			return count % 2 == 1;
		}

		private static string Unescape(string text)
		{
			if (text.IndexOf('\\') < 0) return text;
			StringBuilder sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c != '\\' || i + 1 == text.Length) { sb.Append(c); continue; }
				c = text[++i];
				switch (c)
				{
					case 'n': sb.Append('\n'); break;
					case 't': sb.Append('\t'); break;
					case 'r': sb.Append('\r'); break;
					case 'u':
						if (i + 4 < text.Length)
						{
							sb.Append((char)System.Convert.ToInt32(text.Substring(i + 1, 4), 16));
							i += 4;
						}
						break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The text for a key; a key that is not loaded comes back as itself, never null.
		/// </summary>
		public static string GetString(string key)
		{
			string value;
			return mStrings.TryGetValue(key, out value) ? value : key;
		}

		public static int GetInt(string key)
		{
			int value;
			return int.TryParse(GetString(key), out value) ? value : 0;
		}
	}
}
