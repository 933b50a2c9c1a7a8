/*
 * Drives the client's Server class over the network against a GameServer.GameServer run inside the
 * test process. Each Connect routes the client's events into mEvents as short strings and its data
 * payloads into mData. Next and Reply then take from those queues with a 10-second wait, so each
 * test asserts events in the order the client raises them. xUnit builds a new instance per test,
 * so every test starts its own server in the constructor and stops it in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using CyroNor;
using CyroNor.TunerLife.Net;
using PlayerHost;
using Xunit;

namespace TunerLife.Tests
{
	/// <summary>The game's Server against the server stand-in, in this process.</summary>
	public class NetworkTests : IDisposable
	{
		/// <summary>
		/// Built with port 0; Connect reads mGame.Port after Start instead, so the port the client
		/// dials is taken from the running server.
		/// </summary>
		private readonly GameServer.GameServer mGame = new GameServer.GameServer(Program.DataFolder(), 0);
		/// <summary>
		/// Shared by every Server a test connects, since each Connect adds its handlers to this
		/// same queue.
		/// </summary>
		private readonly BlockingCollection<string> mEvents = new BlockingCollection<string>();
		private readonly BlockingCollection<ExpandoObject> mData = new BlockingCollection<ExpandoObject>();

		public NetworkTests()
		{
			mGame.Start();
		}

		public void Dispose()
		{
			mGame.Dispose();
		}

		private Server Connect(int port = 0)
		{
			string stale;
			// Drops events left from an earlier connection, such as the one Register just
			// disconnected, so the assertion below reads this connection's own event.
			while (mEvents.TryTake(out stale)) { }
			Server server = new Server(new ServerParameters { Host = "127.0.0.1", Port = port > 0 ? port : mGame.Port, Locale = "en", NetworkType = 100 });
			server.ConnectionSucceeded += e => mEvents.Add("connected");
			server.ConnectionFailed += e => mEvents.Add("failed");
			server.LoginSucceeded += e => mEvents.Add("login ok");
			server.LoginFailed += e => mEvents.Add("login failed " + e.Data["errorCode"]);
			server.DataReceived += e => mData.Add(e.Data);
			server.Connect();
			Assert.Equal("connected", Next());
			return server;
		}

		private string Next()
		{
			string e;
			Assert.True(mEvents.TryTake(out e, 10000), "no server event");
			return e;
		}

		private ExpandoObject Reply(string type)
		{
			ExpandoObject data;
			// Each take waits up to 10 seconds; payloads of other types are discarded, so a later
			// Reply cannot find them.
			while (mData.TryTake(out data, 10000))
				if ((string)data["type"] == type) return data;
			throw new TimeoutException("no " + type);
		}

		/// <summary>A new player: the network login finds nobody, so the game registers and logs in.</summary>
		private Server Register(string networkId, string password)
		{
			Server server = Connect();
			// Signing in with a network id nobody has yet must fail with userNotFound;
			// registration then uses the login name "AN" plus the id, so n1 gives ANn1, the name
			// the first test checks.
			server.LoginMD5("$AN$", password, networkId);
			Assert.Equal("login failed userNotFound", Next());
			server.RegisterUser("AN" + networkId, password, true, networkId);
			Assert.Equal("login ok", Next());
			return server;
		}

		[Fact]
		public void NewPlayer_RegistersAndTheServerLogsItIn()
		{
			Server server = Register("n1", Server.CalculateMD5Hash("n1key"));

			Assert.True(server.LoggedIn);
			Assert.Equal("ANn1", server.MyLoginName);
			server.Disconnect();
		}

		[Fact]
		public void WrongPassword_FailsTheLogin()
		{
			Register("n2", Server.CalculateMD5Hash("right")).Disconnect();

			Server server = Connect();
			server.LoginMD5("$AN$", Server.CalculateMD5Hash("wrong"), "n2");

			Assert.StartsWith("login failed", Next());
			Assert.False(server.LoggedIn);
			server.Disconnect();
		}

		[Fact]
		public void LoggedInRequest_CarriesTheClientTimeThatTheLagComesFrom()
		{
			Server server = Register("n3", "pw");

			server.Request("user.info", new ExpandoObject());
			ExpandoObject info = Reply("user.info");

			Assert.True(info.HasMember("_clientTime"));
			int sent = Convert.ToInt32(info["_clientTime"]);
			// The server echoes the client's send time in _clientTime; the lag must lie between
			// zero and the TickCount milliseconds elapsed since that send.
			Assert.InRange(server.Lag, 0, Environment.TickCount - sent);
			server.Disconnect();
		}

		[Fact]
		public void ChatCommunicator_LogsInAfterTheCommonLogin()
		{
			Server server = Register("n4", "pw");

			// The chat server is asked for its channels once its own login is answered.
			Assert.NotEmpty((System.Collections.ArrayList)Reply("chat.getChannels")["list"]);
			server.Disconnect();
		}

		[Fact]
		public void ReconnectWhileALoginIsPending_TheNextLoginIsAnswered()
		{
			Register("n5", "pw").Disconnect();
			Server server = Connect();
			// On the next connection the login goes out, and the connection window's reconnect
			// comes before its answer is read.
			int connections = 0;
			// Added after Connect, this handler sees only reconnects: on the first it sends a
			// login and reconnects at once, so that login's answer is still pending when the next
			// connection opens.
			server.ConnectionSucceeded += e => {
				if (++connections == 1)
				{
					server.LoginMD5("$AN$", "pw", "n5");
					server.Reconnect();
				}
			};
			server.Reconnect();
			// Waits for two connections, skipping any other event such as a late answer to the
			// abandoned login.
			for (int connected = 0; connected < 2; )
				if (Next() == "connected") connected++;

			server.LoginMD5("$AN$", "pw", "n5");
			Assert.Equal("login ok", Next());
			server.Disconnect();
		}

		[Fact]
		public void LoginWhileDisconnected_ALoginAfterConnectingIsAnswered()
		{
			Register("n6", "pw").Disconnect();
			Server server = Connect();
			server.Disconnect();
			server.LoginMD5("$AN$", "pw", "n6");
			server.Connect();
			while (Next() != "connected") { }

			server.LoginMD5("$AN$", "pw", "n6");
			Assert.Equal("login ok", Next());
			server.Disconnect();
		}

		[Fact]
		public void MutedPlayer_KeepsTheMuteWhenHisInfoComesAgain()
		{
			// A moderator, m1, and another player, m2.
			string state = Path.Combine(Support.TempFolder(), "server.json");
			// ID and MOD are placeholders: ID 1 with MOD true gives the moderator m1, and ID 2
			// with MOD false gives the player m2; NextId 3 follows them.
			string account = "{\"Id\":ID,\"Name\":\"mID\",\"Password\":\"pw\",\"NetworkType\":\"AN\",\"NetworkId\":\"mID\",\"Energy\":100,\"IsModerator\":MOD}";
			File.WriteAllText(state, "{\"NextId\":3,\"Accounts\":[" + account.Replace("ID", "1").Replace("MOD", "true") + ","
				+ account.Replace("ID", "2").Replace("MOD", "false") + "]}");
			using (GameServer.GameServer game = Support.StartServer(state))
			{
				Server server = Connect(game.Port);
				server.LoginMD5("$AN$", "pw", "m1");
				Assert.Equal("login ok", Next());
				server.Pers.Request("m2", "AN");
				Reply("user.info");
				server.Chat.mute("m2", "AN", "spam");
				Reply("chat.mute");

				server.Pers.Request("m2", "AN");
				Reply("user.info");
				Assert.Equal(true, ((ExpandoObject)server.Pers.Users["m2"])["muted"]);
				server.Disconnect();
			}
		}

		[Fact]
		public void ServerGoingAway_RaisesConnectionFailed()
		{
			Server server = Connect();

			// Stopping the class's server under a live connection must report failed; Dispose
			// still runs on it afterwards.
			mGame.Stop();

			Assert.Equal("failed", Next());
			Assert.False(server.Connected);
		}
	}
}
