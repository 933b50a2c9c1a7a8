/*
 * Rebuilds the UI for one screen type. On SceneSet for its own scene it asks LoaderFade to show,
 * passing SetScene as the callback, so the rebuild runs once the fade covers the screen. SetScene
 * swaps the listed objects into Root, attaches the backdrop, resets underSet, announces
 * SceneSetted and, on Main, chains into the car shop or the front view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ListGUI : GameEvent
{
	public static GarageSceneType curScene;
	public GarageSceneType scene;
	public List<GameObject> list;
	public string backName;
	public GameObject vinyl;
	string sceneName;

	void Start ()
	{
		sceneName = scene.ToString();
	}

	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.SceneSet:
				sceneName = scene.ToString();
				if (scene == (GarageSceneType)args[0])
				{
					GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeShow, (System.Action)SetScene);
				}
				break;
		}
	}

	void SetScene()
	{
		Debug.Log(new string[] { "SetScene -- " + sceneName + " current = " + curScene.ToString() });
		// A pending friend visit becomes the current friend before the same-screen check, so
		// entering a friend's garage rebuilds even on the current screen.
		if (Player.goFriendGarage != null)
		{
			Player.curFriend = Player.goFriendGarage;
			Player.goFriendGarage = null;
		}
		// Reopening the current screen with no friend only lifts the fade.
		if (scene == curScene && Player.curFriend == null)
		{
			GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide);
			return;
		}
		curScene = scene;
		Root rootList = GetComponent<Root>();
		rootList.Clear();
		foreach (GameObject obj in list)
		{
			if (obj == null) continue;
			// The flag passed to Root is true only for Main.
			rootList.AddObject(obj, scene == GarageSceneType.Main);
		}

		rootList.rootBackGUI.gameObject.SetActive(false);

		// On Main with no cars the backdrop stays hidden.
		if (scene == GarageSceneType.Main && Player.GetUserInfo().cars.Count == 0)
		{
		}
		else
		if (backName != string.Empty)
		{
			GarageScene backGround = Resources.Load<GarageScene>("UI/Backs/" + backName);
			backGround.AddObject(rootList.rootBackGUI);
			rootList.rootBackGUI.gameObject.SetActive(true);
		}

		if (vinyl != null)
		{
			vinyl.AddObject(rootList.rootVinyls);
		}

		if (scene != GarageSceneType.Main)
			GarageScene.underSet = false;

		GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, scene);

		if (scene == GarageSceneType.Main)
		{
			Player.ready = true;
			// A player without cars is sent to the car shop with its buttons locked. Anyone else
			// goes to the front view.
			if (Player.GetUserInfo().cars.Count == 0)
			{
				GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarShop);
				GameEventDispatcher.GameEvent(ClientEvent.CarShopLockButtons);
			}
			else
			{
				GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
			}
			// After a race the user info is refreshed, and the friend list is requested after a
			// 2-second delay.
			if (GarageScene.raceFinished)
			{
				GarageScene.raceFinished = false;
				Request.GetUserInfo();
				StartCoroutine(FriendsRequest());
			}
		}

		// Every LocaleLabel re-applies its text for the rebuilt screen.
		LocaleLabel[] locales = (LocaleLabel[])FindObjectsOfType(typeof(LocaleLabel));
		foreach (LocaleLabel locale in locales)
		{
			locale.SetText(false);
		}
	}

	System.Collections.IEnumerator FriendsRequest()
	{
		yield return new WaitForSeconds(2f);
		CyroNor.Social.SocialNetwork.Provider.RequestAppFriends();
	}
}
