using System;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>The phone: news, quests and their completion.</summary>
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
			string[] screens = mPlayer.Play(account => { }, "click UIBottomPanel.PDA\nwait 2\nscreen\nclick UIPDA.Quests\nwait 1\nscreen\n"
				+ "click UIPDAQuestTask#2.OnBtnCheckClick\nwait 1\nscreen\n");
			Assert.Contains("texture: 3.jpg", Window(screens[0], "UINews"));
			Assert.Contains("on: btnNews", Window(screens[0], "UIPDA"));
			string quests = Window(screens[1], "UIPDA");
			Assert.Contains("labelName: Races won 0/3", quests);
			Assert.Contains("labelPrizeRUR: 1,000 RUB", quests);
			Assert.Contains("labelName: Join the group", quests);
			Assert.Contains("labelQuestAmount: 2", quests);
			Assert.Contains("labelMessage: You are not in this group.", Window(screens[2], "UIMessageWindow"));
		}

		[Fact]
		public void QuestCompletedByARace_ShowsItsWindow_ThePhoneShowsItDone()
		{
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
	}
}
