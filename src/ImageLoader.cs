using System;
using System.Collections;
using UnityEngine;

public class DataImage
{
	public string url;
	public Texture2D texture;
}

/// <summary>
/// Loads pictures by URL on a hidden object that lives across scenes. The picture goes into the
/// given UITexture (resized to the picture when resize is set), then the callback gets it; a
/// failed load gives a DataImage with no texture.
/// </summary>
public class ImageLoader : MonoBehaviour
{
	private static ImageLoader mInstance;

	private static ImageLoader Instance
	{
		get
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("ImageLoader");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<ImageLoader>();
			}
			return mInstance;
		}
	}

	public static void Load(string url, UITexture texture, bool resize = false)
	{
		Load(url, null, texture, resize);
	}

	public static void Load(string url, Action<DataImage> callback, UITexture texture = null, bool resize = false)
	{
		Instance.StartCoroutine(Instance.LoadImage(url, callback, texture, resize));
	}

	private IEnumerator LoadImage(string url, Action<DataImage> callback, UITexture texture, bool resize)
	{
		DataImage data = new DataImage();
		data.url = url;
		// No address gives a blank picture on the next frame, so a caller that loads again when it
		// has none does not load forever.
		if (string.IsNullOrEmpty(url))
		{
			yield return null;
			data.texture = new Texture2D(2, 2);
			if (callback != null)
				callback(data);
			yield break;
		}

		WWW loader = new WWW(url);
		yield return loader;

		if (loader.error == null)
		{
			data.texture = new Texture2D(2, 2);
			loader.LoadImageIntoTexture(data.texture);
			if (texture != null)
			{
				texture.mainTexture = data.texture;
				if (resize)
				{
					texture.width = data.texture.width;
					texture.height = data.texture.height;
				}
			}
		}
		loader.Dispose();

		if (callback != null)
			callback(data);
	}
}
