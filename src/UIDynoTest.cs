/*
 * UIGear lets the player drag a handle along a track made of sectors to choose the current car's
 * max speed. It turns the handle's x into a speed every frame, and on release it asks for
 * confirmation through a dialog whose buttons either send the request or snap the handle back.
 * UIRPM rebuilds a row of six RPM steps, 5000 to 10000, from the current car, marking lock,
 * selection and prices, then repositions the grid in the next Update. Both refresh on
 * PlayerDataChanged, and UIGear.Update does nothing until UpdateGear has stored a car.
 */
using UnityEngine;
using CyroNor.Utils;
using CyroNor.TunerLife;

public class UIGear : GameEvent
{
	/// <summary>
	/// One stretch of the handle track; a handle whose x lies in [x1, x2] is placed at height y.
	/// </summary>
	[System.Serializable]
	public class Sector
	{
		public int x1;
		public int x2;
		public int y;
	}
	
	public Transform heandler;

	public UILabel labelSpeed;
	public Texture dialogIcon;

	public System.Collections.Generic.List<Sector> sectors;
	private bool over, down;
	private int mask;

	private Vector3 point1;
	private DC_CarData car;
	private float halfPath;
	private float deltaSpeed;
	private int setSpeed;

	// Use this for initialization
	void Start() 
	{
		// Restricts the mouse raycast to the handle's own layer.
		mask = 1 << heandler.gameObject.layer;
		// The first sector's start is both the left clamp and the unit that converts x into tenths
		// of the model's max speed.
		halfPath = sectors[0].x1;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
		case ClientEvent.PlayerDataChanged:
			UpdateGear();
			break;
		}
	}

	public void UpdateGear()
	{
		car = Player.instance.currentCar;
		halfPath = sectors[0].x1;
		// Counts how many tenths of the model max speed the current limit sits below it: model 300
		// with limit 240 gives 60/30 = 2, so x = 2*halfPath, and Update's formula maps that back
		// to 300 - 2*30 = 240.
		deltaSpeed = (car.modelMaxSpeed-car.maxSpeed) / (car.modelMaxSpeed/10f);
		Vector3 pos = heandler.localPosition;
		pos.x = halfPath*deltaSpeed;
		// A zero delta takes the +0.5 branch.
		if(deltaSpeed > 0)
		{
			pos.x -= 0.5f;
		}
		else
		{
			pos.x += 0.5f;
		}
		heandler.localPosition = pos;

		labelSpeed.text = TextUtil.GetMaxSpeed(car);
	}

	void Update()
	{
		if(car == null) return;

		over = false;

		RaycastHit hit;
		if(Physics.Raycast(UICamera.currentCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask))
		{
			if(hit.collider.transform == heandler.transform)
			{
				over = true;
			}
		}

		// A drag can only start while no friend is being viewed.
		if(over && Input.GetMouseButtonDown(0) && Player.curFriend == null)
		{
			down = true;
			point1 = Input.mousePosition;
		}

		Vector3 pos = heandler.localPosition;

		if(down)
		{
			// The handle moves by the mouse's x change since the previous frame, so point1 is
			// advanced every frame of the drag.
			float dx = point1.x - Input.mousePosition.x;
			point1 = Input.mousePosition;
			pos.x -= dx;
		}

		// Requires at least four sectors, with sectors[3].x2 as the right end of the track.
		if(pos.x < sectors[0].x1)
		{
			pos.x = sectors[0].x1;
		}
		if(pos.x > sectors[3].x2)
		{
			pos.x = sectors[3].x2;
		}

		// On a shared boundary, the earlier sector in the list wins.
		foreach(Sector s in sectors)
		{
			if(pos.x >= s.x1 && pos.x <= s.x2)
			{
				pos.y = s.y;
				break;
			}
		}

		heandler.localPosition = pos;

		// The label follows the drag live, but nothing is sent until the mouse button is released.
		int speed = car.modelMaxSpeed - (int)(pos.x/halfPath * (car.modelMaxSpeed/10f));
		labelSpeed.text = TextUtil.GetMaxSpeedInt(speed);

		if(down && Input.GetMouseButtonUp(0))
		{
			down = false;
			// setSpeed starts at 0, so the first release opens the dialog unless the speed is 0;
			// releasing on the last chosen value asks nothing.
			if(setSpeed != speed)
			{
				setSpeed = speed;
				Select();
			}
		}
	}

	public void Select()
	{
		DC_DialogData window = new DC_DialogData();
		window.title = LocaleManager.GetString("SET_MAX_SPEED_WIN_HEADER");
		window.text = LocaleManager.GetString("SET_MAX_SPEED_WIN_TEXT");
		window.price = LocaleManager.GetString("SET_MAX_SPEED_WIN_PRICE");
		window.icon = dialogIcon;
		window.iconBorder = false;
		window.textYes = LocaleManager.GetString("BTN_MSG_WINDOW_APPLY");
		window.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		window.callBackYes = SetMaxSpeed;
		window.callBackNo = ResetSpeed;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, window);
	}

	void SetMaxSpeed()
	{
		Request.SetMaxSpeed(setSpeed);
	}

	/// <summary>
	/// Cancel puts the handle back at the car's stored limit and records that limit, so a later
	/// release at the same spot opens no dialog.
	/// </summary>
	void ResetSpeed()
	{
		UpdateGear();
		setSpeed = car.maxSpeed;
	}
}

public class UIRPM : GameEvent
{
	public UIRPMItem item;
	public Transform rootItems;
	public UISprite bar;
	public Texture dialogIcon;

	private DC_CarData car;
	private bool reposition;

	// Use this for initialization
	void Start() 
	{
		item.gameObject.SetActive(false);
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
		case ClientEvent.PlayerDataChanged:
			UpdateRPM();
			break;
		}
	}

	public void UpdateRPM()
	{
		// Clears the previous items so that repeated updates don't stack duplicates.
		Lib.RemoveObjects(rootItems);

		car = Player.instance.currentCar;
		bool firstLock = false;
		// A zero purchased maximum is treated as unset and replaced by the model's value in the
		// car data itself.
		if(car.rpmMaxMax == 0)
		{
			car.rpmMaxMax = car.rpmMaxModel;
		}

		DC_GlobalInfo rpmInfo = Player.instance.calendar.GetInfo("customize.buyRPM");

		for(int i=0; i<=5; i++)
		{
			DC_RPMItem info = new DC_RPMItem();
			info.icon = dialogIcon;
			info.rpm = (i+5)*1000;
			// Compares whole thousands: a model at 6500 makes the 6000 step a button, and the step
			// is then raised to 6500.
			info.button = info.rpm/1000 >= car.rpmMaxModel/1000 ? true : false;
			if(info.button)
			{
				if(info.rpm < car.rpmMaxModel)
				{
					info.rpm = car.rpmMaxModel;
				}
			}

			// Steps up to the purchased maximum are open; only the first locked step gets
			// itemLockEnabled, so only the next step can be bought.
			if(i+5 <= car.rpmMaxMax/1000)
			{
				info.itemLock = false;
			}
			else
			{
				info.itemLock = true;
				if(! firstLock)
				{
					firstLock = true;
					info.itemLockEnabled = true;
				}
			}

			if(i+5 == car.rpmMax/1000)
			{
				info.select = true;
				// Fill runs from 0.09 for i=0 to 0.88 for i=5.
				bar.fillAmount = 0.09f+(i*0.158f);
			}

			UIRPMItem rpmItem = Lib.AddObject<UIRPMItem>(item, rootItems, true);
			rpmItem.Init(info);
			rpmItem.name = i.ToString();

			// firstLock stays true once set, so this block runs for the first locked step and
			// every later one. The price is taken for i-1, so i=0 matches no case and keeps 0.
			// Only items whose Init left a price label get the formatted EUR text.
			if(rpmInfo != null && firstLock)
			{
				int price = 0;
				switch(i-1)
				{
					case 0 : price = rpmInfo.param.price0; break;
					case 1 : price = rpmInfo.param.price1; break;
					case 2 : price = rpmInfo.param.price2; break;
					case 3 : price = rpmInfo.param.price3; break;
					case 4 : price = rpmInfo.param.price4; break;
					case 5 : price = rpmInfo.param.price5; break;
				}
				TextUtil.SetSaleIcon(true, rpmItem.rootSaleIcon);
				if(rpmItem.labelPrice.text != string.Empty)
				{
					rpmItem.labelPrice.text = price.ToString("N", Global.MoneyFormatter)+" "+LocaleManager.GetString("MONEY_EUR");
					rpmItem.priceBuy = rpmItem.labelPrice.text;
				}
			}
		}

		reposition = true;
	}

	void Update()
	{
		// The grid repositions one frame after the rebuild, in Update.
		if(reposition)
		{
			reposition = false;
			rootItems.GetComponent<UIGrid>().Reposition();
		}
	}
}
