// Stand-in of the Facebook sign-in service: it signs in the Facebook account the player names
// (EngineHost.FbUserId, FbUserName) with its friends (EngineHost.FbFriends, those with the game in
// FbAppUsers); see AccountSocNetProvider.
using UnityEngine;

namespace CyroNor.Social
{
	public class FacebookProvider : AccountSocNetProvider
	{
		public string ApplicationNamespace { get; set; }

		public FacebookProvider()
			: base(SocialNetworkType.FACEBOOK, "http://cdn.game.example/fb/avatar.png", EngineHost.FbUserId, EngineHost.FbUserName, EngineHost.FbFriends, EngineHost.FbAppUsers)
		{
		}

		/// <summary>
		/// An Open Graph action of this app ("namespace:action"): answered as a wall post.
		/// </summary>
		public void PostOpenGraph(string action, ExpandoObject data)
		{
			Post();
		}
	}
}
