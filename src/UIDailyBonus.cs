using UnityEngine;

/// <summary>
/// Shows the money given for the first login of the day. A bonus that arrives before the window
/// exists waits in userDailyMoney until the window starts.
/// </summary>
public class UIDailyBonus : GameEvent
{
	public static DC_UserDailyMoney userDailyMoney;

	public UIPanel panel;
	public UILabel labelBonusRUR;
	public UILabel labelBonusEUR;

	private void Start()
	{
		if (userDailyMoney != null) Show();
		else Hide();
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.ResponseDailyMoney:
			Show();
			break;
		}
	}

	public void Show()
	{
		if (userDailyMoney == null) return;

		labelBonusRUR.text = TextUtil.GetRUR(userDailyMoney.amountRU);
		labelBonusEUR.text = TextUtil.GetEUR(userDailyMoney.amountEU);

		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();

		userDailyMoney = null;
	}

	public void Hide()
	{
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
}
