// The start (stand-in of the Unity player): starts the game server stand-in (or points the game at
// one started apart), makes the game's CDN host names resolve to its content server, builds the
// first scene and runs frames, reading typed commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace PlayerHost
{
	public static class Program
	{
		/// <summary>The host names the game's URLs name, all served by the content server.</summary>
		public static readonly string[] CdnHosts = { "cdn.game-host.example", "cdn.gamehost.example", "cdn.game.example" };

		public static int Main(string[] args)
		{
			string server = null;
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TunerLife");
			string userId = Environment.UserName;
			string userName = Environment.UserName;
			string version = null;
			string fakeNetwork = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--server": server = args[i + 1]; break;
					case "--data": data = args[i + 1]; break;
					case "--user-id": userId = args[i + 1]; break;
					case "--user-name": userName = args[i + 1]; break;
					case "--friends": Friends(args[i + 1], EngineHost.SocialFriends, new HashSet<string>()); break;
					case "--vk": Account(args[i + 1], out EngineHost.VkUserId, out EngineHost.VkUserName); break;
					case "--vk-friends": Friends(args[i + 1], EngineHost.VkFriends, EngineHost.VkAppUsers); break;
					case "--fb": Account(args[i + 1], out EngineHost.FbUserId, out EngineHost.FbUserName); break;
					case "--fb-friends": Friends(args[i + 1], EngineHost.FbFriends, EngineHost.FbAppUsers); break;
					case "--ok": Account(args[i + 1], out EngineHost.OkUserId, out EngineHost.OkUserName); break;
					case "--ok-friends": Friends(args[i + 1], EngineHost.OkFriends, EngineHost.OkAppUsers); break;
					case "--version": version = args[i + 1]; break;
					case "--fake-network": fakeNetwork = args[i + 1]; break;
					case "--play-services": EngineHost.PlayServicesMissing = args[i + 1] == "missing"; break;
					case "--lang": Application.systemLanguage = args[i + 1] == "ru" ? SystemLanguage.Russian : SystemLanguage.English; break;
					default:
						Console.Error.WriteLine("usage: [--server HOST:PORT] [--data DIR] [--user-id ID] [--user-name NAME] [--friends ID=NAME,...] [--vk ID=NAME] [--vk-friends ID=NAME[*],...] [--fb ID=NAME] [--fb-friends ID=NAME[*],...] [--ok ID=NAME] [--ok-friends ID=NAME[*],...] [--fake-network 0|1] [--play-services installed|missing] [--lang en|ru] [--version X.Y.Z]");
						return 2;
				}
			}

			using (TunerLife.GameServer.GameServer servers = StartServers(server, data))
			{
				if (version != null) servers.Version = version;
				if (fakeNetwork != null)
				{
					// As a tester sets it on the device.
					EngineHost.PersistentDataPath = data;
					PlayerPrefs.SetInt("fake_network", int.Parse(fakeNetwork));
					PlayerPrefs.Save();
				}
				StartGame(data, userId, userName);
				Console.WriteLine("TunerLife started; the game log is " + EngineHost.LogPath);
				Commands commands = new Commands(Console.Out);
				BlockingCollection<string> input = new BlockingCollection<string>();
				Thread reader = new Thread(() => {
					string line;
					while ((line = Console.ReadLine()) != null) input.Add(line);
					input.CompleteAdding();
				});
				reader.IsBackground = true;
				reader.Start();

				while (!input.IsCompleted)
				{
					EngineHost.Frame();
					string line;
					if (input.TryTake(out line, (int)(EngineHost.FrameInterval * 1000)) && !commands.Run(line)) break;
				}
				EngineHost.Quit();
			}
			return 0;
		}

		/// <summary>An account of a network: ID=NAME.</summary>
		private static void Account(string value, out string id, out string name)
		{
			id = value.Split('=')[0];
			name = value.Substring(value.IndexOf('=') + 1);
		}

		/// <summary>Friends: ID=NAME,...; a trailing * on a name marks a friend who has the game.</summary>
		private static void Friends(string value, Dictionary<string, string> friends, HashSet<string> appUsers)
		{
			foreach (string friend in value.Split(','))
			{
				string id, name;
				Account(friend, out id, out name);
				if (name.EndsWith("*")) appUsers.Add(id);
				friends[id] = name.TrimEnd('*');
			}
		}

		/// <summary>The content server always runs here, with the players kept in the data folder; the
		/// game server too, unless server names one started apart. The CDN host names go to it.</summary>
		public static TunerLife.GameServer.GameServer StartServers(string server, string data)
		{
			Directory.CreateDirectory(data);
			TunerLife.GameServer.GameServer servers = new TunerLife.GameServer.GameServer(DataFolder(), 0);
			servers.StatePath = Path.Combine(data, "server.json");
			if (server != null)
			{
				string[] address = server.Split(':');
				servers.GameHost = address[0];
				servers.GamePort = int.Parse(address[1]);
			}
			servers.Start();
			foreach (string host in CdnHosts) EngineHost.HostMap[host] = servers.HttpAddress;
			return servers;
		}

		/// <summary>The device keeps its files in the data folder and has the local user signed in to
		/// the Social API; then the first scene loads.</summary>
		public static void StartGame(string data, string userId, string userName)
		{
			EngineHost.PersistentDataPath = data;
			EngineHost.LogPath = Path.Combine(data, "player.log");
			EngineHost.SocialUserId = userId;
			EngineHost.SocialUserName = userName;
			Scenes.Register();
			EngineHost.LoadSceneNow(Scenes.FIRST);
		}

		/// <summary>src/Data, found by walking up from the program.</summary>
		public static string DataFolder()
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "src", "Data");
				if (Directory.Exists(candidate)) return candidate;
			}
			throw new DirectoryNotFoundException("src/Data not found above " + AppContext.BaseDirectory);
		}
	}
}
