/*
 * Picks the login screen language from the saved preference, or else from the system language. On
 * each change it shows the code, raises LocaleSelect, saves the choice, and downloads that
 * language's login strings to apply to every LocaleLabel.
 */
using UnityEngine;
using System;
using System.Collections;

public class UILoginLocalization : MonoBehaviour {
	
	public UILabel labelLoc;
	/// <summary>
	/// Static, so the last chosen code is shared by all instances.
	/// </summary>
	public static string localization;
	
	void Start () {

        if (PlayerPrefs.HasKey("localization"))
        {
            localization = PlayerPrefs.GetString("localization", "en");
        }
        else
        {
            // Russian, German, French and Spanish map to their own codes; English and any other
            // language fall back to "en".
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Russian:
                    localization = "ru";
                    break;
                case SystemLanguage.German:
                    localization = "de";
                    break;
                case SystemLanguage.French:
                    localization = "fr";
                    break;
                case SystemLanguage.Spanish:
                    localization = "es";
                    break;
                case SystemLanguage.English:
                default:
                    localization = "en";
                    break;
            }
        }

		SetLocale();
	}
	
	public void SetRU()
	{
		localization = "ru";
		SetLocale();
	}

	public void SetEN()
	{
		localization = "en";
		SetLocale();
	}
	
	private void SetLocale()
	{
		labelLoc.text = localization.ToUpper();
        // UILogin handles this event by storing the code in MainApp.locale.
        GameEventDispatcher.GameEvent(ClientEvent.LocaleSelect, localization);
		PlayerPrefs.SetString("localization", localization);
		PlayerPrefs.Save();

        // An earlier language's download still running is dropped, so it cannot apply its strings last.
        StopAllCoroutines();
        StartCoroutine(WaitForLoadLocaleStrings());
    }

    IEnumerator WaitForLoadLocaleStrings()
    {
        string url = "https://cdn.gamehost.example/tl2/mobile_dev/locale/" + localization + "/login.properties";
        WWW loader = new WWW(url);
        yield return loader;

        // After a download error nothing is applied and the labels keep their text; the loader is
        // disposed in either case.
        if (loader.isDone && loader.error == null)
        {
            CyroNor.Utils.LocaleManager.SetLocaleData(loader.text);

            LocaleLabel[] labels = FindObjectsOfType<LocaleLabel>();
            foreach (LocaleLabel label in labels)
            {
                label.SetText(false);
            }
        }
        loader.Dispose();
    }
}
