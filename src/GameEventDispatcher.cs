using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delivers each ClientEvent at once to every live listener, active or not, in the order they
/// registered.
/// </summary>
public static class GameEventDispatcher
{
	private static readonly List<GameEvent> mListeners = new List<GameEvent>();

	public static void Add(GameEvent listener)
	{
		if (!mListeners.Contains(listener))
			mListeners.Add(listener);
	}

	public static void GameEvent(ClientEvent eName, params object[] args)
	{
		// Destroyed listeners compare equal to null and are dropped here.
		mListeners.RemoveAll(l => l == null);
		foreach (GameEvent listener in mListeners.ToArray())
		{
			if (listener == null) continue;
			try
			{
				listener.OnGameEvent(eName, args);
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
