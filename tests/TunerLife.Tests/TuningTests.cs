/*
 * Each test plays a new player from its first start with one command script, with no fixture
 * shared between tests. Garage buys the first car and closes the purchase window; UnderHood goes
 * on from there to the under-hood view. The screens from each script are then checked. The money
 * checks all start from 30 EUR: coffee 1 EUR leaves 29, two chips at 3 EUR leave 24, and the 10
 * EUR rev step leaves 20.
 */
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>The gadgets and the tuning under the hood, played from a first start with the first car bought.</summary>
	public class TuningTests
	{
		/// <summary>
		/// With no car, the first start opens the car shop, so the first list item is the car that
		/// gets bought.
		/// </summary>
		private const string Garage = "click UICarsListItem#1.Select\nclick UICarShopCarInfo.Buy\nclick UICarShopWindowBuy.Buy\nwait 1\nclick UICarShopWindowBuyed.Hide\nwait 2\n";
		/// <summary>
		/// The wait gives the under-hood view time to load before any tuning command runs.
		/// </summary>
		private const string UnderHood = Garage + "click GarageScene.SetUnderhood\nwait 3\n";

		[Fact]
		public void Gadget_BoughtShowsOnTheBarAndTakesItsPrice()
		{
			// The first screen is taken before anything is bought, to show that the gadget bar is
			// hidden while the player owns no gadget.
			string[] screens = Play(Garage + "screen\nclick UIGadgets.Select_Coffee\nwait 1\nscreen\nclick UIGadgetWindow.Buy\nwait 2\nscreen\n");
			Assert.DoesNotContain("[UIGadgets]", screens[0]);
			string window = Window(screens[1], "UIGadgetWindow");
			Assert.Contains("labelTitle: Coffee", window);
			Assert.Contains("labelPrice: [01bdfe]1 EUR", window);
			Assert.Contains("icon: Icons/Gadgets/gadget_coffee", window);
			Assert.Contains("buttons: gadget_coffee\n", Window(screens[2], "UIGadgets"));
			Assert.Contains("labelMoneyEUR: 29 EUR", Window(screens[2], "UITopPanelLeft"));
			// A gadget purchase must not open the car-bought window.
			Assert.DoesNotContain("[UICarShopWindowBuyed]", screens[2]);
		}

		[Fact]
		public void Chip_RaisesTheTorqueUpToItsMaximumAtTheSalePrice_RevertResetsIt()
		{
			// One chip step: press Chip, confirm in the dialog, then wait for the server to
			// answer.
			string chip = "click UIECU.Chip\nclick UIDialogWindow.Yes\nwait 2\n";
			// The chip is applied twice, then reverted, with a screen after each stage.
			string[] screens = Play(UnderHood + "screen\n" + chip + chip + "screen\nclick UIECU.Revert\nclick UIDialogWindow.Yes\nwait 2\nscreen\n");
			string before = Window(screens[0], "UIECU");
			Assert.Contains("labelPrice: 3 EUR", before);
			Assert.Contains("buttons: buttonApply\n", before);
			Assert.Contains("bar1: 0 % filled", before);
			Assert.Contains("bar2: 40 % filled", before);
			string chipped = Window(screens[1], "UIECU");
			Assert.Contains("buttons: buttonRevert\n", chipped);
			Assert.Contains("bar1: 40 % filled", chipped);
			// Both chips are charged: 30 − 2 × 3 = 24 EUR.
			Assert.Contains("labelMoneyEUR: 24 EUR", Window(screens[1], "UITopPanelLeft"));
			Assert.Contains("bar1: 0 % filled", Window(screens[2], "UIECU"));
			// Revert puts the torque bar back to 0 but refunds nothing: the balance stays at 24
			// EUR.
			Assert.Contains("labelMoneyEUR: 24 EUR", Window(screens[2], "UITopPanelLeft"));
		}

		[Fact]
		public void RevLimiter_BuysTheFirstLockedStepThenSelectsIt()
		{
			// The throttle pressed until the race takes it, at the start.
			string throttle = string.Concat(System.Linq.Enumerable.Repeat("click ThrottlePedal.OnButtonDown\nwait 0.2\n", 40));
			// Buy on the third item opens a price dialog (screen 1); Yes buys the step and Select
			// with Yes makes it current; the car then goes to a quick race.
			string[] screens = Play(UnderHood + "screen\nclick UIRPMItem#3.Buy\nscreen\nclick UIDialogWindow.Yes\nwait 2\nscreen\n"
				+ "click UIRPMItem#3.Select\nclick UIDialogWindow.Yes\nwait 2\nscreen\n"
				+ "click GarageScene.SetFront\nwait 2\nclick UIBottomPanel.Race\nwait 1\nclick UIRaceMenu.StartRace\nwait 5\n" + throttle + "wait 20\nscreen\n");
			string before = Window(screens[0], "UIRPM");
			Assert.Contains("labelRPM: 7000\n  labelPrice: 10 EUR", before);
			Assert.Contains("buttons: itemButton, itemLock\n", before);
			Assert.Contains("bar: 25 % filled", before);
			Assert.Contains("labelPrice: [01bdfe]10 EUR", Window(screens[1], "UIDialogWindow"));
			Assert.Contains("labelRPM: 7000\n  labelRPM: 8000", Window(screens[2], "UIRPM"));
			// 30 − 10 = 20 EUR after the step is bought.
			Assert.Contains("labelMoneyEUR: 20 EUR", Window(screens[2], "UITopPanelLeft"));
			string selected = Window(screens[3], "UIRPM");
			// Selecting the bought step moves the bar from 25 to 41 percent.
			Assert.Contains("bar: 41 % filled", selected);
			Assert.Contains("2.checkMark", selected);
			// The higher rev limit gives more power: the car untuned runs the quarter mile in 17.1 s or more.
			Assert.InRange(RaceTests.Seconds(Window(screens[4], "ResultWindow"), "ResultsLeftTimeValueLabel"), 15f, 16.9f);
		}

		[Fact]
		public void Gear_DraggedSetsTheTopSpeedOnYes_NoPutsItBack()
		{
			// Setting the handle to −50 stands for a drag of the gear, which asks for confirmation
			// in a Top speed dialog.
			string drag = "set UIGear.heandler -50\n";
			// The first drag is answered No, the second Yes; leaving the hood and coming back
			// reloads the view, so 82 mph there shows that the new value was kept.
			string[] screens = Play(UnderHood + "screen\n" + drag + "screen\nclick UIDialogWindow.No\nwait 1\nscreen\n"
				+ drag + "click UIDialogWindow.Yes\nwait 2\nclick GarageScene.SetFront\nwait 3\nclick GarageScene.SetUnderhood\nwait 3\nscreen\n");
			Assert.Contains("labelSpeed: 86 mph", Window(screens[0], "UIGear"));
			Assert.Contains("labelSpeed: 82 mph", Window(screens[1], "UIGear"));
			Assert.Contains("labelTitle: Top speed", Window(screens[1], "UIDialogWindow"));
			Assert.Contains("labelSpeed: 86 mph", Window(screens[2], "UIGear"));
			Assert.Contains("labelSpeed: 82 mph", Window(screens[3], "UIGear"));
		}
	}
}
