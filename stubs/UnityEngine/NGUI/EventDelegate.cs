// Stand-in of NGUI: EventDelegate, a method of a component called by name, as buttons, toggles and tweens wire their events.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// A target MonoBehaviour and the name of one of its methods. Target and name are serialized, so
/// Instantiate points a clone's delegate at the cloned component; a delegate made from a callback
/// keeps the callback too and calls it directly while its target is unchanged.
/// </summary>
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] private MonoBehaviour mTarget;
	[SerializeField] private string mMethodName;

	/// <summary>Removed from its list after it has run once.</summary>
	public bool oneShot = false;

	[NonSerialized] private Callback mCachedCallback;

	public EventDelegate() { }

	public EventDelegate(Callback call) { Set(call); }

	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCachedCallback = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCachedCallback = null; }
	}

	public void Set(Callback call)
	{
		Clear();
		if (call == null) return;
		mCachedCallback = call;
		mTarget = call.Target as MonoBehaviour;
		mMethodName = call.Method.Name;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		Clear();
		mTarget = target;
		mMethodName = methodName;
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mCachedCallback = null;
	}

	/// <summary>Calls the method; false if there is nothing to call (no method, or its component is destroyed).</summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			// A callback bound to a component runs only while that component lives.
			if (mCachedCallback.Target is MonoBehaviour && ((MonoBehaviour)mCachedCallback.Target) == null) return false;
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		MethodInfo method = FindMethod(mTarget.GetType(), mMethodName);
		if (method == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] args = null;
		if (parameters.Length > 0)
		{
			args = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type t = parameters[i].ParameterType;
				args[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
			}
		}
		try
		{
			method.Invoke(mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
		}
		return true;
	}

	/// <summary>The instance method of that name, public or not, declared on the type or a base; one without parameters first.</summary>
	private static MethodInfo FindMethod(Type type, string name)
	{
		MethodInfo withParameters = null;
		for (Type t = type; t != null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != name || m.IsGenericMethodDefinition) continue;
				if (m.GetParameters().Length == 0) return m;
				if (withParameters == null) withParameters = m;
			}
		}
		return withParameters;
	}

	public override string ToString()
	{
		if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
		if (mCachedCallback != null) return mMethodName;
		return null;
	}

	/// <summary>Runs every delegate of the list in order, logging (not throwing) what they throw,
	/// and drops the one-shot ones; the list may change while it runs.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				try
				{
					del.Execute();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			i++;
		}
	}
}
