/*
 * Builds and shows the in-game currency shop. Init fills the RUR grid and the EUR grid with six
 * copies each of a UIWalletItem template, using first-purchase SKUs until the user has paid. Init
 * runs on FirstLoad, on Start once the loader is past its first load, or lazily from Show. Show
 * refreshes balances and prices and slides the panel in with the fader. The static Reinit rebuilds
 * the lists on the live instance after a purchase and hides the sale icon flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIWallet : GameEvent
{
	public UIPanel panel;
	public UILabel labelRUR;
	public UILabel labelEUR;
	public UIWalletItem rurItem;
	public UIWalletItem eurItem;
	public Transform rootRURItems;
	public Transform rootEURItems;
	public GameObject firstPaymentBar;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy so the static Reinit can reach the live wallet.
	/// </summary>
	private static UIWallet mInstance = null;
	
	private UIGrid mRURGrid;
	private UIGrid mEURGrid;

	private List<UIWalletItem> mButtons = new List<UIWalletItem>();
	
	private bool mInitialized;

	private void Start()
	{
		LoaderFade loader = GameObject.FindObjectOfType<LoaderFade>();
		if ( loader != null && !loader.firstLoad ) Init();
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
		case ClientEvent.FirstLoad: Init(); break;
		case ClientEvent.WalletShow: Show(); break;
		case ClientEvent.WalletHide: Hide(); break;
		}
	}

	private void Init(bool first_init = true)
	{
		rurItem.gameObject.SetActive(false);
		eurItem.gameObject.SetActive(false);

		// Init can run again through Reinit, so the button list and the existing child objects are
		// reset before rebuilding.
		mButtons.Clear();

		Lib.RemoveObjects(rootRURItems);
		string money_type = "RUR";
		for (int i = 1; i <= 6; i++)
		{
			UIWalletItem item = Lib.AddObject<UIWalletItem>(rurItem, rootRURItems);
			// SKU numbers are 201-206 for paid users and 1201-1206 otherwise, e.g. i=3 for an
			// unpaid user gives 1203, matching the products Wallet registers.
			item.SetData(money_type, i, (Response.userLogin.hasPayed ? 200 : 1200) + i);
			item.gameObject.SetActive(true);
			mButtons.Add(item);
		}
		mRURGrid = rootRURItems.GetComponent<UIGrid>();
		if (mRURGrid != null) mRURGrid.Reposition();

		Lib.RemoveObjects(rootEURItems);
		money_type = "EUR";
		for (int i = 1; i <= 6; i++)
		{
			UIWalletItem item = Lib.AddObject<UIWalletItem>(eurItem, rootEURItems);
			// EUR packs follow the same scheme: 101-106 once paid, 1101-1106 before.
			item.SetData(money_type, i, (Response.userLogin.hasPayed ? 100 : 1100) + i);
			item.gameObject.SetActive(true);
			mButtons.Add(item);
		}
		mEURGrid = rootEURItems.GetComponent<UIGrid>();
		if (mEURGrid != null) mEURGrid.Reposition();
		
		if (firstPaymentBar != null)
		{
			firstPaymentBar.SetActive(!Response.userLogin.hasPayed);
		}

		// Reinit passes false, so an open wallet stays visible while its items are rebuilt.
		if (first_init) panel.gameObject.SetActive(false);

		mInitialized = true;
	}
	
	public void Show()
	{
		// Show called before any Init event builds the lists first.
		if (!mInitialized) Init();

		labelRUR.text = TextUtil.GetRUR(Player.UserInfo.moneyRU);
		labelEUR.text = TextUtil.GetEUR(Player.UserInfo.moneyEU);
		
		foreach (UIWalletItem item in mButtons)
		{
			item.UpdatePrice();
		}

		panel.gameObject.SetActive(true);
		panel.GetComponent<TweenPosition>().PlayForward();

		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);

		if (mRURGrid != null) mRURGrid.Reposition();
		if (mEURGrid != null) mEURGrid.Reposition();
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenPosition>().PlayReverse();
	}

	// ** Реинициализация может быть вызвана только, когда изменились данные пользователя - в частности, после первой покупки

	protected override void Awake()
	{
		base.Awake();
		mInstance = this;
	}
	
	private void OnDestroy()
	{
		mInstance = null;
	}

	public static void Reinit()
	{
		if (mInstance != null)
		{
			mInstance.Init(false);
			
			if (Response.userLogin.hasPayed)
			{
				TopPanelWalletSaleIcon sale_icon = GameObject.FindObjectOfType<TopPanelWalletSaleIcon>();
				if (sale_icon != null && sale_icon.flag != null)
				{
					sale_icon.flag.SetActive(false);
				}
			}
		}
	}
}
