/*
 * Shows one invitable friend as a name and avatar and handles taps on it. On VK a tap sends a
 * single invite at once and marks the user invited when the result comes back. On other networks a
 * tap toggles selection, which UIPDANewFriends.Send reads to send a batch request.
 */
using UnityEngine;

using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Social;


public class UIPDANewFriendsItem : UIPDABaseListItem
{
	public string netID;
	public UILabel labelName;
	public UITexture avatar;


	//------------------------------------------------------------
	public void SetData(DC_User userData)
	{
		user = userData;

		SetInfo(userData);

        // A fresh item always starts unselected; UIPDANewFriends restores the saved selection
        // itself after calling this.
        selected = false;
	}

	//------------------------------------------------------------
	public void Select(bool dont_send = false)
	{
		// dont_send makes VK behave like the other networks and fall back to toggling the
		// selection.
		if (!dont_send && SocialNetwork.NetworkType == SocialNetworkType.VK)
		{
			SocialNetwork.UsersInvitedEvent += OnUserInviteResult;
			(SocialNetwork.Provider as VKProvider).Invite(CyroNor.Utils.LocaleManager.GetString("FRIENDS_INVITE_MESSAGE"), user.networkInfo.id);
		}
		else
		{
            SetSelected(!selected);
		}
	}

    //------------------------------------------------------------
    private void OnUserInviteResult(DataEventArgs e)
    {
        // The handler unsubscribes on the first invite event it receives, whatever its result, so
        // each tap waits for one answer.
        SocialNetwork.UsersInvitedEvent -= OnUserInviteResult;
        if (e.Data != null)
        {
            if (System.Convert.ToBoolean(e.Data["result"]))
            {
                user.invited = true;
            }
        }
    }


	//------------------------------------------------------------
	public void SetSelected(bool value)
	{
		selected = value;
	}

	//------------------------------------------------------------
	private void SetInfo(DC_User user)
	{
		// The first and last names go on separate lines of the label.
		labelName.text = user.networkInfo.first_name + "\n" + user.networkInfo.last_name;

		// An avatar already held on the user is reused; otherwise the small photo is fetched into
		// the texture.
		if (user.avatar == null)
		{
			ImageLoader.Load(user.networkInfo.photo_small, avatar, false);
		}
		else
		{
			avatar.mainTexture = user.avatar;
		}
	}
}
