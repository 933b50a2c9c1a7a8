/*
 * Tests other players through the client. Most tests use the shared PlayerWithCar fixture, whose
 * account is given a second kept player by AddBob before the script runs. The challenge and
 * live-race tests instead need two running clients. For those, AnnAndBob first creates both
 * accounts on a server that is then disposed. Each test then starts a fresh server from the kept
 * file, runs Ann's client on a task and Bob's on the test thread, and awaits Ann after Bob's run
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static TunerLife.Tests.GarageTests;
using GameServerStandIn = global::TunerLife.GameServer.GameServer;

namespace TunerLife.Tests
{
	/// <summary>Other players: their popup and garage, the profile, the tournament, challenges and the phone's log of them.</summary>
	public class PlayersTests : IClassFixture<PlayerWithCar>
	{
		private readonly PlayerWithCar mPlayer;

		public PlayersTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		/// <summary>Bob, a kept player with the player's car in another colour, the party's king.</summary>
		private static void AddBob(JsonObject account)
		{
			// Bob is a deep clone, so he owns a copy of the player's car; only its colorID
			// changes, which the friend's garage shows as close3.png against the player's
			// close1.png.
			JsonObject bob = account.DeepClone().AsObject();
			bob["Id"] = 2001;
			bob["Name"] = "Bob";
			bob["NetworkId"] = "Bob";
			bob["Info"] = null;
			bob["Reputation"] = 500;
			bob["Cars"][0]["colorID"] = 3;
			// Three wins in a competition started today give Bob the tournament's first row.
			bob["CompetitionWins"] = 3;
			bob["CompetitionStart"] = DateTime.UtcNow.Date;
			((JsonArray)account.Parent).Add(bob);
		}

		[Fact]
		public void Popup_VisitsTheFriendsGarage_TheBottomBarGoesBack()
		{
			// Four dumps: Bob's popup, his garage, the profile window, and the player's garage
			// again after the bottom bar.
			string[] screens = mPlayer.Play(AddBob, "click UIBottomPanel.SelectParty\nwait 5\nclick UIPartyItem#1.Select\nwait 2\nscreen\n"
				+ "click UIPlayerPopup.VisitGarage\nwait 4\nscreen\nclick ShowUserInfoWindow.Show\nwait 2\nscreen\nclick UIBottomPanel.SelectGarage\nwait 4\nscreen\n");
			Assert.Contains("labelName: Bob", Window(screens[0], "UIPlayerPopup"));
			Assert.Contains("textureCar: close3.png", Window(screens[1], "GarageScene"));
			Assert.Contains("shown: friendClose", Window(screens[1], "UIGadgets"));
			Assert.Contains("txtLevel: 1", Window(screens[2], "UIDialogWindow + UserInfoWindow"));
			Assert.Contains("textureCar: close1.png", Window(screens[3], "GarageScene"));
		}

		[Fact]
		public void ChallengeOffline_ItsMessageIsNotShownAgainForALaterError()
		{
			string[] screens = mPlayer.Play(AddBob, "click UIBottomPanel.SelectParty\nwait 5\nclick UIPartyItem#1.Select\nwait 2\nclick UIPlayerPopup.Challenge\nwait 3\n"
				+ "click UIRaceBetListItem#7.Select\nclick UIRaceMenu.StartRace\nwait 3\nscreen\nclick UIMessageWindow.Hide\nwait 4\n"
				+ "click UIBottomPanel.SelectChat\nwait 2\nclick UIChat.Channel 3\nwait 2\nscreen\n");
			// Bob exists only as a kept account with no client connected, so the challenge is
			// answered as offline.
			Assert.Contains("labelMessage: The player is offline.", Window(screens[0], "UIMessageWindow"));
			// The chat's refusal has no message window of its own.
			Assert.Contains("labelStatus: This channel is not open to you.", Window(screens[1], "UIChat"));
			// The offline message was hidden; the chat's later refusal must not bring that window
			// back.
			Assert.DoesNotContain("[UIMessageWindow]", screens[1]);
		}

		[Fact]
		public void Profile_FilledFromBadgeGet_ABadgeShowsItsProgress()
		{
			// Six wins of 12 races show as 50%, and the races badge shows its progress as 12/50.
			string[] screens = mPlayer.Play(account => { account["Races"] = 12; account["Wins"] = 6; },
				"click ShowUserInfoWindow.Show\nwait 2\nclick UserInfoWindowBadgeItem#1.Select\nwait 1\nscreen\n");
			string profile = Window(screens[0], "UIDialogWindow + UserInfoWindow");
			Assert.Contains("txtRacesCount: 12", profile);
			Assert.Contains("txtWinsCount: 50%", profile);
			Assert.Contains("icon_bronze: badge_races_bronze", profile);
			Assert.Contains("txtSelectedBadgeValue: Progress: 12/50", profile);
		}

		[Fact]
		public void Tournament_RowsInWinsOrder_TheViewerPlaced()
		{
			// The player's one win against Bob's three places Bob first and the player second.
			string[] screens = mPlayer.Play(account => { AddBob(account); account["CompetitionWins"] = 1; account["CompetitionStart"] = DateTime.UtcNow.Date; },
				"click UITopPanelRight.ShowTournamentWindow\nwait 3\nscreen\nclick TournamentRatingWindowItem#1.ShowPopUp\nwait 2\nscreen\n"
				+ "click UIDialogWindow.Hide\nwait 2\nscreen\nclick UITopPanelRight.ShowTournamentWindow\nwait 3\nscreen\n");
			string window = Window(screens[0], "UIDialogWindow + TournamentRatingWindow");
			Assert.Contains("labelPlace: 1\n  labelName: Bob \n  labelWins: Wins: 3\n  labelPlace: 2", window);
			Assert.Contains("labelWins: Wins: 1", window);
			Assert.Contains("labelWinnerName: Bob", window);
			Assert.Contains("labelName: Bob", Window(screens[1], "UIPlayerPopup"));
			// Closed, it opens again with its rows.
			Assert.DoesNotContain("TournamentRatingWindow", screens[2]);
			Assert.Contains("labelName: Bob", Window(screens[3], "UIDialogWindow + TournamentRatingWindow"));
		}

		[Fact]
		public void Log_OlderEntriesFetched_DraggedIntoView()
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			string[] screens = mPlayer.Play(account => {
				AddBob(account);
				// Thirty entries, for i from 1 to 30: id 31 - i, dated 60·i seconds ago, value i,
				// from Bob's id 2001. The 30 RUB gift, at i = 30, is the oldest, with id 1; the
				// script fetches more entries and drags the rows to -4800 before the dump.
				account["Log"] = new JsonArray(Enumerable.Range(1, 30).Select(i => (JsonNode)new JsonObject
					{ ["id"] = 31 - i, ["type"] = "giveMoney", ["date"] = now - 60 * i, ["value"] = i, ["other"] = 2001 }).ToArray());
			}, "click UIBottomPanel.PDA\nwait 2\nclick UIPDA.LogPage\nwait 2\nclick UIPDALogPage.More\nwait 2\nset UIPDALogPage.rootRows -4800\nwait 1\nscreen\n");
			Assert.Contains("Bob gave you 30 RUB", Window(screens[0], "UIPDA"));
		}

		private static readonly string[] Users = { " --user-id ann --user-name Ann", " --user-id bob --user-name Bob" };

		/// <summary>Ann and Bob, each with the first car bought on a game server started apart; returns the file that keeps them.</summary>
		private static string AnnAndBob(string[] data)
		{
			string state = Path.Combine(Support.TempFolder(), "server.json");
			// The clients run one after the other, Ann first, each buying the first car; disposing
			// the server leaves the accounts in the state file for the tests to start from.
			using (GameServerStandIn server = Support.StartServer(state))
			{
				for (int i = 0; i < 2; i++)
					Support.RunPlayer(data[i], "--server 127.0.0.1:" + server.Port + Users[i],
						"wait 8\nclick UIDailyBonus.Hide\nclick UICarsListItem#1.Select\nclick UICarShopCarInfo.Buy\nclick UICarShopWindowBuy.Buy\nwait 1\nquit\n");
			}
			return state;
		}

		[Fact]
		public async Task Challenge_RefusedReachesTheChallenger_AcceptedRacesBoth()
		{
			string[] data = { Support.TempFolder(), Support.TempFolder() };
			string state = AnnAndBob(data);
			// Bob is the party's king, so Ann finds him first there.
			JsonNode kept = JsonNode.Parse(File.ReadAllText(state));
			// The second account is Bob's, as Bob registered after Ann.
			kept["Accounts"][1]["Reputation"] = 500;
			File.WriteAllText(state, kept.ToJsonString());

			string challenge = "click UIBottomPanel.SelectParty\nwait 5\nclick UIPartyItem#1.Select\nwait 2\nclick UIPlayerPopup.Challenge\nwait 3\n"
				+ "click UIRaceBetListItem#7.Select\nclick UIRaceMenu.StartRace\nwait 8\n";
			string[] screensA, screensB;
			using (GameServerStandIn server = Support.StartServer(state))
			{
				// Ann challenges, dumps the refusal, hides it, challenges again and races once Bob
				// accepts.
				Task<string> ann = Task.Run(() => Support.RunPlayer(data[0], "--server 127.0.0.1:" + server.Port + Users[0], "wait 8\n" + challenge
					+ "screen\nclick UIMessageWindow.Hide\n" + challenge + "click ThrottlePedal.OnButtonDown\nwait 30\nscreen\nquit\n"));
				Thread.Sleep(1000);
				// Bob's waits are timed to Ann's challenges: after 22 seconds he refuses the
				// first, after 16 more he accepts the second, then races and dumps the race, its
				// results and his phone's log.
				screensB = Support.Screens(Support.RunPlayer(data[1], "--server 127.0.0.1:" + server.Port + Users[1], "wait 22\nscreen\nclick UIDialogWindow.No\n"
					+ "wait 16\nscreen\nclick UIDialogWindow.Yes\nwait 12\nclick ThrottlePedal.OnButtonDown\nwait 13\nscreen\nwait 12\nscreen\n"
					+ "click RaceScene.BackToGarage\nwait 4\nclick UIBottomPanel.PDA\nwait 2\nclick UIPDA.LogPage\nwait 2\nscreen\nquit\n"));
				// Ann's run is awaited inside the using, so the server stays up until both clients
				// finish.
				screensA = Support.Screens(await ann);
			}
			Assert.Contains("Ann challenges you to a race.", Window(screensB[0], "UIDialogWindow"));
			Assert.Contains("labelMessage: The player refused the race.", Window(screensA[0], "UIMessageWindow"));
			Assert.Contains("challenges you to a race.", Window(screensB[1], "UIDialogWindow"));
			Assert.Contains("ResultsRightUsernameLabel: Bob", Window(screensA[1], "ResultWindow"));
			// Ann, who has finished, is at the line on Bob's screen.
			Assert.Contains("labelOpponentDistance: 402", Window(screensB[2], "RaceScene"));
			Assert.Contains("ResultsRightUsernameLabel: Ann", Window(screensB[3], "ResultWindow"));
			// Bob's phone logs both challenges and the race, with Ann's name.
			Assert.Matches("prefRow\\(Clone\\): [\\d.: ]+You lost a race to Ann", Window(screensB[4], "UIPDA"));
			Assert.Contains("Ann challenged you to a race", Window(screensB[4], "UIPDA"));
		}

		[Fact]
		public async Task LiveRace_ARacerWhoQuits_CallsItOffForTheOther()
		{
			string[] data = { Support.TempFolder(), Support.TempFolder() };
			string state = AnnAndBob(data);
			// Both clients start the race; Bob's script quits three seconds later while Ann
			// presses the throttle.
			string race = "wait 8\nclick UIBottomPanel.Race\nwait 1\nclick UIRaceMenu.StartRace\nwait 3\n";
			string[] screens;
			using (GameServerStandIn server = Support.StartServer(state))
			{
				Task<string> ann = Task.Run(() => Support.RunPlayer(data[0], "--server 127.0.0.1:" + server.Port + Users[0], race + "click ThrottlePedal.OnButtonDown\nwait 8\nscreen\nquit\n"));
				Thread.Sleep(1000);
				Support.RunPlayer(data[1], "--server 127.0.0.1:" + server.Port + Users[1], race + "quit\n");
				screens = Support.Screens(await ann);
			}
			// Ann is back in the garage with her stake and energy.
			Assert.DoesNotContain("[RaceScene]", screens[0]);
			// With Bob gone, the race must be called off, leaving Ann in the garage with her money
			// and full energy.
			string panel = Window(screens[0], "UITopPanelLeft");
			Assert.Contains("labelMoneyRUR: 35,500 RUB", panel);
			Assert.Contains("labelEnergy: 100%", panel);
		}
	}
}
