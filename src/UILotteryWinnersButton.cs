using UnityEngine;

/// <summary>
/// The slot machine's button that shows its winners, as the server has them when it is pressed.
/// </summary>
public class UILotteryWinnersButton : GameEvent
{
	private bool mAsked;

	public void Select()
	{
		mAsked = true;
		Request.GambleGet();
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		// The winners window, made with the scene, has kept the reply before this button hears it.
		if (eName == ClientEvent.ResponseGambleGet && mAsked)
		{
			mAsked = false;
			GameEventDispatcher.GameEvent(ClientEvent.LotteryWinnersShow);
		}
	}
}
