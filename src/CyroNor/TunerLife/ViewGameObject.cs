using UnityEngine;

namespace CyroNor.TunerLife
{
	/// <summary>
	/// Looks up the shop interface objects by name and sets their first visibility.
	/// </summary>
	public class ViewGameObject : ServerEventQueueMonoBehaviour {
		// контейнер магазина
		public static GameObject mCarShopContainer;
		// блокировка панели
		public static GameObject mPanelLock;
		// системное сообщение
		public static GameObject mSystemMessage;
		// системное сообщение после решения о покупке авто (удачное/неудачное)
		public static GameObject mSystemMessageAfterBuy;
		// текст системного сообщения для mSystemMessageAfterBuy
		public static GameObject mSystemMessageTextAfterBuy;
		// системное сообщение для гаджетов, вместо mSystemMessageAfterBuy
		public static GameObject mSystemMessageBuyGadgets;
		// магазин
		public static GameObject mCarShopView;
		// контейнер с изображением спереди
		public static GameObject mFrontViewCarImageContainer;
		// контейнер с изображением под углом к боку
		public static GameObject mAngleViewCarImageContainer;
		// контейнер с изображением сбоку
		public static GameObject mSideViewCarImageContainer;
		// ячека с авто
		public static GameObject mCarItem;
		// ячейка лимитированного авто
		public static GameObject mLimCarItem;
		// ячейка с деталями
		public static GameObject mPartShopItem;
		// кнопка "покупки" авто
		public static GameObject mBtnBuy;
		// кнопка "разблокировки" авто
		public static GameObject mBtnBuyUnlock;
		// кнопка покупки авто в ячейке
		public static GameObject mItemBtnBuyCar;
		// кнопка покупки места на гараже в ячейке
		public static GameObject mItemBtnBuySlot;
		// авто в ячейке
		public static GameObject mItemCar;
		// кнопка рецепт кофе
		public static GameObject mBtnCoffee;
		// кнопка покупности рецепта кофе
		public static GameObject mBtnCoffeeBought;
		// кнопка бензод
		public static GameObject mBtnFuel;
		// кнопка покупки бензода
		public static GameObject mBtnFuelBought;
		// кнопка нос
		public static GameObject mBtnNos;
		// кнопка покупки нос
		public static GameObject mBtnNosBought;
		// кнопка краска
		public static GameObject mBtnPaint;
		// кнопка покупки краски
		public static GameObject mBtnPaintBought;
		// кнопка инструменты
		public static GameObject mBtnTools;
		// кнопка покупки инструментов
		public static GameObject mBtnToolsBought;
		// кнопка вип
		public static GameObject mBtnVip;
		// кнопка покупки вип
		public static GameObject mBtnVipBought;
		// кнопка гаечный ключ
		public static GameObject mBtnWrench;
		// кнопка покупки ключа
		public static GameObject mBtnWrenchBought;
		// надпись Куплено для Бензода
		public static GameObject mBtnFuelBoughtLabel;
		// надпись Куплено для
		public static GameObject mBtnNosBoughtLabel;
		// кнопка друг
		public static GameObject mBtnFriend;
		// кнопка добавить в друг
		public static GameObject mBtnAddFriend;
		// кнопка пробить ремонт
		public static GameObject mBtnEnergyUserPanel;
		// кнопка уйти от копов
		public static GameObject mBtnCopsUserPanel;
		// кнопка с бензином на панели друга
		public static GameObject mBtnFuelUserPanel;
		// кнопка с запаской на панели друга
		public static GameObject mBtnTiresUserPanel;
		// грид с тачками
		public static GameObject mUserCarsPanelGrid;
		// кнопка машины игрока
		public static GameObject mBtnUserCars;
		// кнопки на авке друга
		public static GameObject mUserActionsPanel;
		// имя юзера на кнопках на авке друга
		public static GameObject mUserActionsPanelUserNameLabel;
		// левел юзера на кнопках на авке друга
		public static GameObject mUserActionsPanelUserLevelLabel;
		// аватар друга на кнопках на панели таких кнопок
		public static GameObject mUserActionsPanelAvatar;
		
		// Use this for initialization
		void Start () {
			// GameObject.Find only returns active objects, so every lookup must happen before any
			// object is deactivated below. A missing name returns null, and the SetActive calls
			// below would then throw.
			mCarShopContainer = GameObject.Find ("CarShopView");
			mPanelLock = GameObject.Find ("PanelLock");
			mSystemMessage = GameObject.Find ("BuyCarWindowError");
			mSystemMessageTextAfterBuy = GameObject.Find ("MessageWindowsAfterBuyCarWindow");
			mSystemMessageAfterBuy = GameObject.Find ("AfterBuyCarWindow");
			mSystemMessageBuyGadgets = GameObject.Find ("BuyGadgetWindow");
			// Same name as mCarShopContainer, so both fields hold the same object.
			mCarShopView = GameObject.Find ("CarShopView");
			mCarItem = GameObject.Find ("Car");
			mLimCarItem = GameObject.Find ("LimCar");
			mPartShopItem = GameObject.Find ("ShopItem");
			mBtnBuy = GameObject.Find ("CarInfo/BtnBuy");
			mBtnBuyUnlock = GameObject.Find ("CarInfo/BtnBuyUnlock");
			mBtnFriend = GameObject.Find ("BtnFriend");
			mBtnAddFriend = GameObject.Find ("BtnAddFriend");
			mFrontViewCarImageContainer = GameObject.Find ("FrontView");
			mAngleViewCarImageContainer = GameObject.Find ("AngleView");
			mSideViewCarImageContainer = GameObject.Find ("SideView");
			mItemBtnBuyCar = GameObject.Find ("ItemBtnBuyCar");
			mItemBtnBuySlot = GameObject.Find ("ItemBtnBuySlot");
			mItemCar = GameObject.Find ("ItemCar");
			mBtnCoffee = GameObject.Find ("BtnCoffee");
			mBtnCoffeeBought = GameObject.Find ("BtnCoffeeBought");
			mBtnFuel = GameObject.Find ("BtnFuel");
			mBtnFuelBought = GameObject.Find ("BtnFuelBought");
			mBtnNos = GameObject.Find ("BtnNos");
			mBtnNosBought = GameObject.Find ("BtnNosBought");
			mBtnPaint = GameObject.Find ("BtnPaint");
			mBtnPaintBought = GameObject.Find ("BtnPaintBought");
			mBtnTools = GameObject.Find ("BtnTools");
			mBtnToolsBought = GameObject.Find ("BtnToolsBought");
			mBtnVip = GameObject.Find ("BtnVip");
			mBtnVipBought = GameObject.Find ("BtnVipBought");
			mBtnWrench = GameObject.Find ("BtnWrench");
			mBtnWrenchBought = GameObject.Find ("BtnWrenchBought");
			mBtnNosBoughtLabel = GameObject.Find ("BtnNosBoughtLabel");
			mBtnFuelBoughtLabel = GameObject.Find ("BtnFuelBoughtLabel");
			mBtnEnergyUserPanel = GameObject.Find ("BtnEnergyUserPanel");
			mBtnCopsUserPanel = GameObject.Find ("BtnCopsUserPanel");
			mBtnFuelUserPanel = GameObject.Find ("BtnFuelUserPanel");
			mBtnTiresUserPanel = GameObject.Find ("BtnTiresUserPanel");
			mUserCarsPanelGrid = GameObject.Find ("UserCarsPanel/Draggable/Grid");
			mBtnUserCars = GameObject.Find ("BtnUserCars");
			mUserActionsPanel = GameObject.Find ("UserActionsPanel");
			mUserActionsPanelUserNameLabel = GameObject.Find ("UserActionsPanelUserNameLabel");
			mUserActionsPanelUserLevelLabel = GameObject.Find ("UserActionsPanelUserLevelLabel");
			mUserActionsPanelAvatar = GameObject.Find ("UserActionsPanel/Sprite (top_avatar_pic)");
			

			// Deactivation starts only after all lookups are done; moving it above any Find would
			// hide the object from that Find.
			mItemCar.SetActive (false);
			mItemBtnBuyCar.SetActive (false);
			mItemBtnBuySlot.SetActive (false);
			mCarShopContainer.SetActive (false);
			mPanelLock.SetActive (false);
			mCarShopView.SetActive (false);
			
			mFrontViewCarImageContainer.SetActive (false);
			mAngleViewCarImageContainer.SetActive (false);
			mSideViewCarImageContainer.SetActive (false);
			
			// These are explicitly left active, whatever state the scene saved them in.
			mCarItem.SetActive (true);
			mLimCarItem.SetActive (true);
			mBtnBuy.SetActive (true);
			mBtnBuyUnlock.SetActive (true);

			// The "bought" variants start hidden, and the plain buttons stay as in the scene.
			mBtnCoffeeBought.SetActive (false);
			mBtnFuelBought.SetActive (false);
			mBtnNosBought.SetActive (false);
			mBtnPaintBought.SetActive (false);
			mBtnToolsBought.SetActive (false);
			mBtnVipBought.SetActive (false);
			mBtnWrenchBought.SetActive (false);
			mBtnNosBoughtLabel.SetActive (false);
			mBtnFuelBoughtLabel.SetActive (false);
		}

		// Update is called once per frame
		void Update () {
		}
	}
}
