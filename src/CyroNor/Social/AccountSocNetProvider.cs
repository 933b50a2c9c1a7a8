// Stand-in of a sign-in service (Facebook, Odnoklassniki): it signs in the account the player names
// for that network and answers on the next frame, as the service would, from that account and its
// friends (those with the game among them). User requests, wall posts and album pictures are
// answered as sent while signed in. With no account, Init answers that the network could not be
// initialized.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyroNor.Social
{
	public class AccountSocNetProvider : SocNetProvider, ISocNetUserRequestSender
	{
		private readonly string mAvatarURL;
		private readonly string mUserId;
		private readonly string mUserName;
		private readonly Dictionary<string, string> mFriends;
		private readonly HashSet<string> mAppUsers;

		/// <summary>The account of the network (id, name, friends: id -> name, and those with the game), its pictures under avatar_url.</summary>
		protected AccountSocNetProvider(int network, string avatar_url, string user_id, string user_name, Dictionary<string, string> friends, HashSet<string> app_users)
			: base(network)
		{
			mAvatarURL = avatar_url;
			mUserId = user_id;
			mUserName = user_name;
			mFriends = friends;
			mAppUsers = app_users;
		}

		/// <summary>
		/// With an account, signs it in on the next frame; with none, fails at once.
		/// </summary>
		public override void Init(ExpandoObject parameters = null, string private_key = null)
		{
			if (string.IsNullOrEmpty(mUserId))
			{
				DispatchEvent(SocialNetwork.InitializationFailedEvent);
				return;
			}
			EngineHost.RunOnMainThread(() => {
				mViewerID = mUserId;
				SetProfileData(CreateProfile(mViewerID));
				mInitialized = true;
				DispatchEvent(SocialNetwork.InitializedEvent);
			});
		}

		private bool IsKnown(string id)
		{
			return mInitialized && id != null && (id == mViewerID || mFriends.ContainsKey(id));
		}

		private SocialUserProfile CreateProfile(string id)
		{
			string name = (id == mViewerID ? mUserName : mFriends[id]) ?? string.Empty;
			name = name.Trim();
			int space = name.IndexOf(' ');
			SocialUserProfile profile = new SocialUserProfile(id, NetworkType);
			profile.name = name;
			profile.first_name = space < 0 ? name : name.Substring(0, space);
			profile.last_name = space < 0 ? string.Empty : name.Substring(space + 1).Trim();
			profile.photo_small = mAvatarURL;
			profile.photo_medium = mAvatarURL;
			return profile;
		}

		/// <summary>{"data": the profiles of the known ids}.</summary>
		private ExpandoObject ProfilesData(IEnumerable<string> ids)
		{
			List<SocialUserProfile> profiles = new List<SocialUserProfile>();
			foreach (string id in ids.Where(IsKnown))
			{
				SocialUserProfile profile = CreateProfile(id);
				SetProfileData(profile);
				profiles.Add(profile);
			}
			ExpandoObject result = new ExpandoObject();
			result["data"] = profiles;
			return result;
		}

		private static ExpandoObject Result(bool result)
		{
			ExpandoObject data = new ExpandoObject();
			data["result"] = result;
			return data;
		}

		protected override void DoRequestProfiles(string[] userids, DataCallback callback)
		{
			EngineHost.RunOnMainThread(() => callback(ProfilesData(userids ?? new string[0])));
		}

		protected override void DoRequestFriends()
		{
			EngineHost.RunOnMainThread(() => DispatchEvent(SocialNetwork.FriendsEvent, ProfilesData(mFriends.Keys.ToList())));
		}

		protected override void DoRequestAppFriends()
		{
			EngineHost.RunOnMainThread(() => DispatchEvent(SocialNetwork.ApplicationFriendsEvent, ProfilesData(mFriends.Keys.Where(mAppUsers.Contains).ToList())));
		}

		public void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			bool sent = mInitialized && user_ids != null && user_ids.Length > 0;
			EngineHost.RunOnMainThread(() => DispatchEvent(sent ? SocialNetwork.UsersRequestSentEvent : SocialNetwork.UsersRequestFailedEvent, Result(sent)));
		}

		public override void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
		{
			Post();
		}

		/// <summary>
		/// Posts the picture on the wall.
		/// </summary>
		public void UploadImageToAppAlbumAndWallPost(UnityEngine.Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			UploadImagesToAppAlbumAndWallPost(new[] { texture }, image_description, post_title, post_text, extra_params);
		}

		/// <summary>
		/// Posts the pictures on the wall.
		/// </summary>
		public void UploadImagesToAppAlbumAndWallPost(UnityEngine.Texture2D[] textures, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			Post();
		}

		/// <summary>Answers WallPostEvent on the next frame: posted when signed in.</summary>
		protected void Post()
		{
			bool posted = mInitialized;
			EngineHost.RunOnMainThread(() => DispatchEvent(SocialNetwork.WallPostEvent, Result(posted)));
		}
	}
}
