using UnityEngine;
using CyroNor.TunerLife;

/// <summary>
/// Another player's popup (PopUpShow): the name, the level and the avatar, and what can be done
/// with the player: visit the garage, challenge to a race, close.
/// </summary>
public class UIPlayerPopup : GameEvent
{
	public UIPanel panel;
	public UILabel labelName;
	public UILabel labelLevel;
	public UITexture avatar;

	private DC_User user;

	void Start()
	{
		panel.alpha = 0f;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.PopUpShow:
			user = (DC_User)args[0];
			Show();
			// The level comes with the player's user.info.
			if (user.userInfo == null)
				Request.GetUserInfo(user.id, user.nt);
			break;

		case ClientEvent.ResponseUserInfo:
			CyroNor.ExpandoObject data = (CyroNor.ExpandoObject)args[0];
			if (user != null && System.Convert.ToString(data["networkid"]) == user.id)
				labelLevel.text = System.Convert.ToString(data["level"]);
			break;

		case ClientEvent.PopUpHide:
			Hide();
			break;
		}
	}

	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		labelName.text = user.networkInfo.first_name + "\n" + user.networkInfo.last_name;
		labelLevel.text = user.userInfo != null ? user.userInfo.level.ToString() : string.Empty;
		ImageLoader.Load(user.networkInfo.photo_small, avatar);
	}

	public void Hide()
	{
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	public void VisitGarage()
	{
		Hide();
		Player.goFriendGarage = user;
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
	}

	/// <summary>
	/// The race menu opens for the challenge once the garage is shown again.
	/// </summary>
	public void Challenge()
	{
		Hide();
		Global.challenge_user_network_id = user.id;
		Global.challenge_user_network_type = user.nt;
		Player.goRace = user;
		Player.curFriend = null;
		ListGUI.curScene = GarageSceneType.None;
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
	}
}
