/*
 * DC_RPMItem carries one RPM step's state from UIRPM into UIRPMItem.Init, which decides whether
 * the step shows a check mark, an empty slot, a select button, or a lock with a buy price. Select
 * and Buy open confirm dialogs; Yes sends SetRPM with the step's rpm, or BuyRPM with no argument
 * plus an analytics event. UIShowArrows shows or hides two scroll arrows by comparing a panel's
 * local position with two limits. The limits come from grid cell size and child count, and are
 * recomputed whenever the child count changes.
 */
using UnityEngine;
using CyroNor;
using CyroNor.Utils;
using CyroNor.TunerLife;
/// <summary>
/// button: the step is at or above the model RPM; itemLock: it is beyond the purchased maximum;
/// itemLockEnabled: it is the first locked step; select: it is the current RPM.
/// </summary>
[System.Serializable]
public class DC_RPMItem
{
	public int rpm;
	public bool button;
	public bool itemLock;
	public bool itemLockEnabled;
	public bool select;
	public Texture icon;
}
public class UIRPMItem : MonoBehaviour
{
	public UILabel labelRPM;
	public UILabel labelPrice;
	public GameObject itemEmpty;
	public GameObject itemButton;
	public UIButton itemLock;
	public GameObject checkMark;

	public Transform rootSaleIcon;

	private DC_RPMItem data;
	public string priceBuy;

	public void Init(DC_RPMItem data)
	{
		this.data = data;
		labelRPM.text = data.rpm.ToString();
		// For button steps, the check mark and the empty slot are mutually exclusive, depending on
		// whether the step is selected.
		checkMark.SetActive(data.button && data.select);
		itemEmpty.SetActive(data.button && !data.select);
		itemButton.SetActive(data.button);
		priceBuy = string.Empty;
		// A locked step hides its select button and shows the lock with the buy price as its
		// label.
		if(data.itemLock)
		{
			itemButton.gameObject.SetActive(false);
			itemLock.gameObject.SetActive(true);
			priceBuy = TextUtil.GetBuyRPM(data.rpm);
		}
		else
		{
			itemLock.gameObject.SetActive(false);
		}
		labelPrice.text = priceBuy;

		// The 5000 step always shows only its RPM label.
		if(data.rpm == 5000)
		{
			itemEmpty.SetActive(false);
			itemButton.gameObject.SetActive(false);
			itemLock.gameObject.SetActive(false);
		}

		// The lock is clickable only on the first locked step; the others are forced to look
		// disabled.
		itemLock.enabled = data.itemLockEnabled;
		if(! data.itemLockEnabled)
		{
			itemLock.SetState(UIButtonColor.State.Disabled, false);
		}
	}

	public void Select()
	{
		DC_DialogData window = new DC_DialogData();
		window.title = LocaleManager.GetString("SET_MAX_RPM_WIN_HEADER");
		window.text = LocaleManager.GetString("SET_MAX_RPM_WIN_TEXT");
		window.price = LocaleManager.GetString("SET_MAX_RPM_WIN_PRICE");
		window.icon = this.data.icon;
		window.iconBorder = false;
		window.textYes = LocaleManager.GetString("BTN_MSG_WINDOW_APPLY");
		window.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		window.callBackYes = SetRPM;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, window);
	}

	void SetRPM()
	{
		Request.SetRPM(data.rpm);
	}

	public void Buy()
	{
		DC_DialogData window = new DC_DialogData();
		window.title = LocaleManager.GetString("BUY_MAX_RPM_WIN_HEADER");
		window.text = LocaleManager.GetString("BUY_MAX_RPM_WIN_TEXT");
		window.price = priceBuy;
		window.icon = this.data.icon;
		window.iconBorder = false;
		window.textYes = LocaleManager.GetString("BTN_MSG_WINDOW_APPLY");
		window.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		window.callBackYes = BuyRPM;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, window);
	}

	void BuyRPM()
	{
		Request.BuyRPM();
		CyroNor.Analytics.GATracker.TrackEvent(
			"Common",
			"RPM unlock",
			this.data.rpm.ToString(),
			0L
		);
	}
}

public class UIShowArrows : MonoBehaviour
{
	public enum Direction
	{	Vertical,		// Up and Down arrows
		Horizontal,		// Left and Right arrows
	}
	
	public Direction direction;			// Which direction to use the arrows for
	public UIPanel container;			// Target panel that should show or hide arrows
	public UIGrid grid;					// Alternatively, a grid can be used for more complicated layouts where all cells are of the same size
	public GameObject arrow1;			// Left or top arrow
	public GameObject arrow2;			// Right or bottom arrow
	public float numVisible = 5f;		// Number of rows or columns visible at once
	public float limit1;				// First scroll limit in local's space space coordinates
	public float limit2;				// Second scroll limit in local's space space coordinates
	Vector3 mPanelStartPosition;
	int mGridChildrenCount = 0;

	void Start()
	{
		Reset();
	}
	
	public void DelayedReset () {
		// Reset runs 0.2 s later through Invoke by method name, so renaming Reset would silently
		// break this.
		Invoke("Reset", 0.2f);
	}

	public void Reset()
	{
		// The limits are offsets from this captured position, so Reset should run while the panel
		// is at its rest position.
		mPanelStartPosition = container.transform.localPosition;
		
		if(grid != null)
		{
			// With a grid, direction and numVisible come from its layout: a view 500 wide with
			// 100-wide cells gives 5.
			direction = grid.arrangement == UIGrid.Arrangement.Horizontal ? Direction.Horizontal : Direction.Vertical;
			
			if(direction == Direction.Horizontal)
			{
				numVisible = container.GetViewSize().x/grid.cellWidth;
			}
			else
			{
				numVisible = container.GetViewSize().y/grid.cellHeight;
			}

			RecalculateLimits();
		}
	}

	void Update()
	{
		// A change in the grid's child count triggers a recalculation in the same frame.
		if(grid != null && mGridChildrenCount != grid.transform.childCount)
		{
			RecalculateLimits();
		}
		
		if(direction == Direction.Horizontal)
		{
			arrow1.SetActive(container.transform.localPosition.x < limit1);
			arrow2.SetActive(container.transform.localPosition.x > limit2);
		}
		else
		{
			arrow1.SetActive(container.transform.localPosition.y > limit1);
			arrow2.SetActive(container.transform.localPosition.y < limit2);
		}
	}

	public void RecalculateLimits()
	{
		if(grid == null) return;

		mGridChildrenCount = grid.transform.childCount;
		
		if(direction == Direction.Horizontal)
		{
			float hor = grid.cellWidth;
			float x1 = container.clipOffset.x - hor * 0.5f + mPanelStartPosition.x;
			limit1 = x1;
			// With 100-wide cells, 8 children and 5 visible, limit2 = x1 - 200; arrow2 shows while
			// the content can still scroll that far.
			limit2 = x1 - hor * (grid.transform.childCount-1-numVisible);
		}
		else
		{
			float ver = grid.cellHeight;
			// Vertical limits use the opposite sign from horizontal ones, because scrolling down
			// raises the panel's y.
			float y1 = container.clipOffset.y + ver * 0.5f + mPanelStartPosition.y;
			limit1 = y1;
			limit2 = y1 + ver * (grid.transform.childCount-1-numVisible);
		}
	}
}
