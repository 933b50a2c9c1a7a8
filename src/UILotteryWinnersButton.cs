using UnityEngine;

/// <summary>
/// The slot machine's button that shows its winners.
/// </summary>
public class UILotteryWinnersButton : MonoBehaviour
{
	public void Select()
	{
		GameEventDispatcher.GameEvent(ClientEvent.LotteryWinnersShow);
	}
}
