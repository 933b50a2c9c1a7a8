/*
 * Shows a yes/no dialog described by the DC_DialogData in a WindowDialogShow event. Show fills the
 * title, message, price, icon and button labels and fades the panel and fader in. Yes or No runs
 * the matching callback, when one is set, and then fades everything out.
 */
using UnityEngine;

/// <summary>
/// Content and callbacks for one dialog; either callback may be left null.
/// </summary>
[System.Serializable]
public class DC_DialogData
{
	public string title;
	public string text;
	public string price;
	public Texture icon;
    public string iconUrl;
    /// <summary>
    /// The border object is shown unless a caller sets this to false.
    /// </summary>
    public bool iconBorder = true;
    public string textYes;
	public string textNo;
	public System.Action callBackYes;
	public System.Action callBackNo;
}

public class UIDialogWindow : GameEvent {

	public UIPanel panel;
	public UIPanel panelFader;

	public UILabel labelTitle; 
	public UILabel labelMessage;
	public UILabel labelPrice;
	public UITexture icon;
    public GameObject iconBorder;

	public UILabel labelYes;
	public UILabel labelNo;
	
	private DC_DialogData data;
	
	private void Start() 
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.WindowDialogShow:
			// args[0] must be a DC_DialogData. It is kept so Yes and No can reach its callbacks
			// later.
			data = (DC_DialogData)args[0];
			Show();
			break;
			
		case ClientEvent.WindowDialogHide:
			Hide();
			break;
			
		}
	}
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		panelFader.gameObject.SetActive (true);
		panelFader.GetComponent<TweenAlpha>().PlayForward();

		labelTitle.text = data.title;
		labelMessage.text = data.text;

        labelPrice.text = data.price;
        // A price containing the localized MONEY_EUR text gets an NGUI color tag put in front of
        // it.
        if (!string.IsNullOrEmpty(data.price) && data.price.Contains(CyroNor.Utils.LocaleManager.GetString("MONEY_EUR")))
        {
            labelPrice.text = "[01bdfe]" + labelPrice.text;
        }

        if (data.icon != null)
        {
            icon.mainTexture = data.icon;
            icon.width = data.icon.width;
            icon.height = data.icon.height;
        }
        else if (!string.IsNullOrEmpty(data.iconUrl))
        {
            // The texture is cleared and sized to zero so the previous icon does not show while
            // ImageLoader fetches the one at iconUrl.
            icon.mainTexture = null;
            icon.width = 0;
            icon.height = 0;

            ImageLoader.Load(data.iconUrl, icon, true);
        }
        
        iconBorder.SetActive(data.iconBorder);
        
        labelYes.text = data.textYes;
		labelNo.text = data.textNo;
	}

	public void Hide()
	{
		Close();
	}
	
	private void Close()
	{
		panelFader.GetComponent<TweenAlpha>().PlayReverse();
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	public void Yes()
	{
		if(data.callBackYes != null)
			data.callBackYes();
		Close();
	}
	
	public void No()
	{
		if(data.callBackNo != null)
			data.callBackNo();
		Close();
	}

}
