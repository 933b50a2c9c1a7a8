/*
 * Shows a returning-player bonus once, when the garage scene is set. Show displays the EUR and RUR
 * amounts from the static dataReturn and then clears it, so later garage visits show nothing.
 */
using UnityEngine;

public class DC_Return : DataClass
{
	public int moneyEU;
	public int amountEU;
	public int moneyRU;
	public int amountRU;
}

public class UIComebackWindow : GameEvent
{
	public static DC_Return dataReturn;

	public UIPanel panel;
	public UILabel labelHeader;
	public UILabel labelText;
	public UILabel labelBonusEUR;
	public UILabel labelBonusRUR;
	
	private bool mShown;
	
	private void Start()
	{
		// Start hides the panel unless Show has already run.
		if (!mShown) Hide();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.SceneSetted:
			if ((GarageSceneType)args[0] == GarageSceneType.Garage) Show();
			break;
		}
	}
	
	public void Show()
	{
		if (mShown) return;
		
		// Without bonus data the panel is hidden and mShown stays false.
		if (dataReturn == null)
		{
			Hide();
			return;
		}
		mShown = true;
		
		labelHeader.text = CyroNor.Utils.LocaleManager.GetString("COMEBACK_WINDOW_HEADER");
		labelText.text = CyroNor.Utils.LocaleManager.GetString("COMEBACK_WINDOW_TEXT");
		labelBonusEUR.text = TextUtil.GetEUR(dataReturn.amountEU);
		labelBonusRUR.text = TextUtil.GetRUR(dataReturn.amountRU);
		
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();

		dataReturn = null;
	}
	
	public void Hide()
	{
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
		mShown = false;
	}
	
	public void Remove()
	{
		// Destroys the window object after a two-second delay.
		Destroy(this.gameObject, 2.0f);
	}
}
