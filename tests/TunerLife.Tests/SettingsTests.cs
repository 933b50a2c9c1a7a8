/*
 * Runs the game player as its own process on scripted commands and checks the screens it prints
 * and the server.json it leaves in its data folder. The tutorial test uses a new folder of its own
 * and starts the player in it twice with the same --user-id, so the second start picks up the
 * TutorialStage the first one saved. The other two tests share the PlayerWithCar fixture, whose
 * Play copies the fixture's folder, changes the account and records the copy in LastData; the
 * settings test then starts the player again on that copy to see what was kept.
 */
using System;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>The tutorial, the settings and the come-back money.</summary>
	public class SettingsTests : IClassFixture<PlayerWithCar>
	{
		private readonly PlayerWithCar mPlayer;

		public SettingsTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		[Fact]
		public void Tutorial_ANewPlayersCarShopSteps_InOrder_ResumedAtTheNextStart()
		{
			// A fresh folder rather than the fixture, because the tutorial belongs to a new player
			// with no car; the same folder is used again for the second start.
			string data = Support.TempFolder();
			// Each tap moves the tutorial on by one step, so the three screens show the first
			// three steps.
			string[] screens = Support.Screens(Support.RunPlayer(data, "--user-id tutor", "wait 8\nclick UIDailyBonus.Hide\nwait 1\nscreen\n"
				+ "wait 2\ntap\nwait 1\nscreen\nwait 2\ntap\nwait 1\nscreen\nquit\n"));
			Assert.Contains("Label: Hi, racer! Welcome to TunerLife.", Window(screens[0], "UITutorialPanel"));
			Assert.Contains("Label: Up here are your money, level and energy.", Window(screens[1], "UITutorialPanel"));
			Assert.Contains("TutorialArrow(Clone): tutorial_arrow", Window(screens[1], "UITopPanelLeft"));
			Assert.Contains("Label: First you need a car. Let's buy one!", Window(screens[2], "UITutorialPanel"));
			Assert.DoesNotContain("tutorial_arrow", Window(screens[2], "UITopPanelLeft"));
			// Three steps shown leave the car-shop stage at 3, which is where the next start
			// resumes.
			Assert.Equal(3, Support.Accounts(data)[0].GetProperty("TutorialStage").GetProperty("carshop").GetInt32());

			// The next start goes on with the step after the last one shown: the arrow at the buy button; a car
			// bought, the car shop shows the step after the arrow.
			screens = Support.Screens(Support.RunPlayer(data, "--user-id tutor", "wait 8\nscreen\nclick UICarsListItem#1.Select\nclick UICarShopCarInfo.Buy\n"
				+ "click UICarShopWindowBuy.Buy\nwait 1\nclick UICarShopWindowBuyed.Hide\nwait 3\ntap\nwait 1\nclick UIBottomPanel.SelectCarShop\nwait 3\nscreen\nquit\n"));
			Assert.Contains("TutorialArrow(Clone): tutorial_arrow", Window(screens[0], "UICarShopCarInfo"));
			Assert.DoesNotContain("[UITutorialPanel]", screens[0]);
			Assert.Contains("Label: Pick a car you like and press Buy.", Window(screens[1], "UITutorialPanel"));
		}

		[Fact]
		public void Settings_SoundOffKeptAtTheNextStart_LogoutGoesToTheLoginScreen()
		{
			// An empty change keeps the account as the fixture saved it; the sound is switched
			// before Logout so the new setting is stored in the copy.
			string[] screens = mPlayer.Play(account => { }, "click UITopPanelRight.RadioShow\nwait 1\nscreen\nclick SettingsWindow.SoundOn\nclick SettingsWindow.Logout\nwait 1.5\nscreen\n");
			Assert.DoesNotContain("buttonSoundOff", Window(screens[0], "SettingsWindow"));
			Assert.DoesNotContain("preloader", Window(screens[0], "SettingsWindow"));
			Assert.Contains("[UILogin + UILoginLocalization]", screens[1]);
			Assert.DoesNotContain("[UITopPanelLeft]", screens[1]);

			// Run on LastData, the copy just played in, and with no options, so the settings saved
			// by the first run are the ones loaded.
			string screen = Support.Screens(Support.RunPlayer(mPlayer.LastData, "", "wait 9\nclick UITopPanelRight.RadioShow\nwait 1\nscreen\nquit\n"))[0];
			Assert.Contains("shown: buttonSoundOff", Window(screen, "SettingsWindow"));
		}

		[Fact]
		public void ComebackMoney_AfterADayAway_ShownInTheGarageAndCredited()
		{
			// A last login two days back is more than a day away; the garage is left for styling
			// and entered again before the screen is taken.
			string[] screens = mPlayer.Play(account => account["LastLogin"] = DateTime.UtcNow.AddDays(-2),
				"click UIBottomPanel.SelectStyling\nwait 2\nclick UIBottomPanel.SelectGarage\nwait 2\nscreen\n");
			string window = Window(screens[0], "UIComebackWindow");
			Assert.Contains("labelBonusRUR: 2,000 RUB", window);
			Assert.Contains("labelBonusEUR: 1 EUR", window);
			// The balance shown already includes the 2,000 RUB bonus, so the bonus is credited and
			// not only shown.
			Assert.Contains("labelMoneyRUR: 37,500 RUB", Window(screens[0], "UITopPanelLeft"));
		}
	}
}
