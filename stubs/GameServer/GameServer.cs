// Stand-in of the game's servers: one listener on 127.0.0.1 that tells the protocol by the first
// bytes. An HTTP GET/HEAD/POST is the content server (config, server list, version, locale files,
// blank images, silent voice lines, the upload server's drawings, VK's photo uploads) or is upgraded
// to a WebSocket carrying the game protocol as JSON text frames; anything else is the game protocol
// over TCP: one JSON object per message, after its UTF-8 byte length as a 4-byte big-endian integer.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace TunerLife.GameServer
{
	public sealed class GameServer : IDisposable
	{
		private const int MAX_MESSAGE_LENGTH = 16 * 1024 * 1024;

		private readonly string mDataDir;
		private readonly int mRequestedPort;
		private readonly GameCommands mCommands;
		private readonly List<TcpClient> mClients = new List<TcpClient>();
		private TcpListener mListener;
		private Thread mAcceptThread;
		private static readonly byte[] sBlankPng = MakeBlankPng();
		/// <summary>Guards the uploaded files and the temp folder made for them without a state file.</summary>
		private readonly object mUploadLock = new object();
		private string mTempDir;

		/// <param name="dataDir">the game's data folder (src/Data), holding locale/&lt;lang&gt;/*.properties</param>
		/// <param name="port">0 picks a free port</param>
		public GameServer(string dataDir, int port = 0)
		{
			mDataDir = dataDir;
			mRequestedPort = port;
			mCommands = new GameCommands(this);
		}

		/// <summary>The port listened on, known after Start.</summary>
		public int Port { get; private set; }

		/// <summary>Game server address that the served config and server list name; GamePort 0 means this server.</summary>
		public string GameHost { get; set; } = "127.0.0.1";
		public int GamePort { get; set; }

		/// <summary>Text of /app/version_android.txt. The default equals the engine stand-in's Application.version, so no update panel shows.</summary>
		public string Version { get; set; } = "1.0.0";

		/// <summary>File the players are kept in between runs; null keeps them in memory only.</summary>
		public string StatePath { get; set; }

		/// <summary>Where each handled command is logged; null logs nothing.</summary>
		public TextWriter Log { get; set; }

		public string HttpAddress
		{
			get { return "http://127.0.0.1:" + Port; }
		}

		public void Start()
		{
			mCommands.Load(StatePath);
			mListener = new TcpListener(IPAddress.Loopback, mRequestedPort);
			mListener.Start();
			Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
			mAcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
			mAcceptThread.Start();
		}

		/// <summary>Stops listening and drops every connection.</summary>
		public void Stop()
		{
			if (mListener == null)
			{
				return;
			}
			mListener.Stop();
			mListener = null;
			lock (mClients)
			{
				foreach (TcpClient client in mClients)
				{
					client.Close();
				}
				mClients.Clear();
			}
			mAcceptThread.Join();
			lock (mUploadLock)
			{
				try
				{
					if (mTempDir != null)
					{
						Directory.Delete(mTempDir, true);
					}
				}
				catch (IOException)
				{
					// A file still open stays behind in the temp folder.
				}
				mTempDir = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		internal void WriteLog(string line)
		{
			TextWriter log = Log;
			if (log != null)
			{
				lock (log)
				{
					log.WriteLine(line);
				}
			}
		}

		private void AcceptLoop()
		{
			TcpListener listener = mListener;
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				client.NoDelay = true;
				lock (mClients)
				{
					mClients.Add(client);
				}
				new Thread(() => Serve(client)) { IsBackground = true, Name = "GameServer connection" }.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				byte[] first = new byte[4];
				if (!ReadFully(stream, first))
				{
					return;
				}
				string start = Encoding.ASCII.GetString(first);
				if (start == "GET " || start == "HEAD" || start == "POST")
				{
					ServeHttp(stream, first);
				}
				else
				{
					ServeFramed(stream, first);
				}
			}
			catch (Exception e)
			{
				// A dropped link is the usual end of a connection; anything else is worth a line.
				if (!(e is IOException || e is SocketException || e is ObjectDisposedException || e is WebSocketException))
				{
					WriteLog("[server] connection failed: " + e);
				}
			}
			finally
			{
				lock (mClients)
				{
					mClients.Remove(client);
				}
				client.Close();
			}
		}

		#region Game protocol

		private void ServeFramed(NetworkStream stream, byte[] header)
		{
			object sendLock = new object();
			Connection connection = new Connection(json =>
			{
				byte[] payload = Encoding.UTF8.GetBytes(json);
				byte[] frame = new byte[4 + payload.Length];
				frame[0] = (byte)(payload.Length >> 24);
				frame[1] = (byte)(payload.Length >> 16);
				frame[2] = (byte)(payload.Length >> 8);
				frame[3] = (byte)payload.Length;
				payload.CopyTo(frame, 4);
				lock (sendLock)
				{
					stream.Write(frame, 0, frame.Length);
				}
			});
			try
			{
				do
				{
					int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
					if (length < 0 || length > MAX_MESSAGE_LENGTH)
					{
						return;
					}
					byte[] payload = new byte[length];
					if (!ReadFully(stream, payload))
					{
						return;
					}
					mCommands.Handle(connection, Encoding.UTF8.GetString(payload));
				}
				while (ReadFully(stream, header));
			}
			finally
			{
				mCommands.Closed(connection);
			}
		}

		private void ServeWebSocket(NetworkStream stream)
		{
			WebSocket socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true, KeepAliveInterval = TimeSpan.Zero });
			object sendLock = new object();
			Connection connection = new Connection(json =>
			{
				byte[] payload = Encoding.UTF8.GetBytes(json);
				lock (sendLock)
				{
					socket.SendAsync(new ArraySegment<byte>(payload), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
				}
			});
			try
			{
				byte[] buffer = new byte[8192];
				MemoryStream message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
					if (result.MessageType == WebSocketMessageType.Close)
					{
						return;
					}
					message.Write(buffer, 0, result.Count);
					if (message.Length > MAX_MESSAGE_LENGTH)
					{
						return;
					}
					if (result.EndOfMessage)
					{
						mCommands.Handle(connection, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
						message.SetLength(0);
					}
				}
			}
			finally
			{
				mCommands.Closed(connection);
			}
		}

		#endregion

		#region HTTP

		private void ServeHttp(NetworkStream stream, byte[] first)
		{
			string head = ReadHead(stream, first);
			if (head == null)
			{
				return;
			}
			string[] lines = head.Split("\r\n");
			string[] request = lines[0].Split(' ');
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if (colon > 0)
				{
					headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
				}
			}

			string upgrade;
			string key;
			if (headers.TryGetValue("Upgrade", out upgrade) && upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase)
				&& headers.TryGetValue("Sec-WebSocket-Key", out key))
			{
				string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
				byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
				stream.Write(response, 0, response.Length);
				ServeWebSocket(stream);
				return;
			}

			string target = request.Length > 1 ? request[1] : "/";
			if (target.StartsWith("http", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(target, UriKind.Absolute, out Uri absolute))
			{
				target = absolute.PathAndQuery;
			}
			int query = target.IndexOf('?');
			string path = Uri.UnescapeDataString(query >= 0 ? target.Substring(0, query) : target);
			byte[] posted = request[0] == "POST" ? ReadBody(stream, headers) : null;
			if (request[0] == "POST" && posted == null)
			{
				return;
			}

			string contentType = "text/plain; charset=utf-8";
			byte[] body;
			int status;
			if (path == "/upload/upload/index.n")
			{
				status = Upload(query >= 0 ? target.Substring(query + 1) : string.Empty, posted, headers);
				body = Encoding.UTF8.GetBytes(status == 200 ? "ok" : "error " + status);
			}
			else if (path == "/vk/upload" && posted != null)
			{
				body = Encoding.UTF8.GetBytes(VkUpload(query >= 0 ? target.Substring(query + 1) : string.Empty, posted, headers).ToJsonString());
				status = 200;
			}
			else
			{
				body = GetContent(path, out contentType);
				status = (body != null) ? 200 : 404;
			}
			if (body == null)
			{
				body = Encoding.UTF8.GetBytes("Not found: " + path);
				contentType = "text/plain; charset=utf-8";
			}
			WriteLog("[http] " + request[0] + " " + path + " -> " + status);
			string reason = status == 200 ? " OK" : status == 400 ? " Bad Request" : status == 403 ? " Forbidden" : " Not Found";
			byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + reason + "\r\nContent-Type: " + contentType
				+ "\r\nContent-Length: " + body.Length + "\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n");
			stream.Write(header, 0, header.Length);
			if (request[0] != "HEAD")
			{
				stream.Write(body, 0, body.Length);
			}
		}

		private byte[] GetContent(string path, out string contentType)
		{
			contentType = "text/plain; charset=utf-8";
			switch (path)
			{
				case "/app/game_mobile.config":
					contentType = "text/xml; charset=utf-8";
					return Encoding.UTF8.GetBytes(
						"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<game>\n"
						+ "  <host>" + HttpAddress + "</host>\n"
						+ "  <server>\n    <list>" + HttpAddress + "/servers.json</list>\n  </server>\n"
						+ "  <resourceserver><address>" + HttpAddress + "/res/</address></resourceserver>\n"
						+ "  <uploadserver><address>" + HttpAddress + "/upload/</address></uploadserver>\n"
						+ "</game>\n");
				case "/servers.json":
					contentType = "application/json";
					int port = (GamePort > 0) ? GamePort : Port;
					JsonArray list = new JsonArray(new JsonObject { ["host"] = GameHost, ["port"] = port, ["cnt"] = 0 });
					return Encoding.UTF8.GetBytes(list.ToJsonString());
				case "/app/version_android.txt":
					return Encoding.UTF8.GetBytes(Version);
			}

			Match locale = Regex.Match(path, @"^(?:/tl2/mobile_dev)?/locale/([A-Za-z_-]+)/(login|strings)\.properties$");
			if (locale.Success && (locale.Groups[2].Value == "login") == path.StartsWith("/tl2/"))
			{
				string file = Path.Combine(mDataDir, "locale", locale.Groups[1].Value, locale.Groups[2].Value + ".properties");
				return File.Exists(file) ? File.ReadAllBytes(file) : null;
			}

			Match drawing = Regex.Match(path, @"^/upload/upload/custom/(\d+)/(\d+_\d+)\.png$");
			if (drawing.Success)
			{
				contentType = "image/png";
				string file = Path.Combine(UploadFolder(), "custom", drawing.Groups[1].Value, drawing.Groups[2].Value + ".png");
				lock (mUploadLock)
				{
					return File.Exists(file) ? File.ReadAllBytes(file) : null;
				}
			}

			string extension = Path.GetExtension(path).ToLowerInvariant();
			if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
			{
				contentType = "image/png";
				return sBlankPng;
			}
			if (extension == ".mp3")
			{
				// A voice line: silence.
				contentType = "audio/mpeg";
				return new byte[0];
			}
			return null;
		}

		/// <summary>
		/// The upload server's index.n (id = sender, id2 = owner, n = index, key): stores the POSTed
		/// multipart file as custom/&lt;owner/10000&gt;/&lt;owner&gt;_&lt;n&gt;.png, or deletes it with a=delete,
		/// when key is the sender's last one-time key. Returns the HTTP status.
		/// </summary>
		private int Upload(string queryString, byte[] posted, Dictionary<string, string> headers)
		{
			Dictionary<string, string> query = new Dictionary<string, string>();
			foreach (string pair in queryString.Split('&'))
			{
				int equals = pair.IndexOf('=');
				if (equals > 0)
				{
					query[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
				}
			}
			int sender, owner, index;
			if (!int.TryParse(query.GetValueOrDefault("id"), out sender) || !int.TryParse(query.GetValueOrDefault("id2"), out owner)
				|| !int.TryParse(query.GetValueOrDefault("n"), out index) || owner <= 0 || index < 0)
			{
				return 400;
			}
			bool delete = query.GetValueOrDefault("a") == "delete";
			byte[] file = delete ? null : MultipartFile(posted, headers);
			if (!delete && file == null)
			{
				return 400;
			}
			if (!mCommands.TakeUploadKey(sender, query.GetValueOrDefault("key")))
			{
				return 403;
			}
			string path = Path.Combine(UploadFolder(), "custom", (owner / 10000).ToString(), owner + "_" + index + ".png");
			lock (mUploadLock)
			{
				if (delete && File.Exists(path))
				{
					File.Delete(path);
				}
				else if (!delete)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllBytes(path, file);
				}
			}
			return 200;
		}

		/// <summary>
		/// VK's photo upload server (the address the VK plugin stand-in gives): keeps the file as
		/// vk/&lt;n&gt;.jpg and answers what photos.save takes: server, photos_list, aid (of the
		/// address's query) and hash.
		/// </summary>
		private JsonObject VkUpload(string query, byte[] posted, Dictionary<string, string> headers)
		{
			string folder = Path.Combine(UploadFolder(), "vk");
			JsonArray photos = new JsonArray();
			lock (mUploadLock)
			{
				Directory.CreateDirectory(folder);
				foreach (byte[] file in MultipartFiles(posted, headers))
				{
					string name = (Directory.GetFiles(folder).Length + 1) + ".jpg";
					File.WriteAllBytes(Path.Combine(folder, name), file);
					photos.Add(new JsonObject { ["photo"] = name });
				}
			}
			Match aid = Regex.Match(query, @"(?:^|&)aid=(\d+)");
			string list = photos.ToJsonString();
			return new JsonObject
			{
				["server"] = 1,
				["photos_list"] = list,
				["aid"] = aid.Success ? int.Parse(aid.Groups[1].Value) : 0,
				["hash"] = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(list))).ToLowerInvariant(),
			};
		}

		private static byte[] MultipartFile(byte[] posted, Dictionary<string, string> headers)
		{
			List<byte[]> files = MultipartFiles(posted, headers);
			return files.Count > 0 ? files[0] : null;
		}

		/// <summary>
		/// The parts' bytes of a multipart/form-data body: each from the end of its head to the next
		/// "\r\n--boundary", or to the end when that is missing.
		/// </summary>
		private static List<byte[]> MultipartFiles(byte[] posted, Dictionary<string, string> headers)
		{
			List<byte[]> files = new List<byte[]>();
			Match boundary = Regex.Match(headers.GetValueOrDefault("Content-Type") ?? string.Empty, "boundary=\"?([^\";]+)");
			if (posted == null || !boundary.Success)
			{
				return files;
			}
			byte[] next = Encoding.ASCII.GetBytes("\r\n--" + boundary.Groups[1].Value);
			int start = 0;
			while (start < posted.Length)
			{
				int head = posted.AsSpan(start).IndexOf("\r\n\r\n"u8);
				if (head < 0)
				{
					break;
				}
				start += head + 4;
				int length = posted.AsSpan(start).IndexOf(next);
				files.Add(posted.AsSpan(start, length >= 0 ? length : posted.Length - start).ToArray());
				start = length >= 0 ? start + length + next.Length : posted.Length;
			}
			return files;
		}

		/// <summary>The uploaded files' folder: "upload" beside the state file, else in a temp folder of this server's.</summary>
		private string UploadFolder()
		{
			if (StatePath != null)
			{
				return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(StatePath)), "upload");
			}
			lock (mUploadLock)
			{
				mTempDir = mTempDir ?? Directory.CreateTempSubdirectory("TunerLife.GameServer.").FullName;
				return Path.Combine(mTempDir, "upload");
			}
		}

		/// <summary>A request body of Content-Length bytes (none is empty); null when too long or cut short.</summary>
		private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
		{
			int length = 0;
			string text;
			if (headers.TryGetValue("Content-Length", out text) && (!int.TryParse(text, out length) || length < 0 || length > MAX_MESSAGE_LENGTH))
			{
				return null;
			}
			byte[] body = new byte[length];
			return ReadFully(stream, body) ? body : null;
		}

		/// <summary>Reads up to the blank line byte by byte, so nothing after the head is consumed.</summary>
		private static string ReadHead(Stream stream, byte[] first)
		{
			List<byte> head = new List<byte>(first);
			while (head.Count < 16384)
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					return null;
				}
				head.Add((byte)b);
				int n = head.Count;
				if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
				{
					return Encoding.ASCII.GetString(head.ToArray(), 0, n - 4);
				}
			}
			return null;
		}

		/// <summary>A 1x1 transparent RGBA PNG.</summary>
		private static byte[] MakeBlankPng()
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
			WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			{
				zlib.Write(new byte[] { 0, 0, 0, 0, 0 });
			}
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream png, string type, byte[] data)
		{
			byte[] typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
			data.CopyTo(typeAndData, 4);
			WriteBigEndian(png, (uint)data.Length);
			png.Write(typeAndData);
			WriteBigEndian(png, Crc32(typeAndData));
		}

		private static void WriteBigEndian(Stream stream, uint value)
		{
			stream.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
		}

		private static uint Crc32(byte[] bytes)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in bytes)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = ((crc & 1) != 0) ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}

		#endregion

		private static bool ReadFully(Stream stream, byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = stream.Read(buffer, offset, buffer.Length - offset);
				if (read <= 0)
				{
					return false;
				}
				offset += read;
			}
			return true;
		}
	}
}
