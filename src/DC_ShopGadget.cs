/// <summary>
/// A shop gadget, which DC_ShopData finds by id or stringID.
/// </summary>
[System.Serializable]
public class DC_ShopGadget : DataClass
{
	public int id;
	public int itemid;
	public string stringID;
	public string name;
	public string note;
	public DC_ShopAttrData attrs;
}
