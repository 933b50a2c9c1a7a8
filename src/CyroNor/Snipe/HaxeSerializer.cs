using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CyroNor.Snipe
{
	/// <summary>
	/// Writes a value in Haxe's serialization format: objects become anonymous objects, lists
	/// arrays; a string met again is written as a reference to its first occurrence.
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
			if (value is bool) { buf.Append((bool)value ? 't' : 'f'); return; }
			if (value is string) { SerializeString((string)value, buf, strings); return; }
			if (value is int || value is long || value is short || value is byte || value is uint)
			{
				long n = Convert.ToInt64(value);
				if (n == 0) buf.Append('z');
				else if (n >= int.MinValue && n <= int.MaxValue) buf.Append('i').Append(n);
				else buf.Append('d').Append(n);
				return;
			}
			if (value is double || value is float)
			{
				double d = Convert.ToDouble(value);
				if (double.IsNaN(d)) buf.Append('k');
				else if (double.IsPositiveInfinity(d)) buf.Append('p');
				else if (double.IsNegativeInfinity(d)) buf.Append('m');
				else buf.Append('d').Append(d.ToString("R", CultureInfo.InvariantCulture));
				return;
			}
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
			IEnumerable list = value as IEnumerable;
			if (list != null)
			{
				buf.Append('a');
				int nulls = 0;
				foreach (object item in list)
				{
					if (item == null) { nulls++; continue; }
					WriteNulls(nulls, buf);
					nulls = 0;
					Serialize(item, buf, strings);
				}
				WriteNulls(nulls, buf);
				buf.Append('h');
				return;
			}
			SerializeString(value.ToString(), buf, strings);
		}

		private static void WriteNulls(int count, StringBuilder buf)
		{
			if (count == 1) buf.Append('n');
			else if (count > 1) buf.Append('u').Append(count);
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
