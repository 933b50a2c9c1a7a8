/*
 * Checks at startup for a newer app build. It fetches a plain-text version number and compares it
 * part by part with Application.version. It then shows an update panel or loads the Main scene. A
 * countdown in Update fails the check after timeout seconds, and a reply arriving after that is
 * ignored.
 */
using System;
using System.Collections;
using UnityEngine;

public class InitialCheckConnection : MonoBehaviour
{
	public GameObject noConnectionSign;
	public GameObject panelNewVersion;
	public UILabel labelVersion;
	public UILabel labelBtnDownload;
	
	private bool mLoading = false;
	private float mTimeout = 0f;
	
	public float timeout = 6f;
	
	private void OnEnable()
	{
		Debug.Log( new string[]{"[InitialCheckConnection] Version: " + Application.version} );
		StartCheck();
	}
	
	private void StartCheck()
	{
		noConnectionSign.SetActive( false );
		panelNewVersion.SetActive( false );
		StartCoroutine( Load() );
	}
	
	private IEnumerator Load()
	{
		mLoading = true;
		mTimeout = timeout;
		
		string url = "https://cdn.game-host.example/app/version_android.txt?v=";
		
		// A random number is appended so the request gets past caches.
		WWW loader = new WWW(url + UnityEngine.Random.Range(0, int.MaxValue).ToString());
		yield return loader;
		if(string.IsNullOrEmpty( loader.error )) {
			OnLoadComplete(loader.text);
		} else {
			OnLoadFailed();
		}
	}
	
	private void Update()
	{
		if(mLoading && mTimeout > 0f) {
			mTimeout -= Time.deltaTime;
			// Once this fires, mTimeout is at or below zero, which also blocks a late reply in
			// OnLoadComplete.
			if(mTimeout <= 0f) {
				OnLoadFailed();
			}
		}
	}
	
	private void OnLoadComplete(string text)
	{
		if(mTimeout > 0f)
		{
			mLoading = false;
			
			text = text.Trim();
			
			Debug.Log( new string[]{"[InitialCheckConnection] OnLoadComplete - Available Version: " + text} );
			
			// Both versions need three numeric parts; anything else throws, and the catch goes to
			// the Main scene.
			string[] curVersionSplit = Application.version.Split(new char[]{'.'});
			string[] availVersionSplit = text.Split(new char[]{'.'});
			
			try
			{
				// E.g. current 1.4.2 and available 1.5.0 meet the second clause, while current
				// 2.0.0 and available 1.9.9 meet none.
				int[] curVersion = new int[3];
				int[] availVersion = new int[3];
				
				for(int i=0; i<3; i++) {
					curVersion[i] = Convert.ToInt32( curVersionSplit[i] );
					availVersion[i] = Convert.ToInt32( availVersionSplit[i] );
				}
				
				// check if new version is available
				if(panelNewVersion != null && (
					availVersion[0] > curVersion[0] ||
					(availVersion[0] >= curVersion[0] && availVersion[1] > curVersion[1]) ||
					(availVersion[0] >= curVersion[0] && availVersion[1] >= curVersion[1] && availVersion[2] > curVersion[2])
					)) {
					//new version is available for download
					panelNewVersion.SetActive( true );
					if(labelVersion != null) {
						// A Russian system language gets a Russian message and button caption.
						if(Application.systemLanguage == SystemLanguage.Russian) {
							labelVersion.text = "Для продолжения необходимо обновить игру.\n (Версия "+text+")";
							if( labelBtnDownload != null ) {
								labelBtnDownload.text = "Обновить";
							}
						} else {
							labelVersion.text = "New version is available\n(" + text + ")";
						}
					}
				} else {
					GoToMainScene();
				}
				
			}
			catch( Exception )
			{
				//ignore
				GoToMainScene();
			}
		}
	}
	
	private void OnLoadFailed()
	{
		mLoading = false;
		noConnectionSign.SetActive(true);
	}
	
	public void GoToMainScene()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene("Main", UnityEngine.SceneManagement.LoadSceneMode.Single);
	}
	
	public void GoToDownload()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.cyronor.tunerlife");
	}
	
	public void OnBtnRestart()
	{
		StartCheck();
	}
}
