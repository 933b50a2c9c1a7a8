// Stand-in of the Unity engine: Input. The device has no keys or touch screen here; the pointer (the
// mouse's first button) is where the host puts it (EngineHost.Pointer), the host otherwise driving
// the game by calling button methods.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
		public int fingerId { get; set; }
	}

	public static class Input
	{
		private static readonly Touch[] sNoTouches = new Touch[0];

		internal static Vector3 sPointer;
		internal static bool sPressed;
		/// <summary>The frame in which the button was last pressed or released.</summary>
		internal static int sChangeFrame = -1;

		public static Vector3 mousePosition { get { return sPointer; } }

		public static bool GetMouseButton(int button) { return button == 0 && sPressed; }

		public static bool GetMouseButtonDown(int button) { return GetMouseButton(button) && Time.frameCount == sChangeFrame; }

		public static bool GetMouseButtonUp(int button) { return button == 0 && !sPressed && Time.frameCount == sChangeFrame; }

		public static Touch[] touches { get { return sNoTouches; } }
	}
}
