/*
 * Shows a titled message from a WindowMessageShow event, with an optional callback that runs once
 * when the window is hidden. A message whose error is "notEnoughMoney" also opens the wallet when
 * the window closes.
 */
using UnityEngine;

[System.Serializable]
public class DC_Message
{
	public string title;
	public string text;
	public string error;
}

public class UIMessageWindow : GameEvent {
	
	public UIPanel panel;
	public UIPanel panelFader;
	
	public UILabel labelTitle; 
	public UILabel labelMessage;
	
	private System.Action callBack;
    private DC_Message dataMessage;
	
	void Start() 
	{
		panel.alpha = 0.0f;
		panelFader.alpha = 0.0f;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.WindowMessageShow:
			Show ((DC_Message)args[0]);
            // The callback in args[1] is optional. It is stored after Show, and Hide clears it
            // after calling it once.
            if (args.Length > 1)
            {
                callBack = (System.Action)args[1];
            }
			break;
			
		case ClientEvent.WindowMessageHide:
			Hide ();
			break;
			
		}
	}
	
	public void Show(DC_Message data)
	{
        this.dataMessage = data;
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();

		panelFader.GetComponent<TweenAlpha>().PlayForward();

        labelTitle.text = data.title;
		labelMessage.text = data.text;

	}
	
	public void Hide()
	{
		if(callBack != null)
			callBack();
		callBack = null;
		
		panelFader.GetComponent<TweenAlpha>().PlayReverse();
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();

        // dataMessage is set only by Show, so Hide expects a message to have been shown first.
        if (this.dataMessage.error == "notEnoughMoney")
        {
            GameEventDispatcher.GameEvent(ClientEvent.WalletShow);
        }
    }
	
}
