using UnityEngine;
using CyroNor;
using CyroNor.TunerLife.Net;

/// <summary>
/// Sends the game's requests to the server that Init was given; the replies come back through
/// Response.
/// </summary>
public class Request : MonoBehaviour
{
	public static Server server;
	/// <summary>user.checkOnline requests not answered yet; Response counts the replies down.</summary>
	public static int CheckOnlinePortionsCount;

	public void Init(Server _server)
	{
		server = _server;
	}

	public static void GetUserInfo()
	{
		server.Pers.Request();
	}

	public static void GetUserInfo(string networkid, string networktype)
	{
		server.Pers.Request(networkid, networktype);
	}

	public static void ShopGetCarList()
	{
		ShopGet("cars");
	}

	public static void ShopGetPartList()
	{
		ShopGet("parts");
	}

	private static void ShopGet(string group)
	{
		ExpandoObject data = new ExpandoObject();
		data["offset"] = 0;
		data["groupID"] = ShopModule.GetGroupID(group);
		server.Request("shop.get", data);
	}

	/// <summary>
	/// Buys the car; Response shows the car-bought window for it when the purchase succeeds.
	/// </summary>
	public static void ShopBuyCar(DC_ShopCar car)
	{
		Response.bought_car = car;
		ShopItem("shop.buy", car.itemid);
	}

	public static void ShopBuy(int itemid)
	{
		ShopItem("shop.buy", itemid);
	}

	public static void ShopUnlock(int itemid)
	{
		ShopItem("shop.unlock", itemid);
	}

	private static void ShopItem(string command, int itemid)
	{
		ExpandoObject data = new ExpandoObject();
		data["id"] = itemid;
		server.Request(command, data);
	}

	public static void BuyCarSlot()
	{
		server.Request("shop.buyCarSlot");
	}

	/// <summary>
	/// Puts a bought part on the current car.
	/// </summary>
	public static void GarageInstall(int itemid)
	{
		ShopItem("garage.install", itemid);
	}

	public static void SetDisks(int diskID)
	{
		ExpandoObject data = new ExpandoObject();
		data["diskID"] = diskID;
		server.Request("customize.setDisks", data);
	}

	/// <summary>
	/// A one-time key for uploading or deleting a drawing.
	/// </summary>
	public static void GetKey()
	{
		server.Request("customize.getKey");
	}

	/// <summary>
	/// The under-hood tuning of the current car; Response asks for user.info after each.
	/// </summary>
	public static void SetRPM(int rpm)
	{
		ExpandoObject data = new ExpandoObject();
		data["rpm"] = rpm;
		server.Request("customize.setRPM", data);
	}

	public static void BuyRPM()
	{
		server.Request("customize.buyRPM");
	}

	public static void SetMaxSpeed(int speed)
	{
		ExpandoObject data = new ExpandoObject();
		data["maxSpeed"] = speed;
		server.Request("customize.setMaxSpeed", data);
	}

	public static void BuyMomentBonus()
	{
		server.Request("customize.buyMomentBonus");
	}

	public static void ResetMomentBonus()
	{
		server.Request("customize.resetMomentBonus");
	}

	/// <summary>
	/// How many players wait for a race at each bet.
	/// </summary>
	public static void RaceGetCount()
	{
		server.Race.RequestCountActivity();
	}

	public static void UserRating()
	{
		server.Request("user.rating");
	}

	public static void GambleGet()
	{
		server.Request("gamble.get");
	}

	/// <summary>
	/// A turn of the slot machine: 0 paid in EUR, 1 paid in RUR, 2 the free turn.
	/// </summary>
	public static void GambleRoll(int kind)
	{
		ExpandoObject data = new ExpandoObject();
		data["kind"] = kind;
		server.Request("gamble.roll", data);
	}

	/// <summary>
	/// Mutes a player in the chat, for a moderator.
	/// </summary>
	public static void ChatMute(string networkid, string networktype, string reason)
	{
		server.Chat.mute(networkid, networktype, reason);
	}

	public static void QuestGet()
	{
		server.Request("quest.get");
	}

	/// <summary>
	/// Asks the server to check that the player joined the group of a quest task; it completes
	/// the task, else answers notInGroup.
	/// </summary>
	public static void CheckGroupJoined(string groupName)
	{
		ExpandoObject data = new ExpandoObject();
		data["groupName"] = groupName;
		server.Request("user.checkGroupJoined", data);
	}

	public static void FriendGetEnergyInvites()
	{
		server.Request("friend.getEnergyInvites");
	}

	/// <summary>
	/// Asks whether the listed users are online; each call is one portion that Response counts.
	/// </summary>
	public static void UserCheckOnline(DC_CheckOnlineSend check)
	{
		ExpandoObject data = new ExpandoObject();
		data["count"] = check.count;
		data["list"] = check.list;
		CheckOnlinePortionsCount++;
		server.Request("user.checkOnline", data);
	}
}
