using UnityEngine;
using CyroNor.Social;

/// <summary>
/// A user the player knows: the social profile (networkInfo), the game profile from user.info
/// (userInfo) and how the player knows them.
/// </summary>
public class DC_User
{
	/// <summary>Network id.</summary>
	public string id;
	/// <summary>Network string id ("VK", "AN"...).</summary>
	public string nt;
	public DC_NetworkInfo networkInfo;
	public DC_UserInfo userInfo;
	public Texture2D avatar;
	public int level;
	public bool friend;
	public bool friendApp;
	public bool invited;

	public DC_User(string networkid, string networktype)
	{
		id = networkid;
		nt = networktype;
		networkInfo = new DC_NetworkInfo();
		networkInfo.id = networkid;
		networkInfo.networktype = networktype;
	}

	/// <summary>
	/// Takes the names, pictures and online state of the profile; loadAvatar also fetches the
	/// small picture.
	/// </summary>
	public void SetProfile(SocialUserProfile profile, bool loadAvatar)
	{
		networkInfo.first_name = profile.first_name;
		networkInfo.last_name = profile.last_name;
		networkInfo.photo_small = profile.photo_small;
		networkInfo.photo_medium = profile.photo_medium;
		networkInfo.online = profile.online;
		if (loadAvatar)
			LoadAvatar();
	}

	/// <summary>
	/// Fetches the small picture into avatar, then raises UserAvatarLoaded with this user.
	/// </summary>
	public void LoadAvatar()
	{
		ImageLoader.Load(networkInfo.photo_small, data => {
			avatar = data.texture;
			networkInfo.avatar = data.texture;
			GameEventDispatcher.GameEvent(ClientEvent.UserAvatarLoaded, this);
		});
	}
}
