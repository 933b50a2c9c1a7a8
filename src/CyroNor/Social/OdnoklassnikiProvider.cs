// Stand-in of the Odnoklassniki (OK) sign-in service: it signs in the OK account the player names
// (EngineHost.OkUserId, OkUserName) with its friends (EngineHost.OkFriends, those with the game in
// OkAppUsers); see AccountSocNetProvider.
using UnityEngine;

namespace CyroNor.Social
{
	public class OdnoklassnikiProvider : AccountSocNetProvider
	{
		/// <summary>The overlay shown while an OK widget is open (OdnoklassnikiFader); no widget opens here.</summary>
		public GameObject fader;

		public OdnoklassnikiProvider()
			: base(SocialNetworkType.ODNOKLASSNIKI, "http://cdn.game.example/ok/avatar.png", EngineHost.OkUserId, EngineHost.OkUserName, EngineHost.OkFriends, EngineHost.OkAppUsers)
		{
		}
	}
}
