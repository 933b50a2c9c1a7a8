// Stand-in of the 'Reporter' log viewer asset: the component that keeps the game's log lines and draws
// them in a window of the immediate-mode GUI. There is no GUI here: the lines are kept, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
	/// <summary>The lines logged since the viewer woke, with their kind.</summary>
	public readonly List<string> logs = new List<string>();

	private void Awake()
	{
		Application.logMessageReceived += OnLog;
	}

	private void OnDestroy()
	{
		Application.logMessageReceived -= OnLog;
	}

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		lock (logs) logs.Add("[" + type + "] " + condition);
	}

	/// <summary>Draws the log window; nothing is drawn here.</summary>
	public void OnGUIDraw() { }
}
