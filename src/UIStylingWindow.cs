using UnityEngine;

/// <summary>
/// Buys the paint or wheels a Styling item offers and puts them on the current car; wheels already
/// bought go on when the carousel stops on them.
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
	/// The purchase; the part goes on the car once the server accepts it, a refused one leaves the
	/// car showing its own part.
	/// </summary>
	public void Buy()
	{
		mBuying = part;
		Request.ShopBuy(part.id);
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
