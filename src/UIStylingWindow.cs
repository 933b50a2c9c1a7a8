using UnityEngine;

/// <summary>
/// Buys the paint or wheels a Styling item offers and puts them on the current car, or only puts
/// them on when the player owns them; wheels owned go on when the carousel stops on them.
/// </summary>
public class UIStylingWindow : GameEvent
{
	/// <summary>Whether the part shown is a paint or wheels; the item sets it.</summary>
	public static StylingState state;

	public UIPanel panel;
	public UILabel labelTitle;
	public UILabel labelPrice;

	private DC_ShopPart part;
	/// <summary>The part whose purchase awaits the server's answer.</summary>
	private DC_ShopPart mBuying;

	void Start()
	{
		panel.alpha = 0f;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.StylingDialogShow:
			part = (DC_ShopPart)args[0];
			Show();
			break;

		case ClientEvent.StylingDiskSet:
			Request.SetDisks((int)args[0]);
			break;

		case ClientEvent.ResponseShopBuy:
			if (mBuying == null)
				break;
			if ((bool)args[0])
				Fit(mBuying);
			else if (state == StylingState.Paints)
				GameEventDispatcher.GameEvent(ClientEvent.StylingColorView, Player.instance.currentCar.colorID);
			else
				GameEventDispatcher.GameEvent(ClientEvent.StylingDiskView, Player.instance.currentCar.diskID);
			mBuying = null;
			break;
		}
	}

	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		labelTitle.text = part.name;
		labelPrice.text = TextUtil.GetPrice(part.attrs);
	}

	public void Hide()
	{
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	/// <summary>
	/// An owned part goes on the car; another is bought first and goes on once the server accepts
	/// the purchase, a refused one leaving the car showing its own part.
	/// </summary>
	public void Buy()
	{
		if (UIStyling.Owned(part, state))
			Fit(part);
		else
		{
			mBuying = part;
			Request.ShopBuy(part.id);
		}
		Hide();
	}

	void Fit(DC_ShopPart bought)
	{
		if (state == StylingState.Paints)
			Request.GarageInstall(bought.id);
		else
			Request.SetDisks(bought.attrs.diskID);
	}
}
