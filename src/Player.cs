using System.Linq;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;

/// <summary>
/// The signed-in player: the own DC_User, the own user.info (userInfo) and current car, and the
/// friend whose garage is being visited.
/// </summary>
public class Player : GameEvent
{
	public static Player instance;
	public static DC_User Data;
	public static DC_User curFriend;
	/// <summary>A friend's garage to enter on the next scene change.</summary>
	public static DC_User goFriendGarage;
	/// <summary>A race challenge to send once the loader hides.</summary>
	public static object goRace;
	public static bool ready;
	public static int buyItemID;

	[System.NonSerialized] public DC_UserInfo userInfo;
	[System.NonSerialized] public DC_CarData currentCar;
	[System.NonSerialized] public DC_Calendar calendar = new DC_Calendar();

	public static DC_UserInfo UserInfo
	{
		get { return instance != null ? instance.userInfo : null; }
	}

	public static DC_NetworkInfo NetworkInfo
	{
		get { return Data != null ? Data.networkInfo : null; }
	}

	public static DC_UserInfo GetUserInfo()
	{
		return UserInfo;
	}

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	/// <summary>
	/// Makes the own DC_User from the signed-in profile and asks for the own user.info.
	/// </summary>
	public static void SetPlayer()
	{
		// The player is one of the known users too.
		Data = User.SetUser(SocialNetwork.ViewerProfile, true, true);
		Data.userInfo = UserInfo;
		Request.GetUserInfo();
	}

	/// <summary>
	/// A slot machine prize of money or reputation, added to the player's data at once.
	/// </summary>
	public static void SetLotteryWin(DC_LotteryWin win)
	{
		UserInfo.moneyRU += win.addMoneyRU;
		UserInfo.moneyEU += win.addMoneyEU;
		UserInfo.reputation += win.addReputation;
		GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
	}

	/// <summary>
	/// The current car of another player's user.info, or null.
	/// </summary>
	static DC_CarData FriendCar(ExpandoObject data)
	{
		if (!data.HasMember("cars")) return null;
		foreach (ExpandoObject car in (System.Collections.IList)data["cars"])
			if (object.Equals(car["id"], data["currentCarID"]))
				return DataClass.Parse<DC_CarData>(car);
		return null;
	}

	/// <summary>
	/// The premium time left runs down.
	/// </summary>
	void Update()
	{
		if (userInfo != null && userInfo.premiumLeft > 0)
			userInfo.premiumLeft = System.Math.Max(0, userInfo.premiumLeft - UnityEngine.Time.deltaTime);
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.ResponseUserInfo:
				ExpandoObject data = (ExpandoObject)args[0];
				if ((string)data["name"] != Global.Server.MyLoginName)
				{
					// The friend whose garage is shown: their data and their car.
					if (curFriend != null && System.Convert.ToString(data["networkid"]) == curFriend.id)
					{
						curFriend.userInfo = DataClass.Parse<DC_UserInfo>(data);
						curFriend.level = curFriend.userInfo.level;
						GameEventDispatcher.GameEvent(ClientEvent.CarCurrentUpdated, FriendCar(data));
					}
					break;
				}
				if (userInfo == null)
					userInfo = new DC_UserInfo();
				userInfo.UpdateFields(data, false);
				if (Data != null)
				{
					Data.userInfo = userInfo;
					Data.level = userInfo.level;
				}
				ExpandoObject car = Global.Server.Pers.CurrentCarInfo;
				currentCar = car != null ? DataClass.Parse<DC_CarData>(car) : null;
				GameEventDispatcher.GameEvent(ClientEvent.CarCurrentUpdated, currentCar);
				GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
				break;

			case ClientEvent.SceneSetted:
				// The garage view of the new scene shows the car it is handed, and its panels the
				// player's data.
				if (curFriend == null)
					GameEventDispatcher.GameEvent(ClientEvent.CarCurrentUpdated, currentCar);
				else
					Request.GetUserInfo(curFriend.id, curFriend.nt);
				if (curFriend == null && userInfo != null)
					GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
				break;

			case ClientEvent.ResponseCalendarEvents:
				calendar = DataClass.Parse<DC_Calendar>((ExpandoObject)args[0]);
				calendar.rawList = ((System.Collections.IList)((ExpandoObject)args[0])["list"]).Cast<ExpandoObject>();
				break;
		}
	}
}
