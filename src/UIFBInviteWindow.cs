/*
 * Shows a selectable grid of the friends returned by User.GetFriendsNoApp, three per row, and
 * sends a localized request to the ones the player ticks. UpdateInvite rebuilds mTotalList,
 * reusing each friend's existing PDAUserCell so that ticks survive a rebuild. UpdateList then
 * filters that set by the search text into mList and builds at most four row objects, linked in a
 * ring for the scroll pool. When the pool recycles a row, it calls OnScrollViewItemNeedData, which
 * refills the row from mList using the row's itemDataIndex. Select All and Send work on mList, so
 * they only reach friends that match the current search.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIFBInviteWindow : UIPDABaseListController 
{
	public UIPanel panel;
	public UIFBInviteWindowItem prefItem;
	public Transform rootItems;
	public UILabel labelBtnSelectAll;
	public UILabel labelProgress;
	public UIProgressBar progress;
	public UIInput searchInputField;
	
	/// <summary>
	/// Value that the next Select All press writes into every listed cell; setSelectAllState keeps
	/// the button label in step with it.
	/// </summary>
	private bool mSelectAllState;
	private int mSentCount;

	void Start () 
	{
		gridItem.gameObject.SetActive(false);
		prefItem.gameObject.SetActive(false);

		labelProgress.text = CyroNor.Utils.LocaleManager.GetString("GIFT_MONEY_WINDOW_PROGRESS").Replace("%sent%", mSentCount.ToString()).Replace("%total%", "0");
		progress.value = 0;

		// Local x offsets of the three columns inside a row: 0, cellWidth and 2*cellWidth, indexed
		// by the column number j.
		mSubItemPosition = new Vector3[]{new Vector3(0, 0, 0), new Vector3(cellWidth, 0, 0), new Vector3(cellWidth*2, 0, 0)};

		setSelectAllState(false);

		Hide();
	}

	public void Show()
	{
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();

		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);

		UpdateInvite();
	}

	public void Hide()
	{	
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayReverse();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
	}

	#region Update
	const int ROWS_VISIVLE = 4;
	const int ITEMS_IN_ROW = 3;

	#region request & response
	private void UpdateInvite()
	{
		// A cell found in the previous mTotalList is reused, so a friend who was ticked stays
		// ticked after a search change rebuilds the list.
		List<DC_User> tmpFriends = User.GetFriendsNoApp();
		List<PDAUserCell> newValues = new List<PDAUserCell>();
		foreach(DC_User user in tmpFriends)
		{
			if (mTotalList != null)
			{
				PDAUserCell cell = FindUserCell(user);
				newValues.Add(cell != null ? cell : new PDAUserCell(user, false));
			}
			else
			{
				newValues.Add(new PDAUserCell(user, false));
			}
		}
		mTotalList = newValues;
		
		UpdateList(tmpFriends);
	}
	#endregion

	protected List<PDAUserCell> mTotalList = new List<PDAUserCell>(8);
	private void UpdateList(List<DC_User> list)
	{
		// An empty or missing search field shows every friend; otherwise first or last name must
		// contain the lowercased text.
		bool isSearching = (searchInputField != null && !string.IsNullOrEmpty(searchInputField.value));
		string searchFilter = isSearching ? searchInputField.value.ToLower() : string.Empty;

		List<PDAUserCell> applyingList = new List<PDAUserCell>();
		foreach(DC_User user in list)
		{
			if (!isSearching || user.networkInfo.first_name.ToLower().Contains(searchFilter) || user.networkInfo.last_name.ToLower().Contains(searchFilter))
			{
				PDAUserCell cell = FindUserCell(user);
				applyingList.Add(cell != null ? cell : new PDAUserCell(user, false));
			}
		}
		mList = applyingList;

		// Every row object is destroyed and recreated, so the pool restarts from data index 0.
		Lib.RemoveObjects(rootItems);

		UIScrollViewPoolItem firstPoolItem = null;
		UIScrollViewPoolItem prevPoolItem = null;

		// Builds no more than ROWS_VISIVLE row objects; rows further down are supplied later by
		// recycling these through OnScrollViewItemNeedData.
		for (var i = 0; i < mList.Count && i < ROWS_VISIVLE; i++) 
		{
			UIScrollViewPoolItem poolItem = Lib.AddObject<UIScrollViewPoolItem>(gridItem, rootItems, true);
			if (poolItem != null)
			{
				poolItem.itemDataIndex = i;
				poolItem.OnScrollViewItemNeedData = OnScrollViewItemNeedData;

				//setup cycling links between items
				if (prevPoolItem != null) 
				{
					poolItem.prevPoolItem = prevPoolItem;
					prevPoolItem.nextPoolItem = poolItem;
				}
				if (firstPoolItem == null)
				{
					firstPoolItem = poolItem; 
				}
				prevPoolItem = poolItem;

				//set data for each
				for (var j = 0; j < ITEMS_IN_ROW; j++) 
				{
					// Row i holds data items i*3 to i*3+2; for example, row 2 shows indices 6, 7
					// and 8.
					int dataIndex = i * ITEMS_IN_ROW + j;
					if (dataIndex < mList.Count)
					{
						PDAUserCell list_item = mList[dataIndex];
						UIFBInviteWindowItem item = Lib.AddObject<UIFBInviteWindowItem>(prefItem, poolItem.transform, true);
						item.SetData(list_item.user);
						item.transform.localPosition = mSubItemPosition[j];
						item.selected = list_item.selected;
						item.controller = this;
					}
					else
					{
						break;
					}
				}
			}
		}

		//close cycling connection
		if (prevPoolItem != null && firstPoolItem != null)
		{
			// Joining the last row to the first closes the ring, and dataItemsCount is the row
			// count: for example, 10 matches gives Ceil(10/3) = 4 rows.
			prevPoolItem.nextPoolItem = firstPoolItem;
			firstPoolItem.prevPoolItem = prevPoolItem;
			firstPoolItem.poolController.dataItemsCount = Mathf.CeilToInt((float)mList.Count / ITEMS_IN_ROW);
			firstPoolItem.poolController.scrollView.ResetPosition();
		}

		UIGrid grid = rootItems.GetComponent<UIGrid>();
		grid.Reposition();
		// The grid is laid out once and then disabled, so that later repositioning by the pool is
		// not undone.
		grid.enabled = false;

		labelProgress.text = CyroNor.Utils.LocaleManager.GetString("GIFT_MONEY_WINDOW_PROGRESS").Replace("%sent%", mSentCount.ToString()).Replace("%total%", list.Count.ToString());
		// The total counts the full list passed in, not just the filtered rows, and an empty list
		// gives 0 to avoid dividing by zero.
		progress.value = list.Count > 0 ? (float)mSentCount / list.Count : 0f;
	}
	
	public void OnScrollViewItemNeedData(UIScrollViewPoolItem pool_item)
	{
		//clear old data
		for (var i = (pool_item.transform.childCount - 1); i>=0; i--) 
		{
			GameObject child = pool_item.transform.GetChild(i).gameObject;
			if (pool_item.itemBackoundSprite != null && child != pool_item.itemBackoundSprite.gameObject)
			{
				Destroy(child);
			}
		}
		
		//set data for each
		for (var j = 0; j < ITEMS_IN_ROW; j++) 
		{
			int dataIndex = pool_item.itemDataIndex * ITEMS_IN_ROW + j;
			if (dataIndex >= mList.Count)
			{
				break;
			}

			PDAUserCell cell = mList[dataIndex];
			if (cell != null)
			{
				UIFBInviteWindowItem item = Lib.AddObject<UIFBInviteWindowItem>(prefItem, pool_item.transform, true);
				item.SetData(cell.user);
				item.transform.localPosition = mSubItemPosition[j];
				item.selected = cell.selected;
				item.controller = this;
			}
		}
	}
	#endregion

	#region Callback
	public void Send()
	{
		List<string> uidsForSend = new List<string>();
		// Only cells in the current filtered view are considered, so ticked friends hidden by the
		// search are not sent.
		foreach (PDAUserCell cell in mList)
		{
			if (cell != null && cell.selected && cell.user != null)
			{
				uidsForSend.Add(cell.user.networkInfo.id);
			}
		}

		Debug.Log(uidsForSend.Count);

		if (uidsForSend.Count > 0)
		{
			CyroNor.Social.SocialNetwork.SendUserRequest(uidsForSend.ToArray(), 
			                                            CyroNor.Utils.LocaleManager.GetString("INVITE_INACTIVE_POST_TITLE"),
			                                            CyroNor.Utils.LocaleManager.GetString("INVITE_INACTIVE_POST_TEXT"),
			                                            null);
		}
	}
	
	public void OnBtnSelectAllPress()
	{
		// Data cells are updated first; the on-screen items then read their state back through
		// FindUserCell, so the visible rows and the data stay in agreement.
		foreach (PDAUserCell cell in mList)
		{
			if (cell != null)
			{
				cell.selected = mSelectAllState;
			}
		}
		
		for (var i = 0; i < rootItems.childCount; i++) 
		{
			Transform row = rootItems.GetChild(i);
			for (var j = 0; j < row.childCount; j++)
			{
				Transform child = row.GetChild(j);
				UIFBInviteWindowItem item = child.GetComponent<UIFBInviteWindowItem>();
				if (item != null)
				{
					PDAUserCell cell = FindUserCell(item.user);
					item.SetSelected(cell != null && cell.selected);
				}
			}
		}

		// The stored value flips after each press, so successive presses alternate between the two
		// values.
		setSelectAllState(!mSelectAllState);
	}

	private void setSelectAllState(bool value)
	{
		mSelectAllState = value;
		labelBtnSelectAll.text = CyroNor.Utils.LocaleManager.GetString(mSelectAllState ? "GIFT_MONEY_WINDOW_BTN_SELECT_ALL" : "GIFT_MONEY_WINDOW_BTN_SELECT_NONE");
	}

	public void OnSearchFieldChange()
	{
		// A new search resets Select All to true before the list is rebuilt.
		setSelectAllState(true);
		UpdateInvite();
	}
	#endregion
	#region slider

	/// <summary>
	/// Looks up by comparing DC_User with ==, scanning every cell; it returns null when the user is
	/// not in mTotalList.
	/// </summary>
	internal override PDAUserCell FindUserCell(DC_User user)
	{
		foreach (PDAUserCell cell in mTotalList)
		{
			if (cell.user == user)
			{
				return cell;
			}
		}
		return null;
	}
	#endregion
}
