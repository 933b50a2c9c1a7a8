using System;
using System.Collections;
using UnityEngine;

namespace CyroNor.Utils
{
	/// <summary>
	/// Posts pictures as JPEG files in one form, on a hidden object that lives across scenes; done
	/// gets the server's answer, or null when the upload failed.
	/// </summary>
	public class ImageUploader : MonoBehaviour
	{
		private static ImageUploader mInstance;

		private static ImageUploader Instance
		{
			get
			{
				if (mInstance == null)
				{
					GameObject go = new GameObject("ImageUploader");
					DontDestroyOnLoad(go);
					mInstance = go.AddComponent<ImageUploader>();
				}
				return mInstance;
			}
		}

		public static void UploadJPEG(Texture2D texture, string url, string field_name, Action<string> done)
		{
			WWWForm form = new WWWForm();
			form.AddBinaryData(field_name, texture.EncodeToJPG(), "image.jpg", "image/jpeg");
			Instance.StartCoroutine(Instance.Upload(url, form, done));
		}

		/// <summary>
		/// The files go in the fields field_prefix1, field_prefix2...
		/// </summary>
		public static void UploadJPEGs(Texture2D[] textures, string url, string field_prefix, Action<string> done)
		{
			WWWForm form = new WWWForm();
			for (int i = 0; i < textures.Length; i++)
				form.AddBinaryData(field_prefix + (i + 1), textures[i].EncodeToJPG(), "image" + (i + 1) + ".jpg", "image/jpeg");
			Instance.StartCoroutine(Instance.Upload(url, form, done));
		}

		private IEnumerator Upload(string url, WWWForm form, Action<string> done)
		{
			WWW loader = new WWW(url, form);
			yield return loader;
			if (loader.error != null)
				Debug.LogError("[ImageUploader] " + url + ": " + loader.error);
			done(loader.error == null ? loader.text : null);
			loader.Dispose();
		}
	}
}
