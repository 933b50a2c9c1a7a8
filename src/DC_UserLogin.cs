/// <summary>
/// Filled by member name through DataClass; absent members keep their defaults.
/// </summary>
public class DC_UserLogin : DataClass
{
	public int id;
	public string name;
	public bool hasPayed;
}
