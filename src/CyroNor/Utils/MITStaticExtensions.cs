namespace CyroNor.Utils
{
	public static class MITStaticExtensions
	{
		/// <summary>
		/// Wraps text in rich-text tags from a format such as "color:red;style:b": color sets a
		/// colour tag, style b or i a bold or italic tag.
		/// </summary>
		public static string SetFormating(this string text, string format)
		{
			foreach (string entry in format.Split(';'))
			{
				int colon = entry.IndexOf(':');
				if (colon < 0) continue;
				string key = entry.Substring(0, colon).Trim();
				string value = entry.Substring(colon + 1).Trim();
				if (key == "color")
					text = "<color=" + value + ">" + text + "</color>";
				else if (key == "style" && (value == "b" || value == "i"))
					text = "<" + value + ">" + text + "</" + value + ">";
			}
			return text;
		}
	}
}
