using UnityEngine;

/// <summary>
/// The Styling section's carousel: an item for each of the shop's paints or wheels, those the player
/// owns marked bought. While show is on, the item the player centres previews its part on
/// the car.
/// </summary>
public class UIStyling : GameEvent
{
	public static bool show;

	public UIStylingItem item;
	public Transform rootItems;

	private StylingState state = StylingState.Paints;

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.SceneSetted:
			show = (GarageSceneType)args[0] == GarageSceneType.Styling;
			if (show) Fill();
			break;

		case ClientEvent.PlayerDataChanged:
			if (show) Fill();
			break;
		}
	}

	void OnDestroy()
	{
		show = false;
	}

	public void Paints()
	{
		state = StylingState.Paints;
		Fill();
	}

	public void Disks()
	{
		state = StylingState.Disks;
		Fill();
	}

	void Fill()
	{
		Lib.RemoveObjects(rootItems);
		DC_ShopData shop = FindObjectOfType<ShopModule>().data;
		foreach (DC_ShopPart part in state == StylingState.Paints ? shop.colors : shop.disks)
		{
			UIStylingItem cell = Lib.AddObject(item, rootItems, true);
			cell.SetData(part, state);
			cell.bought.SetActive(Owned(part, state));
		}
		rootItems.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>Whether the player owns the part: bought, or on the current car.</summary>
	public static bool Owned(DC_ShopPart part, StylingState state)
	{
		DC_CarData car = Player.instance.currentCar;
		return Player.UserInfo.parts.Contains(part.id) || (state == StylingState.Paints ? part.attrs.colorID == car.colorID : part.attrs.diskID == car.diskID);
	}
}
