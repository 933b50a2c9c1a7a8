/*
 * Opens a relogin dialog from its prefab through UIDialogWindow. The auth button hands off to
 * MergeAccounts.ShowLoginScreen, and Hide closes the dialog through the required UIDialogWindow
 * component.
 */
using UnityEngine;
using CyroNor.Utils;

namespace CyroNor
{
	[RequireComponent(typeof(UIDialogWindow))]
	public class SocialAuthNeededWindow : MonoBehaviour
	{
		public static void Show()
		{
			GameObject obj = UIDialogWindow.Show(PREFAB_PATH, true);
			UIDialogWindow window = obj.GetComponent<UIDialogWindow>();
		}
		
		public void Hide()
		{
			UIDialogWindow window = gameObject.GetComponent<UIDialogWindow>();
			window.Hide();
		}
		
		// Messages
		public void OnButtonAuth()
		{
			MergeAccounts.ShowLoginScreen();
		}
		
		// Constants
		public const string PREFAB_PATH  = "UI/_Panels/ReloginWindow";
	}
}
