/*
 * Builds the car shop list from ShopModule data. Entering the CarShop scene fades the panel in and
 * raises CarShopCarsListUpdate. That update destroys the old items and creates one per car, using
 * the limited template when amount is non-zero. It then re-announces the remembered selection or
 * the first car. If the static mCarIDToShowAfterSceneSet is set, it instead selects that car after
 * a short delay and clears the id.
 */
using UnityEngine;
using System.Collections;

public class UICarShopCarsList : GameEvent
{
	public UIPanel panel;
	public Transform rootList;
	public UICarsListItem item;
	public UICarsListItem itemLim;
	public UISprite sizeBG;
	public UIPanel sizeClip;
	
	/// <summary>
	/// A value above 0 asks the next list rebuild to select the car with this attrs.carID.
	/// </summary>
	public static int mCarIDToShowAfterSceneSet = 0;
	
	private float mPanelStartY;
	private ShopModule shop;
	private DC_ShopCar curCar;
	
	private void Start()
	{
		mPanelStartY = rootList.localPosition.y;
	}
	
	public override void OnGameEvent( ClientEvent eName, params object[] args )
	{
		switch( eName )
		{
			case ClientEvent.SceneSetted:
				GarageSceneType scene = (GarageSceneType)args[0];
				if( scene == GarageSceneType.CarShop )
				{
					panel.GetComponent<TweenAlpha>().PlayForward();
					GameEventDispatcher.GameEvent( ClientEvent.CarShopCarsListUpdate );
				}
				else
				{
					panel.GetComponent<TweenAlpha>().PlayReverse();
				}
			break;
			
			case ClientEvent.CarShopCarsListUpdate:
				// ShopModule is looked up once and cached for later rebuilds.
				if( shop == null ) shop = FindObjectOfType<ShopModule>();
				CarsListUpdate();
			break;
			
			case ClientEvent.CarShopCarSelect:
				curCar = (DC_ShopCar)args[ 0 ];
			break;
		}
	}
	
	private void CarsListUpdate()
	{
		foreach( Transform transChild in rootList )
		{
			// Destroy takes effect only at the end of the frame, so items are deactivated to take
			// them out of view at once.
			transChild.gameObject.SetActive( false );
			Destroy( transChild.gameObject );
		}
		
		// Names count up from 1000, e.g. the third car becomes "1002".
		int int_name = 1000;
		
		foreach( DC_ShopCar carData in shop.data.cars )
		{
			UICarsListItem carItem;
			if( carData.amount == 0 )
			{
				carItem = Lib.AddObject( item, rootList );
			}
			else
			{
				carItem = Lib.AddObject( itemLim, rootList );
			}
			carItem.gameObject.SetActive( true );
			carItem.SetData( carData );
			carItem.name = int_name.ToString();	// ставлю четырехзначные имена, чтобы проставилась сортировка и фокус потом в одну сторону прыгал
			int_name++;
			// The match is by reference, so if refreshed data holds new objects no item starts
			// active.
			if( carData == curCar )
			{
				carItem.GetComponent<UIToggle>().startsActive = true;
			}
		}
		
		// Set Current Car
		if( mCarIDToShowAfterSceneSet <= 0 )
		{
			if( curCar != null )
			{
				GameEventDispatcher.GameEvent( ClientEvent.CarShopCarSelect, curCar );
			}
			else
			{
				GameEventDispatcher.GameEvent( ClientEvent.CarShopCarSelect, shop.data.cars[ 0 ] );
			}
		}
		
		UIGrid grid = rootList.GetComponent<UIGrid>();
		grid.Reposition();
		
		if( mCarIDToShowAfterSceneSet > 0 )
		{
			DC_ShopCar carToShow = null;
			
			if( shop != null )
			{
				foreach( DC_ShopCar shopCar in shop.data.cars )
				{
					if( shopCar != null && shopCar.attrs != null && shopCar.attrs.carID == mCarIDToShowAfterSceneSet )
					{
						carToShow = shopCar;
						break;
					}
				}
			}

			// The request is cleared before selecting, so later rebuilds don't repeat it; if no
			// car matched the id, the request is dropped.
			mCarIDToShowAfterSceneSet = 0;
			
			if( carToShow != null )
			{
				StartCoroutine( WaitAndSelectCar( carToShow ) );
			}
		}
	}
	
	/// <summary>
	/// Waits 0.1 s so the new list items exist, then selects each item holding this same car
	/// object.
	/// </summary>
	private IEnumerator WaitAndSelectCar( DC_ShopCar car )
	{
		yield return new WaitForSeconds( 0.1f );
		
		UICarsListItem[] buttons = FindObjectsOfType<UICarsListItem>();
		if( buttons != null )
		{
			foreach( UICarsListItem button in buttons )
			{
				if( button.car == car )
				{
					button.Select();
				}
			}
		}
		else
		{
			GameEventDispatcher.GameEvent( ClientEvent.CarShopCarSelect, car );
		}
	}
	
	private void Update()
	{
	}
}
