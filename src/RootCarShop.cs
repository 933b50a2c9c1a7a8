/*
 * Scene entry for the car shop: if no MainApp exists it instantiates the application prefab;
 * otherwise it requests user, quest and invite data, refreshes locale labels, and announces the
 * car list update and CarShop scene.
 */
using CyroNor.TunerLife;
using UnityEngine;

public class RootCarShop : MonoBehaviour
{
	public GameObject application;
	public Transform rootGUI;
			
	private void Start()
	{
		// application
		if( FindObjectOfType<MainApp>() == null )
		{
			Instantiate( application );
		}
		else
		{
			Request.GetUserInfo();
			// Text
			LocaleLabel[] labesl = FindObjectsOfType<LocaleLabel>();
			foreach( LocaleLabel label in labesl )
			{
				label.SetText( false );
			}
			Request.QuestGet();
			Request.FriendGetEnergyInvites();

			GameEventDispatcher.GameEvent( ClientEvent.CarShopCarsListUpdate );
			GameEventDispatcher.GameEvent( ClientEvent.SceneSetted, GarageSceneType.CarShop );
		}
	}
}
