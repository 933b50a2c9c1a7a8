// Stand-in of the Unity engine: Time, read from the real clock; EngineHost advances it each frame.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)EngineHost.Clock.Elapsed.TotalSeconds; } }
	}
}
