/*
 * Wraps a network's numeric id so it can be compared with a plain int or with another instance,
 * and mapped to a short string id. Ids without a string id, such as NONE or UNKNOWN, map to an
 * empty string.
 */
namespace CyroNor.Social
{
	/// <summary>
	/// A social network id with its string id ("VK", "OD", "FB", "AN"). A profile shares its
	/// provider's instance, so setID on one changes both.
	/// </summary>
	public class SocialNetworkType
	{
		public const int UNKNOWN = -1;
		public const int NONE = 0;
		public const int VK = 1;
		public const int VKONTAKTE = 1;
		public const int OD = 3;
		public const int ODNOKLASSNIKI = 3;
		public const int FACEBOOK = 4;
		public const int GAME_CENTER = 100;

		public int id;

		public SocialNetworkType(int id)
		{
			this.id = id;
		}

		public string StringID
		{
			get { return GetNetworkStringID(id); }
		}

		public void setID(int id)
		{
			this.id = id;
		}

		public bool Equals(int other)
		{
			return id == other;
		}

		public override bool Equals(object other)
		{
			SocialNetworkType type = other as SocialNetworkType;
			// Matches another instance with the same id, or a boxed int equal to it. For example,
			// FACEBOOK's Equals((object)4) is true.
			return type != null ? type.id == id : other is int && (int)other == id;
		}

		public override int GetHashCode()
		{
			return id;
		}

		public static bool operator ==(SocialNetworkType type, int id)
		{
			// A null type equals no id, so null != 4 is true.
			return type != null && type.id == id;
		}

		public static bool operator !=(SocialNetworkType type, int id)
		{
			return !(type == id);
		}

		public static string GetNetworkStringID(int id)
		{
			switch (id)
			{
				case VK: return "VK";
				case OD: return "OD";
				case FACEBOOK: return "FB";
				case GAME_CENTER: return "AN";
			}
			return string.Empty;
		}
	}
}
