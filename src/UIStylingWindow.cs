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
	/// The purchase, then the part on the car; the server refuses the second when the first failed.
	/// </summary>
	public void Buy()
	{
		Request.ShopBuy(part.id);
		if (state == StylingState.Paints)
			Request.GarageInstall(part.id);
		else
			Request.SetDisks(part.attrs.diskID);
		Hide();
	}
}
