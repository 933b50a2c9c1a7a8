/*
 * Shows details of the car selected in the car shop. CarShopCarSelect stores the car and fills the
 * name, stat labels and rating bar. ShopDataUpdated re-reads the car with the same id from
 * ShopModule's data. CheckLock swaps Buy for Unlock when the car is locked and the player's level
 * is too low. The panel fades with the CarShop scene and deactivates itself in Update once alpha
 * reaches zero. A too-many-cars error opens a dialog that offers a car slot.
 */
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;
using UnityEngine;

public class UICarShopCarInfo : GameEvent
{
	public UIPanel panel;
	public UILabel labelName;
	public UILabel labelSlogan;
	public UILabel labelSpeed;
	public UILabel labelAccel;
	public UILabel labelPower;
	public UILabel labelMoment;
	public UILabel labelMass;
	public UIButton buttonBuy;
	public UIButton buttonUnlock;
	public UILabel buttonUnlockLabel;
	public UIBarPotential bar;

	public UnityEngine.Texture iconSlot;
	
	private DC_ShopCar car;
	private Player player;
	
	public override void OnGameEvent( ClientEvent eName, params object[] args )
	{
		switch( eName )
		{
			case ClientEvent.SceneSetted:
				GarageSceneType scene = (GarageSceneType) args[0];
				if( scene == GarageSceneType.CarShop )
				{
					// The object is reactivated first because Update switches it off once the
					// fade-out reaches alpha 0.
					gameObject.SetActive( true );
					panel.GetComponent<TweenAlpha>().PlayForward();
				}
				else
				{
					panel.GetComponent<TweenAlpha>().PlayReverse();
				}
			break;
			case ClientEvent.CarShopCarSelect:
				car = (DC_ShopCar)args[ 0 ];
				UpdateInfo();
			break;
			case ClientEvent.ShopDataUpdated:
				UpdateInfo( true );
			break;
			
			case ClientEvent.ErrorCodeTooManyCars:
				ErrorCodeTooManyCars();
			break;
		}
	}
	
	private void UpdateInfo( bool update_car = false )
	{
		// Nothing is shown until a car has been selected.
		if( car == null ) return;
		
		if( update_car )
		{
			// The stored car is swapped for the entry with the same id, so the labels show
			// refreshed data; with no ShopModule or no match, the old object is kept.
			ShopModule shop = FindObjectOfType<ShopModule>();
			if( shop != null )
			{
				foreach( DC_ShopCar dcCar in shop.data.cars )
				{
					if( dcCar.id == car.id )
					{
						car = dcCar;
						break;
					}
				}
			}
		}

		labelName.text = car.name;
		labelSlogan.text = car.manufMotto;
		labelSpeed.text = TextUtil.GetMaxSpeed( car );
		labelAccel.text = TextUtil.GetTimeTo100( car );
		labelPower.text = TextUtil.GetEnginePower( car );
		labelMoment.text = TextUtil.GetEngineMoment( car );
		labelMass.text= TextUtil.GetMass( car );
		
		// Both ratings are drawn as fractions of the shared maximum across cars.
		bar.SetData( car.minRating, car.maxRating, DC_ShopCar.maxRatingCars );
		
		CheckLock();
	}
	
	private void CheckLock()
	{
		if( player == null ) player = FindObjectOfType<Player>();
		
		// Both conditions must hold: e.g. level 5, required 8 and locked shows Unlock; the same
		// car when not locked shows Buy.
		if( player.userInfo.level < car.attrs.minReputationLevel && car.isLocked )
		{
			buttonUnlock.gameObject.SetActive( true );
			buttonUnlockLabel.GetComponent<LocaleLabel>().SetText( false );
			buttonBuy.gameObject.SetActive( false );
		}
		else
		{
			buttonUnlock.gameObject.SetActive( false );
			buttonBuy.gameObject.SetActive( true );
		}
	}
	
	public void Unlock()
	{
		GameEventDispatcher.GameEvent( ClientEvent.CarShopWindowUnlockShow, car );
	}
	
	public void Buy()
	{
		GameEventDispatcher.GameEvent( ClientEvent.CarShopWindowBuyShow, car );
        TutorialArrowHolder.Hide(TutorialArrowPlace.Carshop);
	}
	
	public void Update()
	{
		// Deactivates the object once the reverse alpha tween has fully hidden the panel.
		if( panel.alpha == 0 ) gameObject.SetActive( false );
	}
	
	private void ErrorCodeTooManyCars()
	{
		DC_DialogData dialogData = new DC_DialogData();
		dialogData.title = LocaleManager.GetString( "GARAGE_CAR_LIST_BUY_SLOT_WIN_TITLE" );
		dialogData.icon = iconSlot;
		dialogData.text = LocaleManager.GetString( "GARAGE_CAR_LIST_BUY_SLOT_WIN_TEXT" );
		// The slot price is read from the Player that CheckLock looked up and cached.
		dialogData.price = TextUtil.GetCarSlotPrice( player.userInfo );
		dialogData.iconBorder = true;
		dialogData.textYes = LocaleManager.GetString( "BTN_MSG_WINDOW_BUY" );
		dialogData.textNo = LocaleManager.GetString( "BTN_MSG_WINDOW_CANCEL" );
		// Choosing Yes in the dialog sends the slot purchase request.
		dialogData.callBackYes = BuyCarSlot;
		GameEventDispatcher.GameEvent( ClientEvent.WindowDialogShow, dialogData );
	}
	
	private void BuyCarSlot()
	{
		Request.BuyCarSlot();
	}
}
