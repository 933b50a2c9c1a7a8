using System.Collections.Generic;

/// <summary>
/// The running calendar events (sales, tournaments, offers) from calendar.events.
/// </summary>
public class DC_Calendar : DataClass
{
	public List<DC_GlobalInfo> list = new List<DC_GlobalInfo>();
	/// <summary>The events as they came, for the params the classes do not hold.</summary>
	public IEnumerable<CyroNor.ExpandoObject> rawList = new List<CyroNor.ExpandoObject>();

	/// <summary>
	/// The first running event of the type, or null.
	/// </summary>
	public DC_GlobalInfo GetInfo(string type)
	{
		return list.Find(info => info.type == type);
	}

	/// <summary>
	/// A money sale is running.
	/// </summary>
	public bool WalletSale
	{
		get { return GetInfo("payment.money") != null; }
	}
}

public class DC_GlobalInfo : DataClass
{
	public int id;
	public string type;
	/// <summary>The event's "params".</summary>
	public DC_GlobalInfoParam param;
}

/// <summary>
/// A sale's prices in EUR: price for one item, price0..price5 for the steps of a series; a news
/// item's action.
/// </summary>
public class DC_GlobalInfoParam : DataClass
{
	public int price;
	public int price0;
	public int price1;
	public int price2;
	public int price3;
	public int price4;
	public int price5;
	/// <summary>A news item's action: money, premium, style, shop, shopCar (gotoModelID) or track.</summary>
	public string buttonGoto;
	public int gotoModelID;
}
