using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>A player who has bought the first car, kept in a data folder that each test copies.</summary>
	public class PlayerWithCar
	{
		public readonly string Data = Support.TempFolder();
		/// <summary>The copy the last Play played in.</summary>
		public string LastData;

		public PlayerWithCar()
		{
			Support.RunPlayer(Data, "", "wait 8\nclick UIDailyBonus.Hide\nclick UICarsListItem#1.Select\nclick UICarShopCarInfo.Buy\nclick UICarShopWindowBuy.Buy\nwait 1\nquit\n");
		}

		/// <summary>Plays the commands from a copy of the player, its account first changed, started with the options; returns the screens shown.</summary>
		public string[] Play(Action<JsonObject> change, string commands, string options = "")
		{
			string data = LastData = Support.TempFolder();
			foreach (string file in Directory.GetFiles(Data))
				File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
			string path = Path.Combine(data, "server.json");
			JsonNode state = JsonNode.Parse(File.ReadAllText(path));
			change(state["Accounts"][0].AsObject());
			File.WriteAllText(path, state.ToJsonString());
			string output = Support.RunPlayer(data, options, "wait 8\n" + commands + "quit\n");
			return Support.Screens(output);
		}
	}

	/// <summary>Races, played from the garage with the first car.</summary>
	public class RaceTests : IClassFixture<PlayerWithCar>
	{
		private const string QuickRace = "click UIBottomPanel.Race\nwait 1\nclick UIRaceMenu.StartRace\n";
		private readonly PlayerWithCar mPlayer;

		public RaceTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		internal static float Seconds(string window, string label)
		{
			return float.Parse(Regex.Match(window, label + @": ([\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>An inventory of the one gadget.</summary>
		private static JsonNode Inventory(int id, string stringId)
		{
			return JsonNode.Parse("[{ \"id\": " + id + ", \"itemid\": " + id + ", \"stringID\": \"" + stringId + "\", \"name\": \"\", \"note\": \"\", \"attrs\": { \"priceRU\": 0, \"priceEU\": 0, \"onSale\": false } }]");
		}

		[Fact]
		public void QuickRace_AgainstTheBot_TheFasterWinsTheBetLessTheCommission()
		{
			// A second nitro bought is kept beside the first.
			string[] screens = mPlayer.Play(account => { account["Inventory"] = Inventory(503, "gadget_nitro"); account["Races"] = 9; },
				"click UIGadgets.Select_Nos\nwait 1\nclick UIGadgetWindow.Buy\nwait 2\n" + QuickRace + "wait 9\nclick ThrottlePedal.OnButtonDown\nwait 22\nscreen\nclick ResultWindow.FillPreresults\nscreen\nclick RaceScene.BackToGarage\nwait 4\nscreen\n");
			string result = Window(screens[0], "ResultWindow");
			// The nitro fired with the throttle is used up, one of the two.
			Assert.Contains("ResultsLeftNosSign: nitro", result);
			Assert.Contains("buttons: gadget_nitro", Window(screens[2], "UIGadgets"));
			Assert.Single(JsonNode.Parse(File.ReadAllText(Path.Combine(mPlayer.LastData, "server.json")))["Accounts"][0]["Inventory"].AsArray());
			// The tenth race reaches the races badge.
			Assert.Contains("imgSelectedBadge: badge_races", Window(screens[0], "UIDialogWindow + AchievementReachedWindow"));
			Assert.Contains("ResultsRightUsernameLabel: Rookie", result);
			Assert.Contains("ResultsLeftComissionLabel: -10%", result);
			// The player's 0-100 time comes from the car's power and mass, and shows in mph here.
			Assert.Matches(@"ResultsLeftAccelerationLabel: 0-60 mph: [\d.]+ s", result);
			// The local pre-results show the same time, in seconds.
			Assert.Contains(Regex.Match(result, "ResultsLeftAccelerationLabel: .*").Value, Window(screens[1], "ResultWindow"));
			bool won = Seconds(result, "ResultsLeftTimeValueLabel") < Seconds(result, "ResultsRightTimeValueLabel");
			Assert.Equal(won, result.Contains("ResultsLeftVictoryLabel: Winner"));
			Assert.Equal(!won, result.Contains("ResultsRightVictoryLabel: Winner"));
			Assert.Contains("ResultsLeftRurValueLabel: " + (won ? "+" : "-") + "100", result);
			Assert.Contains("labelMoneyRUR: " + (won ? "30,590" : "30,400") + " RUB", Window(screens[2], "UITopPanelLeft"));
			Assert.Contains("labelEnergy: 90%", Window(screens[2], "UITopPanelLeft"));
		}

		[Fact]
		public void RaceThatCantRun_GoesBackToTheGarage_WithItsMessageOrTheEnergyWindow()
		{
			string[] screens = mPlayer.Play(account => { account["MoneyRU"] = 50; account["Energy"] = 5; },
				QuickRace + "wait 4\nscreen\nclick NotEnoughEnergyWindow.BuyCoffee\nwait 1\nscreen\nclick UIGadgetWindow.Hide\n" + QuickRace + "wait 4\nscreen\n"
				+ "click NotEnoughEnergyWindow.BuyCoffee\nwait 1\nclick UIGadgetWindow.Buy\nwait 2\nscreen\n");
			Assert.Contains("NotEnoughEnergyWindow]\n  buttons: buttonBuyCoffee, buttonAskFriend", screens[0]);
			Assert.Contains("[UIBottomPanel]", screens[0]);
			Assert.Contains("labelTitle: Coffee", Window(screens[1], "UIGadgetWindow"));
			// The garage the window was shown in goes with the next scene load: its windows are not doubled.
			Assert.Contains("NotEnoughEnergyWindow]", screens[2]);
			Assert.Single(Regex.Matches(screens[2], @"\[UIBottomPanel\]"));
			// The coffee fills the energy.
			Assert.Contains("labelEnergy: 100%", Window(screens[3], "UITopPanelLeft"));

			// A free race stopped while it waits for an opponent takes nothing.
			screens = mPlayer.Play(account => account["MoneyRU"] = 50, QuickRace + "wait 4\nscreen\nclick UIMessageWindow.Hide\n"
				+ "click UIBottomPanel.Race\nwait 1\nclick UIRaceBetListItem#7.Select\nclick UIRaceMenu.StartRace\nwait 2\nclick RaceScene.Stop\nwait 4\nscreen\n");
			Assert.Contains("labelMessage: Not enough money.", Window(screens[0], "UIMessageWindow"));
			Assert.Contains("labelMoneyRUR: 50 RUB", Window(screens[0], "UITopPanelLeft"));
			Assert.Contains("labelEnergy: 100%", Window(screens[1], "UITopPanelLeft"));
			Assert.DoesNotContain("[RaceScene]", screens[1]);
		}

		[Fact]
		public void Championship_WonPaysTheMedalAndShowsItOnTheMap()
		{
			string[] screens = mPlayer.Play(account => account["Inventory"] = Inventory(502, "gadget_fuel"), "click UIBottomPanel.Race\nwait 1\nclick UIRaceMenu.Championship\nwait 2\n"
				+ "click RaceMapItem#1.OnButtonClick\nwait 1\nscreen\nclick RaceMapPointWindow.OnBtnRaceClick\nwait 0.5\nclick ThrottlePedal.OnButtonDown\nwait 22\nscreen\n"
				+ "click RaceScene.BackToGarage\nwait 4\nclick UIBottomPanel.Race\nwait 1\nclick UIRaceMenu.Championship\nwait 2\nscreen\n"
				+ "click RaceMapItem#2.OnButtonClick\nwait 1\nclick RaceMapPointWindow.OnBtnRaceClick\nwait 2\nscreen\n");
			Assert.Contains("labelSilverReward: 3,000 / RUB", Window(screens[0], "UIDialogWindow + RaceMapPointWindow"));
			string result = Window(screens[1], "ResultWindow");
			Assert.Contains("ChampionshipWinRewardValue: 2\n", result);
			Assert.Contains("shown: ChampionshipWinContainer", result);
			// The fuel raises the car's power, to a gold medal: 70 hp finishes at 79 mph, for silver.
			Assert.Contains("ResultsLeftFuelSign: fuel", result);
			Assert.Contains("ResultsLeftCarInfoLabel: Volna 21 / 84 hp", result);
			Assert.True(Seconds(result, "ResultsLeftSpeedValueLabel") > 82);
			Assert.Contains("track1.MedalGold", Window(screens[2], "UIDialogWindow + RaceMapWindow"));
			Assert.Contains("labelMoneyEUR: 32 EUR", Window(screens[2], "UITopPanelLeft"));
			// Won, the player is asked for a rating back in the garage.
			Assert.Contains("[UIDialogWindow + RateGameWindow]", screens[2]);
			// Used up, the fuel no longer keeps the player off the Airfield, where it is not allowed; its power is not limited.
			Assert.Contains("[RaceScene]", screens[3]);
		}
	}
}
