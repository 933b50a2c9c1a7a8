/*
 * Recycles a fixed chain of list rows linked through prevPoolItem and nextPoolItem. While the
 * scroll view has vertical momentum, a row that leaves the panel moves one itemHeight past its
 * neighbour. It takes the neighbour's data index plus or minus one and asks for new data through
 * OnScrollViewItemNeedData. The check then spreads along the chain, and the shared controller
 * tracks the lowest visible index against the data count.
 */
using UnityEngine;


public class UIScrollViewPoolItem : MonoBehaviour
{
	public UIPanel panel;
	public UIScrollViewPoolController poolController;
	public UISprite itemBackoundSprite;
	public int itemHeight;
	public int itemDataIndex;
	
	public System.Action<UIScrollViewPoolItem> OnScrollViewItemNeedData;
	
	public UIScrollViewPoolItem prevPoolItem, nextPoolItem;
	
	private bool mForceCheckVisibility = false;
	private bool mVisiblityChecked = false;
	private bool mRepositioned = false;
	
	private bool mVisible = true;

	// Use this for initialization
	void Start () 
	{
		// An itemHeight set in the inspector wins; otherwise the background sprite's height is
		// used.
		if (itemHeight == 0 && itemBackoundSprite != null)
		{
			itemHeight = itemBackoundSprite.height;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!poolController.checking)
		{
			if(poolController.scrollView.currentMomentum.y != 0)
			{
				poolController.checking = true; 
				CheckVisibilty();
				poolController.checking = false;
			}
		}

		// The grid is repositioned on the frame after a move, using a UIGrid on this same object.
		if (mRepositioned)
		{
			mRepositioned = false;
			UIGrid grid = this.GetComponent <UIGrid>();
			if (grid != null)
			{
				grid.Reposition();
			}
		}
	}
	
	void CheckVisibilty()
	{
		// mVisiblityChecked is true only while this item's check runs, so the recursive calls to
		// neighbours cannot come back into it; a forced check still goes through.
		if (mVisiblityChecked && !mForceCheckVisibility)
		{
			return;
		}

		if (itemBackoundSprite == null)
		{
			return;
		}

		mVisiblityChecked = true;

		bool visible = panel.IsVisible(itemBackoundSprite);
		
		bool visibility_changed = (visible != mVisible);
		
		if (visibility_changed || mForceCheckVisibility)
		{
			mForceCheckVisibility = false;
			mVisible = visible;
			
			if ( ! mVisible )
			{
				// Positive y momentum moves the row below its previous neighbour: with prev at y
				// -200 and itemHeight 50 it goes to -250, and prev's index 7 makes this one 8.
				// Recycling stops once the index reaches dataItemsCount - numVisible - 1, e.g. 11
				// for 20 items and 8 visible.
				if(poolController.scrollView.currentMomentum.y > 0)
				{
					if(poolController.minVisibleIndex <= itemDataIndex)
					{
						poolController.minVisibleIndex = itemDataIndex + 1;
					}
					
					if(itemDataIndex < poolController.dataItemsCount - poolController.numVisible - 1)
					{
						Vector3 curPosition = prevPoolItem.transform.localPosition;
						curPosition.y -= itemHeight;
						
						float cur_y = this.transform.localPosition.y;
						
						this.transform.localPosition = curPosition;
						
						itemDataIndex = prevPoolItem.itemDataIndex + 1;
						
						if (OnScrollViewItemNeedData != null)
						{
							OnScrollViewItemNeedData(this);
						}
						
						// A move of more than one unit, or a hidden neighbour, makes both rows
						// check again and schedules a grid reposition.
						if ( Mathf.Abs(cur_y - curPosition.y) > 1f || ! prevPoolItem.mVisible )
						{
							if (visibility_changed)
							{
								mForceCheckVisibility = true;
							}
							prevPoolItem.mForceCheckVisibility = true;
							mRepositioned = true;
						}
					}
				}
				else 
				{
					// The other direction moves the row above its next neighbour with that
					// neighbour's index minus one, and only while the current index is above
					// numVisible.
					if(poolController.minVisibleIndex >= itemDataIndex - poolController.numVisible)
					{
						poolController.minVisibleIndex = itemDataIndex - poolController.numVisible - 1;
					}
					
					if(itemDataIndex > poolController.numVisible)
					{
						Vector3 curPosition = nextPoolItem.transform.localPosition;
						curPosition.y += itemHeight;
						
						float cur_y = this.transform.localPosition.y;
						
						this.transform.localPosition = curPosition;
						
						itemDataIndex = nextPoolItem.itemDataIndex - 1;
						
						if (OnScrollViewItemNeedData != null)
						{
							OnScrollViewItemNeedData(this);
						}
						
						if ( Mathf.Abs(cur_y - curPosition.y) > 1f || ! nextPoolItem.mVisible )
						{
							if (visibility_changed)
							{
								mForceCheckVisibility = true;
							}
							nextPoolItem.mForceCheckVisibility = true;
							mRepositioned = true;
						}
					}
				}
			}
			
			if (prevPoolItem != null)
			{
				prevPoolItem.CheckVisibilty();
			}
			
			if (nextPoolItem != null)
			{
				nextPoolItem.CheckVisibilty();
			}
		}
	
		mVisiblityChecked = false;
	}
}
