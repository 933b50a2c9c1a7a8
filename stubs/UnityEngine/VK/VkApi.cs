// Stand-in of the VK plugin (com.playGenesis.VkUnityPlugin), the sign-in service of VKontakte. It
// signs in the VK account the player names (EngineHost.VkUserId, VkUserName) and answers the API
// calls on the next frame, as VK would, from that account and its friends (EngineHost.VkFriends,
// the app users among them in VkAppUsers). It keeps what the game sends: the app requests and the
// wall posts in memory, the account's photo albums and saved photos with the device's other files
// (vk_ID.json under Application.persistentDataPath). With no account, Login answers AccessDenied and
// every call answers the authorization error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
	public class Error : EventArgs
	{
		public string error_code;
		public string error_msg;
		public string fullJson;
	}

	public class VKRequest
	{
		public string url;
		public Action<VKRequest> CallBackFunction;
		public string response;
		public Error error;
	}

	public class VKToken
	{
		public string access_token = string.Empty;
		public string user_id = string.Empty;
		public int expires_in;
		public DateTime tokenRecievedTime = DateTime.MinValue;

		/// <summary>Seconds the token is still valid for (none for no token).</summary>
		public int TokenValidFor()
		{
			if (string.IsNullOrEmpty(access_token)) return 0;
			return Math.Max(0, (int)(tokenRecievedTime.AddSeconds(expires_in) - DateTime.Now).TotalSeconds);
		}

		/// <summary>Forgets the token: the plugin is logged out.</summary>
		public static void ResetToken()
		{
			VkApi.CurrentToken = new VKToken();
		}
	}

	/// <summary>An app request (apps.sendRequest) sent to a friend.</summary>
	public class VkAppRequest
	{
		public int id;
		public string user_id;
		public string type;
		public string text;
		public string name;
		public string key;
	}

	/// <summary>A post on a wall (wall.post).</summary>
	public class VkPost
	{
		public int post_id;
		public string owner_id;
		public string message;
		public string attachments;
	}

	/// <summary>A photo album of the account (photos.createAlbum).</summary>
	public class VkAlbum
	{
		public int id;
		public string title;
		public string description;
	}

	/// <summary>A photo saved to an album (photos.save).</summary>
	public class VkPhoto
	{
		public int id;
		public long album_id;
		public string text;
	}

	public class VkApi : MonoBehaviour
	{
		/// <summary>Where photos.getUploadServer sends uploads (the player maps the host to its content server).</summary>
		public const string UPLOAD_URL = "http://cdn.game.example/vk/upload";

		private static VkApi sInstance;

		public static VKToken CurrentToken = new VKToken();

		/// <summary>What the account has sent, in order.</summary>
		public static readonly List<VkAppRequest> Requests = new List<VkAppRequest>();
		public static readonly List<VkPost> Posts = new List<VkPost>();
		public static readonly List<VkAlbum> Albums = new List<VkAlbum>();
		public static readonly List<VkPhoto> Photos = new List<VkPhoto>();

		public event Action LoggedIn;
		public event EventHandler<Error> AccessDenied;

		/// <summary>The plugin's object; made (kept across scenes) the first time it is asked for if no scene holds one.</summary>
		public static VkApi VkApiInstance
		{
			get
			{
				if (sInstance == null)
				{
					GameObject go = new GameObject("VkApi");
					DontDestroyOnLoad(go);
					sInstance = go.AddComponent<VkApi>();
				}
				return sInstance;
			}
		}

		private void Awake()
		{
			if (sInstance == null) sInstance = this;
		}

		public bool IsUserLoggedIn { get { return CurrentToken.TokenValidFor() > 0; } }

		/// <summary>On the next frame: with an account, a token for it for a day and LoggedIn; else AccessDenied.</summary>
		public void Login()
		{
			EngineHost.RunOnMainThread(() =>
			{
				if (string.IsNullOrEmpty(EngineHost.VkUserId))
				{
					if (AccessDenied != null) AccessDenied(this, Fail(5, "User authorization failed: no access_token passed."));
					return;
				}
				CurrentToken = new VKToken
				{
					access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant(),
					user_id = EngineHost.VkUserId,
					expires_in = 86400,
					tokenRecievedTime = DateTime.Now
				};
				LoadAlbums();
				if (LoggedIn != null) LoggedIn();
			});
		}

		/// <summary>On the next frame: the response (or the error) VK gives to the account signed in.</summary>
		public void Call(VKRequest request)
		{
			EngineHost.RunOnMainThread(() =>
			{
				request.response = null;
				request.error = null;
				if (!IsUserLoggedIn || string.IsNullOrEmpty(EngineHost.VkUserId) || CurrentToken.user_id != EngineHost.VkUserId)
					request.error = Fail(5, "User authorization failed: no access_token passed.");
				else
				{
					JsonNode response = Answer(request.url);
					if (response == null) request.error = Fail(3, "Unknown method passed.");
					else request.response = new JsonObject { ["response"] = response }.ToJsonString();
				}
				if (request.CallBackFunction != null) request.CallBackFunction(request);
			});
		}

		/// <summary>The answer to "method?key=value&amp;..." (values URL-escaped, as VK reads them); null for an unknown method.</summary>
		private static JsonNode Answer(string url)
		{
			int query = url.IndexOf('?');
			string method = query < 0 ? url : url.Substring(0, query);
			Dictionary<string, string> p = new Dictionary<string, string>();
			if (query >= 0)
				foreach (string pair in url.Substring(query + 1).Split('&'))
				{
					int eq = pair.IndexOf('=');
					if (eq < 0) p[pair] = string.Empty;
					else p[pair.Substring(0, eq)] = WWW.UnEscapeURL(pair.Substring(eq + 1));
				}
			string me = EngineHost.VkUserId;
			bool extended = p.ContainsKey("fields") || Param(p, "extended") == "1";
			List<string> invitable = EngineHost.VkFriends.Keys.Where(id => !EngineHost.VkAppUsers.Contains(id)).ToList();

			switch (method)
			{
				case "users.get":
					string ids = Param(p, "user_ids");
					return new JsonArray((string.IsNullOrEmpty(ids) ? new[] { me } : ids.Split(','))
						.Where(id => id == me || EngineHost.VkFriends.ContainsKey(id)).Select(Profile).ToArray());
				case "friends.get":
					return Page(EngineHost.VkFriends.Keys.ToList(), extended, 0, int.MaxValue);
				case "friends.getAppUsers":
					return new JsonArray(EngineHost.VkFriends.Keys.Where(EngineHost.VkAppUsers.Contains).Select(Id).ToArray());
				case "friends.getOnline":
					return new JsonArray(EngineHost.VkFriends.Keys.Where(EngineHost.VkAppUsers.Contains).Select(Id).ToArray());
				case "apps.getFriendsList":
					int offset, count;
					if (!int.TryParse(Param(p, "offset"), out offset)) offset = 0;
					if (!int.TryParse(Param(p, "count"), out count)) count = 20;
					return Page(invitable, extended, offset, count);
				case "apps.sendRequest":
					Requests.Add(new VkAppRequest { id = Requests.Count + 1, user_id = Param(p, "user_id"), type = Param(p, "type"), text = Param(p, "text"), name = Param(p, "name"), key = Param(p, "key") });
					return Requests.Count;
				case "wall.post":
					Posts.Add(new VkPost { post_id = Posts.Count + 1, owner_id = Param(p, "owner_id") ?? me, message = Param(p, "message"), attachments = Param(p, "attachments") });
					return new JsonObject { ["post_id"] = Posts.Count };
				case "photos.getAlbums":
					return new JsonObject { ["count"] = Albums.Count, ["items"] = new JsonArray(Albums.Select(Album).ToArray()) };
				case "photos.createAlbum":
					Albums.Add(new VkAlbum { id = Albums.Count + 1, title = Param(p, "title") ?? string.Empty, description = Param(p, "description") ?? string.Empty });
					SaveAlbums();
					return Album(Albums[Albums.Count - 1]);
				case "photos.getUploadServer":
					return new JsonObject { ["upload_url"] = UPLOAD_URL + "?aid=" + Param(p, "album_id"), ["album_id"] = Number(Param(p, "album_id")), ["user_id"] = Id(me) };
				case "photos.save":
					// One saved photo for each picture of the upload server's photos_list.
					JsonArray saved = new JsonArray();
					foreach (JsonNode uploaded in JsonNode.Parse(Param(p, "photos_list") ?? "[]").AsArray())
					{
						VkPhoto photo = new VkPhoto { id = Photos.Count + 1, album_id = Number(Param(p, "album_id")), text = Param(p, "description") ?? string.Empty };
						Photos.Add(photo);
						saved.Add(new JsonObject { ["id"] = photo.id, ["album_id"] = photo.album_id, ["owner_id"] = Id(me), ["text"] = photo.text });
					}
					SaveAlbums();
					return saved;
				default:
					return null;
			}
		}

		/// <summary>The file of the device that keeps the signed-in account's albums and photos.</summary>
		private static string AlbumsPath
		{
			get { return Path.Combine(Application.persistentDataPath, "vk_" + EngineHost.VkUserId + ".json"); }
		}

		private static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>The account's albums and photos as the device keeps them (none before its first album).</summary>
		private static void LoadAlbums()
		{
			Albums.Clear();
			Photos.Clear();
			if (!File.Exists(AlbumsPath)) return;
			JsonNode kept = JsonNode.Parse(File.ReadAllText(AlbumsPath));
			Albums.AddRange(kept["albums"].Deserialize<List<VkAlbum>>(Fields));
			Photos.AddRange(kept["photos"].Deserialize<List<VkPhoto>>(Fields));
		}

		private static void SaveAlbums()
		{
			File.WriteAllText(AlbumsPath, new JsonObject { ["albums"] = JsonSerializer.SerializeToNode(Albums, Fields), ["photos"] = JsonSerializer.SerializeToNode(Photos, Fields) }.ToJsonString());
		}

		private static string Param(Dictionary<string, string> p, string key)
		{
			string value;
			return p.TryGetValue(key, out value) ? value : null;
		}

		private static long Number(string text)
		{
			long n;
			return long.TryParse(text, out n) ? n : 0;
		}

		/// <summary>An id as VK gives it: a number (kept as text if it is not one).</summary>
		private static JsonNode Id(string id)
		{
			long n;
			return long.TryParse(id, out n) ? (JsonNode)n : id;
		}

		/// <summary>{count, items}: the ids from offset on, as profiles when fields are asked for.</summary>
		private static JsonObject Page(List<string> ids, bool extended, int offset, int count)
		{
			IEnumerable<string> page = ids.Skip(Math.Max(0, offset)).Take(Math.Max(0, count));
			return new JsonObject { ["count"] = ids.Count, ["items"] = new JsonArray(page.Select(id => extended ? Profile(id) : Id(id)).ToArray()) };
		}

		/// <summary>The user's profile with the fields VKProvider asks for; app users count as online.</summary>
		private static JsonNode Profile(string id)
		{
			string name = id == EngineHost.VkUserId ? EngineHost.VkUserName : EngineHost.VkFriends[id];
			name = (name ?? string.Empty).Trim();
			int space = name.IndexOf(' ');
			bool online = id == EngineHost.VkUserId || EngineHost.VkAppUsers.Contains(id);
			return new JsonObject
			{
				["id"] = Id(id),
				["first_name"] = space < 0 ? name : name.Substring(0, space),
				["last_name"] = space < 0 ? string.Empty : name.Substring(space + 1).Trim(),
				["domain"] = "id" + id,
				["sex"] = 0,
				["photo_50"] = "http://cdn.game.example/vk/camera_50.png",
				["photo_100"] = "http://cdn.game.example/vk/camera_100.png",
				["online"] = online ? 1 : 0
			};
		}

		private static JsonNode Album(VkAlbum album)
		{
			return new JsonObject
			{
				["id"] = album.id,
				["owner_id"] = Id(EngineHost.VkUserId),
				["title"] = album.title,
				["description"] = album.description,
				["size"] = Photos.Count(photo => photo.album_id == album.id)
			};
		}

		private static Error Fail(int code, string message)
		{
			return new Error
			{
				error_code = code.ToString(),
				error_msg = message,
				fullJson = new JsonObject { ["error"] = new JsonObject { ["error_code"] = code, ["error_msg"] = message } }.ToJsonString()
			};
		}
	}
}
