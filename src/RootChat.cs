/*
 * Scene entry for chat: if no MainApp exists it instantiates the application prefab; otherwise it
 * requests user, quest and invite data, refreshes locale labels and announces the Chat scene.
 */
using CyroNor.TunerLife;
using UnityEngine;

public class RootChat : MonoBehaviour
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
			
			GameEventDispatcher.GameEvent( ClientEvent.SceneSetted, GarageSceneType.Chat );
		}
	}
}
