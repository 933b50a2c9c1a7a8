using UnityEngine;

namespace CyroNor.Utils
{
	public static class NGUIUtil
	{
		/// <summary>
		/// Plays every tween on the object, forward or in reverse.
		/// </summary>
		public static void PlayAllTweens(GameObject obj, bool forward)
		{
			foreach (UITweener tween in obj.GetComponents<UITweener>())
			{
				if (forward) tween.PlayForward();
				else tween.PlayReverse();
			}
		}

		/// <summary>
		/// Sets the text of the label with the name, at any depth under root.
		/// </summary>
		public static void SetLabelText(this Transform root, string name, string text)
		{
			foreach (UILabel label in root.GetComponentsInChildren<UILabel>(true))
			{
				if (label.name == name)
				{
					label.text = text;
					return;
				}
			}
		}

		public static void SetLabelText(GameObject root, string name, string text)
		{
			SetLabelText(root.transform, name, text);
		}
	}
}
