namespace CyroNor.Social
{
	/// <summary>
	/// Odnoklassniki: no Odnoklassniki login is available on this device, so Init answers that the network could not
	/// be initialized.
	/// </summary>
	public class OdnoklassnikiProvider : SocNetProvider
	{
		public UnityEngine.GameObject fader;

		public OdnoklassnikiProvider()
			: base(SocialNetworkType.ODNOKLASSNIKI)
		{
		}

		public override void Init(ExpandoObject parameters = null, string private_key = null)
		{
			DispatchEvent(SocialNetwork.InitializationFailedEvent);
		}

		/// <summary>
		/// Uploads the picture to the app's album and posts it on the wall; with no Odnoklassniki login it fails.
		/// </summary>
		public void UploadImageToAppAlbumAndWallPost(UnityEngine.Texture2D texture, string image_description, string post_title, string post_text, ExpandoObject extra_params = null)
		{
			DispatchEvent(SocialNetwork.ErrorEvent);
		}
	}
}
