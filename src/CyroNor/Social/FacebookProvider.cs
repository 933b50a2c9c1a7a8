namespace CyroNor.Social
{
	/// <summary>
	/// Facebook: no Facebook login is available on this device, so Init answers that the network could not
	/// be initialized.
	/// </summary>
	public class FacebookProvider : SocNetProvider
	{
		public string ApplicationNamespace { get; set; }

		public FacebookProvider()
			: base(SocialNetworkType.FACEBOOK)
		{
		}

		public override void Init(ExpandoObject parameters = null, string private_key = null)
		{
			DispatchEvent(SocialNetwork.InitializationFailedEvent);
		}

		/// <summary>
		/// An Open Graph action of this app ("namespace:action"); with no Facebook login it fails.
		/// </summary>
		public void PostOpenGraph(string action, ExpandoObject data)
		{
			DispatchEvent(SocialNetwork.ErrorEvent);
		}

		/// <summary>
		/// Uploads the picture to the app's album and posts it on the wall; with no Facebook login it fails.
		/// </summary>
		public void UploadImageToAppAlbumAndWallPost(UnityEngine.Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			DispatchEvent(SocialNetwork.ErrorEvent);
		}
	}
}
