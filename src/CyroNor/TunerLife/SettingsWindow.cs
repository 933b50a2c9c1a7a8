/*
 * Settings panel that opens and closes on the SoundOptionShow and SoundOptionHide game events.
 * When shown, it sets up the user and auth panels from the social network type, loads the viewer's
 * avatar and name, and shows the current language. Sound and music toggles write MainApp flags and
 * store them in PlayerPrefs as 0 or 1. A language change is gated by mFullyShown, which is set one
 * second after Show; it saves the new locale and returns to the login scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyroNor;
using CyroNor.Utils;
using CyroNor.Analytics;
using CyroNor.Social;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife
{
	public class SettingsWindow : GameEvent
	{
		/// <summary>
		/// Static flag set true by Show and false by Hide. SetFullyShown copies it, so a Hide
		/// within one second of Show keeps language selection blocked.
		/// </summary>
		public static bool shown = false;
		
		public UIPanel panel;
		public GameObject buttonSoundOff;
		public GameObject buttonMusicOff;
		public GameObject panelAuth;
		public GameObject panelUser;
		public GameObject iconVK;
		public GameObject iconFB;
		public GameObject iconOD;
		public UITexture avatar;
		public GameObject preloader;
		public UILabel labelUserName;
		public UIPopupList popupLanguages;
		public UILabel labelSelectedLanguage;

		/// <summary>
		/// Becomes true one second after Show, through an Invoke of SetFullyShown.
		/// OnLanguageSelected ignores selections until then, and both Show and Hide reset it.
		/// </summary>
		private bool mFullyShown = false;

		// Use this for initialization
		void Start () 
		{
			// Both preferences default to 1, so a first launch has sound and music on.
			MainApp.sound = Convert.ToBoolean(PlayerPrefs.GetInt("sound", 1));
			MainApp.music = Convert.ToBoolean(PlayerPrefs.GetInt("music", 1));
			
			// Only the enabled case is applied here: SoundOff sets MainApp.sound to true and hides
			// buttonSoundOff. When the pref is 0 nothing is called, and the button keeps its scene
			// state.
			if(MainApp.sound)
			{
				SoundOff();
			}

			// MusicOff also calls CheckMusic, which starts the ambient track if it is not already
			// playing.
			if(MainApp.music)
			{
				MusicOff();
			}
			
			if (panel != null)
			{
				// The panel starts hidden; Show activates it and plays its position tween forward.
				panel.gameObject.SetActive(false);
			}

			if(popupLanguages != null)
			{
				// The popup items are localized language names. OnLanguageSelected maps the chosen
				// text back to a locale code by comparing it against these same lookups.
				List<string> items = new List<string>(4);
				items.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_RU"));
				items.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_EN"));
				items.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_DE"));
				items.Add(LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_FR"));
				popupLanguages.items = items;
			}
		}
		
		public override void OnGameEvent (ClientEvent eName, params object[] args)
		{
			switch(eName)
			{
				case ClientEvent.SoundOptionShow:
				{
					Show();
				}
				break;
				case ClientEvent.SoundOptionHide:
				{
					Hide();
				}
				break;
			}
		}

		public void Show()
		{
			// Resets the gate before the popup is refreshed, so selections fired while the window
			// opens are ignored until SetFullyShown runs.
			mFullyShown = false;
			shown = true;
			
			panel.gameObject.SetActive(true);
			panel.GetComponent<TweenPosition>().PlayForward();
			
			GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
			
			// Logged in means any network type other than NONE or UNKNOWN. This picks the user
			// panel or the auth panel, and only the icon matching the type is shown.
			bool login = !(SocialNetwork.NetworkType.Equals(SocialNetworkType.NONE) || (SocialNetwork.NetworkType.Equals(SocialNetworkType.UNKNOWN)));
			
			if(panelUser != null)
			{
				panelUser.SetActive(login);
			}
			
			if(panelAuth != null)
			{
				panelAuth.SetActive(!login);
			}
			
			if(iconVK != null)
			{
				iconVK.SetActive(SocialNetwork.NetworkType.Equals(SocialNetworkType.VK));
			}
			
			if(iconFB != null)
			{
				iconFB.SetActive(SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK));
			}
			
			if(iconOD != null)
			{
				iconOD.SetActive(SocialNetwork.NetworkType.Equals(SocialNetworkType.OD));
			}
			
			// Profile details are filled only when a viewer profile exists. The preloader stays
			// visible until OnAvatarLoaded hides it.
			if(SocialNetwork.ViewerProfile != null)
			{
				if(avatar != null)
				{
					if(preloader != null)
					{
						preloader.SetActive(true);
					}
	
					ImageLoader.Load(SocialNetwork.ViewerProfile.photo_small, OnAvatarLoaded, avatar, true);
				}

				if(labelUserName != null)
				{
					// First and last name go on separate lines before Global.PrepareName formats
					// them.
					labelUserName.text = Global.PrepareName(SocialNetwork.ViewerProfile.first_name + "\n" + SocialNetwork.ViewerProfile.last_name);
				}
			}

			if(labelSelectedLanguage != null)
			{
				// Shows the localized name of the current locale code. Any code other than ru, de,
				// fr or es falls back to the English name.
				if(UILoginLocalization.localization == "ru")
				{
					labelSelectedLanguage.text = LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_RU");
				} 
				else if(UILoginLocalization.localization == "de")
				{
					labelSelectedLanguage.text = LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_DE");
				} 
				else if(UILoginLocalization.localization == "fr")
				{
					labelSelectedLanguage.text = LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_FR");
				} 
				else if(UILoginLocalization.localization == "es")
				{
					labelSelectedLanguage.text = LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_ES");
				} 
				else
				{
					labelSelectedLanguage.text = LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_EN");
				}
			}

			// After one second SetFullyShown opens the gate, but only if the window was not hidden
			// in the meantime.
			Invoke ("SetFullyShown", 1.0f);
		}

		public void Hide()
		{
			shown = false;
			mFullyShown = false;
			
			// Dispatches FaderHide to pair with the FaderShow sent by Show, then plays the
			// position tween in reverse. The panel object is not deactivated here.
			GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
			panel.GetComponent<TweenPosition>().PlayReverse();
		}

		private void SetFullyShown()
		{
			mFullyShown = shown;
		}

		private void OnAvatarLoaded(DataImage data)
		{
			if(preloader != null)
			{
				preloader.SetActive(false);
			}
		}
		
		/// <summary>
		/// SoundOn sets MainApp.sound to false and shows buttonSoundOff; SoundOff does the reverse.
		/// Both store the flag under the "sound" key.
		/// </summary>
		public void SoundOn()
		{
			MainApp.sound = false;
			
			buttonSoundOff.SetActive(true);

			PlayerPrefs.SetInt("sound", Convert.ToInt32(MainApp.sound));
		}

		public void SoundOff()
		{
			MainApp.sound = true;
			
			buttonSoundOff.SetActive(false);
			
			PlayerPrefs.SetInt("sound", Convert.ToInt32(MainApp.sound));
		}

		/// <summary>
		/// MusicOn and MusicOff follow the same pattern for MainApp.music, then CheckMusic applies
		/// the flag to the ambient source and saves it.
		/// </summary>
		public void MusicOn()
		{
			MainApp.music = false;
			
			buttonMusicOff.SetActive(true);
			
			CheckMusic();
		}
		
		public void MusicOff()
		{
			MainApp.music = true;
			
			buttonMusicOff.SetActive(false);
			
			CheckMusic();
		}

		private void CheckMusic()
		{
			// Looks up the scene object named AmbientSound on each call, so it must exist whenever
			// Start or the music toggles run.
			AudioSource music = GameObject.Find("AmbientSound").GetComponent<AudioSource>();
			
			if(MainApp.music)
			{
				// Play is skipped while the track is already playing, so toggling on does not
				// restart it.
				if(!music.isPlaying)
				{
					music.Play();
				}
			}
			else
			{
				music.Pause();
			}

			PlayerPrefs.SetInt("music", Convert.ToInt32(MainApp.music));
		}

		public void ShowRules()
		{
			Application.OpenURL(LocaleManager.GetString("URL_RULES"));
		}

		public void ShowFAQ()
		{
			Application.OpenURL(LocaleManager.GetString("URL_FAQ"));
		}

		public void ShowPolicy()
		{
			Application.OpenURL(LocaleManager.GetString("URL_POLICY"));
		}

		public void ShowGroup()
		{
			// The group URL key is built from the network's StringID. With an empty id, the key
			// becomes URL_GROUP_FB.
			string socialId = SocialNetwork.NetworkType.StringID;
			if (string.IsNullOrEmpty(socialId))
			{
				socialId = "FB";
			}
			
			Application.OpenURL(LocaleManager.GetString("URL_GROUP_" + socialId));
		}
		
		public void Logout()
		{
			SocialNetwork.Logout();
			// Clears the social session first, then returns to the login scene.
			SceneLoader.GoToLogin();
		}

		public void OnLanguageSelected()
		{
			// Ignores selections until the window has been open for one second; see mFullyShown.
			if(!mFullyShown)
			{
				return;
			}

			if(labelSelectedLanguage != null)
			{
				labelSelectedLanguage.text = popupLanguages.value;
			}

			string currentLocale = UILoginLocalization.localization;

			// The chosen text is matched against the localized names, and text that matches none
			// of them selects en.
			if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_RU"))
			{
				UILoginLocalization.localization = "ru";
			} 
			else if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_DE"))
			{
				UILoginLocalization.localization = "de";
			} 
			else if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_FR"))
			{
				UILoginLocalization.localization = "fr";
			} 
			else if(popupLanguages.value == LocaleManager.GetString("SETTINGS_WINDOW_LANGUAGE_ES"))
			{
				UILoginLocalization.localization = "es";
			} 
			else
			{
				UILoginLocalization.localization = "en";
			}

			// Only a real change is acted on: it is broadcast as LocaleSelect, saved under
			// "localization", flushed with PlayerPrefs.Save, and followed by a return to the login
			// scene.
			if(currentLocale != UILoginLocalization.localization)
			{
				GameEventDispatcher.GameEvent(ClientEvent.LocaleSelect, new object[]{UILoginLocalization.localization});
				PlayerPrefs.SetString("localization", UILoginLocalization.localization);
				PlayerPrefs.Save();
				
				SceneLoader.GoToLogin();
			}
		}
	}
}
