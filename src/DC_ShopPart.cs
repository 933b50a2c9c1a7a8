/*
 * An entry of parts, disks or colors, which DC_ShopData.GetPart searches by id.
 */
using UnityEngine;

[System.Serializable]
public class DC_ShopPart : DataClass
{
	public int id;
	public string name;
	public DC_ShopAttrData attrs;
	public Texture icon;
}
