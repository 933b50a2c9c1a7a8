/*
 * Covers screen changes with a fade and runs queued callbacks once the panel is fully opaque.
 * Update runs one callback per frame while alpha is 1. Hide first flushes the whole queue, raises
 * FirstLoad once and any pending race challenge, then fades out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LoaderFade : GameEvent
{
	public Queue<Action> callBacks;
	public UIPanel panel;
	public GameObject icon;
	public bool firstLoad;

	bool shown;

	void Start()
	{
		firstLoad = true;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.LoaderFadeShow:
				if (callBacks == null)
					callBacks = new Queue<Action>();
				// Without arguments a null entry still takes a queue slot, so each show request
				// pairs with one dequeue.
				callBacks.Enqueue((args != null && args.Length > 0) ? (Action)args[0] : null);
				// If the fade already covers the screen, the callbacks run now instead of waiting
				// for Update.
				if (shown && panel.alpha == 1)
					CallCallbacks();
				else
					Show();
				break;

			case ClientEvent.LoaderFadeHide:
				Hide();
				break;
		}
	}

	void Update()
	{
		if (panel.alpha == 1)
		{
			// On a frame that runs a callback, the icon state is left unchanged.
			if (CallCallbackFromQueue())
				return;
		}
		icon.SetActive(panel.alpha == 1);
	}

	bool CallCallbackFromQueue()
	{
		if (callBacks != null && callBacks.Count > 0)
		{
			Action callback = callBacks.Dequeue();
			// Callbacks whose target prints "null" are dropped; Unity objects print so once
			// destroyed. A static method has no target and always runs.
			if (callback != null && (callback.Target == null || callback.Target.ToString() != "null"))
				callback();
			return true;
		}
		return false;
	}

	void CallCallbacks()
	{
		while (CallCallbackFromQueue()) { };
	}

	public void Show()
	{
		shown = true;
		GetComponent<TweenAlpha>().PlayForward();
	}

	public void Hide()
	{
		CallCallbacks();
		// FirstLoad fires only on the first hide, and not while the user was not found.
		if (firstLoad && Response.userNotFound == false)
		{
			firstLoad = false;
			GameEventDispatcher.GameEvent(ClientEvent.FirstLoad);
		}

		if (Player.goRace != null) {
			GameEventDispatcher.GameEvent(ClientEvent.RaceChallenge, Player.goRace);
			Player.goRace = null;
		}

		shown = false;
		GetComponent<TweenAlpha>().PlayReverse();
	}
}
