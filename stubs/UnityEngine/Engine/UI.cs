// Stand-in of the Unity engine: the namespace of Unity's own UI system (UnityEngine.UI). Two game
// files import it without using any of it (the game's UI is NGUI), so it holds nothing the game can see.
namespace UnityEngine.UI
{
	internal static class Namespace { }
}
