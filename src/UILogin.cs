/*
 * Drives the login screen. At start it checks Google Play Services and initializes the Google Play
 * Games social provider, or a fake one when a saved preference asks for it, and retries after
 * failures. Once that provider's viewer profile is applied, it reads the last-used network from
 * PlayerPrefs and then resumes Facebook, VK or Odnoklassniki, starts the game directly, or leaves
 * the choice to the player. Each regular login runs init, then a profile request, then Play,
 * attaching and detaching event handlers along the way. StartGame hands the chosen network to the
 * app and starts it.
 */
using UnityEngine;
using System.Collections;

public class UILogin : GameEvent {

    /// <summary>
    /// PlayerPrefs key for the network last used to log in; Play and LogOut write it, and
    /// InitRegularSocNet reads it.
    /// </summary>
    public const string LAST_LOGIN_NETWORK_KEY = "last_login_network";
    /// <summary>
    /// Set to 1 by LogOut and deleted by Play. While it is 1, an empty last network no longer
    /// defaults to the Google Play Games login.
    /// </summary>
    public const string ASK_LOGIN_NETWORK_KEY = "ask_login_network";

    /// <summary>
    /// When this preference is 1, InitGameCenter initializes the fake network, and OnGCSocNetPers
    /// marks the profile ready without the three-second delay.
    /// </summary>
    public const string FAKE_NETWORK_KEY = "fake_network";

    /// <summary>
    /// Overlay kept on while a login is in progress. InitRegularSocNet hides it when no network is
    /// resumed, leaving the choice to the player.
    /// </summary>
    public GameObject fader;

    public UIButton btnInitGameCenter;
    public GameObject panelGPGAuthNeeded;
    public GameObject panelGPGInstallNeeded;
    
    public UILabel status;

    /// <summary>
    /// Holds "FB", "VK", "OD" or "AN", a provider's string id after LogOut, or empty. Init branches
    /// on it, and StartGame copies it to MainApp.network_type.
    /// </summary>
    private string socialNet = string.Empty;
    /// <summary>
    /// Gate for SetFB, SetVK and SetOD, which return at once until SetGameCenterProfileInitialized
    /// sets it.
    /// </summary>
    private bool mGameCenterProfileInitialized = false;
    /// <summary>
    /// Cleared by RetryGCInit; apart from that it only appears in the status text.
    /// </summary>
    private bool mAutoretryGCInit = true;

    const string FACEBOOK_PERMISSIONS = "public_profile,email,publish_actions,user_friends,user_photos";

    /// <summary>
    /// Appended to the profile id before hashing in GeneratePassword, so changing it changes every
    /// derived login password.
    /// </summary>
    const string PASSWORD_KEY = "YOUR_PASSWORD_KEY";

    const string VK_APP_ID = "YOUR_VK_APP_ID";
	const string VK_SCOPE = "friends,wall,photos";

    const string FB_APP_NAMESPACE = "tunerlife";

    /// <summary>
    /// Network ids passed to SocialNetwork.Init and compared with the active NetworkType.
    /// </summary>
    const int NETWORK_VK = 1;
    const int NETWORK_OD = 3;
    const int NETWORK_FB = 4;
    const int NETWORK_GC = 100;
    const int NETWORK_FAKE = 101;

    void Start()
    {
        socialNet = string.Empty;

        if (fader != null)
        {
            fader.SetActive(false);
        }

        if (panelGPGAuthNeeded != null)
        {
            panelGPGAuthNeeded.SetActive(false);
        }

        if (status != null)
        {
            status.text = string.Empty;
        }
        
        // Start always begins with the Google Play Games login. The other networks stay locked by
        // mGameCenterProfileInitialized until that profile has been handled.
        InitGameCenter();
    }
    
    private void InitRegularSocNet()
    {
        if (panelGPGAuthNeeded != null)
        {
            panelGPGAuthNeeded.SetActive(false);
        }

        socialNet = PlayerPrefs.GetString(LAST_LOGIN_NETWORK_KEY);

        Debug.Log("LAST_LOGIN_NETWORK " + socialNet);

        // With no stored network and no logout on record, the Google Play Games login ("AN") is
        // used.
        if (string.IsNullOrEmpty(socialNet) && PlayerPrefs.GetInt(ASK_LOGIN_NETWORK_KEY, 0) != 1)
        {//no previous authorization in 
            socialNet = "AN";
        }

        if (socialNet == "FB")
        {
            SetFB();
        }
        else if (socialNet == "VK")
        {
            SetVK();
        }
        else if (socialNet == "OD")
        {
            SetOD();
        }
        else if (socialNet == "AN")
        {
            Play();
        }
        else if (fader != null)
        {
            fader.SetActive(false);
        }
    }

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
        switch (eName)
        {
            case ClientEvent.LocaleSelect:
                CyroNor.TunerLife.MainApp.locale = (string)args[0];
                break;
        }
    }

    public void SetFB()
    {
        // Ignored until the Google Play Games profile is set up, because InitRegularSocNet only
        // runs after that.
        if (!mGameCenterProfileInitialized)
        {
            return;
        }

        if (fader != null)
        {
            fader.SetActive(true);
        }

        socialNet = "FB";

		// These handlers stay attached until OnSocNetInitFailed or StartGame removes them.
		CyroNor.Social.SocialNetwork.InitializedEvent += OnSocNetInit;
		CyroNor.Social.SocialNetwork.InitializationFailedEvent += OnSocNetInitFailed;

        Init();
    }
    
    public void SetVK()
    {
        if (!mGameCenterProfileInitialized)
        {
            return;
        }

        if (fader != null)
        {
            fader.SetActive(true);
        }

        socialNet = "VK";

		CyroNor.Social.SocialNetwork.InitializedEvent += OnSocNetInit;
		CyroNor.Social.SocialNetwork.InitializationFailedEvent += OnSocNetInitFailed;
		
		Init();
	}

    public void SetOD()
    {
        if (!mGameCenterProfileInitialized)
        {
            return;
        }

        if(fader != null)
		{
			fader.SetActive(true);
		}

        socialNet = "OD";

		CyroNor.Social.SocialNetwork.InitializedEvent += OnSocNetInit;
		CyroNor.Social.SocialNetwork.InitializationFailedEvent += OnSocNetInitFailed;
		
		Init();
	}

    public void Play()
    {
        // Does nothing unless SocialNetwork reports it is initialized. Otherwise the provider's
        // string id is saved as the last network, the logout marker is deleted, and the game
        // starts.
        if (CyroNor.Social.SocialNetwork.Initialized)
        {
            PlayerPrefs.SetString(LAST_LOGIN_NETWORK_KEY, CyroNor.Social.SocialNetwork.NetworkType.StringID);
            if (PlayerPrefs.HasKey(ASK_LOGIN_NETWORK_KEY))
            {
                PlayerPrefs.DeleteKey(ASK_LOGIN_NETWORK_KEY);
            }
            PlayerPrefs.Save();

            StartGame();
        }
    }

	private void StartGame()
	{
		// Login is finished, so the regular-network handlers are detached before the app takes
		// over. The Google Play Games handlers were already removed in their own callbacks.
		CyroNor.Social.SocialNetwork.InitializedEvent -= OnSocNetInit;
		CyroNor.Social.SocialNetwork.InitializationFailedEvent -= OnSocNetInitFailed;
		CyroNor.Social.SocialNetwork.ProfilesEvent -= OnSocNetPers;

        if(fader != null)
        {
            fader.SetActive(true);
        }

		CyroNor.TunerLife.MainApp.network_type = socialNet;
		CyroNor.TunerLife.MainApp.Instance.InitApp();
	}
	
	public void LogOut()
	{
		// Nothing to log out of before a network has been chosen.
		if(socialNet == string.Empty)	return;

		CyroNor.Social.SocialNetwork.Logout();

        // Falls back to the stored Google Play Games provider when it is still initialized. It
        // becomes the active provider again, and its viewer profile and derived password are
        // reapplied.
        if (CyroNor.TunerLife.Global.mGameCenterSocialProvider != null && CyroNor.TunerLife.Global.mGameCenterSocialProvider.Initialized)
        {
            socialNet = CyroNor.TunerLife.Global.mGameCenterSocialProvider.NetworkType.StringID;
            CyroNor.Social.SocialNetwork.Provider = CyroNor.TunerLife.Global.mGameCenterSocialProvider;

            if (CyroNor.TunerLife.Global.mGameCenterSocialProvider.ViewerProfile != null)
            {
                SetSocNetProfile(CyroNor.TunerLife.Global.mGameCenterSocialProvider.ViewerProfile);
                CyroNor.TunerLife.MainApp.userProfile = CyroNor.TunerLife.Global.mGameCenterSocialProvider.ViewerProfile;
            }
        }
        else
        {
            socialNet = string.Empty;
        }

        // Storing the fallback network (or empty) and setting the ask marker stops the next
        // InitRegularSocNet from choosing the Google Play Games login just because no network is
        // stored.
        PlayerPrefs.SetString(LAST_LOGIN_NETWORK_KEY, socialNet);
        PlayerPrefs.SetInt(ASK_LOGIN_NETWORK_KEY, 1);
        PlayerPrefs.Save();
	}

    private void Init()
    {
        // "AN" restarts Google Play Games initialization; any value other than the four listed
        // does nothing.
        switch (socialNet)
        {
		case "FB":
			InitFB ();
			break;
			
		case "VK":
			InitVK ();
			break;

        case "OD":
            InitOD();
            break;

        case "AN":
            InitGameCenter();
            break;
        }
    }

	private void InitFB()
	{
		Debug.Log ("InitFacebook");
        SetStatus("Facebook");

        CyroNor.ExpandoObject opts = new CyroNor.ExpandoObject();
		opts["permissions"] = FACEBOOK_PERMISSIONS;

        CyroNor.Social.SocialNetwork.Init(NETWORK_FB, opts, null);

        Debug.Log("SocNet Init Called");
	}
	
	private void InitVK()
	{
		Debug.Log ("InitVKontakte");
        SetStatus("VK");

        CyroNor.ExpandoObject opts = new CyroNor.ExpandoObject();
		opts["app_id"] = VK_APP_ID;
		opts["scope"] = VK_SCOPE;

        CyroNor.Social.SocialNetwork.Init(NETWORK_VK, opts, null);

        Debug.Log("SocNet Init Called");
	}

    private void InitOD()
    {
        Debug.Log("InitOD");
        SetStatus("Odnoklassniki");

        CyroNor.Social.SocialNetwork.Init(NETWORK_OD, null, null);

        Debug.Log("SocNet Init Called");
    }

    public void InitGameCenter()
    {
        Debug.Log("InitGameCenter");
        SetStatus("Google Play Games initialization");

        if (fader != null)
        {
            fader.SetActive(true);
        }

        Debug.Log("Check if Google Play Services installed");
        if (IsPlayServicesAvailable())
        {
            if (panelGPGAuthNeeded != null)
            {
                panelGPGAuthNeeded.SetActive(true);
            }
        }
        else
        {
            if (panelGPGInstallNeeded != null)
            {
                panelGPGInstallNeeded.SetActive(true);
            }
            // Without Play Services the install panel is shown, no network is initialized, and the
            // fader stays on.
            return;
        }

		// Subscribed before Init, so a result raised during that call still reaches these
		// handlers.
		CyroNor.Social.SocialNetwork.InitializedEvent += OnGCSocNetInit;
		CyroNor.Social.SocialNetwork.InitializationFailedEvent += OnGCSocNetInitFailed;

        bool fakeSocNetworkMode = PlayerPrefs.GetInt(FAKE_NETWORK_KEY, 0) == 1;
        if (fakeSocNetworkMode)
        {
            Debug.Log ("Fake SocNet Init");
            CyroNor.Social.SocialNetwork.Init(NETWORK_FAKE, null, null);
        }
        else
        {
            CyroNor.Social.SocialNetwork.Init(NETWORK_GC, null, null);
        }

        Debug.Log("SocNet Init Called");

        if (btnInitGameCenter != null)
        {
            btnInitGameCenter.gameObject.SetActive(false);
        }
    }

    public bool IsPlayServicesAvailable()
    {
        AndroidJavaClass googleApiAvailabilityClass = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        AndroidJavaObject googleApiAvailability = googleApiAvailabilityClass.CallStatic<AndroidJavaObject>("getInstance");

        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

        int result = googleApiAvailability.Call<int>("isGooglePlayServicesAvailable", unityActivity);

        // Goes through the Android Java bridge; a status of 0 is the Play Services success code.
        return result == 0;
    }

    public void InstallGPG()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.google.android.play.games");
    }

    private void RetryGCInit()
    {
        // The handlers attached in InitGameCenter are still subscribed, so this retry's outcome
        // again reaches OnGCSocNetInit or OnGCSocNetInitFailed.
        mAutoretryGCInit = false;
        CyroNor.Social.SocialNetwork.Init(NETWORK_GC, null, null);
    }
    
    private void OnGCSocNetInit(CyroNor.DataEventArgs e)
    {
        Debug.Log("OnGCSocNetInit");
        Debug.Log(CyroNor.Social.SocialNetwork.ViewerID);

        SetStatus("Google Play Games initialization succeeded " + CyroNor.Social.SocialNetwork.ViewerID);

        CyroNor.Social.SocialNetwork.InitializedEvent -= OnGCSocNetInit;
		CyroNor.Social.SocialNetwork.InitializationFailedEvent -= OnGCSocNetInitFailed;
		
		// The reply to this profile request is handled by OnGCSocNetPers.
		CyroNor.Social.SocialNetwork.ProfilesEvent += OnGCSocNetPers;
        CyroNor.Social.SocialNetwork.RequestProfiles(CyroNor.Social.SocialNetwork.ViewerID);

        // Kept in Global so LogOut can fall back to this provider after a regular network logs
        // out.
        CyroNor.TunerLife.Global.mGameCenterSocialProvider = CyroNor.Social.SocialNetwork.Provider as CyroNor.Social.UnitySocialAPIProvider;

        socialNet = "AN";
    }

    private void OnGCSocNetInitFailed(CyroNor.DataEventArgs e)
    {
        Debug.Log("OnGCSocNetInitFailed");

        SetStatus("Google Play Games initialization failed, retry = " + mAutoretryGCInit.ToString());
        // Invoke finds RetryGCInit by name, so renaming that method would stop the retry without a
        // compile error.
        Invoke("RetryGCInit", 2);
    }

    private void OnGCSocNetPers(CyroNor.DataEventArgs e)
    {
        Debug.Log("OnGCSocNetPers");
        SetStatus("Profile received");

        CyroNor.Social.SocialNetwork.ProfilesEvent -= OnGCSocNetPers;

        // e.Data["data"] is cast to a list, and its first entry is taken as the viewer's profile,
        // since only the viewer's id was requested.
        object data = e.Data["data"];
		CyroNor.Social.SocialUserProfile profile = (CyroNor.Social.SocialUserProfile)((IList)data)[0];
		
		// Tags the profile with the Google Play Games network id before it becomes the app's user
		// profile.
		profile.network_type.setID(NETWORK_GC);
		SetSocNetProfile(profile);

        bool fakeSocNetworkMode = PlayerPrefs.GetInt(FAKE_NETWORK_KEY, 0) == 1;
        if (fakeSocNetworkMode)
        {
            SetGameCenterProfileInitialized();
        }
        else if (!mGameCenterProfileInitialized)
        {
            // Outside fake mode the regular login waits three seconds. This is skipped once the
            // flag is already set.
            Invoke("SetGameCenterProfileInitialized", 3);
        }
    }

    private void SetGameCenterProfileInitialized()
    {
        mGameCenterProfileInitialized = true;
        SetStatus("Profile initialized");
        // Only at this point is the last-used network resumed or the choice offered.
        InitRegularSocNet();
    }

	private void OnSocNetInit(CyroNor.DataEventArgs e)
	{
		Debug.Log("OnSocNetInit");
		Debug.Log(CyroNor.Social.SocialNetwork.ViewerID);

        // The profile reply goes to OnSocNetPers, which applies it and calls Play.
        CyroNor.Social.SocialNetwork.ProfilesEvent += OnSocNetPers;
		CyroNor.Social.SocialNetwork.RequestProfiles(CyroNor.Social.SocialNetwork.ViewerID);

		// A Facebook provider gets the app namespace. An Odnoklassniki provider without a fader
		// gets the OdnoklassnikiFader instance's object.
		if(CyroNor.Social.SocialNetwork.NetworkType.Equals(NETWORK_FB))
		{
			((CyroNor.Social.SocialNetwork.Provider as CyroNor.Social.FacebookProvider)).ApplicationNamespace = FB_APP_NAMESPACE;
		}
        else if(CyroNor.Social.SocialNetwork.NetworkType.Equals(NETWORK_OD)
                && (CyroNor.Social.SocialNetwork.Provider as CyroNor.Social.OdnoklassnikiProvider).fader == null)
        {
            (CyroNor.Social.SocialNetwork.Provider as CyroNor.Social.OdnoklassnikiProvider).fader = OdnoklassnikiFader.Instance.gameObject;
        }
	}
	
	private void OnSocNetInitFailed(CyroNor.DataEventArgs e)
	{
		Debug.Log("OnSocNetInitFailed");

		CyroNor.Social.SocialNetwork.InitializedEvent -= OnSocNetInit;
		CyroNor.Social.SocialNetwork.InitializationFailedEvent -= OnSocNetInitFailed;

        // The login screen then waits for the player's choice instead of trying this network again.
        MergeAccounts.ShowLoginScreen();
	}

	private void OnSocNetPers(CyroNor.DataEventArgs e)
	{
		Debug.Log("OnSocNetPers");
		object data = e.Data["data"];
		CyroNor.Social.SocialUserProfile profile = (CyroNor.Social.SocialUserProfile)((IList)data)[0];
		
		SetSocNetProfile(profile);

        // A Google Play Games profile does not start the game here; that network continues through
        // SetGameCenterProfileInitialized instead.
        if(!CyroNor.Social.SocialNetwork.NetworkType.Equals(NETWORK_GC))
        {
		    Play ();
        }
	}

	private void SetSocNetProfile(CyroNor.Social.SocialUserProfile profile)
	{
		CyroNor.TunerLife.MainApp.userProfile = profile;
        // The password is derived from the profile id alone, so the same profile always gets the
        // same password.
        CyroNor.TunerLife.MainApp.loginPass = GeneratePassword(profile.id);
	}

    public static string GeneratePassword(string profile_id)
    {
        // Hashes the profile id followed by PASSWORD_KEY through Server.CalculateMD5Hash.
        return CyroNor.TunerLife.Net.Server.CalculateMD5Hash(profile_id + PASSWORD_KEY);
    }

    private void SetStatus(string text)
    {
        if (status != null)
        {
            // Keeps the last two messages: everything up to the first newline is dropped before
            // the new line is added. An empty label becomes "\nA", then "A\nB", then "B\nC".
            if (status.text.Contains("\n"))
            {
                status.text = status.text.Substring(status.text.IndexOf("\n") + 1);
            }
            status.text += "\n" + text;
        }
    }
}
