// Stand-in of the Unity engine: UnityEngine.Object, the base of everything the engine owns.
// Like the engine, a destroyed object compares equal to null and prints as "null".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int sNextID;

		internal bool mDestroyed;
		internal bool mDestroyScheduled;
		private string mName;
		private readonly int mInstanceID = System.Threading.Interlocked.Increment(ref sNextID);

		public string name
		{
			get { Component c = this as Component; return c != null && c.mGameObject != null ? c.mGameObject.name : mName; }
			set { Component c = this as Component; if (c != null && c.mGameObject != null) c.mGameObject.name = value; else mName = value; }
		}

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null) return false;
			return this == o;
		}

		public override int GetHashCode() { return mInstanceID; }

		public override string ToString()
		{
			return mDestroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineHost.ScheduleDestroy(obj, t);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored and the call goes on as DestroyImmediate(obj), whereas
		/// Unity refuses to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			EngineHost.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// The engine keeps root objects only; a call on a child does nothing.
			if (go != null && go.transform.parent == null) go.mDontDestroyOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)EngineHost.Clone(original, null); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)EngineHost.Clone(original, parent); }

		public static Object Instantiate(Object original) { return EngineHost.Clone(original, null); }

		public static Object Instantiate(Object original, Transform parent) { return EngineHost.Clone(original, parent); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = EngineHost.Clone(original, null);
			GameObject go = clone as GameObject ?? ((Component)clone).gameObject;
			go.transform.position = position;
			go.transform.rotation = rotation;
			return clone;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineHost.FindLive(type)) return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineHost.FindLive(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>(EngineHost.FindLive(type));
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}
	}
}
