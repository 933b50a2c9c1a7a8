using CyroNor.TunerLife;
using CyroNor.Utils;

/// <summary>
/// The premium offer (VipDialogShow), through the dialog window: its price, the calendar's sale
/// price in EUR when one runs; Yes buys it.
/// </summary>
public class UIVipDialog : GameEvent
{
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		if (eName != ClientEvent.VipDialogShow) return;

		DC_DialogData window = new DC_DialogData();
		window.title = LocaleManager.GetString("PREMIUM_WIN_HEADER");
		window.text = LocaleManager.GetString("PREMIUM_WIN_TEXT");
		DC_GlobalInfo sale = Player.instance.calendar.GetInfo("premium.price");
		window.price = sale != null ? TextUtil.GetEUR(sale.param.price) : LocaleManager.GetString("PREMIUM_WIN_PRICE");
		window.textYes = LocaleManager.GetString("PREMIUM_WIN_BUY");
		window.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		// The one premium period offered.
		window.callBackYes = () => Global.Server.Pers.BuyPremium(0);
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, window);
	}
}
