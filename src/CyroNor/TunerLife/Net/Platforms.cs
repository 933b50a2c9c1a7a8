/*
 * Maps the running Unity platform to a tag: Android and iPhone players get their own tags, and
 * every other platform reports web.
 */
namespace CyroNor.TunerLife.Net
{
	// Platforms
	public class Platforms
	{
		public const string WEB = "web";
		public const string ANDROID = "android";
		public const string IOS = "ios";

		static public string Current
		{
			get
			{
				return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ? ANDROID
					: UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ? IOS
					: WEB;
			}
		}
	}
}
