using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using CyroNor.TunerLife;

/// <summary>
/// Loads scenes by name and runs the callbacks that wait for a scene once it has loaded.
/// </summary>
public static class SceneLoader
{
	public static string loadedSceneName = string.Empty;

	private static readonly Dictionary<string, List<Action>> mCallbacks = new Dictionary<string, List<Action>>();

	static SceneLoader()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	public static void Load(string scene)
	{
		SceneManager.LoadScene(scene);
	}

	/// <summary>
	/// The callback runs once, the next time the scene loads.
	/// </summary>
	public static void AddCallback(string scene, Action callback)
	{
		if (!mCallbacks.ContainsKey(scene))
			mCallbacks[scene] = new List<Action>();
		mCallbacks[scene].Add(callback);
	}

	/// <summary>
	/// Drops the running game (server, player, app) and reloads the main scene, which starts with
	/// the login screen.
	/// </summary>
	public static void GoToLogin()
	{
		MainApp.DestroyInstance();
		Load("Main");
	}

	private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		loadedSceneName = scene.name;
		List<Action> callbacks;
		if (mCallbacks.TryGetValue(scene.name, out callbacks))
		{
			mCallbacks.Remove(scene.name);
			foreach (Action callback in callbacks)
				callback();
		}
	}
}
