using System.Collections.Generic;
using CyroNor;

public class DC_UserInfo : DataClass
{
	public int infoUID;
	public int level;
	public int reputation;
	public int moneyRU;
	public int moneyEU;
	public int energy;
	public int carID;
	public string carName;
	public float carPower;
	public int carSlotPrice;
	public float grade3minPower;
	public bool isPremium;
	public double premiumLeft;
	public List<DC_CarData> cars = new List<DC_CarData>();
	public List<DC_ShopGadget> inventory = new List<DC_ShopGadget>();
	/// <summary>The shop ids of the paints and wheels bought.</summary>
	public List<int> parts = new List<int>();

	/// <summary>
	/// Overwrites the fields present in data; notify raises PlayerDataChanged so the panels redraw.
	/// </summary>
	public void UpdateFields(ExpandoObject data, bool notify)
	{
		Fill(this, data);
		if (notify)
		{
			GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
		}
	}
}
