using UnityEngine;

/// <summary>
/// The "add friend" tile that fills a friend list's empty cells: opens the invite window.
/// </summary>
public class UIButtonFriendAdd : MonoBehaviour
{
	public UISprite backgroundSprite;

	public void Init()
	{
		gameObject.SetActive( true );
	}

	public void Select()
	{
		GameEventDispatcher.GameEvent( ClientEvent.FriendInviteShow );
	}
}
