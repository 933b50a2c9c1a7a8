// Stand-in of NGUI: the input widgets (UIButtonColor, UIButton, UIToggle, UIProgressBar, UISlider, UIInput, UIPopupList), which hold their values.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	[SerializeField] protected State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>Puts the button in that state (its colour would follow, at once or over a short fade).</summary>
	public virtual void SetState(State state, bool instant)
	{
		mState = state;
	}
}

/// <summary>
/// A click (the OnClick message) runs the onClick delegates while the button is enabled. Whether it
/// takes clicks is its collider's enabled flag, as in NGUI; a button without a collider keeps that
/// flag itself.
/// </summary>
public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] protected bool mClickable = true;

	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col != null ? col.enabled : mClickable;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			mClickable = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

/// <summary>
/// A check box or radio button. Before its Start a toggle only remembers the state it starts in; at
/// Start it takes that state. Turning a toggle of a group (group != 0) on turns the other enabled
/// toggles of the group off; one of a group can't be turned off through value.
/// </summary>
public class UIToggle : MonoBehaviour
{
	/// <summary>The enabled toggles.</summary>
	private static readonly List<UIToggle> list = new List<UIToggle>();

	public int group = 0;
	public bool startsActive = false;

	[SerializeField] protected bool mIsActive = true;
	protected bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value) Set(value);
		}
	}

	protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

	protected virtual void OnDisable() { list.Remove(this); }

	protected virtual void Start()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = !startsActive;
		Set(startsActive);
	}

	public void Set(bool state)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			return;
		}
		if (mIsActive == state) return;
		if (group != 0 && state)
		{
			foreach (UIToggle other in list.ToArray())
				if (other != this && other != null && other.group == group) other.Set(false);
		}
		mIsActive = state;
	}
}

/// <summary>A bar with a value 0..1 (1 when new).</summary>
public class UIProgressBar : MonoBehaviour
{
	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UISlider : UIProgressBar
{
}

/// <summary>A text field.</summary>
public class UIInput : MonoBehaviour
{
	[SerializeField] protected string mValue = "";

	public string value
	{
		get { return mValue; }
		set { mValue = value ?? ""; }
	}
}

/// <summary>A drop-down list of items; at Start it selects its first item when none is selected, as NGUI does.</summary>
public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	/// <summary>Called when the player picks another item.</summary>
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			EventDelegate.Execute(onChange);
		}
	}

	protected virtual void Start()
	{
		if (string.IsNullOrEmpty(mSelectedItem) && items.Count > 0) mSelectedItem = items[0];
	}
}
