/*
 * Lottery winners window. Each gamble response is stored on arrival, and Show rebuilds the list
 * from it: the super winner first, then the other winners sorted by time, largest first.
 * Avatar-loaded events refresh every row whose user network id matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIWinnersWindow : GameEvent
{
	public UIPanel panel;
	public UIWinner prefWinner;
	public Transform rootWinners;
	public UIWinner superWinner;
	public DC_GambleGet gambleGet;
	public List<UIWinner> winners;
	
	void Start()
	{
		Hide();
	}
	
	public override void OnGameEvent( ClientEvent eName, params object[] args )
	{
		switch( eName )
		{
			case ClientEvent.ResponseGambleGet: gambleGet = DataClass.Parse<DC_GambleGet>( (CyroNor.ExpandoObject)args[0] );	break;
			case ClientEvent.UserAvatarLoaded: UpdateUser( (DC_User)args[0] );	break;
			case ClientEvent.LotteryWinnersShow: Show();	break;
			case ClientEvent.LotteryWinnersHide: Hide();	break;
		}
	}
	
	public void Show()
	{
		prefWinner.gameObject.SetActive( false );
		UpdateList();
		panel.GetComponent<TweenAlpha>().PlayForward();
		GameEventDispatcher.GameEvent( ClientEvent.FaderShow, false );
	}
	
	private void UpdateList()
	{
		winners = new List<UIWinner>();
		// The super winner row is part of the layout and reused rather than cloned; adding it to
		// winners lets avatar updates reach it.
		superWinner.SetData( gambleGet.superWinner, AvatarType.Medium );
		winners.Add( superWinner );
		
		Lib.RemoveObjects( rootWinners );
		
		gambleGet.winnersList.Sort( Sorting );
		foreach( DC_GambleWinner winner in gambleGet.winnersList )
		{
			UIWinner clon = Lib.AddObject<UIWinner>( prefWinner, rootWinners, true );
			clon.SetData( winner, AvatarType.Small );
			winners.Add( clon );
		}
		
		rootWinners.GetComponent<UIGrid>().Reposition();
	}
	
	private void UpdateUser( DC_User user )
	{
		foreach( UIWinner winner in winners )
		{
			if( winner.user != null && winner.user.networkInfo.id == user.networkInfo.id )
			{
				winner.UpdateUserInfo( user );
			}
		}
	}
	
	private int Sorting( DC_GambleWinner data1, DC_GambleWinner data2 )
	{
		// Colons are stripped so times compare as integers, e.g. 12:05:30 becomes 120530.
		// Comparing time2 to time1 puts larger times first.
		int time1 = Lib.StrToInt( data1.time.Replace( ":", string.Empty ) );
		int time2 = Lib.StrToInt( data2.time.Replace( ":", string.Empty ) );
		return time2.CompareTo( time1 );
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent( ClientEvent.FaderHide );
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
}
