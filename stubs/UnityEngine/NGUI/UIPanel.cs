// Stand-in of NGUI: UIPanel, the holder of widgets with its alpha and its clip region.
using UnityEngine;

/// <summary>
/// The panel clips its widgets when its base clip region has a size (z and w above zero): the region
/// is centred at (x, y) + clipOffset in the panel's space. A panel without one shows the whole screen.
/// </summary>
public class UIPanel : UIRect
{
	[SerializeField] protected float mAlpha = 1f;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected Vector2 mClipOffset = Vector2.zero;
	[SerializeField] protected Vector4 mClipRange = Vector4.zero;

	/// <summary>Alpha of the panel, 0..1, multiplying the alpha of every widget in it.</summary>
	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>Offset of the clip region, moved by scrolling so that the region stays put while the panel moves.</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>Clip region before the offset: centre x, y and size z (width), w (height).</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public bool hasClipping { get { return mClipRange.z > 0f && mClipRange.w > 0f; } }

	/// <summary>Size of the visible area: the clip region's, or the screen's if the panel does not clip.</summary>
	public Vector2 GetViewSize()
	{
		if (hasClipping) return new Vector2(mClipRange.z, mClipRange.w);
		return new Vector2(Screen.width, Screen.height);
	}

	/// <summary>Whether any part of the widget's rectangle lies inside the clip region; always, without clipping.</summary>
	public bool IsVisible(UIWidget w)
	{
		if (!hasClipping) return true;
		Vector3[] corners = w.worldCorners;
		Transform t = transform;
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		foreach (Vector3 corner in corners)
		{
			Vector3 p = t.InverseTransformPoint(corner);
			minX = Mathf.Min(minX, p.x);
			minY = Mathf.Min(minY, p.y);
			maxX = Mathf.Max(maxX, p.x);
			maxY = Mathf.Max(maxY, p.y);
		}
		float cx = mClipRange.x + mClipOffset.x;
		float cy = mClipRange.y + mClipOffset.y;
		float hw = mClipRange.z * 0.5f;
		float hh = mClipRange.w * 0.5f;
		return maxX >= cx - hw && minX <= cx + hw && maxY >= cy - hh && minY <= cy + hh;
	}
}
