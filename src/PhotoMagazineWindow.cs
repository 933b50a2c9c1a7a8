using UnityEngine;

/// <summary>
/// The photo magazine: a cover made of the player's name, a quote, a girl and the avatar; its post
/// action shoots the cover, then the car's pictures, and posts them together.
/// </summary>
public class PhotoMagazineWindow : MonoBehaviour
{
	public const string PREFAB_PATH = "UI/_Panels/PhotoMagazineWindow";

	public PhotoMagazineContent content;

	public static void Show()
	{
		CyroNor.UIDialogWindow.Show(PREFAB_PATH, true);
	}

	public void Post()
	{
		PhotoMagazineRoot.TakeShots(content.TakeShot());
		GetComponent<CyroNor.UIDialogWindow>().Hide();
	}
}
