// Stand-in of the Unity engine: textures and sounds. There is no renderer or audio output: a texture
// keeps its size and pixels (and encodes them to PNG), a clip is a blank placeholder.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D keeps one managed pixel array, with row 0 at the bottom, and every read, write,
	/// ReadPixels copy and PNG or JPEG encoding works on that array; a format without alpha stores
	/// its pixels opaque.
	/// </summary>
	public class Texture : Object
	{
		protected int mWidth;
		protected int mHeight;

		public virtual int width { get { return mWidth; } set { mWidth = value; } }
		public virtual int height { get { return mHeight; } set { mHeight = value; } }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

	public class Texture2D : Texture
	{
		private Color[] mPixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// The mipmap argument is ignored in this stub, which keeps only one pixel level, whereas
		/// Unity also allocates a mip chain.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Resize(width, height);
		}

		public TextureFormat format { get; private set; }

		private bool HasAlpha { get { return format != TextureFormat.RGB24 && format != TextureFormat.RGB565; } }

		public bool Resize(int width, int height)
		{
			mWidth = width;
			mHeight = height;
			mPixels = new Color[width * height];
			if (!HasAlpha) for (int i = 0; i < mPixels.Length; i++) mPixels[i].a = 1f;
			return true;
		}

		/// <summary>A format without alpha reads back opaque, as the engine stores it.</summary>
		private Color Stored(Color c)
		{
			if (!HasAlpha) c.a = 1f;
			return c;
		}

		internal static Color[] PixelsOf(Texture texture)
		{
			Texture2D t2 = texture as Texture2D;
			if (t2 != null) return t2.mPixels;
			RenderTexture rt = texture as RenderTexture;
			return rt != null ? rt.mPixels : null;
		}

		public Color GetPixel(int x, int y) { return mPixels[Clamp(y, mHeight) * mWidth + Clamp(x, mWidth)]; }

		private static int Clamp(int v, int size) { return v < 0 ? 0 : v >= size ? size - 1 : v; }

		public Color[] GetPixels() { return (Color[])mPixels.Clone(); }

		/// <summary>
		/// Any miplevel gives the full-size pixels here, unlike Unity, which returns the smaller
		/// pixels of that mip level.
		/// </summary>
		public Color[] GetPixels(int miplevel) { return GetPixels(); }

		/// <summary>The block of pixels with its lower-left corner at x, y, row by row from the bottom.</summary>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > mWidth || y + blockHeight > mHeight)
				throw new ArgumentException("Texture rectangle is out of bounds");
			Color[] block = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
				Array.Copy(mPixels, (y + row) * mWidth + x, block, row * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, mWidth, mHeight, colors); }

		public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
		{
			if (colors.Length != blockWidth * blockHeight)
				throw new ArgumentException("Array size must be at least width*height");
			if (x < 0 || y < 0 || x + blockWidth > mWidth || y + blockHeight > mHeight)
				throw new ArgumentException("Texture rectangle is out of bounds");
			for (int row = 0; row < blockHeight; row++)
				for (int col = 0; col < blockWidth; col++)
					mPixels[(y + row) * mWidth + x + col] = Stored(colors[row * blockWidth + col]);
		}

		public Color32[] GetPixels32() { return GetPixels32(0); }

		public Color32[] GetPixels32(int miplevel)
		{
			Color32[] result = new Color32[mPixels.Length];
			for (int i = 0; i < mPixels.Length; i++) result[i] = mPixels[i];
			return result;
		}

		public void SetPixels32(Color32[] colors) { SetPixels32(colors, 0); }

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			if (colors.Length != mPixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < colors.Length; i++) mPixels[i] = Stored(colors[i]);
		}

		/// <summary>Copies the block of RenderTexture.active at source to destX, destY. With no render
		/// texture active it would read the screen, which has no pixels here: the texture is left as it is.</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			RenderTexture rt = RenderTexture.active;
			if (rt == null) return;
			int sx = (int)source.x, sy = (int)source.y;
			for (int row = 0; row < (int)source.height; row++)
			{
				int ry = sy + row, ty = destY + row;
				if (ry < 0 || ry >= rt.height || ty < 0 || ty >= mHeight) continue;
				for (int col = 0; col < (int)source.width; col++)
				{
					int rx = sx + col, tx = destX + col;
					if (rx < 0 || rx >= rt.width || tx < 0 || tx >= mWidth) continue;
					mPixels[ty * mWidth + tx] = Stored(rt.mPixels[ry * rt.width + rx]);
				}
			}
		}

		/// <summary>
		/// Apply does nothing in this stub, whereas Unity uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

		/// <summary>A real PNG of the texture's pixels (8 bits a channel, RGB for a format without alpha).</summary>
		public byte[] EncodeToPNG()
		{
			return Png.Encode(mWidth, mHeight, mPixels, HasAlpha);
		}

		/// <summary>A real JPEG of the texture's pixels.</summary>
		public byte[] EncodeToJPG(int quality = 75)
		{
			byte[] rgba = new byte[mWidth * mHeight * 4];
			int o = 0;
			// JPEG rows go from the top; texture row 0 is the bottom.
			for (int y = mHeight - 1; y >= 0; y--)
			{
				for (int x = 0; x < mWidth; x++)
				{
					Color32 c = mPixels[y * mWidth + x];
					rgba[o++] = c.r;
					rgba[o++] = c.g;
					rgba[o++] = c.b;
					rgba[o++] = c.a;
				}
			}
			MemoryStream jpg = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WriteJpg(rgba, mWidth, mHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, jpg, quality);
			return jpg.ToArray();
		}
	}

	/// <summary>Writes PNG files: the engine's image encoder.</summary>
	internal static class Png
	{
		private static uint[] sCrcTable;

		public static byte[] Encode(int width, int height, Color[] pixels, bool alpha)
		{
			int channels = alpha ? 4 : 3;
			byte[] raw = new byte[height * (1 + width * channels)];
			int o = 0;
			// PNG rows go from the top; texture row 0 is the bottom.
			for (int y = height - 1; y >= 0; y--)
			{
				raw[o++] = 0;
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					if (alpha) raw[o++] = c.a;
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			PutInt(header, 0, width);
			PutInt(header, 4, height);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", compressed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void PutInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[12 + data.Length];
			PutInt(b, 0, data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			Array.Copy(data, 0, b, 8, data.Length);
			PutInt(b, 8 + data.Length, (int)Crc(b, 4, 4 + data.Length));
			s.Write(b, 0, b.Length);
		}

		private static uint Crc(byte[] b, int offset, int count)
		{
			if (sCrcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				sCrcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++) crc = sCrcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
	}

	public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

	public class AudioClip : Object
	{
		/// <summary>
		/// A clip here has length 0, unlike Unity, where length is the clip's duration in seconds.
		/// </summary>
		public float length { get { return 0f; } }
	}
}
