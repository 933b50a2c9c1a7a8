/*
 * Confirmation popup for buying a shop car. The CarShopWindowBuyShow event stores the car and
 * tweens the panel in with the fader, filling in the name, note and price. Buy sends the purchase
 * request for that car and then closes the window the same way Hide does.
 */
using UnityEngine;

public class UICarShopWindowBuy : GameEvent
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
		// args[0] is cast to DC_ShopCar; a null car makes Show return without opening.
		case ClientEvent.CarShopWindowBuyShow: car = (DC_ShopCar)args[0]; Show(); break;
		case ClientEvent.CarShopWindowBuyHide: Hide(); break;
		}
	}
	
	public void Show()
	{
		if (car == null) return;
		
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);

		labelTitle.text = car.name;
		labelMessage.text = car.note;
		labelPrice.text = TextUtil.GetPrice(car.attrs);

		// A price whose text contains the localized EUR currency word gets an NGUI colour tag
		// prefix; other prices keep their default colour.
		if (!string.IsNullOrEmpty(labelPrice.text) && labelPrice.text.Contains(CyroNor.Utils.LocaleManager.GetString("MONEY_EUR")))
		{
			labelPrice.text = "[01bdfe]" + labelPrice.text;
		}
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	public void Buy()
	{
		Request.ShopBuyCar(car);
		Hide();
	}
}
