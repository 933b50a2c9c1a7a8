/*
 * Opens a connection-lost window on a ServerConnectFail event and closes it on ServerConnected.
 * Its reconnect button is throttled by a ten-second timeout that FixedUpdate counts down.
 */
using UnityEngine;

public class UIConnectWindow : GameEvent {

	public UIPanel panel;
	public UIPanel panelFader;

	public UILabel labelTitle;
	public UILabel labelMessage;
	public GameObject buttonReconnect;
	public UILabel labelConnecting;

	/// <summary>
	/// Static, so other code can read whether the window is up. Show checks it so the opening
	/// tweens are not replayed.
	/// </summary>
	public static bool shown { get; private set;}
	/// <summary>
	/// Seconds left before Reconnect accepts another press; zero means a press is accepted.
	/// </summary>
	private float mReconnectTimeout = 0f;
	
	private void Start() 
	{
		panel.alpha = 0.0f;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.ServerConnectFail:
				Show ();
				break;
				
			case ClientEvent.ServerConnected:
				Hide ();
				break;
		}
	}

	public void Show()
	{
		if (shown)	return;
		shown = true;
		
		panelFader.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		if(buttonReconnect != null)
			buttonReconnect.SetActive(true);
		if(labelConnecting != null) 
			labelConnecting.gameObject.SetActive(false);
	}

	public void Hide()
	{
		shown = false;
		// Zeroing the timeout here lets the next Show accept a reconnect press at once.
		mReconnectTimeout = 0;
		
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
		panelFader.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void Reconnect()
	{
		if (mReconnectTimeout > 0)	return;
		
		Debug.Log("Reconnect button pressed");
		
		if (buttonReconnect != null)	buttonReconnect.SetActive (false);
		if(labelConnecting != null)		labelConnecting.gameObject.SetActive (true);
		
		Debug.Log("Calling Server.Connect");

		Request.server.Reconnect();
		// FixedUpdate subtracts Time.fixedDeltaTime at each fixed step, so about ten seconds later
		// the button returns and the connecting label hides.
		mReconnectTimeout = 10;
	}

	private void FixedUpdate()
	{
		if (shown && mReconnectTimeout > 0)
		{
			mReconnectTimeout -= Time.fixedDeltaTime;
			if (mReconnectTimeout <= 0)
			{
				if (buttonReconnect != null)	buttonReconnect.SetActive(true);
				if (labelConnecting != null)	labelConnecting.gameObject.SetActive(false);
			}
		}
	}
}
