/*
 * One entry in the car shop list: SetData fills name, price, an optional limit label and the sale
 * icon, and Select announces this car as the selection.
 */
using UnityEngine;

public class UICarsListItem : MonoBehaviour
{
	public UILabel labelName;
	public UILabel labelPrice;
	public UILabel labelLim;
	public Transform rootSaleIcon;
	
	internal DC_ShopCar car;
	
	public void SetData( DC_ShopCar data )
	{
		car = data; 
		// UICarShopCarsList renames the item after this call, so this name does not last in the
		// list.
		name = car.name;
		labelName.text = car.name;
		labelPrice.text = TextUtil.GetPrice( car.attrs );
		if( labelLim != null )
		{
			labelLim.text = TextUtil.GetPCS( car );
		}
		TextUtil.SetSaleIcon( data.attrs.onSale, rootSaleIcon );
	}
	
	public void Select()
	{
		GameEventDispatcher.GameEvent( ClientEvent.CarShopCarSelect, car );
	}
}
