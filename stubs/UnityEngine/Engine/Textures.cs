// Stand-in of the Unity engine: textures and sounds. There is no renderer or audio output: a texture
// keeps its size and pixels, a clip is a blank placeholder.
namespace UnityEngine
{
	public class Texture : Object
	{
		protected int mWidth;
		protected int mHeight;

		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
	}

	public class Texture2D : Texture
	{
		private Color[] mPixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		public bool Resize(int width, int height)
		{
			mWidth = width;
			mHeight = height;
			mPixels = new Color[width * height];
			return true;
		}

		public Color GetPixel(int x, int y) { return mPixels[Clamp(y, mHeight) * mWidth + Clamp(x, mWidth)]; }

		public void SetPixel(int x, int y, Color color) { mPixels[Clamp(y, mHeight) * mWidth + Clamp(x, mWidth)] = color; }

		private static int Clamp(int v, int size) { return v < 0 ? 0 : v >= size ? size - 1 : v; }

		public Color[] GetPixels() { return (Color[])mPixels.Clone(); }

		public void SetPixels(Color[] colors) { mPixels = (Color[])colors.Clone(); }

		public void Apply() { }
	}

	public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

	public class AudioClip : Object
	{
		public float length { get { return 0f; } }
	}
}
