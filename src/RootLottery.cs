/*
 * When the lottery scene starts, spawns the application prefab if no MainApp exists; otherwise
 * refreshes user data, relabels localized texts, requests quests and energy invites, and announces
 * the Lottery scene.
 */
using UnityEngine;

public class RootLottery : MonoBehaviour
{
	public GameObject application;
	public Transform rootGUI;

	private void Start()
	{
		if (FindObjectOfType<CyroNor.TunerLife.MainApp>() == null)
		{
			Instantiate(application);
		}
		else
		{
			Request.GetUserInfo();

			LocaleLabel[] list = FindObjectsOfType<LocaleLabel>();

			foreach (LocaleLabel label in list)
			{
				label.SetText();
			}

			
			Request.QuestGet();
			Request.FriendGetEnergyInvites();

			GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, GarageSceneType.Lottery);
		}
	}
}
