using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static TunerLife.Tests.GarageTests;

namespace TunerLife.Tests
{
	/// <summary>The sign-in networks: VK through its plugin, its posts and album, the choose-account window, the fake network.</summary>
	public class NetworksTests : IClassFixture<PlayerWithCar>
	{
		private const string Vk = "--vk 5001=Ann --vk-friends \"5002=Bob Ray*,5003=Carl Fox\"";
		private readonly PlayerWithCar mPlayer;

		public NetworksTests(PlayerWithCar player)
		{
			mPlayer = player;
		}

		private static void Change(string file, System.Action<JsonNode> change)
		{
			JsonNode node = JsonNode.Parse(File.ReadAllText(file));
			change(node);
			File.WriteAllText(file, node.ToJsonString());
		}

		/// <summary>A copy of the player whose device last signed in through VK, as after a VK log-in.</summary>
		private string SignedInThroughVK()
		{
			string data = Support.TempFolder();
			foreach (string file in Directory.GetFiles(mPlayer.Data))
				File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
			Change(Path.Combine(data, "playerprefs.json"), prefs => prefs["last_login_network"] = "VK");
			return data;
		}

		[Fact]
		public void VK_SignsInThroughThePlugin_AQuestShareAndThePhotoMagazineArePosted()
		{
			string data = SignedInThroughVK();
			string screen = Support.Screens(Support.RunPlayer(data, Vk, "wait 10\nclick UIDailyBonus.Hide\nscreen\n"
				+ "click UICarsListItem#1.Select\nclick UICarShopCarInfo.Buy\nclick UICarShopWindowBuy.Buy\nwait 1\nquit\n"))[0];
			JsonNode ann = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "server.json")))["Accounts"].AsArray().Single(a => (string)a["NetworkType"] == "VK");
			Assert.Equal("5001", (string)ann["NetworkId"]);
			Assert.Contains("labelMoneyRUR: 50,500 RUB", Window(screen, "UITopPanelLeft"));
			Assert.Contains("buttons: buttonPhotoMagazine", Window(screen, "UITopPanelRight"));

			// Ann has some reputation, so the Google Play account of the device is offered too; she joined the group.
			Change(Path.Combine(data, "server.json"), state => {
				JsonNode vk = state["Accounts"].AsArray().Single(a => (string)a["NetworkType"] == "VK");
				vk["GroupJoined"] = true;
				vk["Reputation"] = 10;
			});
			string[] screens = Support.Screens(Support.RunPlayer(data, Vk, "wait 10\nscreen\nclick UIChooseAccountWindow.KeepCurrent\n"
				+ "click UIBottomPanel.PDA\nwait 2\nclick UIPDA.Quests\nwait 1\nclick UIPDAQuestTask#2.OnBtnCheckClick\nwait 2\nscreen\n"
				+ "set QuestCompleteWindow.toggleShare true\nclick QuestCompleteWindow.OnButtonCloseClick\nwait 2\n"
				+ "click MainApp.ShowPhotoMagazine\nwait 2\nscreen\nclick PhotoMagazineWindow.Post\nwait 5\nclick VKCreatePhotoAlbumConfirmWindow.CreateAlbum\nwait 4\nquit\n"));
			string choose = Window(screens[0], "UIDialogWindow + UIChooseAccountWindow");
			Assert.Contains("labelCurrent: Ann", choose);
			Assert.Matches("labelOther: .* / 1 / 35,500 RUB 30 EUR", choose);
			Assert.Contains("Label QuestName: Join the group", Window(screens[1], "UIDialogWindow + QuestCompleteWindow"));
			Assert.Contains("Avatar: camera_50.png", Window(screens[2], "UIDialogWindow + PhotoMagazineWindow"));
			string log = File.ReadAllText(Path.Combine(data, "player.log"));
			Assert.Contains("[VK] Request wall.post", log);
			Assert.Contains("user.postWall (ok)", log);
			// The cover and the car's three pictures, uploaded to the album and attached to the post.
			Assert.Equal(4, Directory.GetFiles(Path.Combine(data, "upload", "vk")).Length);
			Assert.Matches("wall.post.*\"attachments\":\"photo5001_\\d+(,photo5001_\\d+){3}\"", log);

			// The next start finds the album, so the post goes without the album's question.
			string again = Support.Screens(Support.RunPlayer(data, Vk, "wait 10\nclick UIChooseAccountWindow.KeepCurrent\n"
				+ "click MainApp.ShowPhotoMagazine\nwait 2\nclick PhotoMagazineWindow.Post\nwait 5\nscreen\nquit\n"))[0];
			Assert.DoesNotContain("VKCreatePhotoAlbumConfirmWindow", again);
			Assert.Equal(8, Directory.GetFiles(Path.Combine(data, "upload", "vk")).Length);
		}

		[Fact]
		public void VK_ThePhoneGetsEachFriendOnce()
		{
			string data = SignedInThroughVK();
			Support.Screens(Support.RunPlayer(data, Vk, "wait 10\nclick UIBottomPanel.PDA\nwait 3\nquit\n"));
			string friends = File.ReadAllLines(Path.Combine(data, "player.log")).Last(line => line.Contains(">>>> OnFriends:"));
			Assert.Equal(new[] { "Bob", "Carl" }, Regex.Matches(friends, "\"first_name\":\"(\\w+)\"").Select(m => m.Groups[1].Value));
		}

		[Fact]
		public void ChooseAccount_TheOtherAccountWithoutACar_ShowsTheShopsCars()
		{
			string data = SignedInThroughVK();
			// Ann of VK has some reputation and a car; the device's Google Play account has no car.
			Change(Path.Combine(data, "server.json"), state => {
				JsonNode ann = state["Accounts"][0].DeepClone();
				ann["Id"] = 1002;
				ann["NetworkType"] = "VK";
				ann["NetworkId"] = "5001";
				ann["Password"] = UILogin.GeneratePassword("5001");
				ann["Name"] = "VK5001";
				ann["Info"] = null;
				ann["Reputation"] = 10;
				state["Accounts"].AsArray().Add(ann);
				state["NextId"] = 1003;
				state["Accounts"][0]["Cars"] = new JsonArray();
			});
			string[] screens = Support.Screens(Support.RunPlayer(data, Vk, "wait 10\nclick UIChooseAccountWindow.ChooseOther\nwait 10\nscreen\n"
				+ "click UICarsListItem#1.Select\nclick UICarShopCarInfo.Buy\nclick UICarShopWindowBuy.Buy\nwait 1\nset UICarShopWindowBuyed.chkBoast true\nclick UICarShopWindowBuyed.Hide\nwait 2\nscreen\nquit\n"));
			Assert.Contains("labelName: Volna 21", Window(screens[0], "UICarShopCarsList"));
			// The session answers the network's log-in need once, not once for each session before it.
			Assert.Single(Regex.Matches(screens[1], @"\[UIDialogWindow \+ SocialAuthNeededWindow\]"));
		}

		[Fact]
		public void LastNetworkFailing_TheLoginWaitsForTheChoice()
		{
			// The device has no VK account any more: its sign-in fails once, and the login screen is not covered.
			string data = SignedInThroughVK();
			string[] screens = Support.Screens(Support.RunPlayer(data, "", "wait 12\nscreen\nclick UILogin.Play\nwait 8\nscreen\nquit\n"));
			Assert.Single(Regex.Matches(File.ReadAllText(Path.Combine(data, "player.log")), "OnSocNetInitFailed"));
			Assert.DoesNotContain("fader", Window(screens[0], "UILogin + UILoginLocalization"));
			Assert.Contains("labelMoneyRUR", Window(screens[1], "UITopPanelLeft"));
		}

		[Fact]
		public void FakeNetwork_KeepsItsViewerIdAcrossStarts()
		{
			string data = Support.TempFolder();
			for (int i = 0; i < 2; i++)
				Support.RunPlayer(data, "--fake-network 1", "wait 9\nquit\n");
			string id = (string)JsonNode.Parse(File.ReadAllText(Path.Combine(data, "playerprefs.json")))["com.cyronor.social.DummyUnitySocialAPIProvider.fake_uid"];
			Assert.Matches("^[0-9a-f-]{36}$", id);
			Assert.Equal(1, Support.Accounts(data).GetArrayLength());
			Assert.Equal(id, Support.Accounts(data)[0].GetProperty("NetworkId").GetString());
			Assert.Equal(2, Support.Accounts(data)[0].GetProperty("LoginCount").GetInt32());
		}
	}
}
