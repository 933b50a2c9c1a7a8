/*
 * Stands in for a social network provider by offering one local viewer whose ID is kept in
 * PlayerPrefs. Init builds a fixed viewer profile, hands it to SetProfileData, marks the provider
 * initialized and dispatches InitializedEvent. A profile request gets an answer, a ProfilesEvent
 * carrying a list under "data", only when it asks for the viewer alone. Payment, invite and
 * wall-post calls dispatch NonLocalLoginNeededEvent, and friend requests do nothing.
 */
using System.Collections.Generic;
using System;

namespace CyroNor.Social
{
	public class DummyUnitySocialAPIProvider : SocNetProvider
	{
		public const string FAKE_UID_KEY = "com.cyronor.social.DummyUnitySocialAPIProvider.fake_uid";
		public const string DUMMY_AVATAR_URL = "https://cdn.game.example/tl2/dummyavatar50.png";

		private static DummyUnitySocialAPIProvider sInstance;

		private DataCallback mRequestProfilesCallbalck;

		private SocialUserProfile mFakeViewerProfile;

		public DummyUnitySocialAPIProvider()
			: base(SocialNetworkType.UNKNOWN)
		{
			// Each constructor call overwrites the static, so Instance returns the most recently
			// constructed provider; the getter below depends on this to fill it.
			sInstance = this;
		}

		public static DummyUnitySocialAPIProvider Instance
		{
			get
			{
				if (sInstance == null)
					new DummyUnitySocialAPIProvider();
				return sInstance;
			}
		}

		public override void Init(ExpandoObject parameters = null, string private_key = null)
		{
			OnInit();
		}
		
		private void OnInit()
		{
			// Reuses a stored ID or, when it is missing or empty, makes a new GUID, then writes it
			// back so the same viewer ID survives restarts.
			mViewerID = UnityEngine.PlayerPrefs.GetString(FAKE_UID_KEY, string.Empty);
			if (String.IsNullOrEmpty(mViewerID))
			{
				mViewerID = Guid.NewGuid().ToString();
			}
			UnityEngine.PlayerPrefs.SetString(FAKE_UID_KEY, mViewerID);
			mFakeViewerProfile = new SocialUserProfile(mViewerID, NetworkType);
			mFakeViewerProfile.name = "Player";
			mFakeViewerProfile.photo_small = DUMMY_AVATAR_URL;
			mFakeViewerProfile.photo_medium = DUMMY_AVATAR_URL;
			SetProfileData(mFakeViewerProfile);

			mInitialized = true;
			DispatchEvent(SocialNetwork.InitializedEvent, null);
		}

		
		protected override void DoRequestProfiles(string[] userids, DataCallback callback)
		{
			// Answers only a request for exactly one ID equal to the viewer's with a non-null
			// callback; an empty array or any other ID dispatches nothing.
			if (userids.Length == 1 && userids[0] == mViewerID && callback != null)
			{
				List<SocialUserProfile> tmp = new List<SocialUserProfile>();
				tmp.Add(mFakeViewerProfile);
				ExpandoObject result = new ExpandoObject();
				result["data"] = tmp;
				DispatchEvent(SocialNetwork.ProfilesEvent, result);
			}
		}
		
		protected override void DoRequestAppFriends()
		{

		}
		
		protected override void DoRequestFriends()
		{
			
		}
		
		public override void ShowPaymentWindow(float price = 0f, string id = "", string name = "")
		{
			DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent, null);
		}

		public override void ShowInviteWindow(string text = "")
		{
			DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent, null);
		}

		public override void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
		{
			DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent, null);
		}
	}
}
