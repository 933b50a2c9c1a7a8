/*
 * Plays scripted sessions of the game client from a fresh data folder and checks the text screens
 * it prints. Play adds the start-up steps before the commands and quit after them. Buy and Unlock
 * build the click sequence for one car row. Window cuts one window's block out of a screen, and
 * ChatTests uses it through a static import.
 */
using System;
using System.Linq;
using Xunit;

namespace TunerLife.Tests
{
	/// <summary>The garage and the car shop, played as a player plays them: a first start of the
	/// player, the daily bonus closed, the commands typed.</summary>
	public class GarageTests
	{
		/// <summary>
		/// Every script waits for the first start to load and closes the daily bonus before its own
		/// commands.
		/// </summary>
		private const string Start = "wait 8\nclick UIDailyBonus.Hide\n";

		/// <summary>Plays the commands from a first start; returns the screens shown, in order.</summary>
		internal static string[] Play(string commands)
		{
			// A new temporary folder on each call makes each test a new player, with no cars and
			// the starting money.
			string output = Support.RunPlayer(Support.TempFolder(), "", Start + commands + "quit\n");
			return Support.Screens(output);
		}

		private static string Buy(int row)
		{
			// Opens the shop, selects the row, presses Buy and confirms in the buy window, then
			// waits for the purchase to settle.
			return "click UIBottomPanel.SelectCarShop\nwait 1\nclick UICarsListItem#" + row + ".Select\nclick UICarShopCarInfo.Buy\nclick UICarShopWindowBuy.Buy\nwait 1\n";
		}

		private static string Unlock(int row)
		{
			return "click UICarsListItem#" + row + ".Select\nclick UICarShopCarInfo.Unlock\nclick UICarShopWindowUnlock.Unlock\nwait 1\n";
		}

		/// <summary>
		/// A screen is a run of blocks, each headed by a line "[Name]". A block runs from its
		/// header to the next newline followed by "[", or to the end of the screen. For
		/// "[A]\nx\n[B]\ny" and the name A, the result is "[A]\nx". A window that is not shown
		/// fails the test, and the message holds the whole screen.
		/// </summary>
		internal static string Window(string screen, string name)
		{
			int start = screen.IndexOf("[" + name + "]", StringComparison.Ordinal);
			Assert.True(start >= 0, name + " is not shown:\n" + screen);
			// start + 1 skips the window's own header, so the search finds the next header.
			int end = screen.IndexOf("\n[", start + 1, StringComparison.Ordinal);
			return end < 0 ? screen.Substring(start) : screen.Substring(start, end - start);
		}

		[Fact]
		public void BuyCar_ShowsTheBoughtWindowThenTheGarageWithTheCarAndItsHood()
		{
			string[] screens = Play("click UICarsListItem#1.Select\nclick UICarShopCarInfo.Buy\nscreen\nclick UICarShopWindowBuy.Buy\nwait 1\nscreen\n"
				+ "click UICarShopWindowBuyed.Hide\nwait 2\nscreen\n"
				+ "click GarageScene.SetUnderhood\nwait 2\nscreen\nclick GarageScene.SetFront\nwait 2\nscreen\n"
				+ "click GarageScene.SetUnderhood\nwait 2\nscreen\nclick GarageScene.SetFront\nwait 2\nscreen\n");
			Assert.Contains("labelPrice: 15,000 RUB", Window(screens[0], "UICarShopWindowBuy"));
			Assert.Contains("labelMessage1: You bought Volna 21. / Reputation +10", Window(screens[1], "UICarShopWindowBuyed"));
			Assert.Contains("labelValue: -15000", Window(screens[1], "UIBubbles"));
			// The 15,000 RUB price leaves 35,500, so the new player starts with 50,500 RUB.
			Assert.Contains("labelMoneyRUR: 35,500 RUB", Window(screens[1], "UITopPanelLeft"));
			Assert.Contains("labelReputation: 10 / 3700", Window(screens[1], "UITopPanelLeft"));

			Assert.Contains("on: buttonGarage", Window(screens[2], "UIBottomPanel"));
			Assert.Contains("labelCarName: Volna 21", Window(screens[2], "UITopPanelLeft"));
			Assert.Contains("textureCar: close1.png", Window(screens[2], "GarageScene"));
			Assert.DoesNotContain("[LoaderFade]", screens[2]);
			// The hood opens onto the view under it and closes again, more than once.
			for (int i = 3; i < 7; i += 2)
			{
				Assert.Contains("textureCar: under1.png", Window(screens[i], "GarageScene"));
				Assert.Contains("textureCar: close1.png", Window(screens[i + 1], "GarageScene"));
			}
		}

		[Fact]
		public void BottomBar_GoesToEachSectionWithItsToggleLit()
		{
			string[] sections = { "Styling", "PartsShop", "Party", "Lottery", "Chat", "CarShop", "Garage" };
			string[] screens = Play(Buy(1) + "click UICarShopWindowBuyed.Hide\nwait 2\n"
				+ string.Concat(sections.Select(section => "click UIBottomPanel.Select" + section + "\nwait 2\nscreen\n"))
				+ "click UIBottomPanel.PDA\nclick UIBottomPanel.Race\n");
			for (int i = 0; i < sections.Length; i++)
			{
				// The trailing newline makes the match exact, so a lit toggle whose name only
				// starts with the expected one can't pass.
				Assert.Contains("on: button" + sections[i] + "\n", Window(screens[i], "UIBottomPanel"));
				Assert.DoesNotContain("[LoaderFade]", screens[i]);
			}
			Assert.Contains("side1.png", Window(screens[0], "GarageScene"));
			Assert.Contains("[UICarShopCarsList]", screens[5]);
		}

		[Fact]
		public void UnlockCar_ShowsBuyAndDropsTheLockOverlay()
		{
			string[] screens = Play("click UICarsListItem#2.Select\nscreen\nclick UICarShopCarInfo.Unlock\nscreen\n"
				+ "click UICarShopWindowUnlock.Unlock\nwait 1\nclick UICarsListItem#1.Select\nclick UICarsListItem#2.Select\nscreen\n");
			Assert.Contains("buttons: buttonUnlock", Window(screens[0], "UICarShopCarInfo"));
			Assert.Contains("labelInfo: Available from level 3", Window(screens[0], "UICarShopLock"));
			Assert.Contains("labelPrice: [01bdfe]10 EUR", Window(screens[1], "UICarShopWindowUnlock"));
			Assert.Contains("buttons: buttonBuy", Window(screens[2], "UICarShopCarInfo"));
			Assert.DoesNotContain("[UICarShopLock]", screens[2]);
			Assert.Contains("labelMoneyEUR: 20 EUR", Window(screens[2], "UITopPanelLeft"));
		}

		[Fact]
		public void TooManyCars_BuysASlotThenTheCar()
		{
			// Buying row 1 a second time, with one car owned, meets a full garage. Closing the
			// message opens a dialog that offers a slot for 5 EUR. The coffee gadget is then
			// bought, and screen 2 checks that this purchase doesn't show the refused car as
			// bought.
			string[] screens = Play(Buy(1) + "click UICarShopWindowBuyed.Hide\nwait 2\n" + Buy(1) + "screen\nclick UIMessageWindow.Hide\nscreen\n"
				+ "click UIDialogWindow.Yes\nwait 1\nclick UIBottomPanel.SelectGarage\nwait 2\nclick UIGadgets.Select_Coffee\nclick UIGadgetWindow.Buy\nwait 2\nscreen\n"
				+ Buy(1) + "screen\n");
			Assert.Contains("Your garage is full", Window(screens[0], "UIMessageWindow"));
			Assert.Contains("labelPrice: [01bdfe]5 EUR", Window(screens[1], "UIDialogWindow"));
			// The refused car is not shown as bought by the next purchase.
			Assert.DoesNotContain("[UICarShopWindowBuyed]", screens[2]);
			Assert.Contains("[UICarShopWindowBuyed]", screens[3]);
			Assert.Contains("labelMoneyEUR: 24 EUR", Window(screens[3], "UITopPanelLeft"));
		}

		[Fact]
		public void ShopErrors_ShowTheirMessages()
		{
			// Row 3 is first tried while row 2 is still locked and fails on its parent. After row
			// 2 is unlocked, 30 EUR less 10 leaves 20, which does not cover the unlock of row 3.
			string[] screens = Play(Unlock(3) + "screen\nclick UIMessageWindow.Hide\n"
				+ Buy(4) + "screen\nclick UIMessageWindow.Hide\n"
				+ Unlock(2) + Unlock(3) + "screen\nclick UIMessageWindow.Hide\nwait 1\nscreen\n");
			// A car whose parent is still locked can't be unlocked.
			Assert.Contains("labelMessage: Unlock the previous car first.", Window(screens[0], "UIMessageWindow"));
			// A car above the player's level that has no unlock is not sold.
			Assert.Contains("labelMessage: Not enough reputation.", Window(screens[1], "UIMessageWindow"));
			// Not enough money: closing the message opens the wallet; nothing was taken.
			Assert.Contains("labelMessage: Not enough money.", Window(screens[2], "UIMessageWindow"));
			Assert.Contains("labelEUR: 20 EUR", Window(screens[3], "UIWallet"));
			// Joining all the screens checks that no failed step ever showed the bought window.
			Assert.DoesNotContain("[UICarShopWindowBuyed]", string.Concat(screens));
		}
	}
}
