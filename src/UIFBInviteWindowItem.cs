/*
 * One friend tile in the invite grid: it shows the name, avatar and online state, and tracks
 * whether the friend is ticked.
 */
using UnityEngine;
using CyroNor.Social;

public class UIFBInviteWindowItem : UIPDABaseListItem
{
	public string netID;
	public UILabel labelName;
	public UITexture avatar;
	public GameObject indicatorOnline;
	public GameObject indicatorOffline;

	public void SetData(DC_User user)
	{
		this.user = user;
		if (user == null)
		{
			return;
		}
		
		netID = user.networkInfo.id;
		SetInfo(user);

		// Passing true takes the toggle branch, so loading data flips selected without sending an
		// invite.
		Select(true);
	}
	
	public void Select(bool dont_send = false)
	{
		// On the VK network a real press marks the user invited and sends a VK invite instead of
		// toggling the tick.
		if (!dont_send && CyroNor.Social.SocialNetwork.NetworkType == SocialNetworkType.VK)
		{
			user.invited = true;

			((VKProvider)CyroNor.Social.SocialNetwork.Provider).Invite(CyroNor.Utils.LocaleManager.GetString("FRIENDS_INVITE_MESSAGE"), user.networkInfo.id);
		}
		else
		{
			SetSelected(!selected);
		}
	}
	
	public void SetSelected(bool value)
	{
		selected = value;
		buttonSelect.SetActive(selected);
	}
	
	private void SetInfo(DC_User user) 
	{
		labelName.text = user.networkInfo.first_name + "\n" + user.networkInfo.last_name;
		// A cached avatar texture is used when present; otherwise the small photo is loaded from
		// its URL.
		if (user.avatar == null)
		{
			ImageLoader.Load(user.networkInfo.photo_small, avatar, false);
		}
		else
		{
			avatar.mainTexture = user.avatar;
		}

		if (indicatorOnline != null && indicatorOffline != null)
		{
			indicatorOnline.SetActive(user.networkInfo.online);
			indicatorOffline.SetActive(!user.networkInfo.online);
		}
	}
}
