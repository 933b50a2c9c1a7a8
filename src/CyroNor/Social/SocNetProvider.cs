using System.Collections.Generic;

namespace CyroNor.Social
{
	/// <summary>
	/// Base of the social network providers: the viewer, a cache of the profiles seen, and the
	/// requests that SocialNetwork passes on. Answers go out as SocialNetwork's events.
	/// </summary>
	public abstract class SocNetProvider
	{
		protected string mViewerID;
		protected bool mInitialized;

		private readonly SocialNetworkType mNetworkType;
		private readonly Dictionary<string, SocialUserProfile> mProfiles = new Dictionary<string, SocialUserProfile>();

		protected SocNetProvider(int network_type)
		{
			mNetworkType = new SocialNetworkType(network_type);
		}

		public SocialNetworkType NetworkType
		{
			get { return mNetworkType; }
		}

		public string ViewerID
		{
			get { return mViewerID; }
		}

		public bool Initialized
		{
			get { return mInitialized; }
		}

		public SocialUserProfile ViewerProfile { get; private set; }

		public virtual void Init(ExpandoObject parameters = null, string private_key = null)
		{
		}

		public virtual void Logout()
		{
			mInitialized = false;
		}

		/// <summary>
		/// Without a callback the answer goes out as ProfilesEvent, through OnProfiles.
		/// </summary>
		public void RequestProfiles(string[] userids, DataCallback callback = null)
		{
			DoRequestProfiles(userids, callback != null ? callback : OnProfiles);
		}

		public void RequestAppFriends()
		{
			DoRequestAppFriends();
		}

		public void RequestFriends()
		{
			DoRequestFriends();
		}

		protected virtual void DoRequestProfiles(string[] userids, DataCallback callback)
		{
		}

		protected virtual void DoRequestAppFriends()
		{
		}

		protected virtual void DoRequestFriends()
		{
		}

		protected virtual void OnProfiles(ExpandoObject data)
		{
			DispatchEvent(SocialNetwork.ProfilesEvent, data);
		}

		public virtual void ShowPaymentWindow(float price = 0f, string id = "", string name = "")
		{
		}

		public virtual void ShowInviteWindow(string text = "")
		{
		}

		public virtual void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
		{
		}

		/// <summary>
		/// Caches a profile; the viewer's own one becomes ViewerProfile.
		/// </summary>
		public void SetProfileData(SocialUserProfile profile)
		{
			mProfiles[profile.id] = profile;
			if (profile.id == mViewerID)
				ViewerProfile = profile;
		}

		public SocialUserProfile GetCachedProfile(string networkid, string networktype)
		{
			SocialUserProfile profile;
			if (networkid != null && mProfiles.TryGetValue(networkid, out profile) && profile.network_type.StringID == networktype)
				return profile;
			return null;
		}

		protected void DispatchEvent(SocialNetwork.SocNetEventHandler handler, ExpandoObject data = null)
		{
			if (handler != null)
				handler(new DataEventArgs(data));
		}
	}
}
