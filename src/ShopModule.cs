/*
 * Holds the shop data the server sends and offers static lookups over it. Each static getter finds
 * the ShopModule in the scene through FindObjectOfType on first use, caches it, and queries its
 * data. OnGameEvent fills that data from a ResponseShopGet payload and then announces
 * ShopDataUpdated.
 */
using UnityEngine;

public class ShopModule : GameEvent
{
    /// <summary>
    /// Set to true once a response brings at least one car; MainApp.DestroyInstance clears it for the
    /// next session.
    /// </summary>
    public static bool loaded = false;
    
    private static ShopModule module;
    
	public DC_ShopData data;
    
    public ShopModule()
    {

    }
    
	/// <summary>
	/// Linear scan by name where the first matching group wins; returns 0 when no group has that
	/// name.
	/// </summary>
	public static int GetGroupID(string groupName)
	{
		if (module == null)
        {
            module = GameObject.FindObjectOfType<ShopModule>();
        }
		foreach(DC_ShopGroup group in module.data.groups)
		{
			if (group.name == groupName)
			{
				return group.id;
			}
		}
		return 0;
	}
    
	public static DC_ShopGadget GetGadget(string stringID)
	{
		if (module == null)
        {
            module = GameObject.FindObjectOfType<ShopModule>();
        }
		return module.data.GetGadgetByName(stringID);
	}
    
	public static DC_ShopGadget GetGadgetByID(int id)
	{
		if (module == null)
        {
            module = GameObject.FindObjectOfType<ShopModule>();
        }
		return module.data.GetGadget(id);
	}
    
	public static DC_ShopPart GetPartByID(int id)
	{
		if (module == null)
        {
            module = GameObject.FindObjectOfType<ShopModule>();
        }
		return module.data.GetPart(id);
	}
    
	public static DC_ShopCar GetCarByModelID(int id)
	{
		if (module == null)
        {
            module = GameObject.FindObjectOfType<ShopModule>();
        }
		return module.data.GetCarByModelID(id);
	}

	/// <summary>
	/// True when any gadget in the list has this id, found by a linear scan.
	/// </summary>
	public static bool ThisGadget(int id)
	{
		if (module == null)
        {
            module = GameObject.FindObjectOfType<ShopModule>();
        }
		foreach (DC_ShopGadget gadget in module.data.gadgets)
		{
			if (gadget.id == id)
			{
				return true;
			}
		}
		return false;
	}
    
    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName) {
            case ClientEvent.ResponseShopGet:
                // The data is set before ShopDataUpdated is dispatched, so listeners read the new
                // content.
                data.SetData((CyroNor.ExpandoObject)args[0]);		
                GameEventDispatcher.GameEvent(ClientEvent.ShopDataUpdated);
                // A response with no cars leaves loaded unchanged, so an earlier true value stays
                // true.
                if (data.cars != null && data.cars.Count > 0)
                {
                    loaded = true;
                }
                break;
        }
    }
}
