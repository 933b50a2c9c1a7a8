using UnityEngine;

public enum AnchorType
{
	Top,
	Bottom,
	Left,
	Right,
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight,
}

/// <summary>
/// Tells Root which screen anchor a GUI object goes under; without one it goes to the centre.
/// </summary>
public class Anchor : MonoBehaviour
{
	public AnchorType anchor;
}
