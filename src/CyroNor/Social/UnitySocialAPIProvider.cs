/*
 * Signs in through Unity's Social API and turns its user profiles into SocialUserProfile objects.
 * The authentication callback sets the viewer and caches its profile. Profile lookups load and
 * cache users asynchronously, while both friends requests answer at once, uncached, from the local
 * user's friend list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace CyroNor.Social
{
	/// <summary>
	/// Google Play Games / Game Center through Unity's Social API: the signed-in local user is the
	/// viewer. Payments, invites and wall posts need another network's login.
	/// </summary>
	public class UnitySocialAPIProvider : SocNetProvider
	{
		public UnitySocialAPIProvider()
			: base(SocialNetworkType.GAME_CENTER)
		{
		}

		public override void Init(ExpandoObject parameters = null, string private_key = null)
		{
			// parameters and private_key go unused; the result arrives later in OnAuthenticated.
			UnityEngine.Social.localUser.Authenticate(OnAuthenticated);
		}

		private void OnAuthenticated(bool success)
		{
			if (!success)
			{
				mInitialized = false;
				DispatchEvent(SocialNetwork.InitializationFailedEvent);
				return;
			}
			// Set before SetProfileData, which compares the profile id with mViewerID to fill
			// ViewerProfile.
			mViewerID = UnityEngine.Social.localUser.id;
			SetProfileData(CreateProfile(UnityEngine.Social.localUser));
			// Set before the event is raised, so listeners already see Initialized as true.
			mInitialized = true;
			DispatchEvent(SocialNetwork.InitializedEvent);
		}

		private SocialUserProfile CreateProfile(IUserProfile user)
		{
			SocialUserProfile profile = new SocialUserProfile(user.id, NetworkType);
			profile.name = user.userName;
			// Unity gives only one user name, so it fills both name and first_name. FromObject
			// later rebuilds the same name, because "Ann" + " " + "" trims back to "Ann".
			profile.first_name = user.userName;
			profile.last_name = string.Empty;
			return profile;
		}

		protected override void DoRequestProfiles(string[] userids, DataCallback callback)
		{
			UnityEngine.Social.LoadUsers(userids, users => {
				List<SocialUserProfile> profiles = new List<SocialUserProfile>();
				foreach (IUserProfile user in users)
				{
					SocialUserProfile profile = CreateProfile(user);
					SetProfileData(profile);
					profiles.Add(profile);
				}
				ExpandoObject result = new ExpandoObject();
				result["data"] = profiles;
				// callback is never null here, because the base RequestProfiles passes OnProfiles
				// when none is given.
				callback(result);
			});
		}

		protected override void DoRequestAppFriends()
		{
			DispatchEvent(SocialNetwork.ApplicationFriendsEvent, FriendsData());
		}

		protected override void DoRequestFriends()
		{
			DispatchEvent(SocialNetwork.FriendsEvent, FriendsData());
		}

		private ExpandoObject FriendsData()
		{
			List<SocialUserProfile> profiles = new List<SocialUserProfile>();
			foreach (IUserProfile friend in UnityEngine.Social.localUser.friends)
				profiles.Add(CreateProfile(friend));
			ExpandoObject result = new ExpandoObject();
			result["data"] = profiles;
			return result;
		}

		public override void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
		{
			DispatchEvent(SocialNetwork.NonLocalLoginNeededEvent);
		}
	}
}
