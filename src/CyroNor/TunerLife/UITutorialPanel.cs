namespace CyroNor.TunerLife {

	using UnityEngine;
	using System.Collections;
	
	using CyroNor.Utils;
	
	public class UITutorialPanel : MonoBehaviour {
		
		/// <summary>
		/// Set in Start rather than Show, so it becomes true only once the new panel has started.
		/// </summary>
		internal static bool shown = false;
	
		private const float MIN_SHOW_TIMEOUT = 2F;

		private float mTimeout;
		
		private WWW mSoundLoader;
		
		public static GameObject Show(string prefab_path, string container_name, string text, string sound_url) {
			
			GameObject prefab = Resources.Load(prefab_path) as GameObject;
			
			if(prefab != null) {
				GameObject panel = GameObject.Instantiate(prefab) as GameObject;
				UITutorialPanel script = panel.AddComponent<UITutorialPanel>();
				
				NGUIUtil.SetLabelText(panel, "Label", text);
				
				if(!string.IsNullOrEmpty(container_name)) {
					GameObject container = GameObject.Find(container_name);
					if(container != null) {
						// Without the named container the panel stays at the scene root, and the
						// zero position and unit scale below apply there.
						panel.transform.parent = container.transform;
					}
				}
				panel.transform.localPosition = Vector3.zero;
				panel.transform.localScale = Vector3.one;
				
				script.PlaySound(sound_url);

				return panel;
			} else {
				return null;
			}
		}
		
		private void PlaySound(string url) {
			if(!MainApp.sound) return;
			StartCoroutine(LoadAndPlaySound(url));
		}
		
		private IEnumerator LoadAndPlaySound(string url) {
			var loader = mSoundLoader = new WWW(url);
			while(!loader.isDone) { yield return null; }
			if(string.IsNullOrEmpty(loader.error)) {
				// The clip is decoded as MPEG, not streamed. An existing AudioSource is stopped
				// and reused; otherwise one is added.
				var sound = loader.GetAudioClip(false, false, AudioType.MPEG);
				if(sound != null) {
					var audioSource = GetComponent<AudioSource>();
					if(audioSource != null) {
						audioSource.Stop();
					} else {
						audioSource = gameObject.AddComponent<AudioSource>();
					}
					audioSource.clip = sound;
					audioSource.Play();
				}
			} else {
				Debug.LogError("[UITutorialPanel] Could not play sound: " + url + " Error: " + loader.error);
			}
			loader.Dispose();
		}

		void OnDestroy () {
			// A sound still downloading when the panel closes is released with it.
			if(mSoundLoader != null) mSoundLoader.Dispose();
		}

		void Start () {
			mTimeout = MIN_SHOW_TIMEOUT;
			shown = true;
		}
		
		void Update () {
		
			if(mTimeout > 0.0F) {
				mTimeout -= Time.deltaTime;
			}
			
			if(mTimeout > 0.0F) {
				return;
			}
			
			if(Input.GetMouseButtonDown(0)) {
				// shown must be cleared before ShowNextStep, because ShowStep returns at once
				// while it is true.
				GameObject.Destroy(gameObject);
				shown = false;
				Tutorial.ShowNextStep();
			}
		}

	}
	
}
