// Stand-in of NGUI: the input widgets (UIButtonColor, UIButton, UIToggle, UIProgressBar, UISlider, UIInput, UIPopupList), which hold their values and raise their events.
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
	/// <summary>The button whose onClick is running.</summary>
	public static UIButton current;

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
		if (current != null || !isEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}

/// <summary>
/// A check box or radio button. Before its Start a toggle only remembers the state it starts in; at
/// Start it takes that state (raising onChange). Turning a toggle of a group (group != 0) on turns the
/// other enabled toggles of the group off; one of a group can't be turned off through value unless
/// optionCanBeNone.
/// </summary>
public class UIToggle : MonoBehaviour
{
	/// <summary>The enabled toggles.</summary>
	public static List<UIToggle> list = new List<UIToggle>();

	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	public int group = 0;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected bool mIsActive = true;
	protected bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

	protected virtual void OnDisable() { list.Remove(this); }

	protected virtual void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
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
		if (current == null)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
	}
}

/// <summary>A bar with a value 0..1 (1 when new); a change made while it is active raises onChange.</summary>
public class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { Set(value, true); }
	}

	protected void Set(float input, bool notify)
	{
		float v = Mathf.Clamp01(input);
		if (mValue == v) return;
		mValue = v;
		if (notify && current == null && isActiveAndEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}

/// <summary>A text field; a change of its value raises onChange.</summary>
public class UIInput : MonoBehaviour
{
	/// <summary>The input whose onChange is running.</summary>
	public static UIInput current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (mValue == value) return;
			mValue = value;
			if (current != null) return;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
	}
}

/// <summary>
/// A drop-down list of items; selecting one (setting value) raises onChange. At Start it selects the
/// item it holds, or the first one, raising onChange, as NGUI does.
/// </summary>
public class UIPopupList : MonoBehaviour
{
	/// <summary>The list whose onChange is running.</summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (mSelectedItem != null) TriggerCallbacks();
		}
	}

	protected virtual void Start()
	{
		if (string.IsNullOrEmpty(mSelectedItem))
		{
			if (items.Count > 0) value = items[0];
		}
		else
		{
			string selected = mSelectedItem;
			mSelectedItem = null;
			value = selected;
		}
	}

	protected void TriggerCallbacks()
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = null;
		}
	}
}
