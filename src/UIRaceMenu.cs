using System;
using System.Collections.Generic;
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;

/// <summary>
/// The race menu the bottom bar's Race opens: the distance, the bet picked from the bet list, the
/// quick race's start and the championship map.
/// </summary>
public class UIRaceMenu : GameEvent
{
	/// <summary>The bets offered, in RUR and in EUR; a free race comes last.</summary>
	public static readonly int[] BETS_RUR = { 100, 500, 1000, 5000 };
	public static readonly int[] BETS_EUR = { 1, 5 };

	public UIPanel panel;
	public UILabel labelDistance;
	public UILabel labelBet;
	public UIRaceBetList betList;

	void Start()
	{
		panel.alpha = 0f;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.RaceSelector:
		case ClientEvent.RaceChallenge:
			Show();
			break;

		case ClientEvent.ResponseRaceChallenged:
			Challenged((ExpandoObject)args[0]);
			break;

		case ClientEvent.RaceSelectBet:
			DC_BetItem bet = (DC_BetItem)args[0];
			Global.race_bet = bet.bet;
			Global.race_bet_eur = bet.betCurrency == 1;
			labelBet.text = bet.name;
			break;
		}
	}

	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		SetDistance(Global.race_distance_long);

		List<DC_BetItem> bets = new List<DC_BetItem>();
		foreach (int bet in BETS_RUR)
			bets.Add(new DC_BetItem(TextUtil.GetRUR(bet), 0, bet, betList.colorRUR));
		foreach (int bet in BETS_EUR)
			bets.Add(new DC_BetItem(TextUtil.GetEUR(bet), 1, bet, betList.colorEUR));
		bets.Add(new DC_BetItem(LocaleManager.GetString("RACE_MENU_FREE"), 2, 0, Color.white));
		betList.SetData(bets);
	}

	public void Hide()
	{
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void ShortDistance()
	{
		SetDistance(false);
	}

	public void LongDistance()
	{
		SetDistance(true);
	}

	void SetDistance(bool isLong)
	{
		Global.race_distance_long = isLong;
		labelDistance.text = LocaleManager.GetString(isLong ? "СHAMPIONSHIP_DISTANCE_LONG" : "СHAMPIONSHIP_DISTANCE_SHORT");
	}

	/// <summary>
	/// A quick race with the chosen distance and bet; a bet of 0 is the free race.
	/// </summary>
	public void StartRace()
	{
		Global.Server.Race.championship_challenge = false;
		SceneLoader.Load("Race");
	}

	/// <summary>
	/// Another player's challenge: accepted, the race scene joins it; refused, the challenger hears.
	/// </summary>
	void Challenged(ExpandoObject challenge)
	{
		DC_DialogData window = new DC_DialogData();
		window.title = LocaleManager.GetString("RACE_CHALLENGED_HEADER");
		window.text = LocaleManager.GetString("RACE_CHALLENGED_TEXT").Replace("%name%", (string)challenge["name"]);
		window.price = Convert.ToInt32(challenge["betCurrency"]) == 2 ? LocaleManager.GetString("RACE_MENU_FREE")
			: Convert.ToInt32(challenge["betCurrency"]) == 1 ? TextUtil.GetEUR(Convert.ToInt32(challenge["bet"])) : TextUtil.GetRUR(Convert.ToInt32(challenge["bet"]));
		window.textYes = LocaleManager.GetString("RACE_CHALLENGED_ACCEPT");
		window.textNo = LocaleManager.GetString("RACE_CHALLENGED_REFUSE");
		window.callBackYes = () => {
			Global.Server.Race.championship_challenge = false;
			RaceScene.acceptChallenge = true;
			SceneLoader.Load("Race");
		};
		window.callBackNo = Global.Server.Race.Refuse;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, window);
	}

	public void Championship()
	{
		Hide();
		RaceMapWindow.Show();
	}
}
