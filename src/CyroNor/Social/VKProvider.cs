/*
 * Connects the game to VK through the VkApi plugin: it logs in, sends VK API method calls and
 * turns their JSON replies into events dispatched through the SocNetProvider base. Init restores
 * the saved user and album ids from PlayerPrefs, then either finishes at once or logs in and waits
 * for LoggedIn or AccessDenied. Every call made through Request is dropped until mInitialized is
 * set. Profile lookups for ids, friends, app friends and online friends share one accumulator and
 * a portion counter, and later lookups are queued until the current one completes. Photo posting
 * is a chain: find or create an album, fetch its upload URL, upload JPEGs, call photos.save, then
 * optionally post the saved photos to the viewer's wall.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;

using CyroNor;
using CyroNor.Utils;
using CyroNor.Snipe;


namespace CyroNor.Social
{
	public class VKProvider : SocNetProvider, ISocNetUserWallPoster,
		ISocNetUserRequestSender, ISocNetOnlineFriendsRequester,
		ISocNetInvitableFriendsRequester
	{
		/// <summary>
		/// Sent as the fields parameter of users.get, friends.get and apps.getFriendsList;
		/// PrepareProfile reads these keys back from each profile, falling back to other key names
		/// where given.
		/// </summary>
		protected string PROFILE_FIELDS = "first_name,last_name,domain,sex,photo_50,photo_100,online,city,country";

		private VkApi mVK;

		/// <summary>
		/// Zero means no album is known, and UpdateAppAlbumUploadURL does nothing while it is zero.
		/// The value is persisted under PREFS_VK_APP_PHOTO_ALBUM_ID and restored by Init.
		/// </summary>
		private long mAppPhotoAlbumID = 0;
		private string mAppAlbumTitle;
		/// <summary>
		/// Upload target from photos.getUploadServer, wrapped in the proxy URL when one is set.
		/// While it is empty, uploads are not started; it is refreshed two seconds after each
		/// upload.
		/// </summary>
		private string mAppAlbumUploadURL = string.Empty;
		/// <summary>
		/// Wall post text and extra params stored by the AndWallPost methods and consumed once by
		/// OnPhotosSaveResponse, which then clears it.
		/// </summary>
		private ExpandoObject mAppAlbumPostData;

		/// <summary>
		/// Kept from the start of an upload until OnImageUploaded, where it becomes the description
		/// sent to photos.save; starting another upload first overwrites it.
		/// </summary>
		private string mUploadingImageDescription = string.Empty;
		private string mUploadProxyURL = string.Empty;

		/// <summary>
		/// Each holds only the latest caller's callback; a second call before the reply replaces
		/// the first.
		/// </summary>
		private DataCallback mCreatePhotoAlbumCallback;
		private DataCallback mUpdateAppAlbumUploadURLCallback;

		/// <summary>
		/// Profile lookups waiting for the current one to finish; an item with null userids stands
		/// for a friends request.
		/// </summary>
		protected Queue<RequestProfilesQueueItem> mRequestProfilesQueue = new Queue<RequestProfilesQueueItem>();

		/// <summary>
		/// Number of users.get or friends.get replies still expected; above zero it marks a lookup
		/// as busy, and mProfiles collects the profiles of all its portions.
		/// </summary>
		protected int mProfilesPortionsCount = 0;
		protected List<SocialUserProfile> mProfiles;

		/* Request invitable friends */
		private const int REQUEST_INVITABLE_FRIENDS_COUNT = 100;
		/// <summary>
		/// Offset of the next apps.getFriendsList page, reset to zero on a fresh request and
		/// advanced by 100 per page.
		/// </summary>
		private int mRequestInvitableFriendsOffset;
		/// <summary>
		/// Cached invitable friends; once filled, RequestInvitabeFriends dispatches it again
		/// without a network call.
		/// </summary>
		private List<SocialUserProfile> mInvitableFriendsProfiles;

		public VKProvider() : base(SocialNetworkType.VKONTAKTE)
		{
			
		}

		/// <summary>
		/// The parameters and key are not read; this delegates to the parameterless Init.
		/// </summary>
		public override void Init(ExpandoObject parameters, string private_key = null)
		{
			this.Init();
		}

		public void Init()
		{
			if (mInitialized)
			{
				Debug.LogWarning("VKProvider is already initialized");
				return;
			}

			// A stored id gives mViewerID a value before login completes; OnLoggedIn replaces it
			// with the token's user id.
			if (PlayerPrefs.HasKey(SocialNetwork.PREFS_VK_USER_ID))
			{
				mViewerID = PlayerPrefs.GetString(SocialNetwork.PREFS_VK_USER_ID);
			}

			// A missing key reads as empty and means no album; a stored "0" also parses to zero.
			string _AppPhotoAlbumID = PlayerPrefs.GetString(SocialNetwork.PREFS_VK_APP_PHOTO_ALBUM_ID, string.Empty);
			if (string.IsNullOrEmpty(_AppPhotoAlbumID))
			{
				mAppPhotoAlbumID = 0;
			}
			else
			{
				mAppPhotoAlbumID = Convert.ToInt64(_AppPhotoAlbumID);
			}

			mVK = VkApi.VkApiInstance;
			// With a live session OnLoggedIn runs directly without subscribed handlers; its
			// removals are then harmless, since removing a delegate that was never added changes
			// nothing.
			if (mVK.IsUserLoggedIn)
			{
				OnLoggedIn();
			}
			else
				Login();
		}

		/// <summary>
		/// Joins members as key=value pairs separated by '&amp;', in the order
		/// GetDynamicMemberNames returns them, escaping only the values; count 100 and offset 0
		/// give "count=100&amp;offset=0". A null object or one with no members gives an empty
		/// string.
		/// </summary>
		private string BuildParamsString(ExpandoObject methodParams)
		{
			string params_str = string.Empty;

			if (methodParams != null)
			{
				foreach (string key in methodParams.GetDynamicMemberNames())
				{
					if (!string.IsNullOrEmpty(params_str))
						params_str += "&";

					params_str += key + "=" + WWW.EscapeURL(Convert.ToString(methodParams[key]));
				}
			}

			return params_str;
		}

		private void OnLoggedIn()
		{
			// A token with less than 120 seconds left starts a new login instead of finishing;
			// Login subscribes this method, so it runs again once that login succeeds.
			if (VkApi.CurrentToken.expires_in < 120)
			{
				// The token almost expired
				Login();
				return;
			}

			// Detaching here keeps a later Login from adding a second subscription that would run
			// this twice.
			mVK.LoggedIn -= OnLoggedIn;
			mVK.AccessDenied -= OnLoginFailed;

			mViewerID = VkApi.CurrentToken.user_id;

			// Set before dispatching so handlers of InitializedEvent can already make requests.
			mInitialized = true;

			DispatchEvent(SocialNetwork.InitializedEvent);
		}

		public void OnLoginFailed(System.Object sender = null, Error e = null)
		{
			Debug.Log("[VKProvider] OnLoginFailed");

			// Clears the session and every stored VK value, album id included, so the next Init
			// restores no user or album id.
			mInitialized = false;
			mVK.LoggedIn -= OnLoggedIn;
			mVK.AccessDenied -= OnLoginFailed;

			VKToken.ResetToken();

			PlayerPrefs.DeleteKey(SocialNetwork.PREFS_VK_USER_ID);
			PlayerPrefs.DeleteKey(SocialNetwork.PREFS_VK_TOKEN);
			PlayerPrefs.DeleteKey(SocialNetwork.PREFS_VK_TOKEN_EXPIRY_DATE);
			PlayerPrefs.DeleteKey(SocialNetwork.PREFS_VK_APP_PHOTO_ALBUM_ID);
			PlayerPrefs.Save();

			DispatchEvent(SocialNetwork.InitializationFailedEvent);
		}

		/// <summary>
		/// Each call adds both handlers; OnLoggedIn and OnLoginFailed remove them once the login
		/// succeeds or fails.
		/// </summary>
		public void Login()
		{
			mVK.LoggedIn += OnLoggedIn;
			mVK.AccessDenied += OnLoginFailed;

			mVK.Login();
		}

		/// <summary>
		/// Before initialization the call is dropped and the handler never runs. Without a handler
		/// the call is still sent and its reply ignored. The URL is the method name plus the query,
		/// e.g. "friends.getOnline" with no parameters.
		/// </summary>
		public void Request(string methodName, ExpandoObject methodParams, DataCallback completion_handler)
		{
			if (!mInitialized) return;

			Debug.Log("[VK] Request " + methodName + (methodParams != null ? methodParams.ToJSONString() : string.Empty));

			VKRequest request = new VKRequest();

			// Parameter values are URL-escaped, so a value containing '&' or '=' stays one value.
			request.url = methodName + (methodParams != null ? "?" + BuildParamsString(methodParams) : string.Empty);
			if (completion_handler != null)
			{
				// On an error the handler gets VK's error object (no "response"); error code 15 is
				// also forwarded as ErrorEvent.
				request.CallBackFunction = (req) => {
					if (req.error == null)
					{
						Debug.Log("[VK] Response " + req.response);

						completion_handler(ExpandoObject.FromJSONString(req.response));
					}
					else
					{
						if (req.error.error_code == "15")
							this.DispatchEvent(SocialNetwork.ErrorEvent, ExpandoObject.FromJSONString(req.error.fullJson));
						completion_handler(ExpandoObject.FromJSONString(req.error.fullJson));
					}
				};
			}
		
			mVK.Call(request);
		}

		/// <summary>
		/// Splits the ids into users.get calls of at most 100 ids: 250 ids give Ceiling(2.5) = 3
		/// portions of 100, 100 and 50. Each reply goes to the given callback, or OnProfiles when
		/// there is none. A null or empty array sends nothing and dispatches no event.
		/// </summary>
		protected override void DoRequestProfiles(string[] userids, DataCallback callback)
		{
			if ((userids != null) && (userids.Length > 0))
			{
				if(mProfilesPortionsCount > 0)
				{
					// Request is busy, the request is added to queue
					RequestProfilesQueueItem qitem = new RequestProfilesQueueItem();
					qitem.userids = userids;
					qitem.callback = callback;
					mRequestProfilesQueue.Enqueue(qitem);
					return;
				}

				// Set before any call is sent, so the busy check covers the whole lookup.
				mProfilesPortionsCount = (int)Math.Ceiling(userids.Length / 100.0);
				mProfiles = new List<SocialUserProfile>();

				for (int i = 0; i < mProfilesPortionsCount; i++)
				{
					// For the last portion of 250 ids, i = 2 gives Min(100, 250 - 200) = 50.
					int count = Math.Min(REQUEST_INVITABLE_FRIENDS_COUNT, userids.Length - REQUEST_INVITABLE_FRIENDS_COUNT * i);
					string[] _userids = new string[count];
					Array.Copy(userids, REQUEST_INVITABLE_FRIENDS_COUNT * i, _userids, 0, count);

					ExpandoObject requestParams = new ExpandoObject();
					requestParams["user_ids"] = string.Join(",", _userids);
					requestParams["fields"] = PROFILE_FIELDS;

					this.Request("users.get", requestParams, callback != null ? callback : OnProfiles);
				}
			}
		}

		protected override void DoRequestFriends()
		{
			// friends.get is a profile request of one portion: it waits for the one collecting
			// its portions (queued with no ids), and starts a new list.
			if (mProfilesPortionsCount > 0)
			{
				mRequestProfilesQueue.Enqueue(new RequestProfilesQueueItem());
				return;
			}
			mProfilesPortionsCount = 1;
			mProfiles = new List<SocialUserProfile>();

			ExpandoObject requestParams = new ExpandoObject();
			requestParams["fields"] = PROFILE_FIELDS;

			this.Request("friends.get", requestParams, OnFriendsProfiles);
		}

		/// <summary>
		/// Replies reach OnAppFriends, which turns the ids into a users.get lookup.
		/// </summary>
		protected override void DoRequestAppFriends()
		{
			// VK requests only ids
			this.Request("friends.getAppUsers", null, OnAppFriends);
		}

		public void RequestOnlineFriends()
		{
			if (!mInitialized) return;

			this.Request("friends.getOnline", null, OnOnlineFriends);
		}

		/// <summary>
		/// A list of ids becomes a profile lookup ending in OnlineFriendsEvent; any other reply,
		/// errors included, dispatches OnlineFriendsEvent with no data. An empty list sends nothing
		/// and dispatches no event.
		/// </summary>
		protected void OnOnlineFriends(ExpandoObject data)
		{
			if ((data != null) && (data["response"] != null) && (data["response"] is ArrayList))
			{
				this.DoRequestProfiles(Array.ConvertAll<object, string>((data["response"] as ArrayList).ToArray(), Convert.ToString), OnOnlineFriendsProfiles);
			}
			else
			{
				DispatchEvent(SocialNetwork.OnlineFriendsEvent);
			}
		}

		/// <summary>
		/// The first call pages through apps.getFriendsList starting at offset 0; later calls
		/// dispatch the cached list.
		/// </summary>
		public void RequestInvitabeFriends()
		{
			if (!mInitialized) return;

			if (mInvitableFriendsProfiles != null)
			{
				ExpandoObject eventData = new ExpandoObject();
				eventData["data"] = mInvitableFriendsProfiles;
				
				DispatchEvent(SocialNetwork.InvitableFriendsEvent, eventData);
			}
			else
			{
				ExpandoObject requestParams = new ExpandoObject();
				requestParams["extended"] = 1;
				requestParams["count"] = REQUEST_INVITABLE_FRIENDS_COUNT;
				requestParams["type"] = "invite";
				requestParams["fields"] = PROFILE_FIELDS;
				requestParams["offset"] = mRequestInvitableFriendsOffset = 0;

				this.Request("apps.getFriendsList", requestParams, OnInvitableFriendsPortion);
			}
		}

		/// <summary>
		/// Reads count from the reply, caps it at 400, and keeps requesting pages of 100 until the
		/// collected list reaches it. With count 250 the pages at offsets 0, 100 and 200 bring the
		/// list to 250, and InvitableFriendsEvent is dispatched. A reply without a response object
		/// dispatches nothing.
		/// </summary>
		protected void OnInvitableFriendsPortion(ExpandoObject data)
		{
			if ((data != null) && (data["response"] != null) && (data["response"] is ExpandoObject))
			{
				var count = (int)((ExpandoObject)data["response"])["count"];
				if (count > 400) count = 400;
				if (mInvitableFriendsProfiles == null)
				{
					// count only sets the list's initial capacity.
					mInvitableFriendsProfiles = new List<SocialUserProfile>(count);
				}

				var list = (ArrayList)((ExpandoObject)data["response"])["items"];
				if (list != null)
				{
					foreach (var entry in list)
					{
						var profile = PrepareProfile(entry as ExpandoObject);
						profile.invitable = true;
						mInvitableFriendsProfiles.Add(profile);
					}

					if (mInvitableFriendsProfiles.Count < count)
					{
						ExpandoObject requestParams = new ExpandoObject();
						requestParams["extended"] = 1;
						requestParams["count"] = REQUEST_INVITABLE_FRIENDS_COUNT;
						requestParams["type"] = "invite";
						requestParams["fields"] = PROFILE_FIELDS;
						mRequestInvitableFriendsOffset += REQUEST_INVITABLE_FRIENDS_COUNT;
						requestParams["offset"] = mRequestInvitableFriendsOffset;

						this.Request("apps.getFriendsList", requestParams, OnInvitableFriendsPortion);
					}
					else
					{
						ExpandoObject eventData = new ExpandoObject();
						eventData["data"] = mInvitableFriendsProfiles;
						DispatchEvent(SocialNetwork.InvitableFriendsEvent, eventData);
					}
				}
			}
		}

		/// <summary>
		/// Posts on the viewer's own wall.
		/// </summary>
		public override void WallPost(string title, string text, string image_id = "", ExpandoObject extra_params = null)
		{
			this.UserWallPost(mViewerID, title, text, image_id, extra_params);
		}

		/// <summary>
		/// image_id is appended to "photo", in the owner_id form OnPhotosSaveResponse also builds:
		/// "1_2" gives the attachment photo1_2. The default empty string attaches nothing.
		/// </summary>
		public void UserWallPost(string user_id, string title, string text, string image_id = "", ExpandoObject extra_params = null)
		{
			ExpandoObject requestParams = new ExpandoObject();
			requestParams["owner_id"] = user_id;
			requestParams["message"] = text;
			if (image_id != string.Empty)
			{
				requestParams["attachments"] = ("photo" + image_id);
			}
			this.Request("wall.post", requestParams, OnWallPost);
		}

		/// <summary>
		/// Sends an apps.sendRequest invite with the viewer id as name and the personal key; the
		/// outcome arrives as UsersInvitedEvent.
		/// </summary>
		public void Invite(string message, string user_id)
		{
			ExpandoObject requestParams = new ExpandoObject();
			requestParams["user_id"] = user_id;
			requestParams["text"] = message;
			requestParams["type"] = "invite";
			requestParams["separate"] = 1;
			requestParams["name"] = mViewerID;
			requestParams["key"] = GetPersonalRequestKey();

			this.Request("apps.sendRequest", requestParams, OnUserInvite);
		}

		public override void ShowInviteWindow(string text = "")
		{
		}

		public override void ShowPaymentWindow(float price = 0, string id = "", string name = "")
		{
		}

		/// <summary>
		/// An empty request_key falls back to the personal key. A reply with response dispatches
		/// UsersRequestSentEvent, any other reply UsersRequestFailedEvent.
		/// </summary>
		public void SendUserRequest(string user_id, string title, string text, string request_key = "")
		{
			ExpandoObject requestParams = new ExpandoObject();
			requestParams["user_id"] = user_id;
			requestParams["text"] = text;
			requestParams["name"] = title;
			requestParams["type"] = "request";

			if (!string.IsNullOrEmpty(request_key)) requestParams["key"] = request_key;
			else requestParams["key"] = GetPersonalRequestKey();
			
			this.Request("apps.sendRequest", requestParams, OnUserRequest);
		}

		/// <summary>
		/// extra_data travels as its JSON string in the key parameter; null falls back to the
		/// personal key.
		/// </summary>
		public void SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data = null)
		{
			SendUserRequest(user_id, title, text, extra_data != null ? extra_data.ToJSONString() : string.Empty);
		}

		/// <summary>
		/// Uses user_ids[0] only, so a null or empty array throws.
		/// </summary>
		public void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			SendUserRequest(user_ids[0], title, text, extra_data != null ? extra_data.ToJSONString() : string.Empty);
		}

		/// <summary>
		/// Serializes an object holding the viewer id under ref_id with HaxeSerializer.Run.
		/// </summary>
		public string GetPersonalRequestKey()
		{
			return HaxeSerializer.Run(new ExpandoObject()
			{
				["ref_id"] = mViewerID
			}
			);
		}

		/// <summary>
		/// Accepts ids either as a bare list or under response.items. Each id goes through ToUInt32
		/// and back to a string, so 12345 of any numeric boxed type gives "12345". An empty list
		/// dispatches ApplicationFriendsEvent with an empty list; a reply without response only
		/// logs.
		/// </summary>
		protected void OnAppFriends(ExpandoObject data)
		{
			if ((data != null) && data.HasMember("response"))
			{
				var data_response = data["response"];

				IList response = null;
				if (data_response is IList)
				{
					response = data_response as IList;
				}
				else if ((data_response is ExpandoObject) && ((ExpandoObject)data_response).HasMember("items") && ((ExpandoObject)data_response)["items"] is IList)
				{
					response = ((ExpandoObject)data_response)["items"] as IList;
				}

				if ((response != null) && (response.Count > 0))
				{
					int count = response.Count;
					string[] userids = new string[count];
					int r = 0;
					foreach (var id in response)
					{
						userids[r++] = Convert.ToString(Convert.ToUInt32(id));
					}
					DoRequestProfiles(userids, OnAppFriendsProfiles);
				}
				else
				{
					var eventData = new ExpandoObject();
					eventData["data"] = new List<SocialUserProfile>(0);	// an empty array
					DispatchEvent(SocialNetwork.ApplicationFriendsEvent, eventData);
				}
			}
			else
			{
				Debug.Log("[VK Provider] OnAppFriends - invalid response format");
			}
		}

		/// <summary>
		/// These four handlers differ only in the event raised once the lookup completes.
		/// </summary>
		protected override void OnProfiles(ExpandoObject data)
		{
			ProcessProfilesResponce(data, SocialNetwork.ProfilesEvent);
		}

		protected void OnAppFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnAppFriendsProfiles");
			ProcessProfilesResponce(data, SocialNetwork.ApplicationFriendsEvent);
		}

		protected void OnFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnFriendsProfiles");
			ProcessProfilesResponce(data, SocialNetwork.FriendsEvent);
		}

		protected void OnOnlineFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnOnlineFriendsProfiles");
			ProcessProfilesResponce(data, SocialNetwork.OnlineFriendsEvent);
		}

		/// <summary>
		/// Appends the portion's profiles to mProfiles and decrements the portion counter; when it
		/// reaches zero the whole list is dispatched as data of event_type and the next queued
		/// lookup starts.
		/// </summary>
		protected void ProcessProfilesResponce(ExpandoObject data, SocialNetwork.SocNetEventHandler event_type)
		{
			// A portion that failed counts as an empty one, so the request still ends.
			if ((data != null) && data.HasMember("error"))
				data["response"] = new ArrayList();

			if ((data != null) && data.HasMember("response"))
			{
				var data_response = data["response"];

				IList response = null;
				
				if (data_response is IList)
				{
					response = data_response as IList;
				}
				else if ((data_response is ExpandoObject) && ((ExpandoObject)data_response).HasMember("items") && ((ExpandoObject)data_response)["items"] is IList)
				{
					response = ((ExpandoObject)data_response)["items"] as IList;
				}

				if (response != null)
				{
					if (mProfiles == null)
					{
						mProfiles = new List<SocialUserProfile>();
					}

					// The foreach casts every entry to ExpandoObject.
					foreach (ExpandoObject user_profile in response)
					{
						mProfiles.Add(this.PrepareProfile(user_profile));
					}

					mProfilesPortionsCount--;
					// With three portions the event fires on the third reply; profiles are
					// appended in the order replies arrive.
					if(mProfilesPortionsCount <= 0)
					{
						mProfilesPortionsCount = 0;
						// The dispatched list is not cleared; the next lookup assigns a new list
						// to mProfiles.
						ExpandoObject eventData = new ExpandoObject();
						eventData["data"] = mProfiles;
						DispatchEvent(event_type, eventData);

						// Release busy state, process next request
						if (mRequestProfilesQueue != null && mRequestProfilesQueue.Count > 0)
						{
							RequestProfilesQueueItem qitem = mRequestProfilesQueue.Dequeue();
							// One queued item starts per completion; the next one is taken when
							// that lookup completes.
							if (qitem.userids == null) this.DoRequestFriends();
							else this.DoRequestProfiles(qitem.userids, qitem.callback);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads id or else uid, which must be a boxed int for the cast, and the photo keys with
		/// fallbacks to photo_rec and photo_medium. sex 1 maps to gender 2; any other value or a
		/// missing sex gives 1. SetProfileData receives the profile before it is returned.
		/// </summary>
		protected SocialUserProfile PrepareProfile(ExpandoObject data)
		{
			string id = Convert.ToString((int)(data.HasMember("id") ? data["id"] : data["uid"]));

			SocialUserProfile profile = new SocialUserProfile(id, this.NetworkType);
			profile.first_name = Convert.ToString(data["first_name"]);
			profile.last_name = Convert.ToString(data["last_name"]);
			profile.photo_small = Convert.ToString(data.HasMember("photo_50") ? data["photo_50"] : data["photo_rec"]);
			profile.photo_medium = Convert.ToString(data.HasMember("photo_100") ? data["photo_100"] : data["photo_medium"]);
			profile.link = "https://vk.com/" + Convert.ToString(data["domain"]);
			profile.gender = (data.HasMember("sex") ? ((int)data["sex"] != 1 ? 1 : 2) : 1);
			profile.online = Convert.ToBoolean(data["online"]);

			SetProfileData(profile);

			return profile;
		}

		/// <summary>
		/// result is true when the reply holds response and false for a VK error object.
		/// </summary>
		protected void OnWallPost(ExpandoObject data)
		{
			ExpandoObject resultData = new ExpandoObject();
			resultData["result"] = data.HasMember("response");

			DispatchEvent(SocialNetwork.WallPostEvent, resultData);
		}

		protected void OnUserInvite(ExpandoObject data)
		{
			ExpandoObject resultData = new ExpandoObject();
			resultData["result"] = data.HasMember("response");

			DispatchEvent(SocialNetwork.UsersInvitedEvent, resultData);
		}

		/// <summary>
		/// The first element of a response list counts as success unless it converts to null, "",
		/// "false" or "null".
		/// </summary>
		protected void OnUsersInvite(ExpandoObject data)
		{
			ExpandoObject resultData = new ExpandoObject();

			if (data.HasMember("response") && data["response"] is IList)
			{
				string str = Convert.ToString((data["response"] as IList)[0]);
				resultData["result"] = !((str == null) || (str == "") || (str == "false") || (str == "null"));
			}
			else
			{
				resultData["result"] = false;
			}
			
			DispatchEvent(SocialNetwork.UsersInvitedEvent, resultData);
		}

		protected void OnUserRequest(ExpandoObject data)
		{
			if (data.HasMember("response"))
			{
				DispatchEvent(SocialNetwork.UsersRequestSentEvent);
			}
			else
			{
				DispatchEvent(SocialNetwork.UsersRequestFailedEvent);
			}
		}

		///// App Album

		public void InitAppAlbum(string title)
		{
			// Looks through photos.getAlbums for an album whose title equals the argument. On a
			// match the AppPhotoAlbumID setter persists the id and requests an upload URL. With no
			// match it stores 0; no album is created here.
			Debug.Log("[VK Provider] InitAppAlbum " + title);

			this.Request("photos.getAlbums", null, (response) =>
			{
				ExpandoObject data = (ExpandoObject)response["response"];
				if ((data != null) && data.HasMember("count") && data.HasMember("items"))
				{
					int count = (int)data["count"];
					IList items = (IList)data["items"];
					for (int i = 0; i < count; i++)
					{
						ExpandoObject entry = (ExpandoObject)items[i];
						if ((entry != null) && ((entry["title"] as string).Equals(title)))
						{
							AppPhotoAlbumID = Convert.ToInt64(entry["id"]);
							mAppAlbumTitle = title;

							Debug.Log("[VK Provider] InitAppAlbum -- album found: " + AppPhotoAlbumID);

							UpdateAppAlbumUploadURL();

							return;
						}
					}
					Debug.Log("[VK Provider] InitAppAlbum -- album NOT FOUND");

					AppPhotoAlbumID = 0;
				}
			});
		}

		/// <summary>
		/// The callback is kept for OnCreateAppPhotoAlbum and is called only when the new album id
		/// is nonzero.
		/// </summary>
		public void CreateAppPhotoAlbum(string app_album_title, string app_album_description = "", DataCallback callback = null)
		{
			if (!mInitialized) return;

			mCreatePhotoAlbumCallback = callback;
			
			ExpandoObject requestParams = new ExpandoObject();
			requestParams["title"] = app_album_title;
			requestParams["description"] = app_album_description;
			this.Request("photos.createAlbum", requestParams, OnCreateAppPhotoAlbum);
		}

		/// <summary>
		/// Takes the album id from id, aid or album_id, in that order, persists it, and clears the
		/// stored callback after any reply with response, whether or not it ran.
		/// </summary>
		private void OnCreateAppPhotoAlbum(ExpandoObject data)
		{
			if ((data != null) && (data["response"] != null))
			{
				data = (ExpandoObject)data["response"];

				if (data.HasMember("id"))
				{
					mAppPhotoAlbumID = Convert.ToInt64(data["id"]);
				}
				else if (data.HasMember("aid"))
				{
					mAppPhotoAlbumID = Convert.ToInt64(data["aid"]);
				}
				else if (data.HasMember("album_id"))
				{
					mAppPhotoAlbumID = Convert.ToInt64(data["album_id"]);
				}

				PlayerPrefs.SetString(SocialNetwork.PREFS_VK_APP_PHOTO_ALBUM_ID, mAppPhotoAlbumID.ToString());

				if (mAppPhotoAlbumID != 0 && mCreatePhotoAlbumCallback != null)
				{
					ExpandoObject eventData = new ExpandoObject();
					eventData["id"] = mAppPhotoAlbumID;

					this.mCreatePhotoAlbumCallback(eventData);
				}

				mCreatePhotoAlbumCallback = null;
			}
		}

		/// <summary>
		/// Does nothing before initialization or with album id 0. OnGetUploadServer stores the
		/// reply's URL and passes it to the callback as url.
		/// </summary>
		public void UpdateAppAlbumUploadURL(DataCallback callback = null)
		{
			if (!mInitialized) return;

			if (mAppPhotoAlbumID != 0)
			{
				mUpdateAppAlbumUploadURLCallback = callback;
				ExpandoObject requestParams = new ExpandoObject();
				requestParams["album_id"] = mAppPhotoAlbumID;
				this.Request("photos.getUploadServer", requestParams, OnGetUploadServer);
			}
		}

		/// <summary>
		/// Started after each upload; after two seconds a new upload URL is requested, with no
		/// callback.
		/// </summary>
		private IEnumerator WaitAndUpdateAppAlbumUploadURL()
		{
			yield return new WaitForSeconds(2);

			this.UpdateAppAlbumUploadURL();
		}

		private void OnGetUploadServer(ExpandoObject data)
		{
			Debug.Log("[VKProvider] OnGetUploadServer " + ((data != null) ? data.ToJSONString() : "null"));

			if ((data != null) && (data["response"] != null))
			{
				data = (ExpandoObject)data["response"];

				if (!string.IsNullOrEmpty(mUploadProxyURL))
				{
					// The VK URL is escaped and appended to the proxy URL, the same form the
					// UploadProxyURL setter builds.
					mAppAlbumUploadURL = mUploadProxyURL + WWW.EscapeURL((string)data["upload_url"]);
				}
				else
				{
					mAppAlbumUploadURL = (string)data["upload_url"];
				}

				Debug.Log("[VKProvider] mAppAlbumUploadURL = " + mAppAlbumUploadURL);

				if (mUpdateAppAlbumUploadURLCallback != null)
				{
					ExpandoObject eventData = new ExpandoObject();
					eventData["url"] = mAppAlbumUploadURL;

					this.mUpdateAppAlbumUploadURLCallback(eventData);
				}
			}
		}

		/// <summary>
		/// Nothing is sent until an upload URL exists; the image goes as field file1 and the
		/// server's reply reaches OnImageUploaded.
		/// </summary>
		public void UploadImageToAppAlbum(Texture2D texture, string image_description = "")
		{
			if (!mInitialized) return;

			Debug.Log("[VKProvider] UploadImageToAppAlbum " + mAppAlbumUploadURL);

			if (!string.IsNullOrEmpty(mAppAlbumUploadURL))
			{
				mUploadingImageDescription = image_description;
				ImageUploader.UploadJPEG(texture, mAppAlbumUploadURL, "file1", OnImageUploaded);
			}
		}

		/// <summary>
		/// Same flow for several textures in one ImageUploader call, with field name file.
		/// </summary>
		public void UploadImagesToAppAlbum(Texture2D[] textures, string image_description = "")
		{
			if (!mInitialized) return;

			Debug.Log("[VKProvider] UploadImagesToAppAlbum " + mAppAlbumUploadURL);

			if (!string.IsNullOrEmpty(mAppAlbumUploadURL))
			{
				mUploadingImageDescription = image_description;
				ImageUploader.UploadJPEGs(textures, mAppAlbumUploadURL, "file", OnImageUploaded);
			}
		}

		/// <summary>
		/// The upload server's JSON becomes the photos.save parameters, with aid copied to album_id
		/// when only aid is present and the pending description added.
		/// </summary>
		private void OnImageUploaded(string upload_data)
		{
			Debug.Log("[VKProvider] OnImageUploaded " + upload_data);

			if (!string.IsNullOrEmpty(upload_data))
			{
				ExpandoObject data = ExpandoObject.FromJSONString(upload_data);
				if (data != null)
				{
					if (!data.HasMember("album_id") && data.HasMember("aid"))
						data["album_id"] = data["aid"];
					data["description"] = mUploadingImageDescription;
					Request("photos.save", data, OnPhotosSaveResponse);
					Debug.Log("[VKProvider] photos.save called");
				}
			}

			// Reset request URL (single usage)
			mVK.StartCoroutine(WaitAndUpdateAppAlbumUploadURL());
		}

		/// <summary>
		/// The post data is stored before the upload and kept until a photos.save reply arrives;
		/// OnPhotosSaveResponse uses it to post the saved photo.
		/// </summary>
		public void UploadImageToAppAlbumAndWallPost(Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			mAppAlbumPostData = new ExpandoObject();
			mAppAlbumPostData["title"] = post_title;
			mAppAlbumPostData["text"] = post_text;
			mAppAlbumPostData["extra_params"] = extra_params;

			UploadImageToAppAlbum(texture, image_description);
		}

		public void UploadImagesToAppAlbumAndWallPost(Texture2D[] textures, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			mAppAlbumPostData = new ExpandoObject();
			mAppAlbumPostData["title"] = post_title;
			mAppAlbumPostData["text"] = post_text;
			mAppAlbumPostData["extra_params"] = extra_params;
			
			UploadImagesToAppAlbum(textures, image_description);
		}

		/// <summary>
		/// Builds a comma list of photo&lt;owner_id&gt;_&lt;id&gt;: owner 5 with ids 7 and 8 gives
		/// photo5_7,photo5_8, which is posted with the stored text to the viewer's wall.
		/// </summary>
		private void OnPhotosSaveResponse(ExpandoObject data)
		{
			Debug.Log("[VKProvider] OnPhotosSaveResponse " + ((data != null) ? data.ToJSONString() : "null"));

			if ((data != null) && (data["response"] != null) && (data["response"] is IList))
			{
				IList response = data["response"] as IList;
				if (mAppAlbumPostData != null)
				{
					ExpandoObject requestParams = new ExpandoObject();
					requestParams["owner_id"] = mViewerID;
					requestParams["message"] = mAppAlbumPostData["text"];

					string image_ids = string.Empty;
					bool was = false;
					foreach (var entry in response)
					{
						if (entry is ExpandoObject)
						{
							var image = entry as ExpandoObject;
							if (was) image_ids += ",";
							image_ids += ("photo" + Convert.ToString(image["owner_id"]) + "_" + Convert.ToString(image["id"]));
							was = true;
						}
					}

					requestParams["attachments"] = image_ids;

					this.Request("wall.post", requestParams, OnWallPost);
				}
			}
			// The post data belongs to this upload alone.
			mAppAlbumPostData = null;
		}

		/// <summary>
		/// Switching proxies first restores the plain VK URL by removing the old prefix and
		/// unescaping, then wraps it with the new one. With proxy P and URL P+escape(u), setting Q
		/// gives Q+escape(u); setting empty leaves u.
		/// </summary>
		public string UploadProxyURL
		{
			set
			{
				if (!string.IsNullOrEmpty(mUploadProxyURL) && !string.IsNullOrEmpty(mAppAlbumUploadURL) && (mAppAlbumUploadURL.IndexOf(mUploadProxyURL) == 0))
				{
					mAppAlbumUploadURL = WWW.UnEscapeURL(mAppAlbumUploadURL.Substring(mUploadProxyURL.Length));
				}

				mUploadProxyURL = value;

				if (!string.IsNullOrEmpty(mUploadProxyURL) && !string.IsNullOrEmpty(mAppAlbumUploadURL))
				{
					mAppAlbumUploadURL = (mUploadProxyURL + WWW.EscapeURL(mAppAlbumUploadURL));
				}
			}
			get
			{
				return mUploadProxyURL;
			}
		}

		/// <summary>
		/// Setting persists the id and, when it is nonzero, requests a new upload URL.
		/// </summary>
		public long AppPhotoAlbumID
		{
			get
			{
				return mAppPhotoAlbumID;
			}
			internal set
			{
				mAppPhotoAlbumID = value;
				PlayerPrefs.SetString(SocialNetwork.PREFS_VK_APP_PHOTO_ALBUM_ID, mAppPhotoAlbumID.ToString());

				if (mAppPhotoAlbumID != 0)
				{
					this.UpdateAppAlbumUploadURL();
				}
			}
		}

		/// <summary>
		/// Queued lookup: ids and callback for DoRequestProfiles, or null ids for DoRequestFriends.
		/// </summary>
		protected class RequestProfilesQueueItem
		{
			internal string[] userids;
			internal DataCallback callback;
		}
	}
}
