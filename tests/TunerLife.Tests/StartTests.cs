using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;
using PlayerHost;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace TunerLife.Tests
{
	/// <summary>Starts of the game, as a player starts it.</summary>
	public class StartTests : IDisposable
	{
		public void Dispose()
		{
			EngineHost.Quit();
		}

		[Fact]
		public void FirstStart_RegistersLogsInAndShowsTheMainScene()
		{
			string data = Support.TempFolder();
			GameObject recorder = new GameObject("recorder");
			Object.DontDestroyOnLoad(recorder);
			Recorder events = recorder.AddComponent<Recorder>();

			using (Program.StartServers(null, data))
			{
				Program.StartGame(data, "p1", "Pilot");
				Assert.True(EngineHost.RunUntil(() => Commands.Screen().Contains("UICarShopCarsList") && Commands.Screen().Contains("labelMoneyRUR"), 30), Commands.Screen());

				string screen = Commands.Screen();
				System.Text.Json.JsonElement account = Support.Accounts(data)[0];
				Assert.Equal("p1", account.GetProperty("NetworkId").GetString());
				Assert.Contains("labelMoneyRUR: " + TextUtil.GetRUR(account.GetProperty("MoneyRU").GetInt32()), screen);
				Assert.Contains("labelMoneyEUR: " + TextUtil.GetEUR(account.GetProperty("MoneyEU").GetInt32()), screen);
				Assert.Contains("labelLevel: " + CyroNor.Utils.LocaleManager.GetString("TOPPANEL_LEVEL") + " 1", screen);
				// With no car the player is sent on to the car shop, listing the catalog's cars.
				foreach (DC_ShopCar car in Object.FindObjectOfType<ShopModule>().data.cars)
					Assert.Contains("labelName: " + car.name, screen);

				// The daily money comes inside the login reply but is held until the login is handled;
				// what came while the shop loaded is handled after the player's user.info, half a second apart.
				Func<string[]> handled = () => events.Events.Where(e => e.Key == ClientEvent.ComRun).Select(e => ((string)e.Value[0]).Split(' ')[0]).ToArray();
				Assert.Single(handled(), "user.dailyMoney");
				Assert.True(Array.IndexOf(handled(), "user.login") < Array.IndexOf(handled(), "user.dailyMoney"));
				Assert.True(EngineHost.RunUntil(() => handled().Contains("chat.getChannels"), 5));
				Assert.True(Array.IndexOf(handled(), "user.info") < Array.IndexOf(handled(), "user.setInfo"));

				// Two cars bought (the second in a bought slot): the first stays current until
				// Pers.ChangeCar; a later purchase that is not a car shows no car-bought window.
				Commands commands = new Commands(TextWriter.Null);
				foreach (string line in new[] { "click UIDailyBonus.Hide", "click UICarShopCarInfo.Buy", "click UICarShopWindowBuy.Buy", "wait 1",
					"click UICarShopWindowBuyed.Hide", "wait 2", "click UIBottomPanel.SelectCarShop", "wait 1", "click UICarShopCarInfo.Buy", "click UICarShopWindowBuy.Buy",
					"wait 1", "click UIMessageWindow.Hide", "click UIDialogWindow.Yes", "wait 1", "click UICarShopCarInfo.Buy", "click UICarShopWindowBuy.Buy", "wait 1",
					"click UICarShopWindowBuyed.Hide", "wait 2" })
					commands.Run(line);
				IList cars = (IList)Global.Server.Pers.Info["cars"];
				Assert.Equal(2, cars.Count);
				Assert.Equal(((CyroNor.ExpandoObject)cars[0])["id"], Global.Server.Pers.Info["currentCarID"]);
				Request.server.Request("shop.buy", new CyroNor.ExpandoObject { ["id"] = 502 });
				Global.Server.Pers.ChangeCar((int)((CyroNor.ExpandoObject)cars[1])["id"]);
				Assert.True(EngineHost.RunUntil(() => ((CyroNor.ExpandoObject)cars[1])["id"].Equals(Global.Server.Pers.Info["currentCarID"]), 5));
				Assert.True(EngineHost.RunUntil(() => Commands.Screen().Contains("labelMoneyRUR: 17,500 RUB"), 5), Commands.Screen());
				Assert.Contains("textureCar: close1.png", Commands.Screen());
				Assert.Equal(2, events.Events.Count(e => e.Key == ClientEvent.CarShopWindowBuyedShow));

				// A purchase this test approves is verified by the server, credited and confirmed.
				UnityEngine.Purchasing.UnityPurchasing.TestApprovePurchases = true;
				try
				{
					foreach (string line in new[] { "click UITopPanelLeft.WalletShow", "wait 1", "click UIWalletItem#1.Select" })
						commands.Run(line);
					Assert.True(EngineHost.RunUntil(() => Commands.Screen().Contains("BalanceIncreasedWindow]"), 10), Commands.Screen());
					Assert.Contains("labelMoneyRUR: 20,000 RUB", Commands.Screen());
					Assert.True(EngineHost.RunUntil(() => Commands.Screen().Contains("labelMoneyRUR: 37,500 RUB"), 5), Commands.Screen());
					// Paid once, the wallet offers the regular packs instead of the first-purchase ones.
					commands.Run("click UITopPanelLeft.WalletShow");
					commands.Run("wait 1");
					Assert.Contains("labelMoney: 10,000 RUB", Commands.Screen());
				}
				finally
				{
					UnityEngine.Purchasing.UnityPurchasing.TestApprovePurchases = false;
				}
			}
		}

		[Fact]
		public void SecondStart_LogsInWithoutRegistering()
		{
			string data = Support.TempFolder();
			Support.RunPlayer(data, "--user-id p2", "wait 10\nquit\n");
			string screen = Support.RunPlayer(data, "--user-id p2", "wait 10\nscreen\nquit\n");

			Assert.Contains("[UITopPanelLeft]", screen);
			Assert.Equal(1, Support.Accounts(data).GetArrayLength());
			Assert.Equal(2, Support.Accounts(data)[0].GetProperty("LoginCount").GetInt32());
		}

		[Fact]
		public void ServerDown_ShowsTheConnectWindowInTheChosenLanguage()
		{
			string screen = Support.RunPlayer(Support.TempFolder(), "--server 127.0.0.1:" + Support.ClosedPort(),
				"wait 8\nscreen\nclick UILoginLocalization.SetRU\nwait 1\nscreen\nquit\n");

			string[] screens = screen.Split(new[] { "> screen" }, StringSplitOptions.None);
			Assert.Contains("[UIConnectWindow]", screens[1]);
			Assert.Contains("labelTitle: No connection", screens[1]);
			Assert.Contains("labelTitle: Нет соединения", screens[2]);
		}

		[Fact]
		public void NewerServedVersion_ShowsTheNewVersionPanel()
		{
			string data = Support.TempFolder();
			using (GameServer.GameServer servers = Program.StartServers(null, data))
			{
				servers.Version = "9.0.1";
				Program.StartGame(data, "p3", "Pilot");

				Assert.True(EngineHost.RunUntil(() => Commands.Screen().Contains("panelNewVersion"), 10), Commands.Screen());
				Assert.Contains("(9.0.1)", Commands.Screen());
				// Its button, labelled in English, opens the store page.
				Assert.Contains("labelBtnDownload: Update", Commands.Screen());
				GameObject.Find("buttonDownload").SendMessage("OnClick");
				Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.cyronor.tunerlife", File.ReadAllText(Path.Combine(data, "player.log")));
			}
		}

		private static int sFadeCallbacks;

		private static void CountFadeCallback()
		{
			sFadeCallbacks++;
		}

		[Fact]
		public void LoaderFade_RunsAStaticMethodsCallback()
		{
			string data = Support.TempFolder();
			using (Program.StartServers(null, data))
			{
				Program.StartGame(data, "p5", "Pilot");
				Assert.True(EngineHost.RunUntil(() => Commands.Screen().Contains("labelMoneyRUR"), 30), Commands.Screen());

				GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeShow, (Action)CountFadeCallback);
				Assert.True(EngineHost.RunUntil(() => sFadeCallbacks == 1, 5));
			}
		}

		/// <summary>Runs MainApp's pick over a server list and returns the server it took.</summary>
		private static ServerParameters Pick(string list)
		{
			string file = Path.Combine(Support.TempFolder(), "servers.json");
			File.WriteAllText(file, list);
			MainApp app = null;
			EngineHost.Construct(() => {
				app = new GameObject("MainApp").AddComponent<MainApp>();
				app.bgRace = new GameObject("bgRace");
			});
			ServerParameters picked = new ServerParameters();
			typeof(MainApp).GetField("mServerParameters", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, picked);
			IEnumerator load = (IEnumerator)typeof(MainApp).GetMethod("LoadServerList", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(app, new object[] { new Uri(file).AbsoluteUri });
			app.StartCoroutine(load);
			Assert.True(EngineHost.RunUntil(() => picked.Port > 0, 5));
			EngineHost.Quit();
			return picked;
		}

		[Fact]
		public void ServerListPick_FollowsTheLoadOfTheServers()
		{
			// Little load in all: any server.
			Assert.Contains(Pick("[{\"host\":\"a\",\"port\":1,\"cnt\":1},{\"host\":\"b\",\"port\":2},{\"host\":\"c\",\"port\":3,\"cnt\":0}]").Host, "abc");
			// More than two servers: the first with at most half an even share; its IPv6 host loses what follows a '/'.
			ServerParameters quiet = Pick("[{\"host\":\"a\",\"port\":1,\"cnt\":40},{\"host\":\"b\",\"port\":2,\"cnt\":5,\"host6\":\"fe80::1/64\",\"port6\":\"7\"},{\"host\":\"c\",\"port\":3,\"cnt\":55}]");
			Assert.Equal("b", quiet.Host);
			Assert.Equal("fe80::1", quiet.Host6);
			Assert.Equal(7, quiet.Port6);
			// Otherwise a draw weighted against the load: a full server is never drawn next to an idle one.
			Assert.Equal("b", Pick("[{\"host\":\"a\",\"port\":1,\"cnt\":100},{\"host\":\"b\",\"port\":2,\"cnt\":0}]").Host);
		}
	}
}
