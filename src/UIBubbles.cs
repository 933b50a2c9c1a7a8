/*
 * Shows a value popup at a caller-given transform on each BubbleShow event, and restarts the
 * popup's alpha tweens so that repeated changes replay the fade.
 */
using UnityEngine;
using CyroNor.TunerLife;

public class UIBubbleItem : MonoBehaviour
{
	public UILabel labelValue;

	public void Show(string value)
	{
		labelValue.text = value;
		TweenAlpha[] tweens = GetComponents<TweenAlpha>();
		foreach(TweenAlpha tween in tweens)
		{
			tween.PlayForward();
			tween.ResetToBeginning();
		}
	}
}

public class UIBubbles : GameEvent
{
	public UIBubbleItem positive;
	public UIBubbleItem negative;

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
			case ClientEvent.BubbleShow:
				int value = (int)args[0];
				Transform pivot = (Transform)args[1];
				// Zero falls into the negative bubble and shows as "0" with no sign.
				if(value > 0)
				{
					positive.transform.position = pivot.position;
					positive.Show("+"+value);
				}
				else
				{
					negative.transform.position = pivot.position;
					negative.Show(value.ToString());
				}
			break;
		}
	}
}
