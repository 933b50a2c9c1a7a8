using UnityEngine;
using CyroNor.TunerLife;

/// <summary>
/// Offered when the Game Center account the player signed in with on this device has its own
/// game profile too: stay with the current account, or switch to the other one.
/// </summary>
[RequireComponent(typeof(CyroNor.UIDialogWindow))]
public class UIChooseAccountWindow : MonoBehaviour
{
	public const string PREFAB_PATH = "UI/_Panels/ChooseAccountWindow";

	public UILabel labelCurrent;
	public UILabel labelOther;

	private DC_User mOther;

	public static void Show(DC_User current, DC_User other)
	{
		GameObject obj = CyroNor.UIDialogWindow.Show(PREFAB_PATH, false);
		UIChooseAccountWindow wnd = obj.GetComponent<UIChooseAccountWindow>();
		wnd.mOther = other;
		wnd.labelCurrent.text = Describe(current);
		wnd.labelOther.text = Describe(other);
	}

	private static string Describe(DC_User user)
	{
		return Global.PrepareName(user.networkInfo.first_name + " " + user.networkInfo.last_name) + "\n"
			+ Global.CalculateUserLevel(user.userInfo.reputation) + "\n"
			+ TextUtil.GetRUR(user.userInfo.moneyRU) + " " + TextUtil.GetEUR(user.userInfo.moneyEU);
	}

	public void KeepCurrent()
	{
		GetComponent<CyroNor.UIDialogWindow>().Hide();
	}

	/// <summary>
	/// Signs in again through the other account's network.
	/// </summary>
	public void ChooseOther()
	{
		PlayerPrefs.SetString(UILogin.LAST_LOGIN_NETWORK_KEY, mOther.nt);
		PlayerPrefs.Save();
		SceneLoader.GoToLogin();
	}
}
