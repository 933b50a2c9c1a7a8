/*
 * Runs two player processes against one game server and checks the chat through the text screens
 * they print. A first server run only lets each player start and quit, so that both accounts are
 * in the saved state. The state file is then edited to make one account a moderator, and a second
 * run plays the chat scripts. Ann plays on a background task while Bob plays on the test thread,
 * so their scripts overlap on the same server.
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
	/// <summary>Two players chatting on one game server.</summary>
	public class ChatTests
	{
		[Fact]
		public async Task Chat_MessagesReachTheChannel_AModeratorMutes_TheMutedIsRefused_ChannelsSwitch()
		{
			string state = Path.Combine(Support.TempFolder(), "server.json");
			string[] data = { Support.TempFolder(), Support.TempFolder() };
			string[] users = { " --user-id chata --user-name Ann", " --user-id chatb --user-name Bob" };
			using (GameServerStandIn server = Support.StartServer(state))
			{
				for (int i = 0; i < 2; i++)
					Support.RunPlayer(data[i], "--server 127.0.0.1:" + server.Port + users[i], "wait 8\nquit\n");
			}
			// The first player is made a moderator in the server's data.
			JsonNode kept = JsonNode.Parse(File.ReadAllText(state));
			// Index 0 is taken to be Ann's account, since she joined first in the loop above; her
			// Mute click on the second chat row relies on this.
			kept["Accounts"][0]["IsModerator"] = true;
			File.WriteAllText(state, kept.ToJsonString());

			string chat = "wait 8\nclick UIDailyBonus.Hide\nclick UIBottomPanel.SelectChat\nwait 2\n";
			string[] screensA, screensB;
			using (GameServerStandIn server = Support.StartServer(state))
			{
				// Ann sends hello, waits for Bob's reply, mutes row 2 with the reason spam, then
				// leaves for the garage and comes back to the chat.
				Task<string> ann = Task.Run(() => Support.RunPlayer(data[0], "--server 127.0.0.1:" + server.Port + users[0], chat
					+ "set UIChat.input hello\nclick UIChat.Send\nwait 8\nscreen\nclick UIChat.Mute 2\nset UIMuteWindow.labelMessage spam\nclick UIMuteWindow.Yes\nwait 4\nscreen\n"
					+ "click UIBottomPanel.SelectGarage\nwait 2\nclick UIBottomPanel.SelectChat\nwait 2\nscreen\nquit\n"));
				// The one-second head start lets Ann's hello arrive before Bob opens the chat, so
				// his first screen shows it as message 1.
				Thread.Sleep(1000);
				screensB = Support.Screens(Support.RunPlayer(data[1], "--server 127.0.0.1:" + server.Port + users[1], chat
					+ "wait 2\nscreen\nset UIChat.input hi\nclick UIChat.Send\nwait 10\nset UIChat.input again\nclick UIChat.Send\nwait 2\nscreen\n"
					+ "click UIChat.Channel 2\nwait 2\nscreen\nclick UIChat.Channel 3\nwait 2\nscreen\nquit\n"));
				screensA = Support.Screens(await ann);
			}
			Assert.Contains("labelMessages: 1. Ann: hello\n", Window(screensB[0], "UIChat"));
			Assert.Contains("labelMessages: 1. Ann: hello / 2. Bob: hi\n", Window(screensA[0], "UIChat"));
			Assert.Contains("labelStatus: The player is muted.", Window(screensA[1], "UIChat"));
			// Opened again, the chat shows the channel's messages.
			Assert.Contains("labelMessages: 1. Ann: hello / 2. Bob: hi\n", Window(screensA[2], "UIChat"));
			// The muted player's message is refused.
			string muted = Window(screensB[1], "UIChat");
			Assert.Contains("labelStatus: You are muted in the chat.", muted);
			Assert.DoesNotContain("again", muted);
			Assert.Contains("labelChannel: Trade\n", Window(screensB[2], "UIChat"));
			// With no labelMessages line at all, the Trade channel shows none of the earlier
			// messages.
			Assert.DoesNotContain("labelMessages", Window(screensB[2], "UIChat"));
			Assert.Contains("labelStatus: This channel is not open to you.", Window(screensB[3], "UIChat"));
		}
	}
}
