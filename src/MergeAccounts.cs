using UnityEngine;

/// <summary>
/// The account is linked to another network's account, so the player has to sign in there.
/// </summary>
public static class MergeAccounts
{
	/// <summary>
	/// Back to the login screen with no network chosen, so the player picks the network.
	/// </summary>
	public static void ShowLoginScreen()
	{
		PlayerPrefs.SetString(UILogin.LAST_LOGIN_NETWORK_KEY, string.Empty);
		PlayerPrefs.SetInt(UILogin.ASK_LOGIN_NETWORK_KEY, 1);
		PlayerPrefs.Save();
		SceneLoader.GoToLogin();
	}
}
