// Stand-in of the Unity engine: AndroidJavaClass / AndroidJavaObject, the bridge to the device's Java
// classes. The device is an Android phone with Google Play services installed (unless the host says
// they are missing): the members the game asks for answer as that device does; any other class or
// member is logged and answers the default value.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		/// <summary>What the device answers, by "class.member": static methods and fields get a null target.</summary>
		private static readonly Dictionary<string, Func<AndroidJavaObject, object[], object>> sDevice =
			new Dictionary<string, Func<AndroidJavaObject, object[], object>>
			{
				{ "com.google.android.gms.common.GoogleApiAvailability.getInstance",
					(self, args) => new AndroidJavaObject("com.google.android.gms.common.GoogleApiAvailability", true) },
				// ConnectionResult.SUCCESS (0): the services are installed and up to date; SERVICE_MISSING (1).
				{ "com.google.android.gms.common.GoogleApiAvailability.isGooglePlayServicesAvailable", (self, args) => EngineHost.PlayServicesMissing ? 1 : 0 },
				{ "com.unity3d.player.UnityPlayer.currentActivity",
					(self, args) => new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity", true) },
			};

		private readonly string mClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			mClassName = className;
			if (!(this is AndroidJavaClass)) Debug.Log("AndroidJavaObject: new " + className);
		}

		private AndroidJavaObject(string className, bool known) { mClassName = className; }

		internal string ClassName { get { return mClassName; } }

		protected T Answer<T>(string member, AndroidJavaObject target, object[] args)
		{
			Func<AndroidJavaObject, object[], object> answer;
			if (!sDevice.TryGetValue(mClassName + "." + member, out answer))
			{
				Debug.Log("AndroidJava: " + mClassName + "." + member + " is not on this device; answering " + (typeof(T) == typeof(object) ? "nothing" : "default " + typeof(T).Name));
				return default(T);
			}
			object result = answer(target, args);
			if (result == null) return default(T);
			if (result is T) return (T)result;
			return (T)Convert.ChangeType(result, typeof(T));
		}

		public void Call(string methodName, params object[] args) { Answer<object>(methodName, this, args); }

		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, this, args); }

		public T Get<T>(string fieldName) { return Answer<T>(fieldName, this, null); }

		public void CallStatic(string methodName, params object[] args) { Answer<object>(methodName, null, args); }

		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, null, args); }

		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, null, null); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
