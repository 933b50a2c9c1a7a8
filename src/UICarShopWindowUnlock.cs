/*
 * Confirmation popup for unlocking a shop car. The show event stores the car and tweens the panel
 * in with the fader, showing the car name, a localized note and the EUR unlock cost. Unlock sends
 * the unlock request by item id and closes the window.
 */
using UnityEngine;

public class UICarShopWindowUnlock : GameEvent
{
	public UIPanel panel;
	public UILabel labelTitle;
	public UILabel labelMessage;
	public UILabel labelPrice;
	
	private DC_ShopCar car;

	private void Start()
	{
		panel.alpha = 0f;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
		case ClientEvent.CarShopWindowUnlockShow: car = (DC_ShopCar)args[0]; Show(); break;
		case ClientEvent.CarShopWindowUnlockHide: Hide(); break;
		}
	}
	
	public void Show()
	{
		if (car == null) return;

		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);

		labelTitle.text = car.name;
		labelMessage.text = CyroNor.Utils.LocaleManager.GetString("MSG_CAR_UNLOCK_NOTE");
		// Unlike the buy window, this price is always colour-tagged and comes from
		// shopUnlockMoneyEU.
		labelPrice.text = "[01bdfe]" + TextUtil.GetEUR(car.attrs.shopUnlockMoneyEU);
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void Unlock()
	{
		// Sends only the car's item id, not the whole car object.
		Request.ShopUnlock(car.itemid);
		Hide();
	}
}
