using System;
using System.Collections.Generic;
using System.Text;

namespace CyroNor.Snipe
{
	/// <summary>
	/// Writes an object of strings in Haxe's serialization format, as an anonymous object; a string
	/// met again is written as a reference to its first occurrence.
	/// </summary>
	public static class HaxeSerializer
	{
		public static string Run(object value)
		{
			StringBuilder buf = new StringBuilder();
			Serialize(value, buf, new List<string>());
			return buf.ToString();
		}

		private static void Serialize(object value, StringBuilder buf, List<string> strings)
		{
			if (value == null) { buf.Append('n'); return; }
			ExpandoObject obj = value as ExpandoObject;
			if (obj != null)
			{
				buf.Append('o');
				foreach (string key in obj.GetDynamicMemberNames())
				{
					SerializeString(key, buf, strings);
					Serialize(obj[key], buf, strings);
				}
				buf.Append('g');
				return;
			}
			SerializeString(value.ToString(), buf, strings);
		}

		private static void SerializeString(string s, StringBuilder buf, List<string> strings)
		{
			int index = strings.IndexOf(s);
			if (index >= 0)
			{
				buf.Append('R').Append(index);
				return;
			}
			strings.Add(s);
			string encoded = Uri.EscapeDataString(s);
			buf.Append('y').Append(encoded.Length).Append(':').Append(encoded);
		}
	}
}
