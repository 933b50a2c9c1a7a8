/// <summary>
/// The photo magazine: a cover made of the player's car, a girl and a quote, to post on the wall.
/// </summary>
public static class PhotoMagazineWindow
{
	public const string PREFAB_PATH = "UI/_Panels/PhotoMagazineWindow";

	public static void Show()
	{
		CyroNor.UIDialogWindow.Show(PREFAB_PATH, true);
	}
}
