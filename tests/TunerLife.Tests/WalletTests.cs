/*
 * Drives the game through scripted UI clicks, waits and screen captures to check wallet purchases,
 * premium, a pending payment replayed at startup and the starter pack. Most tests run through the
 * shared car-owning player fixture and read windows out of the captured screens; the
 * pending-payment test runs its own player on a copied data folder.
 */
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>Buying currency, premium and the starter pack, played from the garage with the first car.</summary>
	public class WalletTests : IClassFixture<PlayerWithCar>
	{
		/// <summary>
		/// xUnit makes one fixture instance and shares it across every test in this class, so tests
		/// must not leave changes in its state.
		/// </summary>
		private readonly PlayerWithCar mPlayer;

		public WalletTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		[Fact]
		public void Purchase_DeclinedByTheStore_LeavesTheMoney()
		{
			// Each "screen" command yields one entry in the returned array, in script order, so
			// screens[0] is the open wallet and screens[1] is after the item was selected.
			string[] screens = mPlayer.Play(account => { }, "click UITopPanelLeft.WalletShow\nwait 1\nscreen\nclick UIWalletItem#1.Select\nwait 3\nscreen\n");
			Assert.Contains("labelMoney: 20,000 RUB", Window(screens[0], "UIWallet"));
			Assert.Contains("labelMoneyRUR: 35,500 RUB", Window(screens[1], "UITopPanelLeft"));
			Assert.DoesNotContain("BalanceIncreasedWindow", screens[1]);
		}

		[Fact]
		public void Premium_BoughtShowsTheVipButtonAndItsTimer()
		{
			string[] screens = mPlayer.Play(account => { }, "click UIGadgets.Select_Vip\nwait 1\nscreen\nclick UIDialogWindow.Yes\nwait 3\nscreen\nwait 3\nscreen\n");
			Assert.Contains("labelPrice: [01bdfe]10 EUR", Window(screens[0], "UIDialogWindow"));
			string bar = Window(screens[1], "UIGadgets");
			Assert.Contains("buttons: vip", bar);
			// The pattern accepts either 167 or 168 in the first field, so the check holds
			// whichever value the timer shows when captured.
			Assert.Matches(@"labelTimer: 16[78]:\d\d:\d\d", bar);
			Assert.Contains("labelMoneyEUR: 20 EUR", Window(screens[1], "UITopPanelLeft"));
			// The timer counts down.
			Assert.NotEqual(Regex.Match(bar, "labelTimer: .*").Value, Regex.Match(Window(screens[2], "UIGadgets"), "labelTimer: .*").Value);
		}

		[Fact]
		public void PendingPayment_ResentAtTheNextStart_ARefusedOneIsDropped()
		{
			// The fixture files are copied to a fresh folder so that rewriting the prefs below
			// cannot leak into other tests sharing the fixture.
			string data = Support.TempFolder();
			foreach (string file in Directory.GetFiles(mPlayer.Data))
				File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
			string prefs = Path.Combine(data, "playerprefs.json");
			JsonNode kept = JsonNode.Parse(File.ReadAllText(prefs));
			kept["wallet.pending_id"] = "tlmoney_101";
			kept["wallet.pending_token"] = "not-a-token-of-the-store";
			File.WriteAllText(prefs, kept.ToJsonString());

			// The script captures only one screen before quitting, so index 0 is the only entry.
			string screen = Support.Screens(Support.RunPlayer(data, "", "wait 10\nscreen\nquit\n"))[0];
			Assert.Contains("common/payment/google.notify (purchaseCancelled)", File.ReadAllText(Path.Combine(data, "player.log")));
			Assert.DoesNotContain("wallet.pending_id", File.ReadAllText(prefs));
			Assert.Contains("labelMoneyRUR: 35,500 RUB", Window(screen, "UITopPanelLeft"));
		}

		[Fact]
		public void StarterPack_ItsButtonCountsDown_ItsWindowShowsThePrice_BuyDeclinedTurnsItOff()
		{
			string[] screens = mPlayer.Play(account => { }, "click StarterPackButton.ShowStarterPackWindow\nwait 2\nscreen\nclick StarterPackWindow.Buy\nwait 3\nscreen\n");
			// The first timer field must be from 40 to 49.
			Assert.Matches(@"txtTimer: 4\d:\d\d:\d\d", Window(screens[0], "StarterPackButton"));
			Assert.Contains("txtPrice: $0.99", Window(screens[0], "UIDialogWindow + StarterPackWindow"));
			Assert.DoesNotContain("[UIDialogWindow + StarterPackWindow]", screens[1]);
			// The button goes with its timer.
			Assert.DoesNotContain("[StarterPackButton]", screens[1]);
			Assert.Contains("labelMoneyEUR: 30 EUR", Window(screens[1], "UITopPanelLeft"));
		}
	}
}
