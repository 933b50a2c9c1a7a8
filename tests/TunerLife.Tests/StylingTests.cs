using System;
using System.IO;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>Paints and graffiti, played from the garage with the first car.</summary>
	public class StylingTests : IClassFixture<PlayerWithCar>
	{
		private readonly PlayerWithCar mPlayer;

		public StylingTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		[Fact]
		public void Paint_CentredPreviewsThenBoughtGoesOnTheCar()
		{
			Func<int, string> choose = n => "click UICenterOnClick#" + n + ".OnClick\nwait 2\nclick UIStylingItem#" + n + ".Select\nclick UIStylingWindow.Buy\nwait 2\nscreen\n";
			string[] screens = mPlayer.Play(account => account["MoneyEU"] = 1, "click UIBottomPanel.SelectStyling\nwait 2\nscreen\n"
				+ choose(3) + "click UIMessageWindow.Hide\n"
				+ "click UICenterOnClick#2.OnClick\nwait 2\nscreen\n"
				+ "click UIStylingItem#2.Select\nwait 1\nscreen\nclick UIStylingWindow.Buy\nwait 2\nclick UIBottomPanel.SelectGarage\nwait 3\nscreen\n"
				+ "click UIBottomPanel.SelectStyling\nwait 2\n" + choose(1) + choose(2));
			Assert.Contains("textureCar: side_w1.png + side1.png", Window(screens[0], "GarageScene"));
			Assert.DoesNotContain("buttons: button", Window(screens[0], "UIStyling"));
			// A paint the player can't pay for is not fitted: the car shows its own again.
			Assert.Contains("labelMessage: Not enough money.", Window(screens[1], "UIMessageWindow"));
			Assert.Contains("textureCar: side_w1.png + side1.png", Window(screens[1], "GarageScene"));
			Assert.Contains("textureCar: side_w1.png + side2.png", Window(screens[2], "GarageScene"));
			Assert.Contains("buttons: button", Window(screens[2], "UIStyling"));
			string window = Window(screens[3], "UIStylingWindow");
			Assert.Contains("labelTitle: Black", window);
			Assert.Contains("labelPrice: 1,000 RUB", window);
			Assert.Contains("textureCar: close2.png", Window(screens[4], "GarageScene"));
			Assert.Contains("labelMoneyRUR: 34,500 RUB", Window(screens[4], "UITopPanelLeft"));
			// Red bought over Black: both show as bought, and Black chosen again goes on without being paid again.
			Assert.Contains("shown: 1000.bought, 1000.bought\n", Window(screens[5], "UIStyling"));
			Assert.Contains("labelMoneyRUR: 33,500 RUB", Window(screens[5], "UITopPanelLeft"));
			Assert.Contains("textureCar: side_w1.png + side2.png", Window(screens[6], "GarageScene"));
			Assert.Contains("labelMoneyRUR: 33,500 RUB", Window(screens[6], "UITopPanelLeft"));
			string log = File.ReadAllText(Path.Combine(mPlayer.LastData, "player.log"));
			Assert.DoesNotContain("garage.install - noSuchItem", log);
			// The carousel refilled after the purchase drops its old items without an error.
			Assert.DoesNotContain("NullReferenceException", log);
		}

		[Fact]
		public void Graffiti_SavedIsHeldByTheServerAndShownInTheGarage_DeletedIsGone()
		{
			string again = "click UIBottomPanel.SelectStyling\nwait 2\nclick UIBottomPanel.SelectGarage\nwait 3\nscreen\n";
			string[] screens = mPlayer.Play(account => { }, "click GarageScene.GraffitiEditShow\nwait 1\nscreen\nclick UIGraffiti.SetColorBlack\nwait 0.1\n"
				+ "set Painter.texture 100\nclick UIGraffiti.Save\nwait 2\n" + again + "click GarageScene.GraffitiEditShow\nwait 1\nclick UIGraffiti.Delete\nwait 2\n" + again);
			Assert.Contains("[UIGraffiti + Painter]", screens[0]);
			// The garage shows the drawing the content server holds, until it is deleted there.
			Assert.Contains("textureGraffiti: 1001_0.png", Window(screens[1], "GarageScene"));
			Assert.DoesNotContain("textureGraffiti", Window(screens[2], "GarageScene"));
			Assert.False(File.Exists(Path.Combine(mPlayer.LastData, "upload", "custom", "0", "1001_0.png")));
		}
	}
}
