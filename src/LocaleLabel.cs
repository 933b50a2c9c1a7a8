/*
 * Fills a UILabel on the same object with the localized string for its key, at start and again
 * whenever the locale changes.
 */
using UnityEngine;
using CyroNor.TunerLife;
using CyroNor.Utils;

public class LocaleLabel : GameEvent {
	public string text;
	public bool ignoreMissingStrings=false;

	/// <summary>
	/// Hides the base SetText. Disabled components are skipped unless force is set. With
	/// ignoreMissingStrings, a lookup that returns the key unchanged leaves the label's current
	/// text in place.
	/// </summary>
	public new void SetText(bool force=false) {
		if(!enabled && !force)
			return;
		var label =	GetComponent<UILabel> ();
		if (label == null) {
			return;
		}
		var str = LocaleManager.GetString (text);

		if (!ignoreMissingStrings || str != text) {
			label.text = str;
		}
	}

	/// <summary>
	/// An empty key leaves whatever text the label already shows.
	/// </summary>
	void Start() {
		if (!string.IsNullOrEmpty (text)) {
			SetText ();
		}
	}

	/// <summary>
	/// Refreshes without force, so disabled labels keep their old text.
	/// </summary>
	public override void OnGameEvent (ClientEvent eName, params System.Object[] args) {
		if (eName == ClientEvent.LOCALE_CHANGED) {
			SetText();
		}
	}

}
