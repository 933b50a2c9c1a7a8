/*
 * Shows a shop gadget from a WindowGadgetShow event with its name, note, price, and an icon loaded
 * from Resources by its string id. Buy sends a purchase request with its item id and closes the
 * window. Showing and hiding also raise the matching fader events.
 */
using UnityEngine;

public class UIGadgetWindow : GameEvent {
	
	public UIPanel panel;

	public UILabel labelTitle; 
	public UILabel labelMessage;
	public UILabel labelPrice;
	public UITexture icon;
	
	private DC_ShopGadget data;
	
	private void Start() 
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.WindowGadgetShow:
			data = (DC_ShopGadget)args[0];
			Show();
			break;
			
		case ClientEvent.WindowGadgetHide:
			Hide();
			break;
			
		}
	}
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);

		labelTitle.text = data.name;
		labelMessage.text = data.note;
		// The price text is built from the gadget's attrs, then gets the same MONEY_EUR color tag
		// check as the dialog window.
		labelPrice.text = TextUtil.GetPrice(data.attrs);
        if (!string.IsNullOrEmpty(labelPrice.text) && labelPrice.text.Contains(CyroNor.Utils.LocaleManager.GetString("MONEY_EUR")))
        {
            labelPrice.text = "[01bdfe]" + labelPrice.text;
        }

        icon.mainTexture = Resources.Load<Texture2D>("Icons/Gadgets/"+data.stringID);

	}

	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void Buy()
	{
		Request.ShopBuy(data.itemid);
		Hide();
	}

}
