using UnityEngine;
using CyroNor.Social;

/// <summary>
/// A user's social network profile as the game server hands it on (networkinfo).
/// </summary>
[System.Serializable]
public class DC_NetworkInfo : DataClass
{
	public string id;
	public string networktype;
	public string first_name;
	public string last_name;
	public string photo_small;
	public string photo_medium;
	public bool online;
	public Texture2D avatar;

	/// <summary>
	/// The same user: same network id on the same network.
	/// </summary>
	public bool Equals(DC_NetworkInfo other)
	{
		return other != null && other.id == id && other.networktype == networktype;
	}

	public SocialUserProfile ToSocialUserProfile()
	{
		CyroNor.ExpandoObject data = new CyroNor.ExpandoObject();
		data["id"] = id;
		data["networktype"] = networktype;
		data["first_name"] = first_name;
		data["last_name"] = last_name;
		data["photo_small"] = photo_small;
		data["photo_medium"] = photo_medium;
		SocialUserProfile profile = SocialUserProfile.FromObject(data);
		profile.online = online;
		profile.loaded_photo_small = avatar;
		return profile;
	}
}
