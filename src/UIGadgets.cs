/*
 * Shows the garage gadget buttons for whichever inventory is current, the visited friend's or the
 * player's own. Each refresh shows a button only when that inventory holds a gadget with the same
 * stringID and binds the button to it. The vip button follows premium status instead, and the
 * spray button is always hidden. Scene and gadget events slide the panel in or out, and each Show
 * refreshes first. The Select handlers open the gadget window through a WindowGadgetShow event
 * that carries the shop's gadget data.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGadgets : GameEvent
{
	public UIPanel panel;
	public GameObject friendClose;
	public List<UIGadgetButton> buttons;

	List<DC_ShopGadget> inventory;

	public UILabel labelTimer;

	/// <summary>
	/// Set by UpdateButtons; when true, Update rewrites the premium countdown every frame.
	/// </summary>
	bool showTimer = false;

	// Use this for initialization
	void Start()
	{
		if (Player.curFriend != null)
		{
			inventory = Player.curFriend.userInfo.inventory;
		}
		else
		{
			inventory = Player.GetUserInfo().inventory;
		}

		UpdateButtons();
	}
	
	public override void OnGameEvent(ClientEvent eName , params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.PlayerDataChanged:
			// Player data changes are ignored while visiting a friend, so the friend's inventory
			// stays displayed.
			if(Player.curFriend != null) return;
			inventory = Player.UserInfo.inventory;
			UpdateButtons();
			break;
			
		case ClientEvent.FriendGarageEnter:
			if(Player.curFriend == null) return;
			// Only the inventory is swapped here; the buttons pick it up on the next Show, which
			// calls UpdateButtons.
			inventory = Player.curFriend.userInfo.inventory;
			break;	

		case ClientEvent.SceneSetted:
			// args[0] must be a GarageSceneType; only the Garage scene shows the panel, and any
			// other scene hides it.
			GarageSceneType type = (GarageSceneType)args[0];
			if(type == GarageSceneType.Garage)
			{
				Show();
			}
			else
			{
				Hide();
			}
			break;

		case ClientEvent.GadgetButtonsShow:
			Show();
			break;

		case ClientEvent.GadgetButtonsHide:
			Hide();
			break;
		}		
	}
	
	void UpdateButtons()
	{
		if(inventory == null) return;

		foreach(UIGadgetButton button in buttons)
		{
			// spray
			if(button.stringID == STRINGID_SPRAY)
			{
				button.gameObject.SetActive(false);
				continue;
			}

			// gadgets
			bool hasGadget = false;
			foreach(DC_ShopGadget cell in inventory)
			{
				if(cell.stringID == button.stringID)
				{
					hasGadget = true;
					button.SetData(cell);
					break;
				}
			}
			button.gameObject.SetActive(hasGadget);

			if(button.stringID == "vip")
			{
				// Overrides the inventory result: vip is visible exactly when the player is
				// premium.
				button.gameObject.SetActive(Player.UserInfo.isPremium);

				CheckSaleVip(button);
			}

			DC_ShopGadget shopGadget = ShopModule.GetGadget(button.stringID); 
			if(shopGadget != null)
			{
				// The sale marker comes from the shop's copy of the gadget, not the inventory
				// copy.
				TextUtil.SetSaleIcon(shopGadget.attrs.onSale, button.rootSaleIcon);
			}

		}
		friendClose.SetActive(Player.curFriend != null);

		//show premium timer
		showTimer = Player.curFriend == null && Player.UserInfo.isPremium;
		labelTimer.gameObject.SetActive(showTimer);
	}
	
	void Show()
	{		
		UpdateButtons();		
		panel.GetComponent<TweenPosition>().PlayForward();
	}
	
	void Hide()
	{		
		panel.GetComponent<TweenPosition>().PlayReverse();
	}

	void Update()
	{
		if(showTimer)
		{
			labelTimer.text = Lib.FloatToTime(Player.UserInfo.premiumLeft);
		}
	}

	void CheckSaleVip(UIGadgetButton button)
	{
		DC_GlobalInfo vip = Player.instance.calendar.GetInfo("premium.price");
		if(vip != null)
		{
			// Any premium.price entry in the calendar turns the vip sale icon on; it is never
			// switched off here.
			TextUtil.SetSaleIcon(true, button.rootSaleIcon);
		}
	}

	#region Callback
	public void Select_Vip()
	{
		GameEventDispatcher.GameEvent(ClientEvent.VipDialogShow);
	}

	public static string STRINGID_NITRO = "gadget_nitro";
	public static string STRINGID_COFFEE = "gadget_coffee";
	public void Select_Coffee()
	{
		ShowWindow(STRINGID_COFFEE);
	}

	public static string STRINGID_FUEL = "gadget_fuel";
	public void Select_Fuel()
	{
		ShowWindow(STRINGID_FUEL);
	}
	
	public void Select_Nos()
	{
		ShowWindow(STRINGID_NITRO);
	}

	public static string STRINGID_CROWBAR = "gadget_crowbar";
	public void Select_Wrench()
	{
		// The window opens only while the crowbar button is inactive.
		if(GetGadgetButton(STRINGID_CROWBAR).gameObject.activeSelf) return;

		ShowWindow(STRINGID_CROWBAR);
	}	

	public static string STRINGID_SPRAY = "gadget_spray";
	public void Select_Paint()
	{
		ShowWindow(STRINGID_SPRAY);
	}
	
	public static string STRINGID_TOOLBOX = "gadget_toolbox";
	public void Select_Tools()
	{
		// As with the crowbar, the window opens only while the toolbox button is inactive.
		if(GetGadgetButton(STRINGID_TOOLBOX).gameObject.activeSelf) return;

		ShowWindow(STRINGID_TOOLBOX);
	}
	#endregion
	
	public static void ShowWindow(string stringID)
	{
		DC_ShopGadget gadget = ShopModule.GetGadget(stringID);
		// Gadgets unknown to the shop are ignored without any event.
		if(gadget == null) return;

		GameEventDispatcher.GameEvent(ClientEvent.WindowGadgetShow, new object[] { gadget });
	}

	//get button with gadgetID
	UIGadgetButton GetGadgetButton(string gadgetID)
	{
		foreach(UIGadgetButton button in buttons)
		{
			if(button.stringID == gadgetID)
			{
				return button;
			}
		}

		return null;
	}
}
