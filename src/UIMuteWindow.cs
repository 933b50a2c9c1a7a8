/*
 * Asks whether to mute the chat user passed in a ChatMuteWindowShow event and shows their avatar.
 * Yes sends a mute request with the message label's text, and both buttons close the window and
 * its fader.
 */
using UnityEngine;

public class UIMuteWindow : GameEvent {
	
	public UIPanel panel;
	
	public UILabel labelMessage;
	public UITexture avatar;
	
	private DC_NetworkInfo networkInfo;
	
	void Start() 
	{
		panel.alpha = 0.0f;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.ChatMuteWindowShow:
			DC_User user = (DC_User)args[0];
			networkInfo = user.networkInfo;
			Show ();
			break;
			
		case ClientEvent.ChatMuteWindowHide:
			Hide ();
			break;
			
		}
	}
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
		
		avatar.mainTexture = networkInfo.avatar;
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	public void Yes()
	{
		// The id is passed as a string, built by concatenating it with an empty string.
		Request.ChatMute(""+networkInfo.id, networkInfo.networktype, labelMessage.text);
		Hide();
	}
	
	public void No()
	{
		Hide();
	}
	
}
