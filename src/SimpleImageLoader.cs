using System;
using UnityEngine;

/// <summary>
/// Loads a picture by URL and hands its texture to the callback.
/// </summary>
public static class SimpleImageLoader
{
	public static void Load(string url, Action<Texture2D> callback)
	{
		ImageLoader.Load(url, data => callback(data.texture));
	}
}
