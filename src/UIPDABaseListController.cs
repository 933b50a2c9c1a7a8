/*
 * Base for PDA user lists. It keeps one cell per user in mList, finds cells by reference, and sets
 * the flag on the first matching cell, ignoring users it does not hold.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPDABaseListController : GameEvent
{
	public UIScrollViewPoolItem gridItem;
	public float cellWidth = 215f;
	protected List<PDAUserCell> mList = new List<PDAUserCell>( 8 );
	protected Vector3[] mSubItemPosition;
	
	internal void SelectCell(DC_User user, bool selected) {
		foreach (PDAUserCell c in mList)
		{
			if (c.user == user)
			{
				c.selected = selected;
				break;
			}
		}
	}
	
	internal virtual PDAUserCell FindUserCell(DC_User user) {
		foreach (PDAUserCell c in mList)
		{
			if (c.user == user)
			{
				return c;
			}
		}
		return null;
	}
}
