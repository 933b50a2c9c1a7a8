using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.Utils;

/// <summary>
/// The PDA's friends page: the friends who have not played for a while (user.checkInactive), one
/// row each, and a request of the network that invites the selected ones back.
/// </summary>
public class UIPDAFriendInactive : UIPDABaseListController
{
	public UIPDANewFriendsItem prefItem;
	public Transform rootItems;

	/// <summary>The reply that lists the page's friends.</summary>
	protected virtual ClientEvent ListEvent
	{
		get { return ClientEvent.ResponseUserCheckInactive; }
	}

	/// <summary>The locale keys of the request sent: KEY_TITLE and KEY_TEXT.</summary>
	protected virtual string RequestKey
	{
		get { return "INVITE_INACTIVE_POST"; }
	}

	protected virtual void RequestList()
	{
		Global.Server.Request( "user.checkInactive" );
	}

	public override void OnGameEvent( ClientEvent eName, params object[] args )
	{
		if( eName == ListEvent )	UpdateList( (ExpandoObject)args[0] );
	}

	public void Show()
	{
		gameObject.SetActive( true );
		GetComponent<UIPanel>().alpha = 1f;
		RequestList();
	}

	public void Hide()
	{
		GetComponent<UIPanel>().alpha = 0f;
	}

	private void UpdateList( ExpandoObject data )
	{
		mList.Clear();
		prefItem.gameObject.SetActive( false );
		Lib.RemoveObjects( rootItems );
		foreach( ExpandoObject info in (IList)data["list"] )
		{
			DC_User user = User.SetNetworkInfo( DataClass.Parse<DC_NetworkInfo>( info ) );
			mList.Add( new PDAUserCell( user ) );
			UIPDANewFriendsItem item = Lib.AddObject<UIPDANewFriendsItem>( prefItem, rootItems, true );
			item.SetData( user );
			item.controller = this;
		}
		rootItems.GetComponent<UIGrid>().Reposition();
	}

	public void Send()
	{
		List<string> ids = new List<string>();
		foreach( PDAUserCell cell in mList )
		{
			if( cell.selected )	ids.Add( cell.user.networkInfo.id );
		}
		if( ids.Count > 0 )
		{
			SocialNetwork.SendUserRequest( ids.ToArray(), LocaleManager.GetString( RequestKey + "_TITLE" ), LocaleManager.GetString( RequestKey + "_TEXT" ) );
		}
	}
}
