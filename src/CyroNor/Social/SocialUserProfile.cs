/*
 * A user of some network as the game sees it, cached by providers and exchanged with the game
 * server. ToObject writes only the id, the network string id, the name parts and the photo links.
 * FromObject reads the same keys back, so every other field is lost in a round trip, and name is
 * rebuilt from the two name parts.
 */
namespace CyroNor.Social
{
	public class SocialUserProfile
	{
		public string id;
		public string name;
		public string first_name;
		public string last_name;
		public string photo_small;
		public string photo_medium;
		public string link;
		/// <summary>1 male, 2 female.</summary>
		public int gender;
		public bool online;
		public bool invitable;
		public SocialNetworkType network_type;
		public UnityEngine.Texture2D loaded_photo_small;

		public SocialUserProfile(string id, SocialNetworkType type)
		{
			this.id = id;
			network_type = type;
		}

		/// <summary>
		/// The network's string id followed by the user's id, e.g. "AN123", unique across networks.
		/// </summary>
		public string CombinedUserID
		{
			get { return network_type.StringID + id; }
		}

		/// <summary>
		/// The profile as the game server stores it (user.setInfo) and hands it back as networkinfo.
		/// </summary>
		public ExpandoObject ToObject()
		{
			ExpandoObject data = new ExpandoObject();
			data["id"] = id;
			data["networktype"] = network_type.StringID;
			data["first_name"] = first_name;
			data["last_name"] = last_name;
			data["photo_small"] = photo_small;
			data["photo_medium"] = photo_medium;
			return data;
		}

		public static SocialUserProfile FromObject(object data)
		{
			ExpandoObject info = data as ExpandoObject;
			if (info == null || info["id"] == null) return null;
			// Starts as UNKNOWN and takes the id whose string id equals the stored networktype. A
			// value that matches none of the four stays UNKNOWN.
			SocialNetworkType type = new SocialNetworkType(SocialNetworkType.UNKNOWN);
			foreach (int network in new[] { SocialNetworkType.VK, SocialNetworkType.OD, SocialNetworkType.FACEBOOK, SocialNetworkType.GAME_CENTER })
				if (SocialNetworkType.GetNetworkStringID(network) == (string)info["networktype"]) type.setID(network);
			// Convert.ToString also accepts a numeric id; for example, 123 becomes "123".
			SocialUserProfile profile = new SocialUserProfile(System.Convert.ToString(info["id"]), type);
			profile.first_name = info["first_name"] as string;
			profile.last_name = info["last_name"] as string;
			// Trim removes the joining space when a part is missing. First name "Ann" with no last
			// name gives "Ann", and with both missing the name is empty.
			profile.name = (profile.first_name + " " + profile.last_name).Trim();
			profile.photo_small = info["photo_small"] as string;
			profile.photo_medium = info["photo_medium"] as string;
			return profile;
		}
	}
}
