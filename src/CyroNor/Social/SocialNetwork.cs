/*
 * Keeps one active provider in a static property and passes calls and property reads on to it.
 * Init builds the provider for a network id and stores it before calling the provider's own Init,
 * so Initialized stays false until that provider reports success. Answers come back through the
 * static event fields, which providers raise. After Logout the properties fall back to no network
 * and null ids, while the forwarding methods need Init to set a provider again.
 */
namespace CyroNor.Social
{
	/// <summary>
	/// The social network the player signed in with: Init picks the provider by network id, the
	/// rest passes on to it. The events are plain delegate fields, so providers can raise them.
	/// </summary>
	public static class SocialNetwork
	{
		public delegate void SocNetEventHandler(DataEventArgs e);

		public const string PREFS_VK_USER_ID = "com.cyronor.social.vk.user_id";
		public const string PREFS_VK_TOKEN = "com.cyronor.social.vk.token";
		public const string PREFS_VK_TOKEN_EXPIRY_DATE = "com.cyronor.social.vk.token_expiry_date";
		public const string PREFS_VK_APP_PHOTO_ALBUM_ID = "com.cyronor.social.vk.app_photo_album_id";

		/// <summary>
		/// These are plain public fields, so a listener added with += joins the others, but one
		/// assigned with = replaces every earlier listener.
		/// </summary>
		public static SocNetEventHandler InitializedEvent;
		public static SocNetEventHandler InitializationFailedEvent;
		public static SocNetEventHandler ProfilesEvent;
		public static SocNetEventHandler FriendsEvent;
		public static SocNetEventHandler ApplicationFriendsEvent;
		public static SocNetEventHandler InvitableFriendsEvent;
		public static SocNetEventHandler OnlineFriendsEvent;
		public static SocNetEventHandler WallPostEvent;
		public static SocNetEventHandler UsersInvitedEvent;
		public static SocNetEventHandler UsersRequestSentEvent;
		public static SocNetEventHandler UsersRequestFailedEvent;
		public static SocNetEventHandler ErrorEvent;
		public static SocNetEventHandler NonLocalLoginNeededEvent;

		/// <summary>
		/// Returned while no provider is set, so NetworkType is never null.
		/// </summary>
		private static readonly SocialNetworkType mNoNetwork = new SocialNetworkType(SocialNetworkType.NONE);

		public static SocNetProvider Provider { get; set; }

		public static void Init(int network_id, ExpandoObject parameters = null, string private_key = null)
		{
			switch (network_id)
			{
				case SocialNetworkType.VK: Provider = new VKProvider(); break;
				case SocialNetworkType.OD: Provider = new OdnoklassnikiProvider(); break;
				case SocialNetworkType.FACEBOOK: Provider = new FacebookProvider(); break;
				case SocialNetworkType.GAME_CENTER: Provider = new UnitySocialAPIProvider(); break;
				// This id reuses the shared DummyUnitySocialAPIProvider.Instance instead of
				// building a new object, so repeated Init calls get the same provider.
				case 101: Provider = DummyUnitySocialAPIProvider.Instance; break;
				// An unknown id returns before Provider.Init and leaves any earlier Provider in
				// place.
				default: return;
			}
			// Provider is already assigned here, so between this call and the provider's own
			// success, Initialized reports false.
			Provider.Init(parameters, private_key);
		}

		public static void Logout()
		{
			if (Provider != null)
				Provider.Logout();
			// Cleared after the provider's own Logout, so NetworkType falls back to the no-network
			// type, and ViewerID and ViewerProfile fall back to null.
			Provider = null;
		}

		public static bool Initialized
		{
			get { return Provider != null && Provider.Initialized; }
		}

		public static SocialNetworkType NetworkType
		{
			get { return Provider != null ? Provider.NetworkType : mNoNetwork; }
		}

		public static string ViewerID
		{
			get { return Provider != null ? Provider.ViewerID : null; }
		}

		public static SocialUserProfile ViewerProfile
		{
			get { return Provider != null ? Provider.ViewerProfile : null; }
		}

		public static void RequestProfiles(params string[] userids)
		{
			// This call and the next two go straight to Provider, so they expect Init to have set
			// one.
			Provider.RequestProfiles(userids);
		}

		public static void SetProfileData(SocialUserProfile profile)
		{
			Provider.SetProfileData(profile);
		}

		public static void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
		{
			Provider.WallPost(title, text, image_url, extra_params);
		}

		/// <summary>
		/// Only networks that can send requests to users do; with others nothing is sent.
		/// </summary>
		public static void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			// With no provider the cast also gives null, so before Init this call does nothing.
			ISocNetUserRequestSender sender = Provider as ISocNetUserRequestSender;
			if (sender != null)
				sender.SendUserRequest(user_ids, title, text, extra_data);
		}
	}
}
