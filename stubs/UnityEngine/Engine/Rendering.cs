// Stand-in of the Unity engine: cameras, materials, shaders, sprites, renderers, render textures, GL
// and Graphics. There is no renderer: they keep the values set on them and draw nothing. A camera
// projects points with its transform and lens; GL.Clear fills the active render texture, Blit copies
// a source texture's pixels into it (a material's shader is not run) and Texture2D.ReadPixels reads
// them back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float depth;
		public RenderTexture targetTexture;

		/// <summary>The first enabled camera tagged "MainCamera", as the engine answers.</summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in EngineHost.FindLive(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		/// <summary>The camera that is rendering now (only inside Render), else null.</summary>
		public static Camera current { get; private set; }

		/// <summary>Viewport rectangle in normalized coordinates.</summary>
		public Rect rect
		{
			get { return m_Rect; }
			set { m_Rect = value; }
		}

		private float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>Viewport rectangle in pixels of the screen (or of the target texture).</summary>
		public Rect pixelRect
		{
			get { return new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight); }
			set { m_Rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
		}

		public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		/// <summary>Nothing is drawn; the camera is current while it "renders".</summary>
		public void Render()
		{
			Camera before = current;
			current = this;
			current = before;
		}

		private float HalfHeightAt(float distance)
		{
			return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeightAt(local.z);
			if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeightAt(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(near, transform.rotation * Vector3.forward);
			return new Ray(near, near - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();

		private Shader() { }

		/// <summary>Every shader name is known (there is no build to leave one out): the same Shader per name.</summary>
		public static Shader Find(string name)
		{
			lock (sShaders)
			{
				Shader shader;
				if (!sShaders.TryGetValue(name, out shader))
				{
					shader = new Shader { name = name };
					sShaders[name] = shader;
				}
				return shader;
			}
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
		private readonly Dictionary<string, Vector2> mOffsets = new Dictionary<string, Vector2>();
		private readonly Dictionary<string, Vector2> mScales = new Dictionary<string, Vector2>();
		private readonly Dictionary<string, Color> mColors = new Dictionary<string, Color>();

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, Texture> p in source.mTextures) mTextures[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in source.mOffsets) mOffsets[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in source.mScales) mScales[p.Key] = p.Value;
			foreach (KeyValuePair<string, Color> p in source.mColors) mColors[p.Key] = p.Value;
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetTexture(string propertyName, Texture texture) { mTextures[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return mTextures.TryGetValue(propertyName, out t) ? t : null;
		}

		/// <summary>The names of the textures set on it, in the order they were set.</summary>
		public IEnumerable<string> TextureNames()
		{
			foreach (Texture t in mTextures.Values) if (t != null && !string.IsNullOrEmpty(t.name)) yield return t.name;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { mOffsets[propertyName] = offset; }

		public void SetTextureScale(string propertyName, Vector2 scale) { mScales[propertyName] = scale; }

		public void SetColor(string propertyName, Color value) { mColors[propertyName] = value; }

		public Color GetColor(string propertyName)
		{
			Color c;
			return mColors.TryGetValue(propertyName, out c) ? c : Color.white;
		}
	}

	public sealed class Sprite : Object
	{
		private Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		/// <summary>pivot is normalized, as passed; the sprite keeps it in pixels, as the engine does.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				name = texture != null ? texture.name : string.Empty
			};
		}
	}

	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material m_SharedMaterial;
		private bool mMaterialInstanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		/// <summary>The first read makes this renderer's own copy of the shared material, as the engine does.</summary>
		public Material material
		{
			get
			{
				if (!mMaterialInstanced && m_SharedMaterial != null)
				{
					m_SharedMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
					mMaterialInstanced = true;
				}
				return m_SharedMaterial;
			}
			set { m_SharedMaterial = value; mMaterialInstanced = true; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public sealed class RenderTexture : Texture
	{
		internal Color[] mPixels;

		public RenderTexture(int width, int height, int depth)
		{
			mWidth = width;
			mHeight = height;
			this.depth = depth;
			mPixels = new Color[width * height];
		}

		public int depth;

		/// <summary>The target GL.Clear and Graphics.Blit draw into and ReadPixels reads from; null is the screen.</summary>
		public static RenderTexture active { get; set; }
	}

	public static class GL
	{
		/// <summary>Fills the active render texture with the colour; the screen has no pixels to fill.</summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
		{
			RenderTexture target = RenderTexture.active;
			if (!clearColor || target == null) return;
			for (int i = 0; i < target.mPixels.Length; i++) target.mPixels[i] = backgroundColor;
		}
	}

	public static class Graphics
	{
		/// <summary>Copies the source texture's pixels, stretched, into dest, which becomes active.
		/// A material's shader is not run: with one, dest keeps what it held.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			RenderTexture.active = dest;
			if (dest == null || source == null) return;
			Color[] pixels = Texture2D.PixelsOf(source);
			if (pixels == null || source.width <= 0 || source.height <= 0) return;
			for (int y = 0; y < dest.height; y++)
			{
				int sy = y * source.height / dest.height;
				for (int x = 0; x < dest.width; x++)
					dest.mPixels[y * dest.width + x] = pixels[sy * source.width + x * source.width / dest.width];
			}
		}

		/// <summary>With a material, dest is named after the textures the shader would blend.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			if (mat == null) { Blit(source, dest); return; }
			RenderTexture.active = dest;
			if (dest != null) dest.name = string.Join(" + ", mat.TextureNames());
		}
	}
}
