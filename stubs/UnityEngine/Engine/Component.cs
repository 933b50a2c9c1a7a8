// Stand-in of the Unity engine: Component, Behaviour and MonoBehaviour. Messages (Awake, Start,
// Update...) are called by EngineHost through reflection, by name, as the engine does.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }

		public Transform transform { get { return mGameObject.transform; } }

		public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }

		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }

		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }

		public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }

		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }

		public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

		public bool CompareTag(string value) { return mGameObject.CompareTag(value); }

		public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }

		public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }

		public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			mGameObject.BroadcastMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] private bool m_Enabled = true;
		internal bool mAwoken;
		internal bool mStarted;
		internal bool mOnEnableCalled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				EngineHost.OnBehaviourEnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && mGameObject != null && mGameObject.activeInHierarchy; } }

		/// <summary>What an engine component (not a script) does when it becomes enabled and active, or stops being so.</summary>
		internal virtual void OnEngineEnable() { }

		internal virtual void OnEngineDisable() { }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result = EngineHost.CallMessage(this, methodName, value, true);
			// A name that matches no method starts nothing and returns null without any error,
			// whereas Unity logs that the coroutine couldn't be started.
			Coroutine c = result is IEnumerator ? StartCoroutine((IEnumerator)result) : null;
			if (c != null) c.mMethodName = methodName;
			return c;
		}

		public void StopCoroutine(Coroutine routine) { EngineHost.StopCoroutine(this, routine, null); }

		public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutine(this, null, routine); }

		/// <summary>Stops the coroutines this script started by that method name.</summary>
		public void StopCoroutine(string methodName) { EngineHost.StopCoroutine(this, methodName); }

		public void StopAllCoroutines() { EngineHost.StopAllCoroutines(this); }

		/// <summary>
		/// A name that matches no method does nothing when it falls due, whereas Unity logs that
		/// the method couldn't be called.
		/// </summary>
		public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time); }

		public void CancelInvoke() { EngineHost.CancelInvoke(this, null); }

		public void CancelInvoke(string methodName) { EngineHost.CancelInvoke(this, methodName); }

		public bool IsInvoking(string methodName) { return EngineHost.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
