/*
 * One leaderboard row. SetData has one overload for server rating entries and one for the viewer's
 * own social profile. Both fill the place, name and score, pick an avatar, highlight the viewer's
 * row and keep the resolved user for ShowPopUp. Names are transliterated for any locale other than
 * ru.
 */
using UnityEngine;
using System;
using CyroNor;
using CyroNor.Utils;
using CyroNor.Social;
using CyroNor.TunerLife;

public class TournamentRatingWindowItem : MonoBehaviour
{
	public UILabel labelPlace;
	public UILabel labelName;
	public UILabel labelWins;
	public UITexture avatar;
	public GameObject frame;

	private DC_User mUser;
	
	public void SetData(int place, DC_NetworkInfo networkinfo, int wins)
	{
		// Server entries are registered through User.SetNetworkInfo, while the profile overload
		// looks the user up by id and network StringID.
		mUser = User.SetNetworkInfo(networkinfo);
		
		string name = networkinfo.first_name + " " + networkinfo.last_name;
		if(CyroNor.TunerLife.AppConfig.locale != "ru")
		{
			name = Translit.Transliterate(name);
		}
		
		labelPlace.text = place.ToString();
		labelName.text = name;
		// Leaves the score empty for the local player while below the tournament minimum level;
		// the window shows the level requirement instead of a timer in that case.
		if(mUser.networkInfo.Equals(Player.NetworkInfo) && CyroNor.TunerLife.Global.Server.Tournament.MinLevel > Player.UserInfo.level)
		{
			labelWins.text = string.Empty;
		}
		else
		{
			labelWins.text = LocaleManager.GetString("TOURNAMENT_USER_WINS").Replace("%value%", wins.ToString());
		}
		if(avatar != null)
		{
			// A texture already on the data is used directly; otherwise photo_small is loaded into
			// the avatar.
			if(networkinfo.avatar == null)
			{
				ImageLoader.Load(networkinfo.photo_small, avatar, false);
			}
			else
			{
				avatar.mainTexture = networkinfo.avatar;
			}
		}
		
		if(frame != null)
		{
			frame.SetActive(networkinfo.id == SocialNetwork.ViewerID);
		}
	}

	public void SetData(int place, SocialUserProfile networkinfo, int wins)
	{
		mUser = User.GetUser(networkinfo.id, networkinfo.network_type.StringID);
		
		string name = networkinfo.first_name + " " + networkinfo.last_name;
		if(CyroNor.TunerLife.AppConfig.locale != "ru")
		{
			name = Translit.Transliterate(name);
		}
		
		labelPlace.text = place.ToString();
		labelName.text = name;
		if(mUser.networkInfo.Equals(Player.NetworkInfo) && CyroNor.TunerLife.Global.Server.Tournament.MinLevel > Player.UserInfo.level)
		{
			labelWins.text = string.Empty;
		}
		else
		{
			labelWins.text = LocaleManager.GetString("TOURNAMENT_USER_WINS").Replace("%value%", wins.ToString());
		}
		if(avatar != null)
		{
			if(networkinfo.loaded_photo_small == null)
			{
				ImageLoader.Load(networkinfo.photo_small, avatar, false);
			}
			else
			{
				avatar.mainTexture = networkinfo.loaded_photo_small;
			}
		}
		
		if(frame != null)
		{
			frame.SetActive(networkinfo.id == SocialNetwork.ViewerID);
		}
	}

	// Messages
	public void ShowPopUp()
	{
		// Sends the stored user with PopUpShow. mUser is set only by SetData, so this expects a
		// row that has been filled.
		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, new object[]{mUser});
	}
}
