using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>The party's boards and the slot machine, played from the garage with the first car.</summary>
	public class PartyTests : IClassFixture<PlayerWithCar>
	{
		private readonly PlayerWithCar mPlayer;

		public PartyTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		/// <summary>Another kept player, made from the player's account.</summary>
		private static void AddPlayer(JsonObject account, int id, string name, int elo)
		{
			JsonArray accounts = (JsonArray)account.Parent;
			JsonObject other = account.DeepClone().AsObject();
			other["Id"] = id;
			other["Name"] = name;
			other["NetworkId"] = name;
			other["Info"] = null;
			other["Elo"] = elo;
			accounts.Add(other);
		}

		[Fact]
		public void Party_TheBoardHoldsTheKeptPlayersInOrder_ThePlayerPlacedAmongThem()
		{
			// Today the player gained 3 reputation and 50 EUR, Ann and Bob 7 and 1 reputation.
			string[] screens = mPlayer.Play(account => {
					account["GainsDay"] = DateTime.UtcNow.Date;
					AddPlayer(account, 2001, "Ann", 1200);
					AddPlayer(account, 2002, "Bob", 900);
					account["ReputationToday"] = 3;
					account["EuroToday"] = 50;
					account.Parent[1]["ReputationToday"] = 7;
					account.Parent[2]["ReputationToday"] = 1;
				},
				"click UIBottomPanel.SelectParty\nwait 6\nscreen\n");
			string party = Window(screens[0], "UIParty");
			Assert.Contains("labelTitle: Best rating", party);
			int ann = party.IndexOf("labelName: Ann", StringComparison.Ordinal);
			int player = party.IndexOf("label: 1000\n", StringComparison.Ordinal);
			int bob = party.IndexOf("labelName: Bob", StringComparison.Ordinal);
			Assert.True(ann >= 0 && ann < party.IndexOf("label: 1200\n", StringComparison.Ordinal) && ann < player && player < bob, party);
			// "Best today" ranks by the reputation gained today, the player once among them.
			Assert.Matches("label: 7\n.*\n.*\n  label: 3\n.*\n.*\n  label: 1\n", party);
			Assert.Single(Regex.Matches(party, "label: 3\n"));
		}

		/// <summary>The money the top panel shows.</summary>
		private static int Money(string screen, string currency)
		{
			return int.Parse(Regex.Match(Window(screen, "UITopPanelLeft"), "labelMoney" + currency + @": ([\d,]+)").Groups[1].Value, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
		}

		/// <summary>The money the roll's win window shows as won, in that currency (RUB or EUR).</summary>
		private static int Won(string screen, string currency)
		{
			Match prize = Regex.Match(screen, @"\[UILotteryWinWindow\]\n  labelPrice: (\d+) " + currency + "\n");
			return prize.Success ? int.Parse(prize.Groups[1].Value) : 0;
		}

		[Fact]
		public void SlotMachine_TheFreeTurnOnceThenPaidTurns_StakesTakenAndPrizesCredited()
		{
			string roll = "wait 5\nscreen\nclick UILotteryWinWindow.OnButtonCloseClick\nwait 1\n";
			string[] screens = mPlayer.Play(account => { }, "click UIBottomPanel.SelectLottery\nwait 2\nclick UILotteryWinnersButton.Select\nwait 1\nscreen\n"
				+ "click UIWinnersWindow.Hide\nclick UILottery.Lever2\n" + roll + "click UILottery.Lever2\n" + roll + "click UILottery.Lever1\n" + roll);
			// Before anyone has won big there is no super winner.
			Assert.DoesNotContain("labelName", Window(screens[0], "UIWinnersWindow"));
			Assert.Contains("labelLever2: Free spin", Window(screens[0], "UILottery"));
			Assert.Contains("labelLever2: Spin for RUB", Window(screens[1], "UILottery"));
			int[] stakeRU = { 0, 10000, 0 };
			int[] stakeEU = { 0, 0, 1 };
			for (int i = 1; i <= 3; i++)
			{
				Assert.Equal(Money(screens[i - 1], "RUR") - stakeRU[i - 1] + Won(screens[i], "RUB"), Money(screens[i], "RUR"));
				Assert.Equal(Money(screens[i - 1], "EUR") - stakeEU[i - 1] + Won(screens[i], "EUR"), Money(screens[i], "EUR"));
			}
		}
	}
}
