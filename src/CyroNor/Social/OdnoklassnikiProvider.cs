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
	}
}
