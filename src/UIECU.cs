/*
 * Shows the current car's engine-torque chip state: two progress bars, a price, and apply and
 * revert buttons, refreshed on PlayerDataChanged or CarCurrentUpdated. Chip and Revert each open a
 * confirm dialog whose Yes callback sends the matching request. Both return early until UpdateECU
 * has stored a car.
 */
using UnityEngine;
using CyroNor.Utils;
using CyroNor.TunerLife;

public class UIECU : GameEvent
{
	public UIButton buttonApply;
	public UIButton buttonRevert;
	public UISprite bar1;
	public UISprite bar2;
	public UILabel labelPrice;
	public Texture dialogIcon;

	public Transform rootSaleIcon;

	private DC_CarData car;

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
		switch(eName)
		{
		case ClientEvent.PlayerDataChanged:
		case ClientEvent.CarCurrentUpdated:
			UpdateECU();
			break;
		}
    }

	public void UpdateECU()
	{
		car = Player.instance.currentCar;

		labelPrice.text = LocaleManager.GetString("CPU_CHIP_APPLY_WIN_PRICE");
		// Base torque raised by the bonus percentage: base 200 with bonus 10 gives 220.
		float maxMomentBase = car.momentBase + 0.01f*car.momentBonus*car.momentBase;
		// Both bars are fractions of the span from model to absolute maximum: model 200, absolute
		// 300 and value 220 give 0.2.
		bar1.fillAmount = (maxMomentBase-car.momentModel)/(car.momentAbsoluteMax-car.momentModel);
		bar2.fillAmount = (car.momentMax-car.momentModel)/(car.momentAbsoluteMax-car.momentModel);

		// An active sale replaces the localized price with the sale's EUR price and shows the sale
		// icon.
		DC_GlobalInfo info = Player.instance.calendar.GetInfo("customize.buyMoment");
		if(info != null)
		{
			TextUtil.SetSaleIcon(true, rootSaleIcon);
			labelPrice.text = TextUtil.GetEUR(info.param.price);
		}

		// While a friend's car is shown, all purchase controls are hidden.
		if(Player.curFriend != null)
		{
			buttonApply.gameObject.SetActive(false);
			buttonRevert.gameObject.SetActive(false);
			labelPrice.gameObject.SetActive(false);
		}
		else
		{
			buttonApply.gameObject.SetActive(true);
			buttonRevert.gameObject.SetActive(true);
			labelPrice.gameObject.SetActive(true);

			// Apply is possible only while the car's maximum exceeds the boosted base, and revert
			// only while a bonus exists. SetState keeps each button's look matched to its enabled
			// flag.
			buttonApply.enabled = car.momentMax > maxMomentBase;
			buttonApply.SetState(buttonApply.enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
			buttonRevert.enabled = car.momentBonus > 0;
			buttonRevert.SetState(buttonRevert.enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
		}
	}

	public void Chip()
	{
		if(car == null) return;
		DC_DialogData window = new DC_DialogData();
		window.title = LocaleManager.GetString("CPU_CHIP_APPLY_WIN_HEADER");
		window.text = LocaleManager.GetString("CPU_CHIP_APPLY_WIN_TEXT");
		// Reuses the label text, so a sale price set in UpdateECU appears in the dialog too.
		window.price = labelPrice.text;
		window.textYes = LocaleManager.GetString("UNDERHOOD_CPU_BTN_APPLY");
		window.callBackYes = SendChip;
		window.icon = dialogIcon;
		window.iconBorder = false;
		window.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, window);
	}

	public void Revert()
	{
		if(car == null) return;
		DC_DialogData window = new DC_DialogData();
		window.title = LocaleManager.GetString("CPU_CHIP_REVERT_WIN_HEADER");
		window.text = LocaleManager.GetString("CPU_CHIP_REVERT_WIN_TEXT");
		window.price = LocaleManager.GetString("CPU_CHIP_REVERT_WIN_PRICE");
		window.textYes = LocaleManager.GetString("UNDERHOOD_CPU_BTN_REVERT");
		window.callBackYes = SendRevert;
		window.icon = dialogIcon;
		window.iconBorder = false;
		window.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, window);
	}

	void SendChip()
	{
		Request.BuyMomentBonus();
	}

	void SendRevert()
	{
		Request.ResetMomentBonus();
	}
}
