/*
 * Makes sure a VK app photo album exists before running a stored callback. Album creation is
 * followed by an upload URL refresh, and OnAlbumReady runs the callback once and clears it. The
 * callback is a single static slot, so a later request replaces an earlier pending one.
 */
using CyroNor;
using CyroNor.Social;
using CyroNor.Utils;
using System;
using UnityEngine;


[RequireComponent(typeof(CyroNor.UIDialogWindow))]
public class VKCreatePhotoAlbumConfirmWindow : MonoBehaviour 
{
	public static Action callback;


	public static void Show()
	{
		CyroNor.UIDialogWindow.Show("UI/_Panels/VKCreatePhotoAlbumConfirmWindow");
	}
	
	public static void Show(Action callback)
	{
		VKCreatePhotoAlbumConfirmWindow.callback = callback;
		Show();
	}
	
	public void CreateAlbum()
	{
		DoCreateAlbum();
		GetComponent<CyroNor.UIDialogWindow>().Hide();
	}
	
	public static void DoCreateAlbum()
	{
		string gameUrl = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
		string title = LocaleManager.GetString("VK_PHOTO_ALBUM_TITLE");
		string desc = LocaleManager.GetString("VK_PHOTO_ALBUM_DESCRIPTION").Replace("%game_url%", gameUrl);
		
		(SocialNetwork.Provider as VKProvider).CreateAppPhotoAlbum(title, desc, OnAlbumCreated);
	}
	

	private static void OnAlbumCreated(ExpandoObject data)
	{
		long albumID = (long)data["id"];
		
		// With an id of zero or less the chain stops here and the callback stays stored.
		if (albumID > 0)
		{
			(SocialNetwork.Provider as VKProvider).UpdateAppAlbumUploadURL(OnAlbumReady);
		}
	}
	
	private static void OnAlbumReady(ExpandoObject data)
	{
		if (callback != null) callback();
		callback = null;
	}


	public static void CheckNeedToCreateAlbum(Action clbk)
	{
		// Off VK, or when an album is already set, clbk runs at once without being stored.
		if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE) && (SocialNetwork.Provider as VKProvider).AppPhotoAlbumID <= 0)
		{
			callback = clbk;
			DoCreateAlbum();
		}
		else
		{
			clbk();
		}
	}
	
}
