/*
 * Fades a loading panel in while WWW downloads queued by LoadingAdd events are pending, and fades
 * it out once the queue is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILoading : GameEvent {

	public UIPanel panel;

	public List<WWW> loaders;

	private void Start() 
	{
		Hide();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.LoadingAdd:
				if (loaders == null) loaders = new List<WWW>();
				loaders.Add((WWW)args[0]);
				Show();
				break;
		}
	}
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
	}
	
	public void Hide()
	{
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	private void Update()
	{
		if (loaders == null || loaders.Count == 0) return;

		try
		{
			// Only the head is polled, so at most one loader leaves per frame; three finished
			// loaders take three frames. An exception while checking also drops the head.
			if (loaders[0].isDone)
			{
				loaders.RemoveAt(0);
			}
		}
		catch
		{
			loaders.RemoveAt(0);
		}

		if(loaders.Count == 0)
		{
			Hide();
		}
	}
}
