// The start (stand-in of the Unity player): builds the objects the engine would have loaded from
// the game's scene and prefab files, which are not part of the code: the first scene with the
// version check, the main scene with Root, its GUI lists and the windows that listen for their
// events, the MainApp prefab, and the prefabs the code loads by path.
using System;
using System.Collections.Generic;
using System.Linq;
using CyroNor.TunerLife;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlayerHost
{
	public static class Scenes
	{
		public const string FIRST = "Start";
		public const string MAIN = "Main";
		public const string RACE = "Race";

		private static readonly Dictionary<string, Type[]> Dialogs = new Dictionary<string, Type[]>
		{
			{ "UI/_Panels/WalletConfirmWindow", new[] { typeof(BalanceIncreasedWindow) } },
			{ "UI/_Panels/MapSelectPoint", new[] { typeof(RaceMapPointWindow) } },
			{ "UI/_Panels/StarterPackWindow", new[] { typeof(StarterPackWindow) } },
			{ UIChooseAccountWindow.PREFAB_PATH, new[] { typeof(UIChooseAccountWindow) } },
		};

		/// <summary>The garage sections' backgrounds: the view of the car each one shows (carView).</summary>
		private static readonly Dictionary<GarageSceneType, string> Views = new Dictionary<GarageSceneType, string>
		{
			{ GarageSceneType.CarFront, "close" },
			{ GarageSceneType.CarAngle, "angle" },
			{ GarageSceneType.CarSide, "side" },
			{ GarageSceneType.CarUnder, "under" },
			{ GarageSceneType.Styling, "side" },
			{ GarageSceneType.PartsShop, "angle" },
			{ GarageSceneType.Party, null },
			{ GarageSceneType.Lottery, null },
			{ GarageSceneType.Chat, null },
			{ GarageSceneType.CarShop, null },
		};

		/// <summary>The badges of the server's catalog.</summary>
		private static readonly string[] Badges = { "badge_races", "badge_wins", "badge_reputation" };

		private static GameObject sMainApp;

		/// <summary>Registers the scenes (the first one gets build index 0, "Main" 1) and the prefabs.</summary>
		public static void Register()
		{
			EngineHost.RegisterScene(FIRST, BuildFirst);
			EngineHost.RegisterScene(MAIN, BuildMain);
			EngineHost.RegisterScene(RACE, BuildRace);
			EngineHost.RegisterPrefab("UI/_Panels/Map", RaceMap);
			// The profile's badges, one cell each, its level's icon shown.
			EngineHost.RegisterPrefab("UI/_Panels/UserInfo", () => {
				GameObject go = Filler.Window("UserInfoWindow", typeof(CyroNor.UIDialogWindow), typeof(UserInfoWindow));
				foreach (string badge in Badges)
				{
					UserInfoWindowBadgeItem item = Filler.Child(go.transform.Find("panel"), badge, typeof(UserInfoWindowBadgeItem)).GetComponent<UserInfoWindowBadgeItem>();
					item.string_id = badge;
					Filler.Fill(item);
					foreach (string level in new[] { "none", "bronze", "silver", "gold" })
						item.transform.Find("icon_" + level).GetComponent<UISprite>().spriteName = badge + "_" + level;
				}
				return go;
			});
			// The badge reached: a picture for each badge, a colour for each level (bronze, silver, gold).
			EngineHost.RegisterPrefab("UI/_Panels/GetAchievementWindow", () => {
				GameObject go = Filler.Window("AchievementReachedWindow", typeof(CyroNor.UIDialogWindow), typeof(AchievementReachedWindow));
				AchievementReachedWindow window = go.GetComponent<AchievementReachedWindow>();
				window.sprites = Badges.Select(badge => {
					UISprite sprite = new GameObject(badge).AddComponent<UISprite>();
					sprite.spriteName = badge;
					return new AchievementReachedWindow.AchievementBadgeSprite { sprite = sprite, string_id = badge };
				}).ToArray();
				window.colors = new[] { new Color(0.8f, 0.5f, 0.2f), new Color(0.75f, 0.75f, 0.75f), new Color(1f, 0.84f, 0f) };
				return go;
			});
			// The tournament's row prototypes lie in its grid, so each window gets its own.
			EngineHost.RegisterPrefab("UI/_Panels/TournamentRatingWindow", () => {
				GameObject go = Filler.Window("TournamentRatingWindow", typeof(CyroNor.UIDialogWindow), typeof(TournamentRatingWindow));
				TournamentRatingWindow window = go.GetComponent<TournamentRatingWindow>();
				window.itemPrototype.transform.SetParent(window.grid.transform, false);
				window.itemPrototypeEmpty.transform.SetParent(window.grid.transform, false);
				return go;
			});
			// The out-of-energy window's two buttons.
			EngineHost.RegisterPrefab("UI/_Panels/Ask Energy Window", () => {
				GameObject go = Filler.Window("NotEnoughEnergyWindow", typeof(CyroNor.UIDialogWindow), typeof(NotEnoughEnergyWindow));
				foreach (string action in new[] { "BuyCoffee", "AskFriend" })
					Filler.Child(go.transform.Find("panel"), "button" + action, typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(go.GetComponent<NotEnoughEnergyWindow>(), action));
				return go;
			});
			// The tutorial's hint panels, their text in "Label", and its arrow.
			foreach (string side in new[] { "Left", "Right" })
				EngineHost.RegisterPrefab("UI/_Panels/Tutorial" + side, () => {
					GameObject hint = new GameObject("Tutorial" + side);
					Filler.Child(Filler.Child(hint.transform, "panel", typeof(UIPanel)), "Label", typeof(UILabel));
					return hint;
				});
			EngineHost.RegisterPrefab("UI/_Panels/TutorialArrow", () => {
				GameObject arrow = new GameObject("TutorialArrow");
				arrow.AddComponent<UISprite>().spriteName = "tutorial_arrow";
				return arrow;
			});
			// The log-in prompt of a post that needs a network: its text and its button.
			EngineHost.RegisterPrefab(CyroNor.SocialAuthNeededWindow.PREFAB_PATH, () => {
				GameObject go = Filler.Window("SocialAuthNeededWindow", typeof(CyroNor.UIDialogWindow), typeof(CyroNor.SocialAuthNeededWindow));
				Transform panel = go.transform.Find("panel");
				Filler.Child(panel, "Label", typeof(UILabel)).gameObject.AddComponent<LocaleLabel>().text = "RELOGIN_WINDOW_TEXT";
				Filler.Child(panel, "buttonAuth", typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(go.GetComponent<CyroNor.SocialAuthNeededWindow>(), "OnButtonAuth"));
				return go;
			});
			// The photo magazine's cover (the viewer's name, the quote, the girl, the avatar, the cover's
			// camera) and the car's three views it shoots, each on its background.
			EngineHost.RegisterPrefab(PhotoMagazineWindow.PREFAB_PATH, () => {
				GameObject go = Filler.Window("PhotoMagazineWindow", typeof(CyroNor.UIDialogWindow), typeof(PhotoMagazineWindow));
				Transform cover = go.GetComponent<PhotoMagazineWindow>().content.transform;
				Filler.Child(cover, "User Name", typeof(UILabel));
				Filler.Fill(Filler.Child(cover, "Girl", typeof(PhotoMagazineGirl)).GetComponent<PhotoMagazineGirl>());
				Filler.Child(cover, "Avatar", typeof(UITexture));
				Filler.Fill(Filler.Child(cover, "Avatar", typeof(PhotoMagazineUserAvatar)).GetComponent<PhotoMagazineUserAvatar>());
				return go;
			});
			foreach (PhotoMagazineCar.CarView view in new[] { PhotoMagazineCar.CarView.Front, PhotoMagazineCar.CarView.Angle, PhotoMagazineCar.CarView.Side })
				EngineHost.RegisterPrefab("PhotoMagazine/PhotoMagazineCar " + view, () => {
					PhotoMagazineCar car = new GameObject("PhotoMagazineCar " + view).AddComponent<PhotoMagazineCar>();
					car.view = view;
					car.textureBack = Sprite.Create(new Texture2D(1024, 512) { name = "PhotoMagazine/back_" + view }, new Rect(0, 0, 1024, 512), new Vector2(0.5f, 0.5f));
					Filler.Fill(car);
					return car.gameObject;
				});
			// The question before the VK album is made: its text and its button.
			EngineHost.RegisterPrefab("UI/_Panels/VKCreatePhotoAlbumConfirmWindow", () => {
				GameObject go = Filler.Window("VKCreatePhotoAlbumConfirmWindow", typeof(CyroNor.UIDialogWindow), typeof(VKCreatePhotoAlbumConfirmWindow));
				Transform panel = go.transform.Find("panel");
				Filler.Child(panel, "Label", typeof(UILabel)).gameObject.AddComponent<LocaleLabel>().text = "VK_PHOTO_ALBUM_CONFIRM";
				Filler.Child(panel, "buttonCreate", typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(go.GetComponent<VKCreatePhotoAlbumConfirmWindow>(), "CreateAlbum"));
				return go;
			});
			// The rate prompt: its text and its two buttons.
			EngineHost.RegisterPrefab("UI/_Panels/RateWindow", () => {
				GameObject go = Filler.Window("RateGameWindow", typeof(CyroNor.UIDialogWindow), typeof(RateGameWindow));
				Transform panel = go.transform.Find("panel");
				Filler.Child(panel, "Label", typeof(UILabel)).gameObject.AddComponent<LocaleLabel>().text = "RATE_WINDOW_TEXT";
				RateGameWindow rate = go.GetComponent<RateGameWindow>();
				Filler.Child(panel, "buttonRate", typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(rate, "GoRate"));
				Filler.Child(panel, "buttonNever", typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(rate, "DontAsk"));
				return go;
			});
			// The quest's name and prize go to the labels the window names.
			EngineHost.RegisterPrefab(CyroNor.QuestCompleteWindow.PREFAB_PATH, () => {
				GameObject go = Filler.Window("QuestCompleteWindow", typeof(CyroNor.UIDialogWindow), typeof(CyroNor.QuestCompleteWindow));
				foreach (string label in new[] { "Label QuestName", "Label Reward", "Label Reward Value" })
					Filler.Child(go.transform.Find("panel"), label, typeof(UILabel));
				return go;
			});
			foreach (KeyValuePair<string, Type[]> dialog in Dialogs)
			{
				Type[] scripts = dialog.Value;
				EngineHost.RegisterPrefab(dialog.Key, () => Filler.Window(scripts[0].Name, Prepend(typeof(CyroNor.UIDialogWindow), scripts)));
			}
			EngineHost.RegisterPrefab("Icons/SaleSign", () => {
				GameObject sign = new GameObject("SaleSign");
				sign.AddComponent<UITexture>().mainTexture = new Texture2D(2, 2) { name = "Icons/SaleSign" };
				return sign;
			});
			foreach (KeyValuePair<GarageSceneType, string> view in Views)
			{
				GarageSceneType scene = view.Key;
				EngineHost.RegisterPrefab("UI/Backs/" + scene, () => GarageBack(scene, view.Value));
			}
		}

		private static Type[] Prepend(Type first, Type[] rest)
		{
			List<Type> all = new List<Type> { first };
			all.AddRange(rest);
			return all.ToArray();
		}

		private static void BuildFirst()
		{
			// The new-version panel's button; its label holds the English text, the code sets the Russian one.
			InitialCheckConnection check = Filler.Window("InitialCheckConnection", typeof(InitialCheckConnection)).GetComponent<InitialCheckConnection>();
			Transform download = Filler.Child(check.panelNewVersion.transform, "buttonDownload", typeof(UIButton));
			download.GetComponent<UIButton>().onClick.Add(new EventDelegate(check, "GoToDownload"));
			check.labelBtnDownload.transform.SetParent(download, false);
			check.labelBtnDownload.text = "Update";
			// The log viewer, kept across scenes as its asset is.
			GameObject reporter = new GameObject("Reporter");
			reporter.AddComponent<Reporter>();
			reporter.AddComponent<ReporterGUI>();
			Object.DontDestroyOnLoad(reporter);
		}

		/// <summary>The MainApp prefab: the app and the singletons found with FindObjectOfType.</summary>
		private static GameObject MainAppPrefab()
		{
			if (sMainApp == null)
			{
				sMainApp = EngineHost.BuildAsset(() => {
					GameObject app = new GameObject("MainApp");
					foreach (Type type in new[] { typeof(MainApp), typeof(Response), typeof(Request), typeof(Player), typeof(User), typeof(Wallet), typeof(ShopModule), typeof(Tutorial) })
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
					TopPanelLeft(),
					TopPanelRight(),
					BottomPanel(),
					GadgetBar(),
					StarterPack(),
					Pda() } },
				{ GarageSceneType.CarUnder, new[] { Prefab("ECU", AnchorType.Left, typeof(UIECU)), Gear(), Rpm() } },
				{ GarageSceneType.Styling, new[] { StylingCarousel() } },
				{ GarageSceneType.Party, new[] { Party() } },
				{ GarageSceneType.Lottery, new[] { SlotMachine() } },
				{ GarageSceneType.Chat, new[] { Prefab("Chat", null, typeof(UIChat)) } },
				{ GarageSceneType.CarShop, new[] { CarShopList(), Prefab("CarShopLock", null, typeof(UICarShopLock)), CarShopCarInfo() } },
			};
			Dictionary<GarageSceneType, string> backs = new Dictionary<GarageSceneType, string>();
			foreach (GarageSceneType view in Views.Keys) backs[view] = view.ToString();
			foreach (GarageSceneType scene in Enum.GetValues(typeof(GarageSceneType)).Cast<GarageSceneType>().Distinct())
			{
				if (scene == GarageSceneType.None) continue;
				ListGUI list = rootObject.AddComponent<ListGUI>();
				list.scene = scene;
				GameObject[] objects;
				if (lists.TryGetValue(scene, out objects)) list.list.AddRange(objects);
				string back;
				if (backs.TryGetValue(scene, out back)) list.backName = back;
			}

			Camera uiCamera = UICameraObject();
			GameObject fade = Filler.Window("LoaderFade", typeof(LoaderFade));
			fade.GetComponent<LoaderFade>().panel.alpha = 0f;
			TweenAlpha fadeTween = fade.AddComponent<TweenAlpha>();
			fadeTween.from = 0f;
			fadeTween.to = 1f;
			fadeTween.duration = 0.3f;
			fadeTween.enabled = false;

			// The ambient music the settings start and stop.
			new GameObject("AmbientSound").AddComponent<AudioSource>();
			Filler.Window("UILoading", typeof(UILoading));
			ConnectWindow();
			Filler.Window("UIMessageWindow", typeof(UIMessageWindow));
			Filler.Window("UIDialogWindow", typeof(UIDialogWindow));
			Filler.Window("UIWallet", typeof(UIWallet)).GetComponent<UIWallet>().panel.gameObject.SetActive(false);
			Filler.Window("UIDailyBonus", typeof(UIDailyBonus));
			Filler.Window("UIComebackWindow", typeof(UIComebackWindow));
			// A money bubble fades out once shown.
			UIBubbles bubbles = Filler.Window("UIBubbles", typeof(UIBubbles)).GetComponent<UIBubbles>();
			foreach (UIBubbleItem bubble in new[] { bubbles.positive, bubbles.negative })
			{
				TweenAlpha bubbleFade = bubble.gameObject.AddComponent<TweenAlpha>();
				bubbleFade.from = 1f;
				bubbleFade.to = 0f;
				bubbleFade.duration = 2f;
				bubbleFade.enabled = false;
			}
			Filler.Window("OdnoklassnikiFader", typeof(OdnoklassnikiFader));
			Filler.Window("UICarShopWindowBuy", typeof(UICarShopWindowBuy));
			Filler.Window("UICarShopWindowBuyed", typeof(UICarShopWindowBuyed));
			Filler.Window("UICarShopWindowUnlock", typeof(UICarShopWindowUnlock));
			Filler.Window("UIGadgetWindow", typeof(UIGadgetWindow));
			RaceMenu();
			Filler.Window("UIStylingWindow", typeof(UIStylingWindow));
			GraffitiEditor(uiCamera);
			Filler.Window("UILotteryWinWindow", typeof(UILotteryWinWindow));
			Filler.Window("UIMuteWindow", typeof(UIMuteWindow));
			Filler.Window("UIPlayerPopup", typeof(UIPlayerPopup));
			new GameObject("UIVipDialog").AddComponent<UIVipDialog>();
			// The camera that shoots the photo magazine's car pictures.
			new GameObject("PhotoMagazineRoot").AddComponent<Camera>().gameObject.AddComponent<PhotoMagazineRoot>();
			// The settings slide in on the top panel's radio button.
			SettingsWindow settingsWindow = Filler.Window("SettingsWindow", typeof(SettingsWindow)).GetComponent<SettingsWindow>();
			settingsWindow.popupLanguages.onChange.Add(new EventDelegate(settingsWindow, "OnLanguageSelected"));
			UIPanel settings = settingsWindow.panel;
			settings.transform.localPosition = settings.GetComponent<TweenPosition>().from;
			News();
			Filler.Window("UIInviteWindow", typeof(UIInviteWindow)).GetComponent<UIInviteWindow>().rootItems.gameObject.AddComponent<UIGrid>();
			Filler.Window("UIFBInviteWindow", typeof(UIFBInviteWindow)).GetComponent<UIFBInviteWindow>().rootItems.gameObject.AddComponent<UIGrid>();
			UIWinnersWindow winners = Filler.Window("UIWinnersWindow", typeof(UIWinnersWindow)).GetComponent<UIWinnersWindow>();
			winners.rootWinners.gameObject.AddComponent<UIGrid>();
		}

		/// <summary>The phone: its pages in one panel, the quest cards in a clipped, spring-scrolled panel of their own
		/// container, the lists laid out by grids.</summary>
		private static GameObject Pda()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = new GameObject("UIPDA");
				Transform panel = Filler.Child(go.transform, "panel", typeof(UIPanel));
				UIPDA pda = go.AddComponent<UIPDA>();
				pda.panelQuests = Filler.Child(Filler.Child(panel, "Quests", null), "panelQuests", typeof(UIPanel)).GetComponent<UIPanel>();
				pda.panelQuests.gameObject.AddComponent<SpringPanel>();
				pda.rootQuests = Filler.Child(pda.panelQuests.transform, "rootQuests", typeof(UIGrid));
				pda.prefQuestItem = EngineHost.BuildAsset(() => {
					UIPDAQuest quest = new GameObject("quest").AddComponent<UIPDAQuest>();
					quest.rootList = Filler.Child(quest.transform, "rootList", typeof(UIGrid));
					Filler.Fill(quest);
					return quest.gameObject;
				}).GetComponent<UIPDAQuest>();
				pda.panelInactive = Page<UIPDAFriendInactive>(panel, "panelInactive");
				pda.panelEnergy = Page<UIPDAFriendEnergy>(panel, "panelEnergy");
				pda.panelNewFriends = Page<UIPDANewFriends>(panel, "panelNewFriends");
				pda.panelLog = Page<UIPDALogPage>(panel, "panelLog");
				Filler.Fill(pda);
				// The tabs are one group; News is on at first.
				foreach (UIToggle tab in new[] { pda.btnNews, pda.btnQuests, pda.btnFriends, pda.btnNewFriends, pda.btnEnergy, pda.btnLog })
					tab.group = 1;
				pda.btnNews.startsActive = true;
				return go;
			});
		}

		/// <summary>A page of the phone: its script on a panel, its rows in a grid (the log's in a scroll view).</summary>
		private static T Page<T>(Transform parent, string name) where T : MonoBehaviour
		{
			Transform page = Filler.Child(parent, name, typeof(UIPanel));
			Transform rows = typeof(T) == typeof(UIPDALogPage) ? Filler.Child(page, "scroll", typeof(UIScrollView)) : page;
			Filler.Child(rows, typeof(T) == typeof(UIPDALogPage) ? "rootRows" : "rootItems", typeof(UIGrid));
			T script = page.gameObject.AddComponent<T>();
			foreach (System.Reflection.FieldInfo field in typeof(T).GetFields())
				if (field.FieldType == typeof(Transform)) field.SetValue(script, rows.Find(field.Name));
			Filler.Fill(script);
			return script;
		}

		/// <summary>The news carousel: its pages in a spring-scrolled list.</summary>
		private static void News()
		{
			GameObject go = new GameObject("UINews");
			UINews news = go.AddComponent<UINews>();
			news.panel = Filler.Child(go.transform, "panel", typeof(UIPanel)).GetComponent<UIPanel>();
			Transform scroll = Filler.Child(news.panel.transform, "scroll", typeof(SpringPanel));
			news.rootList = Filler.Child(scroll, "rootList", typeof(UIGrid));
			// The page shown in the phone when there is no news, cloned like the news pages.
			news.blankItem = EngineHost.BuildAsset(() => {
				UINewsItem blank = new GameObject("blankItem").AddComponent<UINewsItem>();
				Filler.Fill(blank);
				return blank.gameObject;
			}).GetComponent<UINewsItem>();
			Filler.Fill(news);
		}

		/// <summary>The party: the king's row and five boards of six rows, which the slider pages through.</summary>
		private static GameObject Party()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("Party", typeof(UIParty));
				UIParty party = go.GetComponent<UIParty>();
				party.slider.value = 0f;
				PartyRow(party.kingItem);
				party.groupItems = new UIPartyGroup[5];
				for (int i = 0; i < party.groupItems.Length; i++)
				{
					UIPartyGroup group = Filler.Child(party.rootGroupList, "board" + i, typeof(UIPartyGroup)).GetComponent<UIPartyGroup>();
					group.partyItems = new UIPartyItem[6];
					for (int row = 0; row < group.partyItems.Length; row++)
						group.partyItems[row] = PartyRow(Filler.Child(group.transform, "row" + (row + 1), typeof(UIPartyItem)).GetComponent<UIPartyItem>());
					party.groupItems[i] = group;
				}
				return go;
			});
		}

		/// <summary>A party row's parts, and its value label for each board (elo, euro, reputation, two times).</summary>
		private static UIPartyItem PartyRow(UIPartyItem row)
		{
			Filler.Fill(row);
			row.frame.SetActive(false);
			foreach (string board in new[] { "elo", "euro", "reputation", "time402", "time1600" })
			{
				UIPartyLabel label = Filler.Child(row.transform, board, typeof(UIPartyLabel)).GetComponent<UIPartyLabel>();
				Filler.Fill(label);
				row.labelTypes.Add(label.gameObject);
			}
			return row;
		}

		/// <summary>The slot machine: two levers, three reels whose spin fades out as they stop, and the winners' button.</summary>
		private static GameObject SlotMachine()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("SlotMachine", typeof(UILottery));
				UILottery lottery = go.GetComponent<UILottery>();
				for (int i = 0; i < 3; i++)
				{
					UISprite reel = Filler.Child(lottery.panel.transform, "reel" + (i + 1), typeof(UISprite)).GetComponent<UISprite>();
					TweenAlpha spin = Filler.Child(reel.transform, "spin", typeof(UISprite)).gameObject.AddComponent<TweenAlpha>();
					spin.from = 1f;
					spin.to = 0f;
					spin.duration = 1f + i * 0.5f;
					spin.enabled = false;
					lottery.spriteSlots.Add(reel);
					lottery.tweenSlots.Add(spin);
				}
				lottery.tweenSlots[2].onFinished.Add(new EventDelegate(lottery, "EndRoll"));
				Filler.Child(lottery.panel.transform, "buttonWinners", typeof(UIButton)).gameObject.AddComponent<UILotteryWinnersButton>();
				return go;
			});
		}

		/// <summary>The Styling carousel: a strip of items that its spring moves, an item centred by a tap on it;
		/// an item fades, and its buy button shows, by its distance from the centre.</summary>
		private static GameObject StylingCarousel()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("Styling", typeof(UIStyling));
				go.AddComponent<Anchor>().anchor = AnchorType.Bottom;
				UIStyling styling = go.GetComponent<UIStyling>();
				Transform strip = Filler.Child(go.transform.Find("panel"), "strip", typeof(UIPanel));
				strip.gameObject.AddComponent<SpringPanel>();
				styling.rootItems.SetParent(strip, false);
				styling.rootItems.gameObject.AddComponent<UIGrid>();
				UIStylingItem item = styling.item;
				item.gameObject.AddComponent<UIWidget>();
				item.gameObject.AddComponent<UICenterOnClick>();
				item.button.gameObject.AddComponent<UISprite>();
				item.button.onClick.Add(new EventDelegate(item, "Select"));
				return go;
			});
		}

		/// <summary>The graffiti editor: its panel slides in (tween group 1) and out (group 2); the drawing is
		/// a blank picture with a collider, painted by the Painter where the pointer is; the colour strip's
		/// picture is a blank placeholder.</summary>
		private static void GraffitiEditor(Camera uiCamera)
		{
			GameObject go = Filler.Window("UIGraffiti", typeof(UIGraffiti));
			UIGraffiti graffiti = go.GetComponent<UIGraffiti>();
			graffiti.rainbow = new Texture2D(350, 1) { name = "rainbow" };
			graffiti.graffitiClear = new Texture2D(256, 128) { name = "graffiti" };
			graffiti.graffiti.width = 256;
			graffiti.graffiti.height = 128;
			graffiti.graffiti.gameObject.AddComponent<BoxCollider>().size = new Vector3(256f, 128f, 1f);
			graffiti.graffiti.gameObject.SetActive(false);
			Transform panel = graffiti.panel.transform;
			TweenPosition slideIn = panel.GetComponent<TweenPosition>();
			slideIn.tweenGroup = 1;
			TweenPosition slideOut = panel.gameObject.AddComponent<TweenPosition>();
			slideOut.from = slideIn.to;
			slideOut.to = slideIn.from;
			slideOut.duration = slideIn.duration;
			slideOut.tweenGroup = 2;
			slideOut.enabled = false;
			panel.localPosition = slideIn.from;
			Painter painter = go.AddComponent<Painter>();
			painter.cam = uiCamera;
			painter.texture = graffiti.graffiti;
			painter.objBrush = Filler.Child(graffiti.graffiti.transform, "brush", null);
		}

		/// <summary>The race menu with its bet list, a grid of rows that slides open in its clipped panel.</summary>
		private static void RaceMenu()
		{
			UIRaceMenu menu = Filler.Window("UIRaceMenu", typeof(UIRaceMenu)).GetComponent<UIRaceMenu>();
			UIRaceBetList bets = menu.betList;
			bets.gameObject.AddComponent<UIPanel>();
			bets.rootItems.gameObject.AddComponent<UIGrid>();
			bets.colorRUR = Color.white;
			bets.colorEUR = new Color(0.004f, 0.74f, 1f);
		}

		/// <summary>The championship map: a pin a track, each named as its track's clientData names it.</summary>
		private static GameObject RaceMap()
		{
			GameObject go = Filler.Window("RaceMapWindow", typeof(CyroNor.UIDialogWindow), typeof(RaceMapWindow));
			RaceMapWindow map = go.GetComponent<RaceMapWindow>();
			map.items = new RaceMapItem[3];
			for (int i = 0; i < map.items.Length; i++)
			{
				RaceMapItem item = Filler.Child(go.transform.Find("panel"), "track" + (i + 1), typeof(UIButton)).gameObject.AddComponent<RaceMapItem>();
				item.TrackName = "map_" + (i + 1) + "_x";
				Filler.Fill(item);
				map.items[i] = item;
			}
			return go;
		}

		/// <summary>The race scene: the player's car with its engine sound, the throttle pedal, the result
		/// window with the labels it looks up by name and the avatars, and the race's controller with its readouts.</summary>
		private static void BuildRace()
		{
			GameObject car = new GameObject("CarPlayer");
			CarPlayerController player = car.AddComponent<CarPlayerController>();
			Filler.Child(car.transform, "EngineSound", typeof(CarEngineSoundController));
			new GameObject("ThrottlePedal").AddComponent<ThrottlePedal>();

			ResultWindow result = Filler.Window("ResultWindow", typeof(ResultWindow)).GetComponent<ResultWindow>();
			foreach (string side in new[] { "Left", "Right" })
			{
				foreach (string label in new[] { "Username", "CarInfo", "TimeValue", "SpeedValue", "Acceleration", "RurValue", "Rur", "Comission", "Reputation", "ReputationValue", "Rating" })
					Filler.Child(result.transform, "Results" + side + label + "Label", typeof(UILabel));
				Filler.Child(Filler.Child(result.transform, "Results" + side + "Victory", null), "Results" + side + "VictoryLabel", typeof(UILabel));
				// The signs of the nitro and the fuel used, pictures that show on the screen.
				Filler.Child(result.transform, "Results" + side + "NosSign", typeof(UISprite)).GetComponent<UISprite>().spriteName = "nitro";
				Filler.Child(result.transform, "Results" + side + "FuelSign", typeof(UISprite)).GetComponent<UISprite>().spriteName = "fuel";
				Filler.Child(result.transform, "Btn" + side + "Help", null);
				Filler.Child(result.transform, "Result" + side + "AvatarBack", typeof(UI2DSprite));
			}
			// The screenshot's frame.
			Filler.Child(result.transform, "ResultBack", typeof(UISprite));

			// The championship's parts show only when the result asks for them.
			foreach (GameObject part in new[] { result.ChampionshipHideContainer, result.ChampionshipLoseContainer, result.ChampionshipLoseMedal, result.ChampionshipLoseCrown,
				result.ChampionshipWinContainer, result.ChampionshipWinMedalBronze, result.ChampionshipWinMedalSilver, result.ChampionshipWinMedalGold, result.ChampionshipWinCrown })
				part.SetActive(false);

			GameObject go = new GameObject("RaceScene");
			Filler.Child(go.transform, "panel", typeof(UIPanel));
			RaceScene scene = go.AddComponent<RaceScene>();
			scene.carPlayer = player;
			scene.resultWindow = result;
			Filler.Fill(scene);
		}

		/// <summary>The UI camera: orthographic, a unit a pixel, looking into the screen at the UI.</summary>
		private static Camera UICameraObject()
		{
			GameObject go = new GameObject("UI Camera");
			Camera camera = go.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = UnityEngine.Screen.height / 2f;
			go.transform.position = new Vector3(0f, 0f, -10f);
			go.AddComponent<UICamera>();
			return camera;
		}

		/// <summary>The gadget bar: a button a gadget, and the vip button, each calling its Select_.</summary>
		private static GameObject GadgetBar()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("GadgetBar", typeof(UIGadgets));
				go.AddComponent<Anchor>().anchor = AnchorType.Left;
				UIGadgets bar = go.GetComponent<UIGadgets>();
				string[,] gadgets = {
					{ UIGadgets.STRINGID_COFFEE, "Select_Coffee" }, { UIGadgets.STRINGID_FUEL, "Select_Fuel" },
					{ UIGadgets.STRINGID_NITRO, "Select_Nos" }, { UIGadgets.STRINGID_CROWBAR, "Select_Wrench" },
					{ UIGadgets.STRINGID_SPRAY, "Select_Paint" }, { UIGadgets.STRINGID_TOOLBOX, "Select_Tools" }, { "vip", "Select_Vip" } };
				for (int i = 0; i < gadgets.GetLength(0); i++)
				{
					Transform button = Filler.Child(bar.panel.transform, gadgets[i, 0], typeof(UIButton));
					UIGadgetButton gadget = button.gameObject.AddComponent<UIGadgetButton>();
					gadget.stringID = gadgets[i, 0];
					gadget.rootSaleIcon = Filler.Child(button, "rootSaleIcon", null);
					button.GetComponent<UIButton>().onClick.Add(new EventDelegate(bar, gadgets[i, 1]));
					bar.buttons.Add(gadget);
				}
				ArrowPlace(go, TutorialArrowPlace.Gadgets);
				return go;
			});
		}

		/// <summary>The top speed's gear: a handle with a collider on a track of four sectors, from a tenth
		/// below the model's speed (x -100) to a tenth above (x 100).</summary>
		private static GameObject Gear()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("Gear", typeof(UIGear));
				UIGear gear = go.GetComponent<UIGear>();
				for (int x = -100; x < 100; x += 50) gear.sectors.Add(new UIGear.Sector { x1 = x, x2 = x + 50 });
				gear.heandler.gameObject.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 1f);
				return go;
			});
		}

		/// <summary>The rev limiter: its steps in a grid; a step's select and buy buttons are its own parts.</summary>
		private static GameObject Rpm()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("RPM", typeof(UIRPM));
				go.AddComponent<Anchor>().anchor = AnchorType.Right;
				UIRPM rpm = go.GetComponent<UIRPM>();
				rpm.rootItems.gameObject.AddComponent<UIGrid>();
				UIRPMItem item = rpm.item;
				item.itemEmpty = Filler.Child(item.transform, "itemEmpty", null).gameObject;
				item.itemButton = Filler.Child(item.transform, "itemButton", typeof(UIButton)).gameObject;
				item.itemLock = Filler.Child(item.transform, "itemLock", typeof(UIButton)).GetComponent<UIButton>();
				return go;
			});
		}

		/// <summary>The starter pack's button with its countdown.</summary>
		private static GameObject StarterPack()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("StarterPackButton", typeof(StarterPackButton));
				go.AddComponent<Anchor>().anchor = AnchorType.TopRight;
				StarterPackButton pack = go.GetComponent<StarterPackButton>();
				pack.button.AddComponent<UIButton>().onClick.Add(new EventDelegate(pack, "ShowStarterPackWindow"));
				pack.txtTimer.transform.SetParent(pack.button.transform, false);
				return go;
			});
		}

		/// <summary>The top panel's right part, where the friends' list opens.</summary>
		private static GameObject TopPanelRight()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("TopPanelRight", typeof(UITopPanelRight));
				go.AddComponent<Anchor>().anchor = AnchorType.TopRight;
				// The photo magazine's button, wired to the MainApp prefab as a scene's button is.
				Filler.Child(go.transform.Find("panel"), "buttonPhotoMagazine", typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(MainAppPrefab().GetComponent<MainApp>(), "ShowPhotoMagazine"));
				ArrowPlace(go, TutorialArrowPlace.Friendslist);
				return go;
			});
		}

		/// <summary>A place of the window where the tutorial's arrow shows.</summary>
		private static void ArrowPlace(GameObject window, TutorialArrowPlace place)
		{
			Filler.Child(window.transform.Find("panel") ?? window.transform, "arrow" + place, typeof(TutorialArrowHolder)).GetComponent<TutorialArrowHolder>().place = place;
		}

		/// <summary>The top panel's left part, its avatar a button that opens the profile.</summary>
		private static GameObject TopPanelLeft()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("TopPanelLeft", typeof(UITopPanelLeft));
				go.AddComponent<Anchor>().anchor = AnchorType.TopLeft;
				Transform profile = Filler.Child(go.transform.Find("panel"), "buttonProfile", typeof(UIButton));
				profile.GetComponent<UIButton>().onClick.Add(new EventDelegate(profile.gameObject.AddComponent<ShowUserInfoWindow>(), "Show"));
				ArrowPlace(go, TutorialArrowPlace.TopPanel);
				return go;
			});
		}

		/// <summary>The bottom bar: a toggle button a section, numbered as the bar selects them.</summary>
		private static GameObject BottomPanel()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("BottomPanel", typeof(UIBottomPanel));
				go.AddComponent<Anchor>().anchor = AnchorType.Bottom;
				UIBottomPanel panel = go.GetComponent<UIBottomPanel>();
				string[] sections = { "SelectGarage", "SelectStyling", "SelectPartsShop", "SelectCarShop", "SelectParty", "SelectLottery", "SelectChat" };
				for (int i = 0; i < sections.Length; i++)
				{
					Transform button = Filler.Child(panel.panel.transform, "button" + sections[i].Substring(6), typeof(UIButton));
					button.gameObject.AddComponent<UIBottomButton>().id = i + 1;
					button.gameObject.AddComponent<UIToggle>().group = 7;
					button.GetComponent<UIButton>().onClick.Add(new EventDelegate(panel, sections[i]));
					panel.buttons.Add(button.GetComponent<UIBottomButton>());
				}
				panel.buttonRace.onClick.Add(new EventDelegate(panel, "Race"));
				ArrowPlace(go, TutorialArrowPlace.RaceButton);
				ArrowPlace(go, TutorialArrowPlace.BottomPanel);
				return go;
			});
		}

		/// <summary>The selected car's details; the unlock button's label is a locale key.</summary>
		private static GameObject CarShopCarInfo()
		{
			return EngineHost.BuildAsset(() => {
				GameObject go = Filler.Window("CarShopCarInfo", typeof(UICarShopCarInfo));
				go.AddComponent<Anchor>().anchor = AnchorType.Right;
				UICarShopCarInfo info = go.GetComponent<UICarShopCarInfo>();
				info.buttonUnlockLabel.transform.SetParent(info.buttonUnlock.transform, false);
				info.buttonUnlockLabel.gameObject.AddComponent<LocaleLabel>().text = "CARSHOP_BTN_UNLOCK";
				ArrowPlace(go, TutorialArrowPlace.Carshop);
				return go;
			});
		}

		/// <summary>A garage section's background: the car in its view, or a plain background (view null);
		/// the car shop's shows the selected car.
		/// The hood's scale tween ends in EndMoving; the graffiti layer has a holder of its own.</summary>
		private static GameObject GarageBack(GarageSceneType scene, string view)
		{
			GameObject go = new GameObject(scene.ToString());
			Filler.Child(go.transform, "panel", typeof(UIPanel));
			GarageScene back = go.AddComponent<GarageScene>();
			back.sceneType = scene;
			back.carView = view;
			back.textureGraffiti = Filler.Child(Filler.Child(go.transform, "graffiti", null), "textureGraffiti", typeof(UITexture)).GetComponent<UITexture>();
			TweenScale hood = go.AddComponent<TweenScale>();
			hood.from = Vector3.one;
			hood.to = new Vector3(1.2f, 1.2f, 1f);
			hood.duration = 0.5f;
			hood.enabled = false;
			hood.onFinished.Add(new EventDelegate(back, "EndMoving"));
			Filler.Fill(back);
			back.iconLoading.SetActive(false);
			if (scene == GarageSceneType.CarFront) ArrowPlace(go, TutorialArrowPlace.Underhood);
			return go;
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
