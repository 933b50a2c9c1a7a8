/*
 * Keeps one game-server connection over a SnipeClient and tracks whether the player is connected
 * and logged in. Init stores the TCP and WebSocket endpoints, and Connect opens the TCP connection
 * first; a one-shot 10 s timer can then fall back to WebSocket. The client's events feed
 * OnConnection, OnConnectionFailed, OnConnectionLost and OnServerData, which update the shared
 * flags mConnected, mLoggedIn and mLogining and pass the events on. Requests go out only while
 * connected, can carry a client tick stamp for lag measurement, and restart a keep-alive timer
 * that pings while logged in. Reading Connected can itself detect a dropped link and schedule
 * cleanup.
 */
using System;
using CyroNor.Snipe;
using CyroNor.Social;
using CyroNor.TunerLife.Net;
using Debug = CyroNor.Utils.DebugHTML;

namespace CyroNor.TunerLife.Net
{
    public class ServerCommunicator
    {
        public delegate void ServerCommunicatorEventHandler(object sender, DataEventArgs data);
        
        /// <summary>
        /// ConnectionFailed is raised by OnConnectionFailed, by Disconnect and by the drop
        /// detection in Connected; the last two pass null args.
        /// </summary>
        public event ServerCommunicatorEventHandler ConnectionSucceeded;
        public event ServerCommunicatorEventHandler ConnectionFailed;
        public event ServerCommunicatorEventHandler ConnectionLost;
        public event ServerCommunicatorEventHandler DataReceived;

        public string DebugLog
        {
            // With no client this returns an empty string, and the setter does nothing.
            get { return (mClient != null) ? mClient.debug_log : String.Empty; }
            set { if (mClient != null) mClient.debug_log = value; }
        }

        public System.Net.Sockets.AddressFamily AddressFamily { get { return (mClient != null) ? mClient.AddressFamily : System.Net.Sockets.AddressFamily.Unspecified; } }

        public bool IsIPv6 { get { return (AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6); } }

        private string mServerAddress;
        private int mServerPort;

        private string mWebSocketServerAddress;
        private int mWebSocketServerPort;

        private SnipeClient mClient;
        private bool mConnected;
        private bool mLoggedIn;
        /// <summary>
        /// Set while a sent login awaits its reply; Login ignores calls while it is set. OnLogin,
        /// HandleDisconnection and Disconnect clear it.
        /// </summary>
        private bool mLogining;

        /// <summary>
        /// One-shot fallback timer that Connect creates only when asked to try WebSocket;
        /// OnConnection and Disconnect dispose it.
        /// </summary>
        private System.Timers.Timer mConnectTimer;

        private bool mPingAlive;
        private System.Timers.Timer mPingAliveTimer;

        // lag

        public int Lag { get; private set; }
        /// <summary>
        /// When true, requests sent while logged in that have an args object get a CLIENT_TIME_KEY
        /// stamp, which OnServerData reads back.
        /// </summary>
        public bool MeasureLag;
        private const string CLIENT_TIME_KEY = "_clientTime";

        #region Init & Connect methods

        public ServerCommunicator()
        {
            mConnected = false;
            mLoggedIn = false;
            mClient = new SnipeClient();
            // Lets the first Connect attach the handlers to mClient.
            mClentEventsHandlesSubscribed = false;
            
            // The setter creates the 15 s ping timer but does not start it; the first Request sent
            // while connected starts it.
            PingAlive = true;
        }

        public void Init(string host, int port)
        {
            // Without a separate WebSocket endpoint, the same host on port 80 is used.
            this.Init(host, port, host, 80);
        }

        public void Init(string host, int port, string ws_host, int ws_port)
        {
            this.mServerAddress = host;
            this.mServerPort = port;

            this.mWebSocketServerAddress = ws_host;
            this.mWebSocketServerPort = ws_port;

            this.mConnected = false;
            this.mLoggedIn = false;
        }

        /// <summary>
        /// Only the TCP endpoint is replaced; the WebSocket endpoint from an earlier Init stays as
        /// it was.
        /// </summary>
        public void Init6(string host6, int port6)
        {
            this.mServerAddress = host6;
            this.mServerPort = port6;

            this.mConnected = false;
            this.mLoggedIn = false;
        }

        public void Connect(bool try_web_socket_on_fail = false)
        {
            // Reads the property, not the field, so a dropped link found here is cleaned up before
            // the reconnect.
            bool connected = this.Connected;

            Debug.Log("[ServerCommunicator] Connect called. Connected = " + connected);

            if (!connected)
            {
                Debug.Log("[ServerCommunicator] Trying to connect to " + this.mServerAddress + ":" + this.mServerPort);

                // Handlers are attached once per subscription cycle, so repeated Connect calls add
                // no duplicate callbacks. Disconnect clears the flag, so a later Connect
                // subscribes again.
                if (!mClentEventsHandlesSubscribed)
                {
                    mClentEventsHandlesSubscribed = true;
                    mClient.ConnectionSucceeded += this.OnConnection;
                    mClient.ConnectionFailed += this.OnConnectionFailed;
                    mClient.ConnectionLost += this.OnConnectionLost;
                    mClient.DataReceived += this.OnServerData;
                }

                this.mClient.Connect(this.mServerAddress, this.mServerPort);

                // Each call restarts the 10 s countdown. If OnConnection has not run by then,
                // OnConnectTimerComplete tries WebSocket.
                if (try_web_socket_on_fail)
                {
                    if (this.mConnectTimer == null)
                    {
                        this.mConnectTimer = new System.Timers.Timer(10000);
                        this.mConnectTimer.AutoReset = false;
                        this.mConnectTimer.Elapsed += this.OnConnectTimerComplete;
                    }
                    mConnectTimer.Stop();
                    mConnectTimer.Start();
                }
            }
        }
        /// <summary>
        /// Switches to WebSocket at once and stops any pending fallback timer so it does not start
        /// a second attempt.
        /// </summary>
        public void ConnectWebSocket()
        {
            if (!this.mConnected)
            {
                if (this.mConnectTimer != null) mConnectTimer.Stop();
                this.mClient.ConnectWebSocket(this.mWebSocketServerAddress, this.mWebSocketServerPort);
            }
        }

        #endregion

        #region Send/Receive methods

        public void Request(string cmd)
        {
            this.Request(cmd, null);
        }

        /// <summary>
        /// Checks the mConnected field, not the Connected property, and drops the request without
        /// notice while not connected. A null args gets no lag stamp because there is nothing to
        /// put it in.
        /// </summary>
        public void Request(string cmd, ExpandoObject args)
        {
            if (this.mConnected)
            {
                if (MeasureLag && LoggedIn && args != null)
                {
                    args[CLIENT_TIME_KEY] = System.Environment.TickCount;
                }
                this.mClient.SendRequest(cmd, args);
                // Restarting here means a ping only goes out after 15 s with no other request
                // sent.
                if (mPingAliveTimer != null)
                {
                    mPingAliveTimer.Stop();
                    mPingAliveTimer.Start();
                }
            }
        }

        public void Login(ExpandoObject args)
        {
            if (this.mLogining) return;

            // Only a login actually sent is pending; Request drops it while not connected.
            this.mLogining = this.mConnected;
            this.Request("user.login", args);
        }

        /// <summary>
        /// Clears the local flag only; nothing is sent to the server.
        /// </summary>
        public void Logout()
        {
            mLoggedIn = false;
        }

        #endregion

        #region Connection methods

        /// <summary>
        /// Handlers are detached before the client disconnects, so the client's own connection
        /// events no longer reach this object. The logout request is sent before the socket closes,
        /// and ConnectionFailed is raised with null args once the flags are reset.
        /// </summary>
        public void Disconnect()
        {
            if (this.mClient != null)
            {
                mClentEventsHandlesSubscribed = false;
                this.mClient.ConnectionSucceeded -= this.OnConnection;
                this.mClient.ConnectionFailed -= this.OnConnectionFailed;
                this.mClient.ConnectionLost -= this.OnConnectionLost;
                this.mClient.DataReceived -= this.OnServerData;

                this.mClient.SendRequest("common/user.logout");

                this.mClient.Disconnect();
            }
            this.mLoggedIn = false;
            this.mConnected = false;
            this.mLogining = false;
            if (mConnectTimer != null)
            {
                mConnectTimer.Stop();
                mConnectTimer.Dispose();
                mConnectTimer = null;
            }

            if (this.ConnectionFailed != null)
            {
                this.ConnectionFailed(this, null);
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread by System.Timers.Timer; it does nothing if a connection
        /// succeeded in the meantime.
        /// </summary>
        private void OnConnectTimerComplete(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!mConnected)
            {
                Debug.Log("[ServerCommunicator] OnConnectTimerComplete... trying connect via WebSocket...");
                this.mClient.ConnectWebSocket(this.mWebSocketServerAddress, this.mWebSocketServerPort);
            }
        }

        public bool Connected
        {
            get
            {
                // True only when the client reports a live link and OnConnection has set
                // mConnected. Client down with mConnected still set counts as a drop.
                bool connected = (mClient != null && mClient.Connected) && this.mConnected;
                if (mConnected && !connected)
                {
                    // Cleared at once, so only the first read that sees the drop schedules the timer.
                    mConnected = false;
                    System.Threading.Timer timer = null;
                    // Cleanup and ConnectionFailed run on a one-shot timer 1 ms later, not inside
                    // this getter.
                    timer = new System.Threading.Timer(obj =>
                    {
                        Debug.Log("<b>[ServerCommunicator] DISCONNECT detected</b>");

                        HandleDisconnection();

                        if (ConnectionFailed != null)
                        {
                            ConnectionFailed(this, null);
                        }

                        timer.Dispose();
                    }, null, 1, System.Threading.Timeout.Infinite);
                }
                return connected;
            }
        }

        public bool LoggedIn
        {
            get
            {
                // Goes through Connected, so checking login state can also trigger drop handling.
                return (this.mLoggedIn && this.Connected);
            }
        }

        public bool ConnectedViaWebSocket
        {
            get { return this.mConnected && this.mClient != null && this.mClient.ConnectedViaWebSocket; }
        }

        /// <summary>
        /// Cancels the WebSocket fallback and resets Lag for the new session before subscribers are
        /// told.
        /// </summary>
        protected void OnConnection(DataEventArgs args)
        {
            Debug.Log("[ServerCommunicator] Connection succeeded");
            this.mConnected = true;
            if (mConnectTimer != null)
            {
                mConnectTimer.Stop();
                mConnectTimer.Dispose();
                mConnectTimer = null;
            }

            Lag = 0;

            if (this.ConnectionSucceeded != null)
            {
                this.ConnectionSucceeded(this, args);
            }
        }

        protected void OnConnectionFailed(DataEventArgs args)
        {
            Debug.Log("[ServerCommunicator] Connection failed");
            this.HandleDisconnection();
            if (this.ConnectionFailed != null)
            {
                this.ConnectionFailed(this, args);
            }
        }

        protected void OnConnectionLost(DataEventArgs args)
        {
            this.HandleDisconnection();
            if (this.ConnectionLost != null)
            {
                this.ConnectionLost(this, args);
            }
        }

        /// <summary>
        /// Resets the flags only and raises no event; callers raise the event that fits.
        /// </summary>
        protected void HandleDisconnection()
        {
            this.mConnected = false;
            this.mLoggedIn = false;
            this.mLogining = false;
        }

        /// <summary>
        /// Only errorCode "ok" sets mLoggedIn. Null data or any other code leaves mLoggedIn as it
        /// was, while the pending-login flag is always cleared.
        /// </summary>
        protected void OnLogin(ExpandoObject data)
        {
            Debug.Log("[ServerCommunicator] OnLogin");

            this.mLogining = false;
            if (data != null)
            {
                string errorCode = data["errorCode"] as string;
                if (errorCode == "ok")
                {
                    this.mLoggedIn = true;
                }
            }

            Debug.Log("[ServerCommunicator] logged in = " + this.mLoggedIn);
        }

        protected void OnLogout(ExpandoObject data)
        {
            this.mLoggedIn = false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Lag example: a request stamped at tick 1000 whose reply carries that stamp and arrives
        /// at tick 1250 gives Lag 250. Login and logout replies update the flags before subscribers
        /// see the data. DataReceived is raised even when e or its data is null.
        /// </summary>
        protected void OnServerData(DataEventArgs e)
        {
            if (e != null && e.Data != null)
            {
                if (e.Data.HasMember(CLIENT_TIME_KEY))
                {
                    int sent_time = Convert.ToInt32(e.Data[CLIENT_TIME_KEY]);
                    this.Lag = System.Environment.TickCount - sent_time;
                }

                string cmd = (string)e.Data["type"];
                switch (cmd)
                {
                    case "user.login":
                        OnLogin(e.Data);
                        break;

                    case "user.logout":
                        OnLogout(e.Data);
                        break;
                }
            }

            if (this.DataReceived != null)
            {
                this.DataReceived(this, e);
            }
        }

        public string ServerAddress { get { return this.mServerAddress; } }
        public int ServerPort { get { return this.mServerPort; } }

        public string WebSocketServerAddress { get { return this.mWebSocketServerAddress; } }
        public int WebSocketServerPort { get { return this.mWebSocketServerPort; } }

        #endregion

        public bool PingAlive
        {
            get { return mPingAlive; }
            // Turning the option on again replaces the timer with a fresh, unstarted one, which
            // waits for the next Request to run.
            set
            {
                mPingAlive = value;
                // The timer before is released, so only one keeps pinging.
                if (mPingAliveTimer != null)
                    mPingAliveTimer.Dispose();
                if (mPingAlive)
                {
                    mPingAliveTimer = new System.Timers.Timer(15000);
                    mPingAliveTimer.Elapsed += OnPingAliveTimer;
                }
                else if (mPingAliveTimer != null)
                {
                    mPingAliveTimer.Elapsed -= OnPingAliveTimer;
                    mPingAliveTimer = null;
                }
            }
        }
        /// <summary>
        /// Runs on a timer thread every 15 s once started. With MeasureLag it sends an empty
        /// ExpandoObject so Request has somewhere to put the tick stamp.
        /// </summary>
        private void OnPingAliveTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (LoggedIn)
            {
                Request("user.ping", MeasureLag ? new ExpandoObject() : null);
            }
        }
        private bool mClentEventsHandlesSubscribed;
    }
}
