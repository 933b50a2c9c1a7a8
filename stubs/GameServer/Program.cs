// Stand-in of the game's servers: the standalone start.
// dotnet run --project stubs/GameServer -- [--port N] [--data DIR] [--version X.Y.Z] [--state FILE]
// (--state keeps the players in that file, as the player's own server keeps them in its server.json)
using System;
using System.IO;
using System.Threading;

namespace TunerLife.GameServer
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int port = 0;
			string dataDir = null;
			string version = null;
			string state = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--data": dataDir = args[i + 1]; break;
					case "--version": version = args[i + 1]; break;
					case "--state": state = args[i + 1]; break;
					default:
						Console.Error.WriteLine("usage: GameServer [--port N] [--data DIR] [--version X.Y.Z] [--state FILE]");
						return 2;
				}
			}
			dataDir = dataDir ?? FindData(AppContext.BaseDirectory);
			if (dataDir == null || !Directory.Exists(dataDir))
			{
				Console.Error.WriteLine("The game's data folder (src/Data) was not found; give it with --data DIR.");
				return 1;
			}

			using (GameServer server = new GameServer(dataDir, port))
			{
				server.Log = Console.Out;
				server.StatePath = state;
				if (version != null)
				{
					server.Version = version;
				}
				server.Start();
				Console.WriteLine("Game server stand-in on 127.0.0.1:" + server.Port + ", data " + dataDir + ". Ctrl+C stops it.");
				ManualResetEventSlim stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				stop.Wait();
			}
			return 0;
		}

		/// <summary>Walks up from the binary to the first folder holding src/Data.</summary>
		private static string FindData(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "src", "Data");
				if (Directory.Exists(candidate))
				{
					return candidate;
				}
			}
			return null;
		}
	}
}
