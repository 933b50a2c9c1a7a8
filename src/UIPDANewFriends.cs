/*
 * Builds the paged list of social-network friends who do not play yet, so the player can pick and
 * invite them. Rebuilding happens on Show, on the invitable-friends response and one fixed step
 * after an invite succeeds. UpdateNewFriends fills mList with one cell per friend, then pads it
 * with null cells that render as add-friend buttons. It creates at most five pooled rows of two
 * cells each, and OnScrollViewItemNeedData refills a recycled row from mList. Send collects the
 * selected cells and raises one batch request; its two handlers unsubscribe each other on either
 * outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using CyroNor;
using CyroNor.Social;
using CyroNor.Utils;


public class UIPDANewFriends : UIPDABaseListController
{
	public UIPDANewFriendsItem prefItem;
    public UIButtonFriendAdd prefAdd;
    public Transform rootItems;

    public UILabel labelNewFriendsPrize;
    public UILabel labelNewFriendsCount;
    public UILabel labelNewFriendsAward;

    public GameObject btnSendInvite;


    //------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        // Index 0 is the left cell and index 1 the right cell, which sits one cellWidth to the
        // right; both row builders index this array with rightLeft.
        mSubItemPosition = new Vector3[] {new Vector3(0f, 0f, 0f), new Vector3(cellWidth, 0f, 0f)};

        GameEventDispatcher.Add(this);
    }

    //------------------------------------------------------------
    private void Start()
    {
        // The templates are hidden so that only the clones made by Lib.AddObject appear in the
        // list.
        gridItem.gameObject.SetActive(false);
        prefItem.gameObject.SetActive(false);
        prefAdd.gameObject.SetActive(false);
    }

    //------------------------------------------------------------
    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.ResponseGetInvitableFriends:
                UpdateNewFriends();
                break;
        }
    }

    //------------------------------------------------------------
    public void Show()
    {
        gameObject.SetActive(true);
        GetComponent<UIPanel>().alpha = 1f;
        rootItems.gameObject.SetActive(true);

        UpdateNewFriends();

        if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VK) && btnSendInvite != null)
        {
            btnSendInvite.SetActive(false);
        }

        // Each Show adds one subscription and each Hide removes one, so calls must stay paired or
        // OnInviteSent will run more than once per invite.
        SocialNetwork.UsersInvitedEvent += OnInviteSent;
    }

    //------------------------------------------------------------
    public void Hide()
    {
        SocialNetwork.UsersInvitedEvent -= OnInviteSent;
        GetComponent<UIPanel>().alpha = 0f;
        rootItems.gameObject.SetActive(false);
    }

    //------------------------------------------------------------
    private void OnInviteSent(DataEventArgs e)
    {
        // Unity cannot start a coroutine on an inactive object, so an invite result that arrives
        // while the panel is hidden does not rebuild it.
        if (isActiveAndEnabled)
        {
            StartCoroutine(WaitAndUpdateInvite());
        }
    }

    //------------------------------------------------------------
    IEnumerator WaitAndUpdateInvite()
    {
        // Waiting one fixed step lets the invite result land on the user data before the friend
        // list is read again.
        yield return new WaitForFixedUpdate();
        UpdateNewFriends();
    }

    //------------------------------------------------------------
    void UpdateNewFriends()
    {
        List<DC_User> friends = User.GetFriendsNoApp();
        mList.Clear();
        foreach (DC_User user in friends)
        {
            // mList skips the player; the rows below are filled from it, as the recycled rows are.
            if (user.id == Player.Data.id)
                continue;

            mList.Add(new PDAUserCell(user, false));
        }

        Lib.RemoveObjects(rootItems);
        bool hasSelectUserButton = false;

        UIScrollViewPoolItem first_item = null;
        UIScrollViewPoolItem last_item = null;

        int items_count = 5;
        // i runs up to min(mList.Count, 5), not up to the row count, so spare rows get add
        // buttons. With 3 friends this gives rows 0–2: row 0 holds cells 0 and 1, row 1 holds cell
        // 2 and one add button, and row 2 holds two add buttons.
        for (int i = 0; i < mList.Count && i < items_count; i++)
        {
            UIScrollViewPoolItem item = Lib.AddObject<UIScrollViewPoolItem>(gridItem, rootItems, true);

            if (item != null)
            {
                item.itemDataIndex = i;
                item.OnScrollViewItemNeedData = OnScrollViewItemNeedData;

                if (last_item != null)
                {
                    item.prevPoolItem = last_item;
                    last_item.nextPoolItem = item;
                }

                if (first_item == null)
                {
                    first_item = item;
                }

                last_item = item;

                for (int rightLeft = 0; rightLeft < 2; ++rightLeft)
                {
                    int listIdx = i * 2 + rightLeft;
                    if (listIdx < mList.Count)
                    {
                        UIPDANewFriendsItem pdaItem = Lib.AddObject<UIPDANewFriendsItem>(prefItem, item.transform, true);
                        pdaItem.SetData(mList[listIdx].user);
                        pdaItem.transform.localPosition = mSubItemPosition[rightLeft];
                        pdaItem.selected = false;
                        pdaItem.controller = this;

                        // The right cell runs second, so its background sprite is the one the row
                        // keeps.
                        item.itemBackoundSprite = pdaItem.backgroundSprite;
                    }
                    else
                    {
                        UIButtonFriendAdd addFriendBtn = Lib.AddObject<UIButtonFriendAdd>(prefAdd, item.transform, true);
                        addFriendBtn.Init();
                        addFriendBtn.transform.localPosition = mSubItemPosition[rightLeft];

                        item.itemBackoundSprite = addFriendBtn.backgroundSprite;

                        hasSelectUserButton = true;
                    }
                }
            }
        }

        // With no add button visible yet, for example when the first ten cells are all friends,
        // one extra null makes sure an add button appears after the last friend once the list is
        // scrolled.
        if (hasSelectUserButton == false)
            mList.Add(null);

        // The padding gives at least five rows and an even count, so every row index below
        // dataItemsCount has two valid cells. For example, 12 friends with one null appended makes
        // 13 cells, which is padded to 14 cells and 7 rows.
        while (mList.Count < 10 || mList.Count % 2 != 0)
            mList.Add(null);

        if (last_item != null && first_item != null)
        {
            // Linking the last row back to the first turns the five rows into a ring that the pool
            // controller recycles while scrolling.
            last_item.nextPoolItem = first_item;
            first_item.prevPoolItem = last_item;
            first_item.poolController.dataItemsCount = mList.Count / 2;
            first_item.poolController.scrollView.ResetPosition();
        }

        UIGrid grid = rootItems.GetComponent<UIGrid>();
        grid.Reposition();
        // The grid stays disabled after this single layout pass.
        grid.enabled = false;
    }

    //------------------------------------------------------------
    public void OnScrollViewItemNeedData(UIScrollViewPoolItem pool_item)
    {
        // The old cells are destroyed from the last child down, so the loop indexes stay valid
        // while children are removed.
        for (int i = pool_item.transform.childCount - 1; i >= 0; --i)
        {
            GameObject.Destroy(pool_item.transform.GetChild(i).gameObject);
        }
    
        for (int rightLeft = 0; rightLeft < 2; ++rightLeft)
        {
            // This reads cells itemDataIndex*2 and itemDataIndex*2+1; the padding in
            // UpdateNewFriends keeps both inside mList for any row below dataItemsCount.
            int listIdx = pool_item.itemDataIndex * 2 + rightLeft;

            PDAUserCell item = mList[listIdx];

            if (item != null)
            {

                UIPDANewFriendsItem pdaItem = Lib.AddObject<UIPDANewFriendsItem>(prefItem, pool_item.transform, true);
                pdaItem.SetData(item.user);
                pdaItem.transform.localPosition = mSubItemPosition[rightLeft];
                // Unlike the first build, a recycled row takes back the selection stored on the
                // cell, so the choices the player made survive scrolling.
                pdaItem.selected = item.selected;
                pdaItem.controller = this;

                pool_item.itemBackoundSprite = pdaItem.backgroundSprite;
            }
            else
            {
                UIButtonFriendAdd addFriendBtn = Lib.AddObject<UIButtonFriendAdd>(prefAdd, pool_item.transform, true);
                addFriendBtn.Init();
                addFriendBtn.transform.localPosition = mSubItemPosition[rightLeft];

                pool_item.itemBackoundSprite = addFriendBtn.backgroundSprite;
            }
        }
    }

    //------------------------------------------------------------
    public void Send()
    {
        List<string> ids = new List<string> ();
        foreach (PDAUserCell cell in mList) {
            if (cell != null && cell.selected && cell.user != null) {
                ids.Add (cell.user.networkInfo.id);
                // Users are marked invited as soon as they are collected, before the network
                // reports a result, and the failure handler does not clear the mark.
                cell.user.invited = true;
            }
        }

        Debug.Log ("Invite count: " + ids.Count);
        if (ids.Count > 0) {
            // Both handlers are attached for each batch, and whichever one fires first detaches
            // both.
            SocialNetwork.UsersRequestSentEvent += onUsersRequestSent;
            SocialNetwork.UsersRequestFailedEvent += onUsersRequestFailed;

            SocialNetwork.SendUserRequest (ids.ToArray (), LocaleManager.GetString ("FRIENDS_INVITE_TITLE"),
                LocaleManager.GetString ("FRIENDS_INVITE_MESSAGE"), null);

            CyroNor.Analytics.GATracker.TrackEvent ("Social", "Invite");
        }
    }


    void onUsersRequestSent(DataEventArgs e) {
        SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
        SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;

        Debug.Log (("New onUsersRequestSent " + e.Data.ToJSONString ()).SetFormating ("color:green"));
        // A null argument is enough here because OnInviteSent only checks that the panel is active
        // and then schedules a rebuild.
        OnInviteSent (null);

        CyroNor.Analytics.GATracker.TrackEvent ("Social", "Invite");
    }

    void onUsersRequestFailed(DataEventArgs e) {
        Debug.Log (("New onUsersRequestFailed " + e.Data.ToJSONString ()).SetFormating ("color:red"));

        SocialNetwork.UsersRequestSentEvent -= onUsersRequestSent;
        SocialNetwork.UsersRequestFailedEvent -= onUsersRequestFailed;
    }
}
