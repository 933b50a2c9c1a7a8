// Stand-in of the 'Reporter' log viewer asset: the component that draws the in-game log window in
// the immediate-mode GUI. There is no GUI here; the log is the player's log file (Debug).
using UnityEngine;

public class Reporter : MonoBehaviour
{
	/// <summary>Draws the log window; nothing is drawn here.</summary>
	public void OnGUIDraw() { }
}
