// Stand-in of the Unity engine: Input. The device has no pointer, keys or touch screen here: no
// buttons are down and there are no touches (the host drives the game by calling button methods).
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		private static readonly Touch[] sNoTouches = new Touch[0];

		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static bool GetMouseButton(int button) { return false; }

		public static bool GetMouseButtonDown(int button) { return false; }

		public static bool GetMouseButtonUp(int button) { return false; }

		public static Touch[] touches { get { return sNoTouches; } }
	}
}
