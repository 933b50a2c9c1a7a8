[System.Serializable]
public class DC_ShopCar : DataClass
{
	/// <summary>
	/// The full scale of the rating bar: the highest maxRating of the shop's cars.
	/// </summary>
	public static float maxRatingCars;

	public int id;
	public int itemid;
	public string name;
	public string note;
	public string manufMotto;
	public int amount;
	public bool isLocked;
	public int minRating;
	public int maxRating;
	public int maxSpeed;
	public float timeTo100kph;
	public float enginePower;
	public float engineMoment;
	public float mass;
	public DC_ShopAttrData attrs;
}
