// Stand-in of NGUI: layout and scrolling (UIGrid, UIScrollView, SpringPanel, UICenterOnClick).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its children out in cells, in child order: the first at (0, 0), the next one cell to the right
/// (Horizontal) or below (Vertical), starting a new line after maxPerLine cells when that is set.
/// It lays them out at Start and in the next Update after it is enabled again, then disables itself.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>Leave inactive children out instead of keeping their cells.</summary>
	public bool hideInactive = false;

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	public List<Transform> GetChildList()
	{
		List<Transform> children = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeInHierarchy) children.Add(child);
		}
		return children;
	}

	/// <summary>Moves each child to its cell, keeping its z.</summary>
	public virtual void Reposition()
	{
		int along = 0;
		int line = 0;
		foreach (Transform child in GetChildList())
		{
			float z = child.localPosition.z;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * along, -cellHeight * line, z)
				: new Vector3(cellWidth * line, -cellHeight * along, z);
			if (++along >= maxPerLine && maxPerLine > 0)
			{
				along = 0;
				line++;
			}
		}
	}
}

/// <summary>
/// Scrolls its panel: moving the panel's transform moves the content, and the clip offset moves the
/// other way, so the visible region stays put. A momentum moves the content and dies away. A pointer
/// pressed on one of its widgets drags the content along x (NGUI's default movement) while it moves.
/// ResetPosition puts the content back where it was when the view woke up.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	/// <summary>How fast the momentum dies away, per second.</summary>
	public float dampenStrength = 9f;

	[SerializeField] protected Vector3 mMomentum = Vector3.zero;

	protected UIPanel mPanel;
	protected Vector3 mStartPosition;
	protected Vector2 mStartClipOffset;
	/// <summary>Where the pointer dragging the content was the frame before; null when none drags it.</summary>
	protected Vector3? mDragFrom;

	public UIPanel panel { get { return mPanel; } }

	/// <summary>Speed of the content in units a second; zero when the view is at rest.</summary>
	public Vector3 currentMomentum
	{
		get { return mMomentum; }
		set { mMomentum = value; }
	}

	protected virtual void Awake()
	{
		mPanel = GetComponent<UIPanel>();
		mStartPosition = transform.localPosition;
		mStartClipOffset = mPanel != null ? mPanel.clipOffset : Vector2.zero;
	}

	public void ResetPosition()
	{
		mMomentum = Vector3.zero;
		transform.localPosition = mStartPosition;
		if (mPanel != null) mPanel.clipOffset = mStartClipOffset;
	}

	/// <summary>Moves the content by that much.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition = transform.localPosition + relative;
		if (mPanel != null)
		{
			Vector2 offset = mPanel.clipOffset;
			offset.x -= relative.x;
			offset.y -= relative.y;
			mPanel.clipOffset = offset;
		}
	}

	protected virtual void Update()
	{
		Camera camera = UICamera.currentCamera;
		if (camera == null || !Input.GetMouseButton(0))
		{
			mDragFrom = null;
			return;
		}
		Vector3 pointer = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
		{
			mDragFrom = null;
			foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
			{
				Vector3 a = camera.WorldToScreenPoint(widget.worldCorners[0]);
				Vector3 b = camera.WorldToScreenPoint(widget.worldCorners[2]);
				if (pointer.x >= Mathf.Min(a.x, b.x) && pointer.x <= Mathf.Max(a.x, b.x) && pointer.y >= Mathf.Min(a.y, b.y) && pointer.y <= Mathf.Max(a.y, b.y))
					mDragFrom = pointer;
			}
		}
		else if (mDragFrom != null)
		{
			Transform parent = transform.parent;
			float from = parent.InverseTransformPoint(camera.ViewportToWorldPoint(camera.ScreenToViewportPoint(mDragFrom.Value))).x;
			float to = parent.InverseTransformPoint(camera.ViewportToWorldPoint(camera.ScreenToViewportPoint(pointer))).x;
			MoveRelative(new Vector3(to - from, 0f, 0f));
			mDragFrom = pointer;
		}
	}

	protected virtual void LateUpdate()
	{
		if (mMomentum == Vector3.zero) return;
		float dt = Mathf.Min(Time.deltaTime, 1f);
		MoveRelative(mMomentum * dt);
		mMomentum = mMomentum * (float)System.Math.Exp(-dampenStrength * dt);
		if (mMomentum.sqrMagnitude < 1e-4f) mMomentum = Vector3.zero;
	}
}

/// <summary>
/// Eases its panel's transform toward target (and the clip offset the other way, as scrolling does),
/// then disables itself on arrival. Enable it to start moving.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	/// <summary>Higher moves faster: about strength x the remaining distance a second.</summary>
	public float strength = 10f;

	protected virtual void Update()
	{
		UIPanel panel = GetComponent<UIPanel>();
		float dt = Mathf.Min(Time.deltaTime, 1f);
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * dt));
		bool arrived = (after - target).sqrMagnitude < 0.01f;
		if (arrived) after = target;
		transform.localPosition = after;
		if (panel != null)
		{
			Vector2 offset = panel.clipOffset;
			offset.x -= after.x - before.x;
			offset.y -= after.y - before.y;
			panel.clipOffset = offset;
		}
		if (arrived) enabled = false;
	}
}

/// <summary>
/// Centres its item in the strip it scrolls in when clicked: the strip's spring moves there. The click
/// is a finger's tap on the item: pressed, and lifted the next frame.
/// </summary>
public class UICenterOnClick : MonoBehaviour
{
	private bool mLifting;

	public void OnClick()
	{
		SpringPanel spring = GetComponentInParent<SpringPanel>();
		spring.target = new Vector3(-transform.localPosition.x, spring.target.y, spring.target.z);
		spring.enabled = true;
		EngineHost.Pointer(UICamera.currentCamera.WorldToScreenPoint(transform.position), true);
		mLifting = true;
	}

	void Update()
	{
		if (!mLifting) return;
		mLifting = false;
		EngineHost.Pointer(Input.mousePosition, false);
	}
}
