// Stand-in of the Unity engine: WWW, a real HTTP GET (a POST with a WWWForm or of bytes, or file://) on a background task. Host names
// found in EngineHost.HostMap go to the mapped address, as a hosts file would, https falling back to
// that plain http address. Images become blank textures of the right size (there is no decoder).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private volatile bool mDone;
		private byte[] mBytes = new byte[0];
		private string mError;

		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			Task.Run(() => Fetch(url, null));
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Task.Run(() => Fetch(url, form.mContent));
		}

		/// <summary>A POST of the bytes, with the request headers given (Content-Type among them).</summary>
		public WWW(string url, byte[] postData, System.Collections.Generic.Dictionary<string, string> headers)
		{
			this.url = url;
			ByteArrayContent content = new ByteArrayContent(postData);
			foreach (System.Collections.Generic.KeyValuePair<string, string> header in headers)
				content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			Task.Run(() => Fetch(url, content));
		}

		private async Task Fetch(string address, HttpContent post)
		{
			try
			{
				Uri uri = new Uri(address);
				if (uri.IsFile)
				{
					mBytes = System.IO.File.ReadAllBytes(uri.LocalPath);
					return;
				}
				string mapped;
				if (EngineHost.HostMap.TryGetValue(uri.Host, out mapped))
					uri = new Uri(mapped.TrimEnd('/') + uri.PathAndQuery);
				using (HttpResponseMessage response = post != null ? await sClient.PostAsync(uri, post) : await sClient.GetAsync(uri))
				{
					mBytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				mError = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				mDone = true;
			}
		}

		public override bool keepWaiting { get { return !mDone; } }

		public bool isDone { get { return mDone; } }

		public string error { get { return mDone ? mError : null; } }

		public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }

		public string text { get { return mDone ? System.Text.Encoding.UTF8.GetString(mBytes) : string.Empty; } }

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				LoadImageIntoTexture(tex);
				return tex;
			}
		}

		/// <summary>Reads the size from a PNG or JPEG header; the pixels stay blank. The texture is named
		/// after the file it came from.</summary>
		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.name = System.IO.Path.GetFileName(new Uri(url).AbsolutePath);
			int w, h;
			if (ImageSize(bytes, out w, out h)) tex.Resize(w, h);
		}

		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			return new AudioClip { name = url };
		}

		public void Dispose() { }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace("+", " ")); }

		internal static bool ImageSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
				return true;
			}
			for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length;)
			{
				if (data[i] != 0xFF) return false;
				byte marker = data[i + 1];
				int length = data[i + 2] << 8 | data[i + 3];
				if (marker >= 0xC0 && marker <= 0xC3)
				{
					height = data[i + 5] << 8 | data[i + 6];
					width = data[i + 7] << 8 | data[i + 8];
					return true;
				}
				i += 2 + length;
			}
			return false;
		}
	}
}

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly MultipartFormDataContent mContent = new MultipartFormDataContent();

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			ByteArrayContent file = new ByteArrayContent(contents);
			file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType);
			mContent.Add(file, fieldName, fileName);
		}
	}
}
