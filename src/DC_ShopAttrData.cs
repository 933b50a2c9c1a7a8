/// <summary>
/// The attrs of shop cars, gadgets and parts; DC_ShopData.GetCarByModelID finds a shop car by
/// matching carID here.
/// </summary>
[System.Serializable]
public class DC_ShopAttrData : DataClass
{
	public int carID;
	public int colorID;
	public int diskID;
	public int minReputationLevel;
	public int shopUnlockMoneyEU;
	public int priceEU;
	public int priceRU;
	public float reputation;
	public float enginePower;
	public float mass;
	public bool onSale;
}
