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

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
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
		mWidth = w;
		mHeight = h;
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
			mText = value ?? "";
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
			mFillAmount = Mathf.Clamp01(value);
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
			mSpriteName = value ?? "";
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
		set { mTexture = value; }
	}

	/// <summary>Part of the texture shown, in UV coordinates (0..1, origin bottom-left).</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; }
	}
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] protected Sprite mSprite;

	/// <summary>The Unity sprite shown.</summary>
	public Sprite sprite2D
	{
		get { return mSprite; }
		set { mSprite = value; }
	}
}
