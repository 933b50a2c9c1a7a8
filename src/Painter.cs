/*
 * Paints onto the graffiti texture under the mouse while UIGraffiti is shown. Each frame it
 * raycasts against the texture's layer, moves the brush marker and maps its local position to
 * pixels by adding half the widget size. While the button is held it draws a soft segment from the
 * previous frame's point to the current one. The pixels are written straight into the widget's
 * Texture2D and applied.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Painter : MonoBehaviour
{
	public Camera cam;
	public Transform objBrush;
	public UITexture texture;
	public Samples antiAlias = Samples.Samples4;
	public Color color = Color.white;
	/// <summary>
	/// The brush width is recomputed every frame from the UIGraffiti slider.
	/// </summary>
	public BrushTool brush = new BrushTool();

	Vector2 dragStart;
	Vector2 dragEnd;
	Vector2 preDrag;
	Texture2D baseTex;
	UIGraffiti graffiti;

	[System.Serializable]
	public class BrushTool
	{
		public float width = 10f;
		public float hardness = 2f;
		public int widthMin = 3;
		public int widthMax = 40;
	}

	public enum Samples
	{
		None,
		Samples2,
		Samples4,
		Samples8,
		Samples16,
		Samples32,
		RotatedDisc
	}

	void Start()
	{
		graffiti = FindObjectOfType<UIGraffiti>();
	}

	void Update()
	{
		if (graffiti == null || graffiti.show == false)
			return;
		// The ray tests only the texture's layer. A miss skips the whole frame, so preDrag keeps
		// its last value.
		int mask = 1 << texture.gameObject.layer;
		RaycastHit hit;
		if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask))
		{
			objBrush.position = hit.point;
		}
		else
			return;

		// dragEnd is reset each frame. When the button is not held, preDrag becomes zero, so the
		// next stroke starts as a dot instead of joining the previous one.
		dragStart = Vector2.zero;
		dragEnd = Vector2.zero;
		baseTex = (Texture2D)texture.mainTexture;
		color = graffiti.spray.color;
		// For example, slider 0.5 gives 0.5 * 40 + 3 = 23, which PaintLine uses as the radius.
		brush.width = graffiti.slider.value * brush.widthMax + brush.widthMin;

		if (Input.GetMouseButtonDown(0))
		{
			// For example, local x -50 on a 400-wide widget gives pixel x 150.
			dragStart.x = objBrush.localPosition.x + texture.width / 2;
			dragStart.y = objBrush.localPosition.y + texture.height / 2;
			dragEnd = dragStart;
			preDrag = dragStart;
		}

		if (Input.GetMouseButton(0))
		{
			dragEnd.x = objBrush.localPosition.x + texture.width / 2;
			dragEnd.y = objBrush.localPosition.y + texture.height / 2;

			Brush(dragEnd, preDrag);
		}

		if (Input.GetMouseButtonUp(0))
		{
			dragStart = Vector2.zero;
			dragEnd = Vector2.zero;
		}
		preDrag = dragEnd;
	}

	void Brush(Vector2 p1, Vector2 p2)
	{
		// A zero previous point means the stroke has no earlier position, so a single dot is
		// painted.
		if (p2 == Vector2.zero)
			p2 = p1;
		PaintLine(p1, p2, brush.width, color, brush.hardness, baseTex);
		baseTex.Apply();
	}

	/// <summary>
	/// Reads only the segment's bounding box grown by the radius and clamped to the texture. For a
	/// segment from (10,10) to (30,10) with rad 5, that is a 30x10 block from (5,5). Each pixel
	/// centre is measured to the nearest point on the segment. Pixels beyond (rad+1)^2 are skipped,
	/// and the rest blend toward col by falloff times hardness.
	/// </summary>
	Texture2D PaintLine(Vector2 from, Vector2 to, float rad, Color col, float hardness, Texture2D tex)
	{
		float diameter = rad * 2;
		float extend = rad;
		float miny = Mathf.Clamp(Mathf.Min(from.y, to.y) - extend, 0, tex.height);
		float minx = Mathf.Clamp(Mathf.Min(from.x, to.x) - extend, 0, tex.width);
		float maxy = Mathf.Clamp(Mathf.Max(from.y, to.y) + extend, 0, tex.height);
		float maxx = Mathf.Clamp(Mathf.Max(from.x, to.x) + extend, 0, tex.width);
		float lenx = maxx - minx;
		float leny = maxy - miny;
		float rad2 = rad * rad;
		float radPlus = (rad + 1) * (rad + 1);
		Color[] data = tex.GetPixels((int)minx, (int)miny, (int)lenx, (int)leny, 0);
		Vector2 pivot = new Vector2(minx, miny);

		for (int y = 0; y < (int)leny; ++y)
		{
			for (int x = 0; x < (int)lenx; ++x)
			{
				Vector2 pixel = new Vector2(x, y) + pivot;
				Vector2 samplePoint = pixel + new Vector2(0.5f, 0.5f);
				float dist = (samplePoint - NearestPointStrict(from, to, samplePoint)).sqrMagnitude;
				if (dist > radPlus)
					continue;
				// Lerp clamps t to 1. At distance 0 the falloff is about 0.943, so with hardness 2
				// the centre takes the full colour. At distance rad it is about 0.0026.
				dist = GaussFalloff(Mathf.Sqrt(dist), rad) * hardness;
				Color ptColor = (dist > 0) ? Color.Lerp(data[y * (int)lenx + x], col, dist) : data[y * (int)lenx + x];
				data[y * (int)lenx + x] = ptColor;
			}
		}
		// Writes the block back to the same spot. Brush calls Apply afterwards.
		tex.SetPixels((int)pivot.x, (int)pivot.y, (int)lenx, (int)leny, data, 0);

		return tex;
	}

	void AddP(List<Vector2> tmpList, Vector2 p, float ix, float iy)
	{
		float px = p.x + ix;
		float py = p.y + iy;
		tmpList.Add(new Vector2(px, py));
	}

	Vector2[] Sample(Vector2 p)
	{
		List<Vector2> ps = new List<Vector2>(32);
		switch (antiAlias)
		{
			case Samples.None:
				AddP(ps, p, 0.5f, 0.5f); break;
			case Samples.Samples2:
				AddP(ps, p, 0.25f, 0.5f);
				AddP(ps, p, 0.75f, 0.5f);
				break;
			case Samples.Samples4:
				AddP(ps, p, 0.25f, 0.5f);
				AddP(ps, p, 0.75f, 0.5f);
				AddP(ps, p, 0.5f, 0.25f);
				AddP(ps, p, 0.5f, 0.75f);
				break;
			case Samples.Samples8:
				AddP(ps, p, 0.25f, 0.5f);
				AddP(ps, p, 0.75f, 0.5f);
				AddP(ps, p, 0.5f, 0.25f);
				AddP(ps, p, 0.5f, 0.75f);

				AddP(ps, p, 0.25f, 0.25f);
				AddP(ps, p, 0.75f, 0.25f);
				AddP(ps, p, 0.25f, 0.75f);
				AddP(ps, p, 0.75f, 0.75f);
				break;
			case Samples.Samples16:
				AddP(ps, p, 0.00f, 0.00f);
				AddP(ps, p, 0.30f, 0.00f);
				AddP(ps, p, 0.70f, 0.00f);
				AddP(ps, p, 1.00f, 0.00f);

				AddP(ps, p, 0.00f, 0.30f);
				AddP(ps, p, 0.30f, 0.30f);
				AddP(ps, p, 0.70f, 0.30f);
				AddP(ps, p, 1.00f, 0.30f);

				AddP(ps, p, 0.00f, 0.70f);
				AddP(ps, p, 0.30f, 0.70f);
				AddP(ps, p, 0.70f, 0.70f);
				AddP(ps, p, 1.00f, 0.70f);

				AddP(ps, p, 0.00f, 1.00f);
				AddP(ps, p, 0.30f, 1.00f);
				AddP(ps, p, 0.70f, 1.00f);
				AddP(ps, p, 1.00f, 1.00f);
				break;
			case Samples.Samples32:
				AddP(ps, p, 0f, 0f);
				AddP(ps, p, 1f, 0f);
				AddP(ps, p, 0f, 1f);
				AddP(ps, p, 1f, 1f);

				AddP(ps, p, 0.2f, 0.2f);
				AddP(ps, p, 0.4f, 0.2f);
				AddP(ps, p, 0.6f, 0.2f);
				AddP(ps, p, 0.8f, 0.2f);

				AddP(ps, p, 0.2f, 0.4f);
				AddP(ps, p, 0.4f, 0.4f);
				AddP(ps, p, 0.6f, 0.4f);
				AddP(ps, p, 0.8f, 0.4f);

				AddP(ps, p, 0.2f, 0.6f);
				AddP(ps, p, 0.4f, 0.6f);
				AddP(ps, p, 0.6f, 0.6f);
				AddP(ps, p, 0.8f, 0.6f);

				AddP(ps, p, 0.2f, 0.8f);
				AddP(ps, p, 0.4f, 0.8f);
				AddP(ps, p, 0.6f, 0.8f);
				AddP(ps, p, 0.8f, 0.8f);

				AddP(ps, p, 0.5f, 0f);
				AddP(ps, p, 0.5f, 1f);
				AddP(ps, p, 0f, 0.5f);
				AddP(ps, p, 1f, 0.5f);
				AddP(ps, p, 0.5f, 0.5f);
				break;
			case Samples.RotatedDisc:
				AddP(ps, p, 0f, 0f);
				AddP(ps, p, 1f, 0f);
				AddP(ps, p, 0f, 1f);
				AddP(ps, p, 1f, 1f);

				Vector2 center = new Vector2(p.x + 0.5f, p.y + 0.5f);

				AddP(ps, center, 0.258f, 0.965f);
				AddP(ps, center, -0.965f, -0.258f);
				AddP(ps, center, 0.965f, 0.258f);
				AddP(ps, center, 0.258f, -0.965f);
				break;
		}
		return ps.ToArray();
	}

	/// <summary>
	/// Projects the point onto the segment and clamps between its ends. A zero-length segment
	/// returns its start, which also keeps Normalize from dividing by zero.
	/// </summary>
	Vector2 NearestPointStrict(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
	{
		Vector2 fullDirection = lineEnd - lineStart;
		if (fullDirection.sqrMagnitude == 0)
			return lineStart;
		Vector2 lineDirection = Normalize(fullDirection);
		float closestPoint = Vector2.Dot(point - lineStart, lineDirection) / Vector2.Dot(lineDirection, lineDirection);
		return lineStart + Mathf.Clamp(closestPoint, 0.0f, fullDirection.magnitude) * lineDirection;
	}

	float GaussFalloff(float distance, float inRadius)
	{
		return Mathf.Clamp01(Mathf.Pow(360, -Mathf.Pow(distance / inRadius, 2.5f) - 0.01f));
	}

	/// <summary>
	/// Callers pass only nonzero vectors. NearestPointStrict returns early for zero length.
	/// </summary>
	Vector2 Normalize(Vector2 p)
	{
		var magnitude = p.magnitude;
		return p / magnitude;
	}
}
