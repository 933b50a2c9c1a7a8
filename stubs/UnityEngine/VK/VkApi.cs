// Stand-in of the VK plugin (com.playGenesis.VkUnityPlugin), the sign-in service of VKontakte. The
// service is not rebuilt: there is no VK account here, so Login answers AccessDenied on the next
// frame and every API call answers an authorization error.
using System;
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

	public class VkApi : MonoBehaviour
	{
		private static VkApi sInstance;

		public static VKToken CurrentToken = new VKToken();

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

		/// <summary>No VK account: access is denied on the next frame.</summary>
		public void Login()
		{
			EngineHost.RunOnMainThread(() =>
			{
				if (AccessDenied != null) AccessDenied(this, NoAccount());
			});
		}

		/// <summary>No token: the request answers the authorization error on the next frame.</summary>
		public void Call(VKRequest request)
		{
			EngineHost.RunOnMainThread(() =>
			{
				request.response = null;
				request.error = NoAccount();
				if (request.CallBackFunction != null) request.CallBackFunction(request);
			});
		}

		private static Error NoAccount()
		{
			const string message = "User authorization failed: no access_token passed.";
			return new Error
			{
				error_code = "5",
				error_msg = message,
				fullJson = "{\"error\":{\"error_code\":5,\"error_msg\":\"" + message + "\"}}"
			};
		}
	}
}
