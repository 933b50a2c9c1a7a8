/*
 * Boots and keeps the game's single persistent client object. It downloads an XML config and takes
 * a game server from it, either a fixed host and port or one picked from a downloaded JSON list by
 * load counts. It also loads the locale strings and opens the connection once both the strings
 * download and the server parameters are done, whichever finishes last. After connecting it logs
 * in with the social network profile and registers the user when the server reports userNotFound.
 * After login it may check for a Game Center account and offer a choice of account. Static fields
 * share the instance, login data and locale with other code, and DestroyInstance tears that shared
 * state down.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using CyroNor;
using CyroNor.Analytics;
using CyroNor.TunerLife;
using CyroNor.Social;
using CyroNor.Utils;
using CyroNor.TunerLife.Net;

namespace CyroNor.TunerLife
{
	public class MainApp : ServerEventQueueMonoBehaviour
	{
		/// <summary>
		/// Set only by the first Awake and cleared by DestroyInstance, so a later MainApp can take
		/// over.
		/// </summary>
		private static MainApp mInstance;
		public static string network_type;
		/// <summary>
		/// ParseConfig cuts this to its first two characters and writes that back, so after a parse
		/// it holds e.g. "en" rather than "en_US".
		/// </summary>
		public static string locale;
		public GameObject bgRace;
		
		/// <summary>
		/// Static copy read by other code; Start fills it from the inspector field m_AutoLogin.
		/// </summary>
		public static bool autoLogin = false;
		public bool m_AutoLogin = false;
		/// <summary>
		/// Must be set before Login or RegisterUser: Login silently skips without it, and
		/// RegisterUser reads its id and gender.
		/// </summary>
		public static SocialUserProfile userProfile;
		public static string loginPass;
		
		private const string CONFIG_URL = "https://cdn.game-host.example/app/game_mobile.config";
		private const string CLIENT_FOLDER_URL = "https://cdn.game-host.example/app/%locale%/client/";
		
		public static MainApp Instance
		{
			get { return mInstance; }
		}
		
		public static bool sound = true;
		public static bool music;
		private CyroNor.TunerLife.Net.Server mServer;
		/// <summary>
		/// Created in ParseConfig and filled by InitServerParameters; a positive Port tells the
		/// locale coroutine that the server side is ready.
		/// </summary>
		private CyroNor.TunerLife.Net.ServerParameters mServerParameters;
		private int screenSize;
		/// <summary>
		/// Lets InitServerParameters tell whether the strings finished first, in which case it
		/// starts the network itself.
		/// </summary>
		private bool mLocaleLoaded = false;

		private void Awake ()
		{
			// Runs before the duplicate check, so even an instance about to destroy itself hides
			// its overlay.
			bgRace.SetActive(false);
			
			// A second MainApp destroys itself and the existing one stays; DontDestroyOnLoad keeps
			// the first across scene loads.
			if(mInstance != null) {
				Destroy(gameObject);
				return;
			}
			
			mInstance = this;
			
			Global.AntiCacheURLSuffix = "?v=" + Environment.TickCount.ToString();
			
			DontDestroyOnLoad(gameObject);
		}
		
		/// <summary>
		/// Undoes what this class and its login set up: server references, the Response, user and
		/// player objects, the shop flag and the social handlers from OnLogin. Nulling mInstance
		/// lets Root.Start create a fresh MainApp later. Does nothing without an instance.
		/// </summary>
		public static void DestroyInstance()
		{
			if(mInstance != null)
			{
				Request.server = null;
				
				Response response = FindObjectOfType<Response>();
				if(response != null) Destroy(response);
				
				if(User.users != null) {
				    User.users.Clear();
				    User.users = null;
				}
				if(User.instance != null) Destroy(User.instance);
				if(Player.instance != null) Destroy(Player.instance);
				ShopModule.loaded = false;
				// These match the additions in OnLogin; removing a handler that was never added
				// has no effect on a C# event.
				SocialNetwork.UsersRequestSentEvent -= mInstance.OnSocNetRequestSent;
				SocialNetwork.UsersRequestFailedEvent -= mInstance.OnSocNetRequestFailed;
				SocialNetwork.NonLocalLoginNeededEvent -= mInstance.OnSocNetNonLocalLoginNeeded;

				if(mInstance.mServer != null)
				{
					mInstance.mServer.Disconnect();
					mInstance.mServer = null;
				}
				
				GameObject go = mInstance.gameObject;
			    if(go != null) Destroy(go);
				mInstance = null;
			}
		}
		
	    void OnLevelWasLoaded(int level)
		{
			Debug.Log(new string[]{"OnLevelWasLoaded", level.ToString()});
	        // Only for build index 1 and only once a server exists: switch the garage to the front
	        // car view and refresh the character data.
	        if(level == 1 && Global.Server != null) {
				GameEventDispatcher.GameEvent( ClientEvent.SceneSet, new object[]{ GarageSceneType.CarFront } );
				Global.Server.Pers.Update();
			}
	    }
	
		private void Start()
		{
			autoLogin = m_AutoLogin;
		}
		
		private void OnSocNetAppFriends(DataEventArgs e)
		{
			Debug.Log(new string[]{"[Main] OnSocNetAppFriends()"});
			Debug.Log(new string[]{"SocNet app friends " + e.Data.ToJSONString()});
		}
		
		/// <summary>
		/// Returns at once, so "Started_finish" is logged before the config arrives; the chain
		/// continues in WaitForLoadConfig.
		/// </summary>
		public void InitApp()
		{			
			string config_url = CONFIG_URL;
			
			Debug.Log(new string[]{ "InitApp (loading config)", config_url} );
			StartCoroutine(WaitForLoadConfig(config_url));

			Debug.Log(new string[]{"Started_finish"});
		}
		
		private void LoadLocale(string url)
		{
			StartCoroutine(WaitForLoadLocaleStrings(url));
		}
		
		private IEnumerator WaitForLoadLocaleStrings(string url)
		{
			WWW loader = new WWW(url);
			yield return loader;
			
			// On a failed download the strings are skipped and mLocaleLoaded stays false, yet the
			// network can still start below.
			if(loader.isDone && loader.error == null) {
				Debug.Log(new string[]{"strings loader finished " + loader.bytes.Length.ToString()});
				LocaleManager.SetLocaleData( loader.text );
				mLocaleLoaded = true;
				Debug.Log(new string[]{"strings loaded"});
			}
			loader.Dispose();
			
			// A positive port means the server parameters came first, so this coroutine is the
			// later of the two and opens the connection; otherwise InitServerParameters does it.
			if( mServerParameters != null ) {
				if( mServerParameters.Port > 0 ) {
					InitNetwork( mServerParameters );
				}
			}
		}
		
		private IEnumerator WaitForLoadConfig(string config_url)
		{
			WWW loader = new WWW(config_url);
			yield return loader;
			// On error nothing follows: no server, no locale and no retry.
			if(loader.isDone && loader.error == null) {
				Debug.Log(new string[]{"config loaded.... parsing"});
				ParseConfig(loader.text);
			}
			loader.Dispose();
		}
		
		private void LoadPostImagesConfig(string url)
		{
			// The request is created here, so the download starts before the coroutine first runs.
			WWW loader = new WWW(url);
			StartCoroutine(WaitForLoadPostImagesConfig(loader));
		}

		
		private IEnumerator WaitForLoadPostImagesConfig(WWW loader)
		{
			yield return loader;
			
			if(loader.isDone && loader.error == null) {
				XmlDocument config_doc = new XmlDocument();
				config_doc.LoadXml(loader.text);
				Global.postImagesConfig = config_doc["postimages"];
			}
			loader.Dispose();
		}

		/// <summary>
		/// Expects a game root with server (a list URL, or host and port), resourceserver/address,
		/// uploadserver/address, host and optional postimages. A missing required element gives
		/// null, and its InnerText throws. The catch only logs it, and every later step, locale
		/// loading included, is skipped.
		/// </summary>
		private void ParseConfig(string config_string)
		{
			try {
			
				XmlDocument config_doc = new XmlDocument();
				config_doc.LoadXml(config_string);
				
				XmlNode game = config_doc["game"];
				
				mServerParameters = new ServerParameters();
				
				XmlNode server_node = game["server"];
				XmlNode server_list = server_node["list"];
				
				// With a list URL the server arrives later from a coroutine. Otherwise
				// InitServerParameters runs now, before LoadLocale starts, and the locale
				// coroutine opens the connection.
				if(server_list != null && !string.IsNullOrEmpty( server_list.InnerText )) {
					StartCoroutine( LoadServerList(server_list.InnerText) );
					Debug.Log(new string[]{"START Coroutine LoadServerList"});
				} else {
					InitServerParameters(
						server_node["host"].InnerText,
						Convert.ToInt32(server_node["port"].InnerText)
						);
				}
				
				AppConfig.ClientServerAddress = CLIENT_FOLDER_URL.Replace("%locale%", "en");
				AppConfig.ResourceServerAddress = game["resourceserver"]["address"].InnerText;
				AppConfig.UploadServerAddress = game["uploadserver"]["address"].InnerText;

				AppConfig.locale = locale;
				// A locale under two characters makes Substring throw, and the locale load is then
				// skipped. "ru_RU" becomes "ru" here, while AppConfig.locale keeps the full value.
				mServerParameters.Locale = locale.Substring(0, 2);
				locale = mServerParameters.Locale;

				string host = game["host"].InnerText.Trim();
				
				// The strings path uses UILoginLocalization.localization, not the locale just cut.
				string url = host + "/locale/" + UILoginLocalization.localization + "/strings.properties";
				Debug.Log(new string[]{"Loading locale: " + url});
				LoadLocale( url );
				
				// Post images are set up only when the path and a non-empty config URL are both
				// present.
				if(game["postimages"] != null
				   && game["postimages"]["path"] != null
				   && game["postimages"]["config"] != null
				   && game["postimages"]["config"].InnerText != string.Empty)
				{
					Global.WALL_POST_IMAGES_PATH = game["postimages"]["path"].InnerText;
					LoadPostImagesConfig( game["postimages"]["config"].InnerText );
				}
				
			} catch(Exception e) {
				Debug.Log(new string[]{"Config parsing error: " + e.Message});
			}
			
			Debug.Log(new string[]{"config parsing finshed"});
		}
		
		/// <summary>
		/// Shared by both server sources; host6 and port6 stay empty and 0 for a directly
		/// configured host.
		/// </summary>
		private void InitServerParameters(string host, int port, string host6 = "", int port6 = 0)
		{
			mServerParameters.Host = host;
			mServerParameters.Port = port;
			mServerParameters.Host6 = host6;
			mServerParameters.Port6 = port6;
			mServerParameters.NetworkType = SocialNetwork.NetworkType.id;
			
			AppConfig.serverHost = mServerParameters.Host;
			AppConfig.serverPort = mServerParameters.Port;
			
			if( mLocaleLoaded )
				InitNetwork( mServerParameters );
		}
		
		/// <summary>
		/// Downloads a JSON array of servers with host, port, cnt and optional host6 and port6, and
		/// picks one so that less loaded servers are favoured.
		/// </summary>
		private IEnumerator LoadServerList(string url)
		{
			WWW loader = new WWW(url);
			
			yield return loader;
			
			Debug.Log(new string[]{"Servers list loaded... parsing"});
			
			try
			{
				// The bare array is wrapped in an object so it can be parsed as its list member.
				ExpandoObject list = ExpandoObject.FromJSONString("{\"list\":" + loader.text + "}");
				List<ExpandoObject> server_list = (list["list"] as ArrayList).Cast<ExpandoObject>().ToList();
				
				if( server_list == null || server_list.Count < 1 ) {
					Debug.LogError( "Servers list is empty" );
					// The finally block below still disposes the loader.
					yield break;;
				}
				
				int sum_cnt = 0;
				foreach( ExpandoObject srv in server_list ) {
					sum_cnt += Convert.ToInt32( srv["cnt"] );
				}
				
				ExpandoObject srv_param = null;
				
				// A low total load, under two per server on average, picks any server at random;
				// cnt 1, 0 and 2 sum to 3, which is under 6.
				if( sum_cnt < server_list.Count * 2 ) {
					// select anyone
					srv_param = server_list[ UnityEngine.Random.Range(0, server_list.Count) ];
				} else {
					// With more than two servers, take the first whose share is at most half the
					// average share: for cnt 10, 40 and 50 the limit is 0.5/3 ≈ 0.167, and 10/100
					// = 0.1 passes.
					if( server_list.Count > 2 ) {
						foreach( ExpandoObject srv in server_list ) {
							if( (Convert.ToSingle( srv["cnt"] ) / sum_cnt) <= (0.5f / server_list.Count) ) {
								srv_param = srv;
								break;
							}
						}
					}
					
					// Weighted draw: after an ascending sort by cnt, each server gets a slice of
					// width sum_cnt minus its cnt. For cnt 30 and 70 the slices are [0,70) and
					// [70,100), so the lighter server wins 70% of draws. With two or more servers
					// the slices cover every draw below sum_cnt.
					if( srv_param == null ) {
						server_list.Sort( delegate( ExpandoObject x, ExpandoObject y ) {
							return Convert.ToInt32( x["cnt"] ) - Convert.ToInt32( y["cnt"] );
						});
						
						int rand = UnityEngine.Random.Range(0, sum_cnt);
						int start = 0;
						foreach( ExpandoObject srv in server_list )
						{
							int end = start + sum_cnt - Convert.ToInt32( srv["cnt"] );
							
							if( rand >= start && rand < end ) {
								// found
								srv_param = srv;
								break;
							}
							start = end;
						}
					}
				}
				
				// Reached e.g. with one server whose cnt is 2 or more: its slice sum_cnt - cnt is
				// empty.
				if( srv_param == null ) {
					srv_param = server_list[ server_list.Count - 1 ];
				}
				
				string host = Convert.ToString( srv_param["host"] );
				int port = Convert.ToInt32( srv_param["port"] );
				
				string host6;
				int port6;
				
				// If reading or converting the IPv6 pair throws, the server is used without it.
				try {
					host6 = Convert.ToString( srv_param["host6"] );
					port6 = Convert.ToInt32( srv_param["port6"] );
					
					// Keeps the text before the first slash, e.g. "abc/64" becomes "abc"; a slash
					// at position 0 is left in place.
					int slashPos = host6.IndexOf("/");
					if( slashPos > 0 ) {
						host6 = host6.Substring( 0, slashPos );
					}
				} catch( Exception ) {
					host6 = string.Empty;
					port6 = 0;
				}
				
				
				InitServerParameters( host, port, host6, port6 );
				
				Debug.Log(new string[]{"Servers list parsing finished"});
				
			} catch( Exception e ) {
				Debug.LogError( "Error parsing servers list: " + e.Message );
			} finally {
				loader.Dispose();
			}
		}

		private void Update()
		{
			// ProcessEventQueue comes from the base class and is called once per frame.
			ProcessEventQueue();
			
			if(mServer != null)  {
				if(!string.IsNullOrEmpty(mServer.DebugLog)) {
					Debug.Log(new string[]{"[SnipeLog] " + mServer.DebugLog});
					// Cleared after printing, so each chunk of server log appears once.
					mServer.DebugLog = string.Empty;
				}
			}
		}

		/// <summary>
		/// No-op when there is no instance or no overlay.
		/// </summary>
		public static void showLoading(bool active) {
			if(mInstance != null && mInstance.bgRace != null)
				mInstance.bgRace.SetActive(active);
		}
		
		private void InitNetwork(CyroNor.TunerLife.Net.ServerParameters server_params)
		{
			// Listeners are attached before Connect, then the server is published as Global.Server
			// and handed to the scene's Response and Request objects.
			mServer = new CyroNor.TunerLife.Net.Server(server_params);
			mServer.LoginFailed += CreateQueuedListener( OnLoginFailed );
			mServer.ConnectionSucceeded += CreateQueuedListener( OnConnected );
			mServer.ConnectionFailed += CreateQueuedListener( OnConnectionFailed );
			mServer.LoginSucceeded += CreateQueuedListener( OnLogin );
			mServer.QuestCompleted += CreateQueuedListener( OnQuestCompleted );
			
			mServer.Connect();
			
			Global.Server = mServer;
			Debug.Log(new string[]{"Connecting..."});
		
		
			if(SocialNetwork.Initialized) {
				Debug.Log(new string[]{"SocialNetwork.Initialized for < " + SocialNetwork.NetworkType.StringID + " >"});
			}
			
			FindObjectOfType<Response>().Init(mServer);
			FindObjectOfType<Request>().Init(mServer);
			
			// init VK app album
			if(SocialNetwork.NetworkType.Equals( SocialNetworkType.VKONTAKTE )) {
				((VKProvider)SocialNetwork.Provider).InitAppAlbum( LocaleManager.GetString("VK_PHOTO_ALBUM_TITLE") );
			}
		}
		
		
	    private void OnConnected( DataEventArgs e )
		{
			GameEventDispatcher.GameEvent( ClientEvent.ServerConnected );
			
			// A successful connection leads straight into Login.
			Login();
		}
		
		protected void OnLoginFailed( DataEventArgs e )
		{
			Debug.Log( new string[]{"[Main] OnLoginFailed()"} );
			
			ExpandoObject data = e.Data;
			// Only an error code starting with userNotFound leads to registration; other failures
			// are only logged.
			if( data != null  && ((string)data["errorCode"]).IndexOf( "userNotFound" ) == 0 ) {
				RegisterUser();
			}
		}
		
		private void RegisterUser()
		{
			// The login name here is the network StringID followed by the profile id, and gender 1
			// sets the male flag.
			mServer.RegisterUser(
				SocialNetwork.NetworkType.StringID + userProfile.id,
				loginPass,
				userProfile.gender == 1, // male
				userProfile.id
				);
		}

	    private void OnConnectionFailed( DataEventArgs e )
		{
			Debug.Log( new string[]{"[MainApp] Connection failed"} );
			GameEventDispatcher.GameEvent( ClientEvent.ServerConnectFail );
		}
		
		public void Login()
		{
			// The analytics user id is set even when the login itself is skipped.
			GATracker.SetUserID( SocialNetwork.ViewerProfile.CombinedUserID );
			
			if(mServer != null && mServer.Connected) {
				if(userProfile != null) {
					mServer.LoginMD5(generateSocNetLoginName(), loginPass, userProfile.id);
				}
			}
		}
		
		protected string generateSocNetLoginName()
		{
			// A StringID of "x" gives "$x$".
			return "$" + SocialNetwork.NetworkType.StringID + "$";
		}
		
		private void OnLogin(DataEventArgs e)
		{
			// The Game Center check is armed only when the current network is another one and a
			// Game Center provider exists; it waits for the next PersInfoUpdated.
			if(SocialNetwork.Initialized)
			{
				Global.Server.SetUserNetworkData( SocialNetwork.ViewerProfile.ToObject() );
				
				if( !SocialNetwork.NetworkType.Equals( SocialNetworkType.GAME_CENTER ) && Global.mGameCenterSocialProvider != null )
				{
					Debug.Log( new string[]{ "[MainApp] OnLogin -- Request GC account info".SetFormating("color:blue;style:b") } );
					mCheckSecondAccountPersUpdatedHandler = CreateQueuedListener( OnCheckSecondAccountPersUpdated );
					mServer.PersInfoUpdated += mCheckSecondAccountPersUpdatedHandler;
				}
				
				// Removed first, so a second log-in (after a reconnect) does not add them twice.
				SocialNetwork.UsersRequestSentEvent -= OnSocNetRequestSent;
				SocialNetwork.UsersRequestFailedEvent -= OnSocNetRequestFailed;
				SocialNetwork.NonLocalLoginNeededEvent -= OnSocNetNonLocalLoginNeeded;
				SocialNetwork.UsersRequestSentEvent += OnSocNetRequestSent;
				SocialNetwork.UsersRequestFailedEvent += OnSocNetRequestFailed;
				SocialNetwork.NonLocalLoginNeededEvent += OnSocNetNonLocalLoginNeeded;
			}
		}
		
		/// <summary>
		/// These keep the one-shot listeners so they can be removed; null means disarmed, and both
		/// handlers return early then.
		/// </summary>
		private CyroNor.TunerLife.Net.Server.ServerEventHandler mCheckSecondAccountServerDataHandler;
		
		private CyroNor.TunerLife.Net.Server.ServerEventHandler mCheckSecondAccountPersUpdatedHandler;
		
		/// <summary>
		/// Fires once: removes itself, then listens to all server data and requests the Game Center
		/// user's character info.
		/// </summary>
		private void OnCheckSecondAccountPersUpdated( DataEventArgs e )
		{
			if( mCheckSecondAccountPersUpdatedHandler == null )
				return;
			
			Debug.Log( new string[]{ "[MainApp] OnCheckSecondAccountPersUpdated -- Request GC account info".SetFormating("color:blue;style:b") } );
			
			mServer.PersInfoUpdated -= mCheckSecondAccountPersUpdatedHandler;
			mCheckSecondAccountPersUpdatedHandler = null;
				
			mCheckSecondAccountServerDataHandler = CreateQueuedListener( OnCheckSecondAccountServerData );
			mServer.DataReceived += mCheckSecondAccountServerDataHandler;
			mServer.Pers.Request( Global.mGameCenterSocialProvider.ViewerID , Global.mGameCenterSocialProvider.NetworkType.StringID );
		}
		
		/// <summary>
		/// Ignores every message but user.info for the Game Center viewer id and network type. That
		/// one removes the listener whatever its errorCode, and only "ok" leads on to the account
		/// choice.
		/// </summary>
		private void OnCheckSecondAccountServerData( DataEventArgs e )
		{
			if( mCheckSecondAccountServerDataHandler == null )
				return;
			
			string type = (string)e.Data["type"];
			
			Debug.Log( new string[]{ ("[MainApp] OnCheckSecondAccountServerData "  + type ).SetFormating("color:blue") } );
			
			if( type == "user.info" && (string)e.Data["networkid"] == Global.mGameCenterSocialProvider.ViewerID && (string)e.Data["networktype"] == Global.mGameCenterSocialProvider.NetworkType.StringID )
			{
				Debug.Log( new string[]{ "[MainApp] OnCheckSecondAccountServerData user.info".SetFormating("color:blue;style:b") } );
				
				mServer.DataReceived -= mCheckSecondAccountServerDataHandler;
				mCheckSecondAccountServerDataHandler = null;
				
				string errCode = (string)e.Data["errorCode"];
				
				Debug.Log( new string[]{ "[MainApp] OnCheckSecondAccountServerData " + errCode } );
				
				if( errCode == "ok" )
				{
					DC_User user_data = new DC_User( Global.mGameCenterSocialProvider.ViewerID, Global.mGameCenterSocialProvider.NetworkType.StringID );
					user_data.userInfo = DataClass.Parse<DC_UserInfo>( e.Data );
					user_data.SetProfile( Global.mGameCenterSocialProvider.ViewerProfile, true );
					
					StartCoroutine( WaitPersInfoAndShowChooseAccount( user_data ) );
				}
			}
		}
		
		/// <summary>
		/// Polls each fixed update, with no time limit, until the player data and user info exist
		/// and reputation is at least 1.
		/// </summary>
		private IEnumerator WaitPersInfoAndShowChooseAccount( DC_User user_data )
		{
			Debug.Log( new string[]{ "[MainApp] OnLogin -- WaitPersInfoAndShowChooseAccount".SetFormating("color:blue;style:b") } );
			
			while( Player.Data == null || Player.UserInfo == null || Player.UserInfo.reputation < 1 )
			{
				yield return new WaitForFixedUpdate();
			}
			
			Debug.Log( new string[]{ "[MainApp] OnLogin -- UIChooseAccountWindow.Show".SetFormating("color:blue;style:b") } );
			
			UIChooseAccountWindow.Show( Player.Data, user_data );
		}
		
		/// <summary>
		/// Needs a name on the outer payload and on its nested quest; only the nested quest is
		/// shown and tracked.
		/// </summary>
		private void OnQuestCompleted(DataEventArgs e)
		{
			ExpandoObject data = e.Data;
			
			if(data != null && data.HasMember( "name" ))
			{
				if(data != null)
					data = data["quest"] as ExpandoObject;
				
				if(data != null && data.HasMember( "name" ))
				{
					QuestCompleteWindow.Show( data );
					
					GATracker.TrackEvent( "Quests", "Quest completed", (string)data["name"], 0 );
				}
			}
		}
		
		private void OnApplicationQuit()
		{
			if(Global.Server != null) {
				Global.Server.Disconnect();
			}
			
			PlayerPrefs.Save();
		}

		private void OnSocNetRequestSent(DataEventArgs e) {
			DC_Message errMessage = new DC_Message();
			errMessage.text = LocaleManager.GetString( "USER_REQUEST_SUCCESS" );
			
			GameEventDispatcher.GameEvent( ClientEvent.WindowMessageShow, new object[]{errMessage} );
		}
		
		private void OnSocNetNonLocalLoginNeeded(DataEventArgs e) {
			SocialAuthNeededWindow.Show();
		}
		
		private void OnSocNetRequestFailed(DataEventArgs e) {
			
			DC_Message errMessage = new DC_Message();
			errMessage.text = LocaleManager.GetString( "USER_REQUEST_ERROR" );
			
			GameEventDispatcher.GameEvent( ClientEvent.WindowMessageShow, new object[]{errMessage} );
		}
		
		private void ShowPhotoMagazine()
		{
			PhotoMagazineWindow.Show();
		}
		
		private void OnApplicationPause( bool paused )
		{
			// Pause and resume only notify the server; the connection object is kept.
			if(mServer != null) {
				if(paused) mServer.NotifyDeactivated();
				else mServer.NotifyActivated();
			}
		}
	}
}
