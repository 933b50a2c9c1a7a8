using System;
using System.Collections;
using UnityEngine;

using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;

/// <summary>
/// The PDA's event log: one row per entry of log.get (a race, a challenge, money or beer given, a
/// prank or a theft) with the other player's name; More asks for the next portion.
/// </summary>
public class UIPDALogPage : ServerEventQueueMonoBehaviour
{
	public UILabel prefRow;
	public Transform rootRows;

	private static readonly DateTime Epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
	private ArrayList mShownLog;
	private int mRows;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mLogUpdatedHandler;

	public void Show()
	{
		gameObject.SetActive( true );
		prefRow.gameObject.SetActive( false );
		Lib.RemoveObjects( rootRows );
		mRows = 0;
		mShownLog = Global.Server.PDALog.Log;
		Global.Server.LogUpdated += mLogUpdatedHandler = CreateQueuedListener( OnLogUpdated );
		Global.Server.PDALog.RequestLog( 0 );
	}

	public void Hide()
	{
		Global.Server.LogUpdated -= mLogUpdatedHandler;
		gameObject.SetActive( false );
	}

	/// <summary>
	/// Asks for the entries after those shown.
	/// </summary>
	public void More()
	{
		Global.Server.PDALog.RequestLog( mRows );
	}

	private void Update()
	{
		ProcessEventQueue();
	}

	private void OnLogUpdated( DataEventArgs e )
	{
		// PDALog keeps its last portion when a reply brings none; that portion is shown once.
		ArrayList log = Global.Server.PDALog.Log;
		if( log == mShownLog )	return;
		mShownLog = log;
		foreach( ExpandoObject entry in log )
		{
			ExpandoObject info = entry["network_info"] as ExpandoObject;
			string name = info != null ? ( info["first_name"] + " " + info["last_name"] ).Trim() : string.Empty;
			UILabel row = Lib.AddObject<UILabel>( prefRow, rootRows, true );
			row.text = Epoch.AddSeconds( Convert.ToDouble( entry["date"] ) ).ToLocalTime().ToString( "dd.MM HH:mm" ) + " "
				+ LocaleManager.GetString( "PDA_LOG_" + entry["type"] ).Replace( "%name%", name ).Replace( "%value%", Convert.ToString( entry["value"] ) );
			mRows++;
		}
		rootRows.GetComponent<UIGrid>().Reposition();
	}
}
