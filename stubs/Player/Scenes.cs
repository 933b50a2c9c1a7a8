// The start (stand-in of the Unity player): builds the objects the engine would have loaded from
// the game's scene and prefab files, which are not part of the code: the first scene with the
// version check, the main scene with Root, its GUI lists and the windows that listen for their
// events, the MainApp prefab, and the prefabs the code loads by path.
using System;
using System.Collections.Generic;
using CyroNor.TunerLife;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlayerHost
{
	public static class Scenes
	{
		public const string FIRST = "Start";
		public const string MAIN = "Main";

		private static readonly Dictionary<string, Type[]> Dialogs = new Dictionary<string, Type[]>
		{
			{ "UI/_Panels/Ask Energy Window", new[] { typeof(NotEnoughEnergyWindow) } },
			{ "UI/_Panels/GetAchievementWindow", new[] { typeof(AchievementReachedWindow) } },
			{ "UI/_Panels/WalletConfirmWindow", new[] { typeof(BalanceIncreasedWindow) } },
			{ "UI/_Panels/TournamentRatingWindow", new[] { typeof(TournamentRatingWindow) } },
			{ "UI/_Panels/QuestCompleteWindow", new[] { typeof(CyroNor.QuestCompleteWindow) } },
			{ "UI/_Panels/ReloginWindow", new[] { typeof(CyroNor.SocialAuthNeededWindow) } },
			{ "UI/_Panels/UserInfo", new[] { typeof(UserInfoWindow) } },
			{ UIChooseAccountWindow.PREFAB_PATH, new[] { typeof(UIChooseAccountWindow) } },
		};

		private static GameObject sMainApp;

		/// <summary>Registers the scenes (the first one gets build index 0, "Main" 1) and the prefabs.</summary>
		public static void Register()
		{
			EngineHost.RegisterScene(FIRST, BuildFirst);
			EngineHost.RegisterScene(MAIN, BuildMain);
			foreach (KeyValuePair<string, Type[]> dialog in Dialogs)
			{
				Type[] scripts = dialog.Value;
				EngineHost.RegisterPrefab(dialog.Key, () => Filler.Window(scripts[0].Name, Prepend(typeof(CyroNor.UIDialogWindow), scripts)));
			}
			EngineHost.RegisterPrefab("Icons/SaleSign", () => new GameObject("SaleSign"));
			EngineHost.RegisterPrefab("UI/Backs/CarShop", CarShopBack);
		}

		private static Type[] Prepend(Type first, Type[] rest)
		{
			List<Type> all = new List<Type> { first };
			all.AddRange(rest);
			return all.ToArray();
		}

		private static void BuildFirst()
		{
			Filler.Window("InitialCheckConnection", typeof(InitialCheckConnection));
		}

		/// <summary>The MainApp prefab: the app and the singletons found with FindObjectOfType.</summary>
		private static GameObject MainAppPrefab()
		{
			if (sMainApp == null)
			{
				sMainApp = EngineHost.BuildAsset(() => {
					GameObject app = new GameObject("MainApp");
					foreach (Type type in new[] { typeof(MainApp), typeof(Response), typeof(Request), typeof(Player), typeof(User), typeof(Wallet), typeof(ShopModule) })
						Filler.Fill(app.AddComponent(type));
					return app;
				});
			}
			return sMainApp;
		}

		private static GameObject Prefab(string name, AnchorType? anchor, params Type[] scripts)
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window(name, scripts);
				if (anchor.HasValue) go.AddComponent<Anchor>().anchor = anchor.Value;
				return go;
			});
		}

		private static void BuildMain()
		{
			GameObject rootObject = new GameObject("Root");
			Root root = rootObject.AddComponent<Root>();
			root.mainApp = MainAppPrefab().GetComponent<MainApp>();
			Transform t = rootObject.transform;
			root.rootCenter = Filler.Child(t, "Anchor Center", null);
			root.rootTop = Filler.Child(t, "Anchor Top", null);
			root.rootBottom = Filler.Child(t, "Anchor Bottom", null);
			root.rootLeft = Filler.Child(t, "Anchor Left", null);
			root.rootRight = Filler.Child(t, "Anchor Right", null);
			root.rootTopLeft = Filler.Child(t, "Anchor TopLeft", null);
			root.rootTopRight = Filler.Child(t, "Anchor TopRight", null);
			root.rootBottomLeft = Filler.Child(t, "Anchor BottomLeft", null);
			root.rootBottomRight = Filler.Child(t, "Anchor BottomRight", null);
			root.rootBackGUI = Filler.Child(t, "Back GUI", null);
			root.rootVinyls = Filler.Child(t, "Vinyls", null);

			Dictionary<GarageSceneType, GameObject[]> lists = new Dictionary<GarageSceneType, GameObject[]>
			{
				{ GarageSceneType.Login, new[] { LoginScreen() } },
				{ GarageSceneType.Main, new[] {
					Prefab("TopPanelLeft", AnchorType.TopLeft, typeof(UITopPanelLeft)),
					Prefab("TopPanelRight", AnchorType.TopRight, typeof(UITopPanelRight)) } },
				{ GarageSceneType.CarShop, new[] { CarShopList(), Prefab("CarShopLock", null, typeof(UICarShopLock)) } },
			};
			Dictionary<GarageSceneType, string> backs = new Dictionary<GarageSceneType, string>
			{
				{ GarageSceneType.CarShop, "CarShop" },
			};
			foreach (GarageSceneType scene in Enum.GetValues(typeof(GarageSceneType)))
			{
				if (scene == GarageSceneType.None) continue;
				ListGUI list = rootObject.AddComponent<ListGUI>();
				list.scene = scene;
				GameObject[] objects;
				if (lists.TryGetValue(scene, out objects)) list.list.AddRange(objects);
				string back;
				if (backs.TryGetValue(scene, out back)) list.backName = back;
			}

			GameObject fade = Filler.Window("LoaderFade", typeof(LoaderFade));
			fade.GetComponent<LoaderFade>().panel.alpha = 0f;
			TweenAlpha fadeTween = fade.AddComponent<TweenAlpha>();
			fadeTween.from = 0f;
			fadeTween.to = 1f;
			fadeTween.duration = 0.3f;
			fadeTween.enabled = false;

			Filler.Window("UILoading", typeof(UILoading));
			ConnectWindow();
			Filler.Window("UIMessageWindow", typeof(UIMessageWindow));
			Filler.Window("UIDialogWindow", typeof(UIDialogWindow));
			Filler.Window("UIWallet", typeof(UIWallet)).GetComponent<UIWallet>().panel.gameObject.SetActive(false);
			Filler.Window("UIDailyBonus", typeof(UIDailyBonus));
			Filler.Window("UIComebackWindow", typeof(UIComebackWindow));
			Filler.Window("UIBubbles", typeof(UIBubbles));
			Filler.Window("OdnoklassnikiFader", typeof(OdnoklassnikiFader));
		}

		private static GameObject LoginScreen()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("Login", typeof(UILogin), typeof(UILoginLocalization));
				UILogin login = go.GetComponent<UILogin>();
				login.panelGPGInstallNeeded.AddComponent<UILoginGPNeededPanel>();
				login.panelGPGInstallNeeded.SetActive(false);
				Filler.Fill(login.panelGPGInstallNeeded.GetComponent<UILoginGPNeededPanel>());
				return go;
			});
		}

		/// <summary>The car list: a grid of toggles, the count label only on limited cars.</summary>
		private static GameObject CarShopList()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("CarShopCarsList", typeof(UICarShopCarsList));
				go.AddComponent<Anchor>().anchor = AnchorType.Left;
				UICarShopCarsList list = go.GetComponent<UICarShopCarsList>();
				list.rootList.gameObject.AddComponent<UIGrid>();
				list.item.gameObject.AddComponent<UIToggle>();
				list.itemLim.gameObject.AddComponent<UIToggle>();
				Object.DestroyImmediate(list.item.labelLim.gameObject);
				list.item.labelLim = null;
				return go;
			});
		}

		/// <summary>The car shop's picture of the selected car.</summary>
		private static GameObject CarShopBack()
		{
			GameObject go = new GameObject("CarShop");
			GarageScene back = go.AddComponent<GarageScene>();
			back.sceneType = GarageSceneType.CarShop;
			Filler.Fill(back);
			return go;
		}

		/// <summary>The connect window's texts are locale keys of its labels.</summary>
		private static void ConnectWindow()
		{
			UIConnectWindow window = Filler.Window("UIConnectWindow", typeof(UIConnectWindow)).GetComponent<UIConnectWindow>();
			window.labelTitle.gameObject.AddComponent<LocaleLabel>().text = "CONNECT_WINDOW_TITLE";
			window.labelMessage.gameObject.AddComponent<LocaleLabel>().text = "CONNECT_WINDOW_MESSAGE";
			window.labelConnecting.gameObject.AddComponent<LocaleLabel>().text = "CONNECT_WINDOW_CONNECTING";
		}
	}
}
