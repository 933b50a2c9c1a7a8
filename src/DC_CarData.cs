/// <summary>
/// One car as user.info lists it, parsed by DataClass.Parse for the player's or a visited friend's
/// current car; members absent from the data keep their defaults.
/// </summary>
public class DC_CarData : DataClass
{
	public int modelID;
	public int colorID;
	public int diskID;
	public int vinylID;
	public bool vinylSet;
	public int maxSpeed;
	public int modelMaxSpeed;
	public float momentBase;
	public float momentBonus;
	public float momentModel;
	public float momentMax;
	public float momentAbsoluteMax;
	public int rpmMax;
	public int rpmMaxModel;
	public int rpmMaxMax;
	public float enginePower;
	public float engineMoment;
	public float mass;
	public int priceEU;
	public int priceRU;
}
