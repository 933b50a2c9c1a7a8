/*
 * Represents one purchasable currency pack button. SetData stores the type and SKU, builds the
 * localized amount text and sets the sale icon. UpdatePrice shows the store price once it is
 * known, and Select asks Wallet to buy the SKU and then closes the wallet.
 */
using UnityEngine;

public class UIWalletItem : MonoBehaviour
{
	public UILabel labelMoney;
	public UILabel labelVoice;
	public GameObject iconSale;
	
	public string moneyType;
	public int sku;
	
	public void SetData(string moneyType, int id, int sku)
	{
		this.moneyType = moneyType;
		this.sku = sku;
		
		string platform = string.Empty;
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer: platform = "IO"; break;
		// Every platform except iPhone uses the AN text keys.
		default: platform = "AN"; break;
		}

		// The key joins platform, type and pack number, plus _FIRST before the first payment, e.g.
		// AN_BUY_WIN_AMOUNT_EUR_2_FIRST on Android.
		labelMoney.text = CyroNor.Utils.LocaleManager.GetString(platform + "_BUY_WIN_AMOUNT_" + moneyType + "_" + id + (Response.userLogin.hasPayed ? string.Empty : "_FIRST")) + " " + CyroNor.Utils.LocaleManager.GetString("MONEY_" + moneyType);

		if (iconSale != null)
		{
			iconSale.SetActive(!Response.userLogin.hasPayed || Player.instance.calendar.WalletSale);
		}
		
		UpdatePrice();
	}
	
	public void UpdatePrice()
	{
		// Leaves the label unchanged while prices are not loaded yet or this SKU has no price.
		string key = Wallet.SKU_MONEY_PREFIX + sku.ToString();
		if (Wallet.SkuPrices != null && Wallet.SkuPrices.ContainsKey(key))
		{
			labelVoice.text = Wallet.SkuPrices[key];
		}
	}
	
	public void Select()
	{
		Debug.Log(new string[] { "Покупка: " + moneyType + " (" + sku + ")" });

		Wallet wallet = GameObject.FindObjectOfType<Wallet>();
		wallet.BuyItem(sku);

		GameEventDispatcher.GameEvent(ClientEvent.WalletHide);
	}
}
