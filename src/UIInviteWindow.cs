/*
 * Shows a window listing friends who lack the app, and lets the player filter them by name, select
 * them and send a social-network invite request. UpdateInvite rebuilds mTotalList and reuses
 * existing PDAUserCell objects, so selections survive a refresh. UpdateList then filters those
 * friends into mList and builds up to four pooled rows of three items each. The rows are chained
 * into a ring so the pool controller can recycle them while scrolling, calling
 * OnScrollViewItemNeedData to refill a row. Send subscribes to the success and failure events for
 * one request, and success triggers a deferred refresh.
 */
using CyroNor;
using CyroNor.Social;
using CyroNor.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIInviteWindow : UIPDABaseListController
{
	public UIPanel panel;
	
	public UIFBInviteWindowItem prefItem;
	public Transform rootItems;
	
	public UIInput searchInputField;
	public UILabel labelBtnSelectAll;
	public GameObject btnSelectAll;
	public GameObject btnSendInvite;

	/// <summary>
	/// Holds one cell for every invitable friend regardless of search; FindUserCell looks here, so
	/// a friend hidden and then shown again by a search keeps its selection.
	/// </summary>
	protected List<PDAUserCell> mTotalList = new List<PDAUserCell>(8);
	
	/// <summary>
	/// Value the next select-all press writes into every visible cell; the button label shows which
	/// action that press will take.
	/// </summary>
	private bool mSelectAllState;

	private int mSentCount;

	private const int ROWS_VISIVLE = 4;
	private const int ITEMS_IN_ROW = 3;

	void Start()
	{
		gridItem.gameObject.SetActive(false);
		prefItem.gameObject.SetActive(false);
		
		// Local offsets of the three items in a row, indexed by column k: 0, cellWidth and 2 *
		// cellWidth.
		mSubItemPosition = new Vector3[] { Vector3.zero, new Vector3(cellWidth, 0, 0), new Vector3(cellWidth * 2, 0, 0) };
		
		// Starts in select-all mode, so the first press selects everyone.
		setSelectAllState(false);
		
		Hide();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.FriendInviteShow:
				Show();
				break;

			case ClientEvent.ResponseGetInvitableFriends:
				UpdateInvite();
				break;
		}
	}
	
	public void Show()
	{
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, false);
		
		UpdateInvite();
		
		if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE))
		{
			if (btnSelectAll != null)
				btnSelectAll.SetActive(false);
			
			if (btnSendInvite != null)
				btnSendInvite.SetActive(false);
		}
		
		SocialNetwork.UsersInvitedEvent += OnInviteSent;
	}

	public void Hide()
	{
		SocialNetwork.UsersInvitedEvent -= OnInviteSent;
		
		// The panel is kept active while the reverse alpha tween fades it out.
		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenAlpha>().PlayReverse();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
	}
	
	void OnInviteSent(DataEventArgs e)
	{
		// StartCoroutine cannot run on an inactive object, so the refresh is skipped while the
		// window is disabled.
		if (isActiveAndEnabled)
			StartCoroutine(WaitAndUpdateInvite());
	}
	
	private IEnumerator WaitAndUpdateInvite()
	{
		// Defers the rebuild by one fixed-update step instead of running it inside the event
		// callback.
		yield return new WaitForFixedUpdate();			
		UpdateInvite();
	}
	
	
	private void UpdateInvite()
	{
		List<DC_User> list = User.GetFriendsNoApp();
		
		List<PDAUserCell> newlist = new List<PDAUserCell>();

		foreach (DC_User user in list)
		{
			if (mTotalList != null)
			{
				PDAUserCell item = FindUserCell(user);
				if (item != null)
				{
					newlist.Add(item);
				}
				else
				{
					// Friends seen for the first time start unselected.
					newlist.Add(new PDAUserCell(user, false));
				}
			}
			else
			{
				newlist.Add(new PDAUserCell(user, false));
			}
		}
		
		mTotalList = newlist;
		
		UpdateList(list);
	}
	
	
	private void UpdateList(List<DC_User> list)
	{
		// The search is a case-insensitive substring match on first or last name; for example,
		// "an" matches a first name "Anna" or a last name "Ivanov".
		bool useSearch = (searchInputField != null && !string.IsNullOrEmpty(searchInputField.value));
		string searchText = useSearch ? searchInputField.value.ToLower() : string.Empty;
		
		List<PDAUserCell> newlist = new List<PDAUserCell>();
		
		foreach (DC_User user in list)
		{
			if (useSearch && !user.networkInfo.first_name.ToLower().Contains(searchText) && !user.networkInfo.last_name.ToLower().Contains(searchText))
				continue;

			PDAUserCell item = FindUserCell(user);
			if (item != null)
			{
				newlist.Add(item);
			}
			else
			{
				newlist.Add(new PDAUserCell(user, false));
			}
		}

		mList = newlist;
		
		// Removes the previous rows before new ones are built.
		Lib.RemoveObjects(rootItems);
		
		UIScrollViewPoolItem firstPoolItem = null;
		UIScrollViewPoolItem prevItem = null;
		for (int i = 0; i < mList.Count; i += 1)
		{
			// i counts rows, not friends, and only ROWS_VISIVLE rows are created. For example,
			// with 10 friends, rows 0 to 3 are built, and row 3 holds only data index 9, because
			// 10 and 11 are out of range.
			if (i >= ROWS_VISIVLE)
				break;
			
			UIScrollViewPoolItem poolItem = Lib.AddObject<UIScrollViewPoolItem>(gridItem, rootItems, true);
			
			if (poolItem != null)
			{
				poolItem.itemDataIndex = i;
				poolItem.OnScrollViewItemNeedData = OnScrollViewItemNeedData;
				
				if (prevItem != null)
				{
					poolItem.prevPoolItem = prevItem;
					prevItem.nextPoolItem = poolItem;
				}
				
				if (firstPoolItem == null)
					firstPoolItem = poolItem;
				
				prevItem = poolItem;

				for (int k = 0; k < ITEMS_IN_ROW; ++k)
				{
					int dataIndex = i * ITEMS_IN_ROW + k;
					if (dataIndex >= mList.Count)
						break;

					PDAUserCell cellData = mList[dataIndex];
					
					UIFBInviteWindowItem item = Lib.AddObject<UIFBInviteWindowItem>(prefItem, poolItem.transform, true);
					item.SetData(cellData.user);
					item.transform.localPosition = mSubItemPosition[k];
					item.selected = cellData.selected;
					item.controller = this;
				}
			}
		}
		
		if (prevItem != null && firstPoolItem != null)
		{
			// Linking the last row back to the first closes the chain into a ring for recycling.
			prevItem.nextPoolItem = firstPoolItem;
			firstPoolItem.prevPoolItem = prevItem;
			// The pool counts rows of data; for example, 10 friends give CeilToInt(10 / 3f) = 4
			// rows.
			firstPoolItem.poolController.dataItemsCount = Mathf.CeilToInt(mList.Count / (float)ITEMS_IN_ROW);
			firstPoolItem.poolController.scrollView.ResetPosition();
		}


		UIGrid grid = rootItems.GetComponent<UIGrid>();
		grid.Reposition();
		// The grid lays the rows out once and is then disabled, so it does not rearrange them
		// later.
		grid.enabled = false;
	}

	public void OnScrollViewItemNeedData(UIScrollViewPoolItem pool_item)
	{
		// Removes every child except the background sprite, walking backwards so indices stay
		// valid while destroying. If the row has no background sprite, no child is destroyed.
		for (int i = pool_item.transform.childCount - 1; i >= 0; --i)
		{
			GameObject childObj = pool_item.transform.GetChild(i).gameObject;
			if (pool_item.itemBackoundSprite != null && childObj != pool_item.itemBackoundSprite.gameObject)
				Destroy(childObj);
		}

		for (int k = 0; k < ITEMS_IN_ROW; ++k)
		{
			// A row with itemDataIndex 5 shows data indices 15, 16 and 17, and stops early at the
			// end of mList.
			int dataIndex = pool_item.itemDataIndex * ITEMS_IN_ROW + k;
			
			if (dataIndex >= mList.Count)
				break;
			
			PDAUserCell cellData = mList[dataIndex];
			if (cellData != null)
			{
				UIFBInviteWindowItem item = Lib.AddObject<UIFBInviteWindowItem>(prefItem, pool_item.transform, true);
				item.SetData(cellData.user);
				item.transform.localPosition = mSubItemPosition[k];
				item.selected = cellData.selected;
				item.controller = this;
			}
		}
	}
	
	
	public void Send()
	{
		List<string> receivers = new List<string>();
		
		// Only cells in mList, the search-filtered list, are sent; a selected friend hidden by the
		// search is not included.
		foreach (PDAUserCell cellData in mList)
		{
			if (cellData != null)
			{
				if (cellData.selected && cellData.user != null)
				{
					receivers.Add(cellData.user.networkInfo.id);
					// The user is marked invited as soon as the request is built, before the
					// network reports a result.
					cellData.user.invited = true;
				}
			}
		}
		Debug.Log(receivers.Count);
		
		if (receivers.Count > 0)
		{
			// Handlers are attached for each send and removed by whichever of the two events
			// fires.
			SocialNetwork.UsersRequestSentEvent += onUsersRequestSent;
			SocialNetwork.UsersRequestFailedEvent += onUsersRequestFailed;
			SocialNetwork.SendUserRequest(receivers.ToArray(), LocaleManager.GetString("FRIENDS_INVITE_TITLE"), LocaleManager.GetString("FRIENDS_INVITE_MESSAGE"));
		}
	}
	
	void onUsersRequestSent(DataEventArgs e)
	{
		SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
		SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;
		Debug.Log("[UIInviteWindow]" + ("onUsersRequestSent " + e.Data.ToJSONString()).SetFormating("color:green"));
		
		// Reuses the invite-sent path, so the list refreshes one fixed step later.
		OnInviteSent(null);
	}
	
	void onUsersRequestFailed(DataEventArgs e)
	{
		Debug.Log("[UIInviteWindow]" + ("onUsersRequestFailed " + e.Data.ToJSONString()).SetFormating("color:red"));
		SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
		SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;
	}
	
	public void OnBtnSelectAllPress()
	{
		// Only the currently filtered cells change; cells hidden by the search keep their
		// selection.
		foreach (PDAUserCell cellData in mList)
		{
			if (cellData != null)
				cellData.selected = mSelectAllState;
		}
		
		// Updates the item widgets that already exist (row, then item); recycled rows pick up the
		// new state from cell data when refilled.
		for (int i = 0; i < rootItems.childCount; ++i)
		{
			Transform transThis = rootItems.GetChild(i);
			
			for (int j = 0; j < transThis.childCount; ++j)
			{
				Transform transChild = transThis.GetChild(j);
				
				UIFBInviteWindowItem item = transChild.GetComponent<UIFBInviteWindowItem>();
				if (item != null)
				{
					PDAUserCell cellData = FindUserCell(item.user);
					item.SetSelected(cellData != null && cellData.selected);
				}
			}
		}
		
		setSelectAllState(!mSelectAllState);
	}
	
	private void setSelectAllState(bool value)
	{
		mSelectAllState = value;
		labelBtnSelectAll.text = LocaleManager.GetString(mSelectAllState ? "GIFT_MONEY_WINDOW_BTN_SELECT_ALL" : "GIFT_MONEY_WINDOW_BTN_SELECT_NONE");
	}
	
	public void OnSearchFieldChange()
	{
		// Any search change resets the button to select-all before the list is rebuilt.
		setSelectAllState(true);
		
		UpdateInvite();
	}
	
	internal override PDAUserCell FindUserCell(DC_User user)
	{
		foreach (PDAUserCell cell in mTotalList)
		{
			// Matching is by reference, so a cell is reused only when the same DC_User instance
			// comes back from GetFriendsNoApp.
			if (cell.user == user)
				return cell;
		}
		
		return null;
	}
}
