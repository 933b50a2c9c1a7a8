// Stand-in of Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the device's game
// service (Google Play Games / Game Center). The signed-in player is the one the host names in
// EngineHost.SocialUserId / SocialUserName, with the friends of EngineHost.SocialFriends; with no id
// set, nobody is signed in and Authenticate answers false. Answers come on the next frame, as the service's do.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
		UserState state { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void Authenticate(Action<bool, string> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
	}

	public class UserProfile : IUserProfile
	{
		protected string mUserName = string.Empty;
		protected string mID = string.Empty;
		protected bool mIsFriend;
		protected UserState mState = UserState.Offline;
		protected Texture2D mImage;

		public string userName { get { return mUserName; } }
		public string id { get { return mID; } }
		public bool isFriend { get { return mIsFriend; } }
		public UserState state { get { return mState; } }
		/// <summary>No picture has been loaded from the service: null.</summary>
		public Texture2D image { get { return mImage; } }

		public UserProfile()
		{
		}

		public UserProfile(string id, string name, bool isFriend)
		{
			mID = id;
			mUserName = name;
			mIsFriend = isFriend;
		}
	}

	public class LocalUser : UserProfile, ILocalUser
	{
		private bool mAuthenticated;

		/// <summary>The signed-in player's friends that the host names in EngineHost.SocialFriends.</summary>
		public IUserProfile[] friends
		{
			get
			{
				List<IUserProfile> found = new List<IUserProfile>();
				if (mAuthenticated)
					foreach (KeyValuePair<string, string> friend in EngineHost.SocialFriends)
						found.Add(new UserProfile(friend.Key, friend.Value, true));
				return found.ToArray();
			}
		}
		public bool authenticated { get { return mAuthenticated; } }
		public bool underage { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			Authenticate((success, error) => { if (callback != null) callback(success); });
		}

		public void Authenticate(Action<bool, string> callback)
		{
			EngineHost.RunOnMainThread(() =>
			{
				string id = EngineHost.SocialUserId;
				mAuthenticated = !string.IsNullOrEmpty(id);
				if (mAuthenticated)
				{
					mID = id;
					mUserName = EngineHost.SocialUserName ?? string.Empty;
					mState = UserState.Online;
				}
				else
				{
					mID = string.Empty;
					mUserName = string.Empty;
					mState = UserState.Offline;
				}
				if (callback != null) callback(mAuthenticated, mAuthenticated ? null : "No player is signed in on this device");
			});
		}
	}

	/// <summary>The device's game service: knows its signed-in player only.</summary>
	public class Local : ISocialPlatform
	{
		private readonly LocalUser mLocalUser = new LocalUser();

		public ILocalUser localUser { get { return mLocalUser; } }

		/// <summary>Answers the profiles of the ids the service knows (the signed-in player's own and his friends'), in the order asked.</summary>
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			EngineHost.RunOnMainThread(() =>
			{
				List<IUserProfile> found = new List<IUserProfile>();
				if (userIDs != null && mLocalUser.authenticated)
					foreach (string id in userIDs)
					{
						if (id == mLocalUser.id) found.Add(mLocalUser);
						else found.AddRange(mLocalUser.friends.Where(friend => friend.id == id));
					}
				if (callback != null) callback(found.ToArray());
			});
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform sActive;

		public static ISocialPlatform Active
		{
			get { return sActive ?? (sActive = new Local()); }
			set { sActive = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { Active.LoadUsers(userIDs, callback); }
	}
}
