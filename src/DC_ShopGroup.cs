/// <summary>
/// A shop group, from the first shop.get reply's groups list.
/// </summary>
[System.Serializable]
public class DC_ShopGroup : DataClass
{
	public int id;
	public string name;
}
