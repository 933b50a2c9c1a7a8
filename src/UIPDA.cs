/*
 * Runs the tabbed PDA window (news, quests, inactive friends, new friends, energy, log) with one
 * page visible at a time. Each page method calls ClosePages first so only its own panel stays
 * active, then records curPage. Quests are requested on Start and on each fresh open, and the
 * response rebuilds the quest grid, which PrevPage and NextPage scroll by one page width within
 * clamped bounds. News is delegated to UINews through show and hide events that carry true.
 */
using UnityEngine;
using System;
using CyroNor;
using CyroNor.TunerLife;

public class UIPDA : GameEvent
{
	public UIPanel panel;
	public UILabel labelQuestAmount;
	public UIPanel panelQuests;
	public UIPDAQuest prefQuestItem;
	public Transform rootQuests;
	public UIPDAFriendInactive panelInactive;									
	public UIPDANewFriends panelNewFriends;
	public UIPDAFriendEnergy panelEnergy;
	public UIPDALogPage panelLog;
	public UIButton buttonPrev;
	public UIButton buttonNext;
	public GameObject panelRelogin;
	public DC_Quests quests;
	public UIToggle btnNews;
	public UIToggle btnQuests;
	public UIToggle btnFriends;
	public UIToggle btnNewFriends;
	public UIToggle btnEnergy;
	public UIToggle btnLog;
	
public bool shown { get; private set; }
	private pagePDA curPage;
	/// <summary>
	/// Set in Start from the quests panel: the clip offset is the leftmost scroll position, and the
	/// view width is one page step.
	/// </summary>
	float mPageOffset = 0f;
	float mPageWidth = 0f;
	SpringPanel mQuestsSpringPanel = null;
	GameObject mQuestsPageContainer;
	
	private void Start()
	{
		mQuestsSpringPanel = panelQuests.GetComponent<SpringPanel>();
		mPageWidth = panelQuests.GetViewSize().x;
		mPageOffset = panelQuests.clipOffset.x;
		mQuestsPageContainer = panelQuests.transform.parent.gameObject;
		
		Hide();
		
		Request.QuestGet();
	}
	
	override public void OnGameEvent( ClientEvent eName, params object[] args )
	{
		switch( eName )
		{
			// A pagePDA argument picks the page; anything else passes None, which keeps the
			// current page.
			case ClientEvent.WindowPDAShow: Show( args != null && args.Length > 0 && args[0] is pagePDA ? (pagePDA)args[0] : pagePDA.None ); break;
			case ClientEvent.WindowPDAHide: Hide(); break;
			
			case ClientEvent.ResponseQuestGet: quests = DataClass.Parse<DC_Quests>( (CyroNor.ExpandoObject)args[0] );  UpdateQuests();  break;
		}
	}
	
	public void Show( pagePDA page = pagePDA.None )
	{
		bool firstTime = true;
		
		if( shown )
		{
			// Already open: a repeated or unspecified page does nothing; otherwise only the page
			// switches, without refetching.
			if( curPage == page || page == pagePDA.None ) return;
			firstTime = false;
		}
		
		if( curPage != page && page != pagePDA.None )
		{
			curPage = page;
			UpdateTopButtons();
		}
		
		shown = true;
		
		if( firstTime )
		{
			Request.QuestGet();
			CyroNor.Social.SocialNetwork.Provider.RequestFriends();
		}
		
		// None falls back to News; Quests and Log have no branch in this dispatch.
		if( curPage == pagePDA.None ) curPage = pagePDA.News;
		if( curPage == pagePDA.News ) News();
		else if( curPage == pagePDA.Inactive ) Inactive();
		else if( curPage == pagePDA.NewFriends ) NewFriends();
		else if( curPage == pagePDA.Energy ) Energy();
		
		panel.gameObject.SetActive( true );
		panel.GetComponent<TweenAlpha>().PlayForward();
		GameEventDispatcher.GameEvent( ClientEvent.FaderShow, false );
	}
	
	public void Hide()
	{
		shown = false;
		// Passing true tells UINews the hide comes from inside the PDA, so it does not also send
		// its own fader hide.
		GameEventDispatcher.GameEvent( ClientEvent.WindowNewsHide, true );
		GameEventDispatcher.GameEvent( ClientEvent.FaderHide );
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	private void ClosePages()
	{
		GameEventDispatcher.GameEvent( ClientEvent.WindowNewsHide, true );
		mQuestsPageContainer.SetActive( false );
		panelInactive.Hide();
		panelNewFriends.Hide();
		panelEnergy.Hide();
		panelLog.Hide();
		panelRelogin.SetActive( false );
	}
	
	public void News()
	{
		// Ignored while the PDA is hidden, unlike the other page methods.
		if( !shown )	return;
		ClosePages();
		curPage = pagePDA.News;
		GameEventDispatcher.GameEvent( ClientEvent.WindowNewsShow, true );
	}
	
	public void Quests()
	{
		ClosePages();
		curPage = pagePDA.Quests;
		mQuestsPageContainer.SetActive( true );
	}
	public void Inactive()
	{
		ClosePages();
		curPage = pagePDA.Inactive;
		// On the GAME_CENTER network type the friend pages show the relogin panel instead; Relogin
		// then opens the login screen.
		if( CyroNor.Social.SocialNetwork.NetworkType.Equals( CyroNor.Social.SocialNetworkType.GAME_CENTER ) )
		{
			panelRelogin.SetActive( true );
		}
		else
		{
			panelInactive.Show();
		}
	}
	
	public void NewFriends()
	{
		ClosePages();
		curPage = pagePDA.NewFriends;
		if( CyroNor.Social.SocialNetwork.NetworkType.Equals( CyroNor.Social.SocialNetworkType.GAME_CENTER ) )
		{
			panelRelogin.SetActive( true );
		}
		else
		{
			panelNewFriends.Show();
		}
	}
	
	public void Energy()
	{
		ClosePages();
		curPage = pagePDA.Energy;
		if( CyroNor.Social.SocialNetwork.NetworkType.Equals( CyroNor.Social.SocialNetworkType.GAME_CENTER ) )
		{
			panelRelogin.SetActive( true );
		}
		else
		{
			panelEnergy.Show();
		}
	}
	
	public void LogPage()
	{
		ClosePages();
		curPage = pagePDA.Log;
		panelLog.Show();
	}
	
	private void UpdateTopButtons()
	{
		// Each toggle mirrors curPage; Inactive maps to the friends button.
		if( btnNews    != null ) btnNews.Set(    curPage == pagePDA.News      );
		if( btnQuests  != null ) btnQuests.Set(  curPage == pagePDA.Quests    );
		if( btnFriends != null ) btnFriends.Set( curPage == pagePDA.Inactive  );
		if( btnNewFriends != null ) btnNewFriends.Set( curPage == pagePDA.NewFriends  );
		if( btnEnergy  != null ) btnEnergy.Set(  curPage == pagePDA.Energy    );
		if( btnLog     != null ) btnLog.Set(     curPage == pagePDA.Log       );
	}
	
	private void UpdateQuests()
	{
		labelQuestAmount.text = quests.questAmount.ToString();
		prefQuestItem.gameObject.SetActive( false );
		Lib.RemoveObjects( rootQuests );
		
		if( quests.userQuests != null )
		{
			foreach( DC_Quest quest in quests.userQuests )
			{
				if( quest.isVisible == false )  continue;
				UIPDAQuest clon = Lib.AddObject<UIPDAQuest>( prefQuestItem, rootQuests, true );
				clon.SetData( quest );
				if( quest.isDaily )
				{
					// Daily quests are renamed 1 and given the shared remaining time.
					clon.name = "1";
					clon.timer = quests.timeLeft;
				}
			}
		}
		
		UIGrid gird = rootQuests.GetComponent<UIGrid>();
		gird.enabled = true;
		gird.Reposition();
	}
	
	public void PrevPage()
	{
		Vector3 pos = mQuestsSpringPanel.target;
		pos.x = pos.x + mPageWidth;
		// Going back adds one page width but never past the starting offset.
		if( pos.x > mPageOffset ) pos.x = mPageOffset;
		mQuestsSpringPanel.target = pos;
		mQuestsSpringPanel.enabled = true;
	}
	
	public void NextPage()
	{
		Vector3 pos = mQuestsSpringPanel.target;
		pos.x = pos.x - mPageWidth;
		// Left bound example: offset 0, width 400 and 4 quest children give -1200, the last
		// reachable page.
		float max = mPageOffset - mPageWidth * ( rootQuests.transform.childCount - 1 );
		if( pos.x < max ) pos.x = max;
		mQuestsSpringPanel.target = pos;
		mQuestsSpringPanel.enabled = true;
	}
	
	public void Relogin()
	{
		MergeAccounts.ShowLoginScreen();
	}
}
