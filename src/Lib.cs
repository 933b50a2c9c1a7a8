using UnityEngine;

/// <summary>
/// Helpers for building GUI lists: adding a prefab copy under a parent and clearing a parent.
/// </summary>
public static class Lib
{
	/// <summary>
	/// A copy of the prefab under the parent, keeping the prefab's local position, rotation and
	/// scale.
	/// </summary>
	public static GameObject AddObject(this GameObject prefab, Transform parent)
	{
		GameObject obj = Object.Instantiate(prefab, parent);
		obj.layer = parent.gameObject.layer;
		return obj;
	}

	/// <summary>
	/// As above; activate also turns the copy on, for a prototype kept inactive.
	/// </summary>
	public static T AddObject<T>(this T prefab, Transform parent, bool activate = false) where T : Component
	{
		GameObject obj = AddObject(prefab.gameObject, parent);
		if (activate)
		{
			obj.SetActive(true);
		}
		return obj.GetComponent<T>();
	}

	/// <summary>
	/// Destroys the children; they are deactivated and leave the parent at once, so they run no
	/// more updates and a list rebuilt in the same frame lays out only its new children.
	/// </summary>
	public static void RemoveObjects(Transform parent)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			Transform child = parent.GetChild(i);
			child.gameObject.SetActive(false);
			child.SetParent(null);
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Seconds as "hh:mm:ss"; a timer that has run out shows zero.
	/// </summary>
	public static string FloatToTime(double seconds)
	{
		return CyroNor.TunerLife.Global.TimeToString((int)System.Math.Max(0, seconds));
	}

	/// <summary>
	/// The number in the text, or 0 when it is not one.
	/// </summary>
	public static int StrToInt(string text)
	{
		int value;
		return int.TryParse(text, out value) ? value : 0;
	}
}
