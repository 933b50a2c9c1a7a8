// Stand-in of NGUI: the widgets (UIRect, UIWidget, UIBasicSprite, UILabel, UISprite, UITexture, UI2DSprite); nothing is drawn, each keeps its state.
using UnityEngine;

/// <summary>Base of widgets and panels: anything with an alpha that a TweenAlpha can drive.</summary>
public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	protected bool mChanged = true;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { if (mColor.a != value) { mColor.a = value; MarkAsChanged(); } }
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } }
	}

	public virtual int minWidth { get { return 2; } }

	public virtual int minHeight { get { return 2; } }

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	/// <summary>Sets the size in pixels, no smaller than the widget's minimum.</summary>
	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, minWidth);
		h = Mathf.Max(h, minHeight);
		if (mWidth == w && mHeight == h) return;
		mWidth = w;
		mHeight = h;
		MarkAsChanged();
	}

	/// <summary>Where the pivot lies within the rectangle: (0,0) bottom-left, (1,1) top-right.</summary>
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			float x = p % 3 == 0 ? 0f : p % 3 == 1 ? 0.5f : 1f;
			float y = p / 3 == 0 ? 1f : p / 3 == 1 ? 0.5f : 0f;
			return new Vector2(x, y);
		}
	}

	/// <summary>Corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	/// <summary>The same corners in world space, through the widget's transform.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = transform;
			for (int i = 0; i < 4; i++) corners[i] = t.TransformPoint(corners[i]);
			return corners;
		}
	}

	/// <summary>Whether the widget changed since it was last drawn; with no renderer it stays set.</summary>
	public bool hasChanged { get { return mChanged; } }

	public virtual void MarkAsChanged() { mChanged = true; }
}

public class UILabel : UIWidget
{
	[SerializeField] protected string mText = "";

	/// <summary>The text shown; null reads back as an empty string.</summary>
	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			MarkAsChanged();
		}
	}
}

public class UIBasicSprite : UIWidget
{
	[SerializeField] protected float mFillAmount = 1f;

	/// <summary>How much of a filled sprite is shown, 0..1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mFillAmount == v) return;
			mFillAmount = v;
			MarkAsChanged();
		}
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] protected string mSpriteName = "";

	/// <summary>Name of the atlas sprite shown.</summary>
	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (value == null) value = "";
			if (mSpriteName == value) return;
			mSpriteName = value;
			MarkAsChanged();
		}
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] protected Texture mTexture;
	[SerializeField] protected Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get { return mTexture; }
		set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
	}

	/// <summary>Part of the texture shown, in UV coordinates (0..1, origin bottom-left).</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect.x == value.x && mRect.y == value.y && mRect.width == value.width && mRect.height == value.height) return;
			mRect = value;
			MarkAsChanged();
		}
	}
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] protected Sprite mSprite;

	/// <summary>The Unity sprite shown.</summary>
	public Sprite sprite2D
	{
		get { return mSprite; }
		set { if (mSprite != value) { mSprite = value; MarkAsChanged(); } }
	}
}
