using System.Collections.Generic;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;

/// <summary>
/// The users the player knows (friends, app friends, people met), one DC_User each, keyed by
/// network id and network. Another user's user.info reply fills their userInfo.
/// </summary>
public class User : GameEvent
{
	public static User instance;
	public static List<DC_User> users = new List<DC_User>();

	protected override void Awake()
	{
		base.Awake();
		instance = this;
		if (users == null)
			users = new List<DC_User>();
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.ResponseUserInfo:
				ExpandoObject data = (ExpandoObject)args[0];
				if ((string)data["name"] == Global.Server.MyLoginName) break;
				DC_User user = Find(System.Convert.ToString(data["networkid"]), (string)data["networktype"]);
				if (user == null)
				{
					user = new DC_User(System.Convert.ToString(data["networkid"]), (string)data["networktype"]);
					users.Add(user);
				}
				user.userInfo = DataClass.Parse<DC_UserInfo>(data);
				break;
		}
	}

	/// <summary>
	/// The user with the network id, made on first sight.
	/// </summary>
	public static DC_User GetUser(string networkid, string networktype)
	{
		DC_User user = Find(networkid, networktype);
		if (user == null)
		{
			user = new DC_User(networkid, networktype);
			users.Add(user);
		}
		return user;
	}

	private static DC_User Find(string networkid, string networktype)
	{
		foreach (DC_User user in users)
		{
			if (user.id == networkid && user.nt == networktype)
				return user;
		}
		return null;
	}

	/// <summary>
	/// The known user for the profile, made on first sight; updateProfile also refreshes a known
	/// user's profile, loadAvatar fetches the picture.
	/// </summary>
	public static DC_User SetUser(SocialUserProfile profile, bool loadAvatar = true, bool updateProfile = false)
	{
		DC_User user = Find(profile.id, profile.network_type.StringID);
		if (user == null)
		{
			user = new DC_User(profile.id, profile.network_type.StringID);
			users.Add(user);
			user.SetProfile(profile, loadAvatar);
		}
		else if (updateProfile)
		{
			user.SetProfile(profile, loadAvatar);
		}
		return user;
	}

	public static DC_User SetNetworkInfo(DC_NetworkInfo networkInfo)
	{
		DC_User user = Find(networkInfo.id, networkInfo.networktype);
		if (user == null)
		{
			user = new DC_User(networkInfo.id, networkInfo.networktype);
			users.Add(user);
		}
		user.networkInfo = networkInfo;
		return user;
	}

	/// <summary>
	/// Online state and level, from the rating user.checkOnline reports.
	/// </summary>
	public static void SetOnline(string networkid, bool on, int rating)
	{
		foreach (DC_User user in users)
		{
			if (user.id == networkid)
			{
				user.networkInfo.online = on;
				user.level = Global.CalculateUserLevel(rating);
			}
		}
	}

	public static List<DC_User> GetAppFriends()
	{
		return users.FindAll(u => u.friendApp);
	}

	public static List<DC_User> GetFriendsNoApp()
	{
		return users.FindAll(u => u.friend && !u.friendApp);
	}
}
