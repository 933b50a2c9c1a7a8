/*
 * Fills one lottery winner row from server data. SetData builds the user through UpdateUserInfo,
 * then the Medium style shows a level computed from reputation and a two-line name, while other
 * styles show the win time and a localized prize text chosen by prize type and item id.
 * UpdateUserInfo is called again when an avatar loads, and SetPopUp raises the popup for the
 * stored user.
 */
using UnityEngine;
using System;

public class UIWinner : GameEvent
{
	private const int NITRO_ITEM_ID = 361;
	private const int FUEL_ITEM_ID  = 363;
	private const int COFFE_ITEM_ID = 364;
	
	public UITexture avatar;
	public UILabel labelName;
	public UILabel labelTime;
	public UILabel labelPrize;
	public GameObject preloader;
	public DC_NetworkInfo networkInfo;
	public DC_User user;
	/// <summary>
	/// Separator between first and last name; the Medium branch sets it to a newline, and later
	/// UpdateUserInfo calls reuse it.
	/// </summary>
	string br = " ";
	
	public void SetData( DC_GambleWinner winner, AvatarType avatarType )
	{
		if( winner == null )	return;
		networkInfo = winner.networkinfo;
		
		UpdateUserInfo( User.SetNetworkInfo( networkInfo ) );

		if( avatarType == AvatarType.Medium )
		{
			br = "\n";
			labelTime.text = CyroNor.TunerLife.Global.CalculateUserLevel( winner.reputation ).ToString();
			string fname = winner.networkinfo.first_name + br + winner.networkinfo.last_name;
			// Names are transliterated for every locale except ru.
			if (CyroNor.TunerLife.AppConfig.locale != "ru") {
					fname = Translit.Transliterate(fname);
			}
			labelName.text = fname;
		}
		else
		{
			labelTime.text = winner.time;
			DC_GambleRollPrize prize = winner.prize;
			switch( prize.type )
			{
				case "item":
					// Item ids other than the three constants leave the prize label unchanged.
					switch( prize.id )
					{
						case NITRO_ITEM_ID: labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_NITRO" );	break;
						case FUEL_ITEM_ID:  labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_FUEL" );	break;
						case COFFE_ITEM_ID: labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_COFFEE" );	break;
					}
				break;
				
				// The %value% placeholder becomes the amount, e.g. amount 50 puts 50 in the
				// localized text.
				case "reputation": labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_REPUTATION" ).Replace( "%value%", prize.amount.ToString()  );	break;
				case "garageSlot": labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_GARAGESLOT" );	break;
				case "moneyRU":	   labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_RUR" ).Replace( "%value%", prize.amount.ToString() );		break;
				case "moneyEU":	   labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_EUR" ).Replace( "%value%", prize.amount.ToString()  );	break;
				case "car":		   labelPrize.text = CyroNor.Utils.LocaleManager.GetString( "SLOTMACHINE_PRIZE_CAR" );	break;
			}
		}
	}
	
	public void UpdateUserInfo( DC_User user )
	{
		this.user = user;
		string fname = user.networkInfo.first_name + br + user.networkInfo.last_name;
		if (CyroNor.TunerLife.AppConfig.locale != "ru") {
				fname = Translit.Transliterate(fname);
		}
		labelName.text = fname;
		avatar.mainTexture = user.avatar;
		// Without an avatar the load starts and the preloader stays visible until a later call
		// finds the texture.
		if( avatar.mainTexture == null )
		{
			user.LoadAvatar();
		}
		else if( preloader != null )
		{
			preloader.SetActive( false );
		}
	}
	
	public void SetPopUp()
	{
		GameEventDispatcher.GameEvent( ClientEvent.PopUpShow, user );
	}
}
