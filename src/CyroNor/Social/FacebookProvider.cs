// Stand-in of the Facebook sign-in service: it signs in the Facebook account the player names
// (EngineHost.FbUserId, FbUserName) and answers on the next frame, as Facebook would, from that
// account and its friends (EngineHost.FbFriends, those with the game in FbAppUsers). It keeps in
// memory what the game sends: the user requests, the wall posts and the photos of the app album.
// With no account, Init answers that the network could not be initialized.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyroNor.Social
{
	public class FacebookProvider : SocNetProvider, ISocNetUserRequestSender
	{
		public const string AVATAR_URL = "http://cdn.game.example/fb/avatar.png";

		/// <summary>A request sent to friends (SendUserRequest).</summary>
		public class UserRequest
		{
			public string[] user_ids;
			public string title;
			public string text;
			public ExpandoObject extra_data;
		}

		/// <summary>A post on the viewer's wall, with the photos it shows from the app album.</summary>
		public class Post
		{
			public string title;
			public string text;
			public string image_url;
			public Photo[] photos;
			public ExpandoObject extra_params;
		}

		/// <summary>A picture uploaded to the app album.</summary>
		public class Photo
		{
			public string name;
			public int width;
			public int height;
			public string description;
		}

		/// <summary>What the account has sent, in order; Photos is the app album.</summary>
		public static readonly List<UserRequest> Requests = new List<UserRequest>();
		public static readonly List<Post> Posts = new List<Post>();
		public static readonly List<Photo> Photos = new List<Photo>();

		public string ApplicationNamespace { get; set; }

		public FacebookProvider()
			: base(SocialNetworkType.FACEBOOK)
		{
		}

		/// <summary>
		/// With an account, signs it in on the next frame; with none, fails at once.
		/// </summary>
		public override void Init(ExpandoObject parameters = null, string private_key = null)
		{
			if (string.IsNullOrEmpty(EngineHost.FbUserId))
			{
				DispatchEvent(SocialNetwork.InitializationFailedEvent);
				return;
			}
			EngineHost.RunOnMainThread(() => {
				mViewerID = EngineHost.FbUserId;
				SetProfileData(CreateProfile(mViewerID));
				mInitialized = true;
				DispatchEvent(SocialNetwork.InitializedEvent);
			});
		}

		private bool IsKnown(string id)
		{
			return mInitialized && id != null && (id == mViewerID || EngineHost.FbFriends.ContainsKey(id));
		}

		private SocialUserProfile CreateProfile(string id)
		{
			string name = (id == mViewerID ? EngineHost.FbUserName : EngineHost.FbFriends[id]) ?? string.Empty;
			name = name.Trim();
			int space = name.IndexOf(' ');
			SocialUserProfile profile = new SocialUserProfile(id, NetworkType);
			profile.name = name;
			profile.first_name = space < 0 ? name : name.Substring(0, space);
			profile.last_name = space < 0 ? string.Empty : name.Substring(space + 1).Trim();
			profile.photo_small = AVATAR_URL;
			profile.photo_medium = AVATAR_URL;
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
			EngineHost.RunOnMainThread(() => DispatchEvent(SocialNetwork.FriendsEvent, ProfilesData(EngineHost.FbFriends.Keys.ToList())));
		}

		protected override void DoRequestAppFriends()
		{
			EngineHost.RunOnMainThread(() => DispatchEvent(SocialNetwork.ApplicationFriendsEvent, ProfilesData(EngineHost.FbFriends.Keys.Where(EngineHost.FbAppUsers.Contains).ToList())));
		}

		public void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			bool sent = mInitialized && user_ids != null && user_ids.Length > 0;
			if (sent)
				Requests.Add(new UserRequest { user_ids = (string[])user_ids.Clone(), title = title, text = text, extra_data = extra_data });
			EngineHost.RunOnMainThread(() => DispatchEvent(sent ? SocialNetwork.UsersRequestSentEvent : SocialNetwork.UsersRequestFailedEvent, Result(sent)));
		}

		public override void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null)
		{
			KeepPost(title, text, image_url, new Photo[0], extra_params);
		}

		/// <summary>
		/// An Open Graph action of this app ("namespace:action"): kept as a post titled with the action.
		/// </summary>
		public void PostOpenGraph(string action, ExpandoObject data)
		{
			KeepPost(action, string.Empty, string.Empty, new Photo[0], data);
		}

		/// <summary>
		/// Puts the picture in the app album and posts it on the wall.
		/// </summary>
		public void UploadImageToAppAlbumAndWallPost(UnityEngine.Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			UploadImagesToAppAlbumAndWallPost(new[] { texture }, image_description, post_title, post_text, extra_params);
		}

		/// <summary>
		/// Puts the pictures in the app album and posts them on the wall.
		/// </summary>
		public void UploadImagesToAppAlbumAndWallPost(UnityEngine.Texture2D[] textures, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			List<Photo> photos = new List<Photo>();
			if (mInitialized && textures != null)
				foreach (UnityEngine.Texture2D texture in textures)
					if (texture != null)
						photos.Add(new Photo { name = texture.name, width = texture.width, height = texture.height, description = image_description });
			Photos.AddRange(photos);
			KeepPost(post_title, post_text, string.Empty, photos.ToArray(), extra_params);
		}

		/// <summary>Keeps the post (when signed in) and answers WallPostEvent on the next frame.</summary>
		private void KeepPost(string title, string text, string image_url, Photo[] photos, ExpandoObject extra_params)
		{
			bool posted = mInitialized;
			if (posted)
				Posts.Add(new Post { title = title, text = text, image_url = image_url, photos = photos, extra_params = extra_params });
			EngineHost.RunOnMainThread(() => DispatchEvent(SocialNetwork.WallPostEvent, Result(posted)));
		}
	}
}
