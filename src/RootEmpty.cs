/*
 * Sets static clear on Start and destroys its own object on the ScreenFaderIn event.
 */
using UnityEngine;

public class RootEmpty : GameEvent
{
	public static bool clear = false;
	private void Start()
	{
		clear = true;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
		case ClientEvent.ScreenFaderIn: Destroy(this.gameObject); break;
		}
	}
	
}
