/*
 * Pairs a user with a selection flag for list data; the list row's selected setter toggles its
 * select marker and copies the flag into its controller's matching cell.
 */
using UnityEngine;

public class PDAUserCell
{
	public DC_User user;
	public bool selected;
	
	public PDAUserCell(DC_User u, bool s = false)
	{
		user = u;
		selected = s;
	}
}

public class UIPDABaseListItem : GameEvent
{
	public DC_User user;
	public GameObject buttonSelect;
	private bool mSelected = false;
	public UISprite backgroundSprite;
	internal UIPDABaseListController controller = null;
	
	public bool selected
	{
		get
		{
			return mSelected;
		}
		
		set
		{
			mSelected = value;
			buttonSelect.SetActive( selected );
			if (controller != null) {
				controller.SelectCell(user, selected);
			}
		}
	}
}
