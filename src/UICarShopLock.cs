/*
 * Shows a level-requirement notice in the car shop. The selected car and current scene come from
 * events, and CheckLock sets the panel's alpha to 1 only when the scene is CarShop, a car is
 * selected, the car is locked and the player's level is below its required level.
 */
using CyroNor;
using UnityEngine;

public class UICarShopLock : GameEvent
{
	public UIPanel panel;
	public UILabel labelInfo;
	
	private DC_ShopCar car;
	private GarageSceneType curScene;
	private Player player;
	
	public override void OnGameEvent( ClientEvent eName, params object[] args )
	{
		switch( eName )
		{
			case ClientEvent.CarShopCarSelect:
				car = (DC_ShopCar)args[0];
				CheckLock();
			break;
			case ClientEvent.ShopDataUpdated:
				CheckLock();
			break;
			case ClientEvent.SceneSetted:
				curScene = (GarageSceneType)args[0];
				CheckLock();
			break;
		}
	}
	
	private void CheckLock()
	{
		if( car == null || curScene != GarageSceneType.CarShop )
		{
			panel.alpha = 0;
			return;
		}
		
		if( player == null ) player = FindObjectOfType<Player>();

		if( player.userInfo.level < car.attrs.minReputationLevel && car.isLocked )
		{
			// The "%value%" placeholder is replaced by the required level, e.g. 12.
			labelInfo.text = CyroNor.Utils.LocaleManager.GetString( "CARSHOP_NOT_AVAILABLE_LEVEL" ).Replace( "%value%", car.attrs.minReputationLevel.ToString() );
			panel.alpha = 1;
		}
		else
		{
			panel.alpha = 0;
		}
	}
}
