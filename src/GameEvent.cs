using UnityEngine;

/// <summary>
/// A MonoBehaviour that listens to ClientEvent: it registers with GameEventDispatcher when it
/// wakes, and the dispatcher drops it once it is destroyed.
/// </summary>
public class GameEvent : MonoBehaviour
{
	protected virtual void Awake()
	{
		GameEventDispatcher.Add(this);
	}

	public virtual void OnGameEvent(ClientEvent eName, params object[] args)
	{
	}
}
