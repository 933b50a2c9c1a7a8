/*
 * Checks the phone screens through the shared PlayerWithCar fixture. Each test gives Play a change
 * to the kept player's account and a script of clicks, waits and screen dumps, then reads the
 * dumped windows with Window. xUnit shares the one fixture across the tests in this class, so each
 * account change is made inside the test's own Play call.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>The phone: news, quests and their completion, the friends' tabs.</summary>
	public class PdaTests : IClassFixture<PlayerWithCar>
	{
		private readonly PlayerWithCar mPlayer;

		public PdaTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		[Fact]
		public void Phone_OpensOnNews_QuestsListed_GroupCheckRefused()
		{
			// The garage's tutorial done, the phone shows its hint.
			string[] screens = mPlayer.Play(account => account["TutorialStage"]["garage"] = 8, "click UIBottomPanel.PDA\nwait 2\nscreen\nclick UIPDA.Quests\nwait 1\nscreen\n"
				+ "click UIPDAQuestTask#2.OnBtnCheckClick\nwait 1\nscreen\n");
			// Three screen dumps: the phone as opened, its quest list, and the answer to checking
			// the second quest, the group one.
			Assert.Contains("Label: Your phone: news, quests and friends.", Window(screens[0], "UITutorialPanel"));
			Assert.Contains("texture: 3.jpg", Window(screens[0], "UINews"));
			Assert.Contains("on: btnNews", Window(screens[0], "UIPDA"));
			string quests = Window(screens[1], "UIPDA");
			Assert.Contains("labelName: Races won 0/3", quests);
			Assert.Contains("labelPrizeRUR: 1,000 RUB", quests);
			Assert.Contains("labelName: Join the group", quests);
			Assert.Contains("labelQuestAmount: 2", quests);
			// Checking the group quest is refused because the kept player has not joined the
			// group.
			Assert.Contains("labelMessage: You are not in this group.", Window(screens[2], "UIMessageWindow"));
		}

		[Fact]
		public void QuestCompletedByARace_ShowsItsWindow_ThePhoneShowsItDone()
		{
			// With two wins already counted for today, the one race won here reaches the 3/3 that
			// completes the daily quest.
			string[] screens = mPlayer.Play(account => { account["WinsToday"] = 2; account["GainsDay"] = DateTime.UtcNow.Date; },
				"click UIBottomPanel.Race\nwait 1\nclick UIRaceMenu.Championship\nwait 2\nclick RaceMapItem#1.OnButtonClick\nwait 1\n"
				+ "click RaceMapPointWindow.OnBtnRaceClick\nwait 1\nclick ThrottlePedal.OnButtonDown\nwait 22\nscreen\n"
				+ "click RaceScene.BackToGarage\nwait 4\nclick UIBottomPanel.PDA\nwait 2\nclick UIPDA.Quests\nwait 1\nscreen\n");
			string window = Window(screens[0], "UIDialogWindow + QuestCompleteWindow");
			Assert.Contains("Label QuestName: Daily races", window);
			Assert.Contains("Label Reward Value: 1000 RUB", window);
			Assert.Contains("labelName: Races won 3/3", Window(screens[1], "UIPDA"));
			Assert.Contains("labelQuestAmount: 1", Window(screens[1], "UIPDA"));
			Assert.Contains("labelMoneyRUR: 39,500 RUB", Window(screens[1], "UITopPanelLeft"));
		}

		[Fact]
		public void FriendsTab_OnGooglePlay_TheLogInLeadsToTheLoginScreen_WaitingForTheNetworksChoice()
		{
			// Relogin from the friends tab must land on the login screen with its network buttons
			// and no bottom panel, waiting for a choice.
			string[] screens = mPlayer.Play(account => { }, "click UIBottomPanel.PDA\nwait 2\nclick UIPDA.NewFriends\nwait 1\nclick UIPDA.Relogin\nwait 8\nscreen\n");
			Assert.Contains("UILogin.SetVK", Window(screens[0], "UILogin + UILoginLocalization"));
			Assert.DoesNotContain("[UIBottomPanel]", screens[0]);
		}

		[Fact]
		public void FriendsTabs_OnVK_ListTheFriendsWhoDontPlay_AndTheInactivePlayers_AnInviteReachesTheServer()
		{
			// The Google Play account is linked to VK, so the player is sent to log in through VK; Odnoklassniki, tried first, has no account.
			string[] screens = mPlayer.Play(account => {
					// The linked network makes the Google Play sign-in answer with the message
					// checked first.
					account["LinkedNetwork"] = "VK";
					JsonObject bob = account.DeepClone().AsObject();
					bob["Id"] = 2001;
					bob["Name"] = "Bob";
					bob["NetworkType"] = "VK";
					// Bob is VK friend 5002 of the --vk-friends list and also a player, so he must
					// be missing from the new-friends tab; having logged in five days ago, he
					// appears among the inactive players.
					bob["NetworkId"] = "5002";
					bob["Info"] = null;
					bob["LinkedNetwork"] = null;
					bob["LastLogin"] = DateTime.UtcNow.AddDays(-5);
					((JsonArray)account.Parent).Add(bob);
				},
				"screen\nclick UIMessageWindow.Hide\nwait 6\nclick UILogin.SetOD\nwait 4\nclick UILogin.SetVK\nwait 8\nclick UIDailyBonus.Hide\nclick UIBottomPanel.PDA\nwait 2\n"
				+ "click UIPDA.NewFriends\nwait 1\nscreen\nclick UIPDANewFriendsItem#1.Select\nwait 2\nclick UIPDA.Inactive\nwait 2\nscreen\n",
				"--vk 5001=Ann --vk-friends \"5002=Bob Ray*,5003=Carl Fox,5004=Dan Oak\"");
			Assert.Contains("labelMessage: This account is linked to VK. Log in through VK.", Window(screens[0], "UIMessageWindow"));
			string newFriends = Window(screens[1], "UIPDA");
			Assert.Contains("labelName: Carl / Fox", newFriends);
			Assert.Contains("labelName: Dan / Oak", newFriends);
			Assert.DoesNotContain("Bob", newFriends);
			Assert.Contains("labelName: Bob / ", Window(screens[2], "UIPDA"));
			string log = File.ReadAllText(Path.Combine(mPlayer.LastData, "player.log"));
			// Selecting the first new friend sends an invite that the server answers ok.
			Assert.Contains("common/invite.sent (ok)", log);
			// After the failed Odnoklassniki init, the app is initialised only once more.
			Assert.Single(Regex.Matches(log.Substring(log.IndexOf("OnSocNetInitFailed")), "InitApp \\("));
		}
	}
}
