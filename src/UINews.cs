/*
 * Shows a horizontally paged news window built from the player's calendar entries, either as a
 * popup after loading or embedded in the PDA. Show rebuilds one item per displayable entry and
 * scrolls to the first. A clicked item raises an item-set event that moves index, Prev and Next
 * clamp index, and SetPage moves the spring panel target. The static shown flag stops the
 * loader-triggered popup from appearing again once shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyroNor.TunerLife;

public class UINews : GameEvent
{
	public UIPanel panel;
	public UINewsItem prefItem;
	public Transform rootList;
	public UIButton buttonPrev;
	public UIButton buttonNext;
	public GameObject bg1;
	public GameObject bg2;
	public UINewsItem blankItem;
	DC_Calendar calendar;
	private static bool shown = false;
	private SpringPanel springPanel;
	private List<UINewsItem> items;
	private int index;
	private bool inPDA;
	bool mRepositionNeeded = false;
	
	private void Start()
	{
		springPanel = rootList.parent.GetComponent<SpringPanel>();
		prefItem.gameObject.SetActive( false );
		Hide();
	}
	
	override public void OnGameEvent( ClientEvent eName, params object[] args )
	{
		switch( eName )
		{
			case ClientEvent.LoaderFadeHide:
				if( !shown && !Response.userNotFound )
				{
				    inPDA = false;
					Show();
				}
				break;

			case ClientEvent.WindowNewsShow:
				// Any argument marks the call as coming from the PDA, which passes true; with no
				// arguments the window acts as a popup with backgrounds and fader.
				inPDA = (args != null && args.Length > 0);
				Show();
				break;
				
			case ClientEvent.WindowNewsHide:
				inPDA = (args != null && args.Length > 0);
				Hide();
				break;
			
			case ClientEvent.WindowNewsItemSet:
				index = ((UINewsItem)args[0]).index;
				SetPage();
				break;
		}
	}
	
	public void Show()
	{
		if( !inPDA && Global.Server.Pers.JustRegistered )	return;
		if( FindObjectOfType<UIChooseAccountWindow>() != null ) return;
		calendar = FindObjectOfType<Player>().calendar;
		if( !inPDA)
	 	{
			// Outside the PDA an empty calendar shows nothing; inside it the window still opens so
			// the blank item can appear.
			if( calendar.list == null || calendar.list.Count == 0 )	return;
	 	}
		shown = true;
		bg1.SetActive( !inPDA );
		bg2.SetActive( !inPDA );
		Lib.RemoveObjects( rootList );
		items = new List<UINewsItem>();
		index = 0;
		foreach( DC_GlobalInfo info in calendar.list ?? new List<DC_GlobalInfo>() )
		{
			// Skipped types get no item, so index counts only shown items and doubles as each
			// item's page number.
			if( info.type == "action.simple" || info.type == "customize.buyRPM" || info.type == "customize.buyMoment" || info.type == "race.competition" || info.type == "rent.car" ) continue;
			UINewsItem clon = Lib.AddObject<UINewsItem>( prefItem, rootList, true );
			clon.index = index;
			clon.SetData( info );
			clon.mGrid = rootList.GetComponent<UIGrid>();
			items.Add( clon );
			index++;
		}
		if( index == 0 && inPDA && blankItem != null )
		{
			UINewsItem clon = Lib.AddObject<UINewsItem>( blankItem, rootList, true );
			clon.index = index;
			clon.mGrid = rootList.GetComponent<UIGrid>();
			items.Add( clon );
		}
		// The loop used index as a counter; resetting it starts the view on the first page.
		index = 0;
		SetPage();
		panel.gameObject.SetActive( true );
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		if( !inPDA )
		{
			GameEventDispatcher.GameEvent( ClientEvent.FaderShow, new Action( Hide ) );
		}
	}
	
	public void Hide()
	{
		if( !inPDA )
		{
			GameEventDispatcher.GameEvent( ClientEvent.FaderHide );
		}
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	public void Prev()
	{
		index = index - 1;
		if( index < 0 ) index = 0;
		SetPage();
	}
	
	public void Next()
	{
		index = index + 1;
		if( index > items.Count - 1 ) index = items.Count - 1;
		SetPage();
	}
	
	private void SetPage()
	{
		if( index < 0 || items.Count <= index ) return;
		Vector3 pos = springPanel.target;
		// The target becomes the negated item x, e.g. an item at x=600 sets target.x to -600.
		pos.x = -items[index].transform.localPosition.x;
		springPanel.target = pos;
		springPanel.enabled = true;
		buttonPrev.enabled = index != 0;
		buttonNext.enabled = index < items.Count - 1;
	}
}
