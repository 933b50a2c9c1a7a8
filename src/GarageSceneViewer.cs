/*
 * Switches which garage view is visible. SceneSet fades out the current GarageScene's TweenAlpha,
 * fades in each listed scene whose sceneType matches and announces it with SceneSetted. SceneNext
 * cycles front, then angle, then side, then back to front.
 */
using UnityEngine;
using System.Collections.Generic;

public class GarageSceneViewer : GameEvent
{
	public GarageScene currentScene;
	public List<GarageScene> scenes;
	const string GARAGE_VIEW_FRONT = "close";
	const string GARAGE_VIEW_ANGLE = "angle";
	const string GARAGE_VIEW_SIDE = "side";
	const string GARAGE_VIEW_UNDER = "under";

	struct CarViewType
	{
		public Texture2D car;
		public Texture2D back;
	}

	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.SceneSet:
				SetScene((GarageSceneType)args[0]);
				break;

			case ClientEvent.SceneNext:
				NextScene();
				break;
		}
	}

	void SetScene(GarageSceneType type)
	{
		if (currentScene != null)
			currentScene.GetComponent<TweenAlpha>().PlayReverse();
		// Every match is faded in and the last one becomes currentScene. With no match, the old
		// scene stays current even though it was faded out.
		foreach (GarageScene scene in scenes)
		{
			if (scene.sceneType == type)
			{
				currentScene = scene;
				currentScene.GetComponent<TweenAlpha>().PlayForward();
				GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, currentScene.sceneType);
			}
		}
	}

	void NextScene()
	{
		// Any other view type ignores SceneNext.
		switch (currentScene.sceneType)
		{
			case GarageSceneType.CarFront: SetScene(GarageSceneType.CarAngle); break;
			case GarageSceneType.CarAngle: SetScene(GarageSceneType.CarSide); break;
			case GarageSceneType.CarSide: SetScene(GarageSceneType.CarFront); break;
		}
	}
}
