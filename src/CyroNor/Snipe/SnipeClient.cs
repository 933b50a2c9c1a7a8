using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace CyroNor.Snipe
{
	/// <summary>
	/// Client of the game server. Each message is one JSON object: over TCP in UTF-8 after its byte
	/// length as a 4-byte big-endian integer, over a WebSocket as one text frame. A request is its
	/// args object with "type" set to the command. Every event is raised on the client's own thread.
	/// </summary>
	public class SnipeClient
	{
		public delegate void SnipeClientEventHandler(DataEventArgs e);

		public event SnipeClientEventHandler ConnectionSucceeded;
		public event SnipeClientEventHandler ConnectionFailed;
		public event SnipeClientEventHandler ConnectionLost;
		public event SnipeClientEventHandler DataReceived;

		private const int MAX_MESSAGE_LENGTH = 64 * 1024 * 1024;

		private readonly object mLock = new object();
		private readonly object mLogLock = new object();
		private StringBuilder mDebugLog = new StringBuilder();

		// Raised by every Connect and Disconnect; a thread started for an older value raises nothing.
		private int mGeneration;
		private TcpClient mTcpClient;
		private NetworkStream mStream;
		private ClientWebSocket mWebSocket;
		private volatile bool mConnected;
		private volatile bool mConnectedViaWebSocket;
		private AddressFamily mAddressFamily = AddressFamily.Unspecified;

		public bool Connected
		{
			get { return mConnected; }
		}

		public bool ConnectedViaWebSocket
		{
			get { return mConnected && mConnectedViaWebSocket; }
		}

		public AddressFamily AddressFamily
		{
			get { return mAddressFamily; }
		}

		public string debug_log
		{
			get
			{
				lock (mLogLock)
				{
					return mDebugLog.ToString();
				}
			}
			set
			{
				lock (mLogLock)
				{
					mDebugLog.Length = 0;
					mDebugLog.Append(value);
				}
			}
		}

		public void Connect(string host, int port)
		{
			int generation = Restart();
			Log("Connecting to " + host + ":" + port);
			StartThread(() => RunTcp(host, port, generation));
		}

		public void ConnectWebSocket(string host, int port)
		{
			int generation = Restart();
			Log("Connecting to ws://" + host + ":" + port + "/");
			StartThread(() => RunWebSocket(host, port, generation));
		}

		public void SendRequest(string cmd)
		{
			SendRequest(cmd, null);
		}

		/// <summary>
		/// Serializes at once, so the caller may change args afterwards. Does nothing when not
		/// connected.
		/// </summary>
		public void SendRequest(string cmd, ExpandoObject args)
		{
			ExpandoObject message = new ExpandoObject();
			message["type"] = cmd;
			if (args != null)
			{
				foreach (string name in args.GetDynamicMemberNames())
				{
					if (name != "type")
					{
						message[name] = args[name];
					}
				}
			}
			byte[] payload = Encoding.UTF8.GetBytes(message.ToJSONString());

			lock (mLock)
			{
				if (!mConnected)
				{
					Log("Not connected, request dropped: " + cmd);
					return;
				}
				try
				{
					if (mConnectedViaWebSocket)
					{
						mWebSocket.SendAsync(new ArraySegment<byte>(payload), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
					}
					else
					{
						byte[] frame = new byte[4 + payload.Length];
						frame[0] = (byte)(payload.Length >> 24);
						frame[1] = (byte)(payload.Length >> 16);
						frame[2] = (byte)(payload.Length >> 8);
						frame[3] = (byte)payload.Length;
						Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
						mStream.Write(frame, 0, frame.Length);
					}
				}
				catch (Exception e)
				{
					// The reader notices the broken link and raises ConnectionLost.
					Log("Send of " + cmd + " failed: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Closes the link without raising any event.
		/// </summary>
		public void Disconnect()
		{
			Restart();
		}

		private int Restart()
		{
			lock (mLock)
			{
				mGeneration++;
				CloseLink();
				return mGeneration;
			}
		}

		private void CloseLink()
		{
			bool wasConnected = mConnected;
			mConnected = false;
			mConnectedViaWebSocket = false;
			if (mTcpClient != null)
			{
				try
				{
					mTcpClient.Client.Shutdown(SocketShutdown.Both);
				}
				catch (Exception)
				{
				}
				mTcpClient.Close();
				mTcpClient = null;
				mStream = null;
			}
			if (mWebSocket != null)
			{
				try
				{
					if (mWebSocket.State == WebSocketState.Open)
					{
						mWebSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(500);
					}
				}
				catch (Exception)
				{
				}
				mWebSocket.Dispose();
				mWebSocket = null;
			}
			if (wasConnected)
			{
				Log("Disconnected");
			}
		}

		private void StartThread(ThreadStart run)
		{
			Thread thread = new Thread(run);
			thread.IsBackground = true;
			thread.Name = "SnipeClient";
			thread.Start();
		}

		private void RunTcp(string host, int port, int generation)
		{
			TcpClient client = null;
			string error = "no address";
			try
			{
				foreach (IPAddress address in Resolve(host))
				{
					TcpClient attempt = new TcpClient(address.AddressFamily);
					attempt.NoDelay = true;
					try
					{
						attempt.Connect(address, port);
						client = attempt;
						break;
					}
					catch (Exception e)
					{
						attempt.Close();
						error = e.Message;
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}

			NetworkStream stream = null;
			lock (mLock)
			{
				if (generation != mGeneration)
				{
					if (client != null)
					{
						client.Close();
					}
					return;
				}
				if (client != null)
				{
					mTcpClient = client;
					mStream = stream = client.GetStream();
					mAddressFamily = client.Client.AddressFamily;
					mConnected = true;
				}
			}

			if (client == null)
			{
				Log("Connection to " + host + ":" + port + " failed: " + error);
				Raise(ConnectionFailed, null);
				return;
			}

			Log("Connected to " + host + ":" + port);
			Raise(ConnectionSucceeded, null);

			try
			{
				byte[] header = new byte[4];
				while (ReadFully(stream, header))
				{
					int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
					if (length < 0 || length > MAX_MESSAGE_LENGTH)
					{
						Log("Bad message length " + length);
						break;
					}
					byte[] payload = new byte[length];
					if (!ReadFully(stream, payload))
					{
						break;
					}
					Receive(Encoding.UTF8.GetString(payload), generation);
				}
			}
			catch (Exception e)
			{
				if (generation == mGeneration)
				{
					Log("Read failed: " + e.Message);
				}
			}
			Lost(generation);
		}

		private void RunWebSocket(string host, int port, int generation)
		{
			ClientWebSocket socket = null;
			AddressFamily family = AddressFamily.Unspecified;
			string error = "no address";
			try
			{
				foreach (IPAddress address in Resolve(host))
				{
					ClientWebSocket attempt = new ClientWebSocket();
					string literal = (address.AddressFamily == AddressFamily.InterNetworkV6) ? "[" + address + "]" : address.ToString();
					try
					{
						attempt.ConnectAsync(new Uri("ws://" + literal + ":" + port + "/"), CancellationToken.None).GetAwaiter().GetResult();
						socket = attempt;
						family = address.AddressFamily;
						break;
					}
					catch (Exception e)
					{
						attempt.Dispose();
						error = e.Message;
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}

			lock (mLock)
			{
				if (generation != mGeneration)
				{
					if (socket != null)
					{
						socket.Dispose();
					}
					return;
				}
				if (socket != null)
				{
					mWebSocket = socket;
					mAddressFamily = family;
					mConnectedViaWebSocket = true;
					mConnected = true;
				}
			}

			if (socket == null)
			{
				Log("WebSocket connection to " + host + ":" + port + " failed: " + error);
				Raise(ConnectionFailed, null);
				return;
			}

			Log("Connected to ws://" + host + ":" + port + "/");
			Raise(ConnectionSucceeded, null);

			try
			{
				byte[] buffer = new byte[8192];
				MemoryStream message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
					if (result.MessageType == WebSocketMessageType.Close)
					{
						break;
					}
					message.Write(buffer, 0, result.Count);
					if (message.Length > MAX_MESSAGE_LENGTH)
					{
						Log("Message too long");
						break;
					}
					if (result.EndOfMessage)
					{
						string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
						message.SetLength(0);
						Receive(text, generation);
					}
				}
			}
			catch (Exception e)
			{
				if (generation == mGeneration)
				{
					Log("Read failed: " + e.Message);
				}
			}
			Lost(generation);
		}

		private static IPAddress[] Resolve(string host)
		{
			IPAddress address;
			if (IPAddress.TryParse(host, out address))
			{
				return new IPAddress[] { address };
			}
			return Dns.GetHostAddresses(host);
		}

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

		private void Receive(string json, int generation)
		{
			if (generation != mGeneration)
			{
				return;
			}
			ExpandoObject data = ExpandoObject.FromJSONString(json);
			if (data == null)
			{
				Log("Message is not a JSON object: " + json);
				return;
			}
			Raise(DataReceived, data);
		}

		private void Lost(int generation)
		{
			lock (mLock)
			{
				if (generation != mGeneration)
				{
					return;
				}
				mGeneration++;
				CloseLink();
			}
			Log("Connection lost");
			Raise(ConnectionLost, null);
		}

		// A throwing listener must not end the reader thread.
		private void Raise(SnipeClientEventHandler handler, ExpandoObject data)
		{
			if (handler == null)
			{
				return;
			}
			try
			{
				handler(new DataEventArgs(data));
			}
			catch (Exception e)
			{
				Log("Listener error: " + e);
			}
		}

		private void Log(string line)
		{
			lock (mLogLock)
			{
				mDebugLog.Append("[SnipeClient] ").Append(line).Append('\n');
			}
		}
	}
}
