using System.Collections.Generic;
using CyroNor;

[System.Serializable]
public class DC_ShopData : DataClass
{
	public List<DC_ShopGroup> groups = new List<DC_ShopGroup>();
	public List<DC_ShopCar> cars = new List<DC_ShopCar>();
	public List<DC_ShopGadget> gadgets = new List<DC_ShopGadget>();
	public List<DC_ShopPart> parts = new List<DC_ShopPart>();
	public List<DC_ShopPart> disks = new List<DC_ShopPart>();
	public List<DC_ShopPart> colors = new List<DC_ShopPart>();

	/// <summary>
	/// Each shop.get reply carries some of the lists (the first one the groups, each later one a
	/// group's items); a list absent from the reply keeps what an earlier reply brought.
	/// </summary>
	public void SetData(ExpandoObject data)
	{
		List<DC_ShopCar> known = cars;
		Fill(this, data);
		if (data != null && data.HasMember("cars"))
		{
			// A car already listed keeps its object, so the rows and panels holding it see its new
			// state (unlocked after shop.unlock).
			for (int i = 0; i < cars.Count; i++)
			{
				DC_ShopCar car = known.Find(c => c.id == cars[i].id);
				if (car == null)
				{
					continue;
				}
				foreach (System.Reflection.FieldInfo field in typeof(DC_ShopCar).GetFields())
				{
					if (!field.IsStatic)
					{
						field.SetValue(car, field.GetValue(cars[i]));
					}
				}
				cars[i] = car;
			}
			DC_ShopCar.maxRatingCars = 0;
			foreach (DC_ShopCar car in cars)
			{
				if (car.maxRating > DC_ShopCar.maxRatingCars)
				{
					DC_ShopCar.maxRatingCars = car.maxRating;
				}
			}
		}
	}

	public DC_ShopCar GetCarByModelID(int modelID)
	{
		foreach (DC_ShopCar car in cars)
		{
			if (car.attrs != null && car.attrs.carID == modelID)
			{
				return car;
			}
		}
		return null;
	}

	public DC_ShopGadget GetGadget(int id)
	{
		foreach (DC_ShopGadget gadget in gadgets)
		{
			if (gadget.id == id)
			{
				return gadget;
			}
		}
		return null;
	}

	public DC_ShopGadget GetGadgetByName(string stringID)
	{
		foreach (DC_ShopGadget gadget in gadgets)
		{
			if (gadget.stringID == stringID)
			{
				return gadget;
			}
		}
		return null;
	}

	/// <summary>
	/// Looks through parts, disks and colors, which share one id space.
	/// </summary>
	public DC_ShopPart GetPart(int id)
	{
		foreach (List<DC_ShopPart> list in new List<DC_ShopPart>[] { parts, disks, colors })
		{
			foreach (DC_ShopPart part in list)
			{
				if (part.id == id)
				{
					return part;
				}
			}
		}
		return null;
	}
}
