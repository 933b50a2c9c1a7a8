using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TunerLife.Tests
{
	/// <summary>A listener that keeps every event the game raises.</summary>
	public class Recorder : GameEvent
	{
		public readonly List<KeyValuePair<ClientEvent, object[]>> Events = new List<KeyValuePair<ClientEvent, object[]>>();

		public override void OnGameEvent(ClientEvent eName, params object[] args)
		{
			Events.Add(new KeyValuePair<ClientEvent, object[]>(eName, args));
		}
	}

	public static class Support
	{
		public static string TempFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "tunerlife-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>A port of this machine that nothing listens on.</summary>
		public static int ClosedPort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Runs the player as a player starts it, typing the commands; returns what it printed.</summary>
		public static string RunPlayer(string data, string options, string commands)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet",
				"\"" + Path.Combine(AppContext.BaseDirectory, "TunerLifePlayer.dll") + "\" --data \"" + data + "\" " + options)
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8,
				UseShellExecute = false,
			};
			using (Process player = Process.Start(start))
			{
				player.StandardInput.Write(commands);
				player.StandardInput.Close();
				string output = player.StandardOutput.ReadToEnd();
				Assert.True(player.WaitForExit(60000), "the player did not quit");
				return output;
			}
		}

		/// <summary>A game server started apart, keeping its players in the state file.</summary>
		public static global::TunerLife.GameServer.GameServer StartServer(string state)
		{
			global::TunerLife.GameServer.GameServer server = new global::TunerLife.GameServer.GameServer(PlayerHost.Program.DataFolder(), 0) { StatePath = state };
			server.Start();
			return server;
		}

		/// <summary>The screens a player's output shows, in order; the player must have met no error.</summary>
		public static string[] Screens(string output)
		{
			Assert.DoesNotContain("error:", output);
			return output.Split(new[] { "> screen" }, StringSplitOptions.None).Skip(1).ToArray();
		}

		/// <summary>The players the game server stand-in keeps in the data folder.</summary>
		public static JsonElement Accounts(string data)
		{
			return JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "server.json"))).RootElement.GetProperty("Accounts");
		}
	}
}
