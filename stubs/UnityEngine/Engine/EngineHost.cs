// Stand-in of the Unity engine: the player loop. It keeps the live objects, calls the script
// messages (Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy...) by name
// through reflection, runs coroutines and Invoke, destroys at the end of the frame, loads scenes and
// prefabs that the host registered, and holds the host's settings (paths, host map, screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static readonly Stopwatch Clock = Stopwatch.StartNew();

		/// <summary>File that Debug writes to; null writes nowhere.</summary>
		public static string LogPath;
		/// <summary>Folder of Application.persistentDataPath, where PlayerPrefs live.</summary>
		public static string PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TunerLife");
		/// <summary>Host name -> base address ("http://127.0.0.1:8080") that WWW uses instead, as a hosts file would.</summary>
		public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public static int ScreenWidth = 1280;
		public static int ScreenHeight = 720;
		/// <summary>Seconds between frames when the host runs frames for a while.</summary>
		public static float FrameInterval = 0.01f;
		/// <summary>Id of the player signed in to the device's game service (Unity's Social API); null or empty: nobody is signed in.</summary>
		public static string SocialUserId;
		/// <summary>Name of that player.</summary>
		public static string SocialUserName;
		/// <summary>The device has no Google Play services.</summary>
		public static bool PlayServicesMissing;
		/// <summary>That player's friends on the game service: id -> name.</summary>
		public static readonly Dictionary<string, string> SocialFriends = new Dictionary<string, string>();
		/// <summary>Id of the VK account signed in on the device (VK plugin); null or empty: none, so VK sign-in is denied.</summary>
		public static string VkUserId;
		/// <summary>Name of that account ("First Last" or "First").</summary>
		public static string VkUserName;
		/// <summary>That account's VK friends: id -> name.</summary>
		public static readonly Dictionary<string, string> VkFriends = new Dictionary<string, string>();
		/// <summary>Ids of those friends who have the game installed (VK's app users).</summary>
		public static readonly HashSet<string> VkAppUsers = new HashSet<string>();
		/// <summary>Id of the Facebook account signed in on the device; null or empty: none, so Facebook sign-in fails.</summary>
		public static string FbUserId;
		/// <summary>Name of that account ("First Last" or "First").</summary>
		public static string FbUserName;
		/// <summary>That account's Facebook friends: id -> name.</summary>
		public static readonly Dictionary<string, string> FbFriends = new Dictionary<string, string>();
		/// <summary>Ids of those friends who have the game installed.</summary>
		public static readonly HashSet<string> FbAppUsers = new HashSet<string>();
		/// <summary>Id of the Odnoklassniki account signed in on the device; null or empty: none, so OK sign-in fails.</summary>
		public static string OkUserId;
		/// <summary>Name of that account ("First Last" or "First").</summary>
		public static string OkUserName;
		/// <summary>That account's Odnoklassniki friends: id -> name.</summary>
		public static readonly Dictionary<string, string> OkFriends = new Dictionary<string, string>();
		/// <summary>Ids of those friends who have the game installed.</summary>
		public static readonly HashSet<string> OkAppUsers = new HashSet<string>();

		internal static readonly object Sync = new object();

		private static readonly List<GameObject> sObjects = new List<GameObject>();
		private static readonly List<Behaviour> sBehaviours = new List<Behaviour>();
		private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> sPendingDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, Func<GameObject>> sPrefabBuilders = new Dictionary<string, Func<GameObject>>();
		private static readonly Dictionary<string, GameObject> sPrefabs = new Dictionary<string, GameObject>();
		private static readonly List<KeyValuePair<string, Action>> sScenes = new List<KeyValuePair<string, Action>>();
		private static readonly Dictionary<string, MethodInfo> sMethodCache = new Dictionary<string, MethodInfo>();
		private static List<Action> sMainThreadActions = new List<Action>();

		private static int sConstructDepth;
		private static List<GameObject> sConstructed = new List<GameObject>();
		[ThreadStatic] private static bool sBuildingAsset;
		private static string sPendingScene;
		private static float sLastFrame;
		private static float sFixedTime;

		private sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
		}

		public static string ActiveSceneName { get; private set; }

		#region Registry

		internal static void Register(GameObject go)
		{
			if (sBuildingAsset) { go.mIsAsset = true; return; }
			lock (Sync)
			{
				sObjects.Add(go);
				if (sConstructDepth > 0) { go.mAwakePending = true; sConstructed.Add(go); }
			}
		}

		internal static void Register(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null && !c.gameObject.mIsAsset) lock (Sync) sBehaviours.Add(b);
		}

		internal static IEnumerable<Object> FindLive(Type type)
		{
			GameObject[] objects;
			lock (Sync) objects = sObjects.ToArray();
			foreach (GameObject go in objects)
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) { yield return go; continue; }
				foreach (Component c in go.mComponents.ToArray())
					if (!c.mDestroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		/// <summary>Every object that the build callback creates gets its Awake and OnEnable only
		/// when the callback has finished, as objects loaded from a scene or a prefab do.</summary>
		public static void Construct(Action build)
		{
			sConstructDepth++;
			try
			{
				build();
			}
			finally
			{
				sConstructDepth--;
			}
			if (sConstructDepth > 0) return;
			List<GameObject> built;
			lock (Sync) { built = sConstructed; sConstructed = new List<GameObject>(); }
			foreach (GameObject go in built) go.mAwakePending = false;
			foreach (GameObject go in built)
				if (go.activeInHierarchy) ActivateComponents(go);
		}

		/// <summary>Objects the build callback creates are assets (prefabs): outside the scene, with no messages.</summary>
		public static GameObject BuildAsset(Func<GameObject> build)
		{
			bool before = sBuildingAsset;
			sBuildingAsset = true;
			try { return build(); }
			finally { sBuildingAsset = before; }
		}

		/// <summary>Puts the pointer at the screen point, its button pressed or not, from the next frame on.</summary>
		public static void Pointer(Vector3 screenPoint, bool pressed)
		{
			Input.sPointer = screenPoint;
			if (Input.sPressed == pressed) return;
			Input.sPressed = pressed;
			Input.sChangeFrame = Time.frameCount + 1;
		}

		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			sPrefabBuilders[path] = build;
			sPrefabs.Remove(path);
		}

		internal static GameObject LoadPrefab(string path)
		{
			GameObject prefab;
			if (sPrefabs.TryGetValue(path, out prefab)) return prefab;
			Func<GameObject> build;
			if (!sPrefabBuilders.TryGetValue(path, out build)) return null;
			prefab = BuildAsset(build);
			sPrefabs[path] = prefab;
			return prefab;
		}

		/// <summary>Scenes get build indices in the order they are registered.</summary>
		public static void RegisterScene(string name, Action build)
		{
			int index = SceneIndex(name);
			if (index >= 0) sScenes[index] = new KeyValuePair<string, Action>(name, build);
			else sScenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		internal static int SceneIndex(string name)
		{
			for (int i = 0; i < sScenes.Count; i++) if (sScenes[i].Key == name) return i;
			return -1;
		}

		#endregion

		#region Messages

		internal static MethodInfo FindMethod(Type type, string name, bool withArgument)
		{
			string key = type.FullName + ":" + name + ":" + withArgument;
			MethodInfo found;
			lock (sMethodCache)
			{
				if (sMethodCache.TryGetValue(key, out found)) return found;
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						int count = m.GetParameters().Length;
						if (count == (withArgument ? 1 : 0)) { found = m; break; }
						if (found == null && count <= 1) found = m;
					}
				}
				sMethodCache[key] = found;
			}
			return found;
		}

		/// <summary>Calls a message by name, public or private; an exception is logged, as the engine does.</summary>
		internal static object CallMessage(Component target, string name, object value, bool withArgument)
		{
			MethodInfo m = FindMethod(target.GetType(), name, withArgument);
			if (m == null) return null;
			try
			{
				object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		private static void Call(Component target, string name)
		{
			object result = CallMessage(target, name, null, false);
			if (name == "Start" && result is IEnumerator) StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
		}

		internal static bool SendMessageTo(Component target, string name, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), name, value != null);
			if (m == null) return false;
			CallMessage(target, name, value, value != null);
			return true;
		}

		/// <summary>Sends a message (OnApplicationPause, OnApplicationQuit...) to every active script.</summary>
		public static void Broadcast(string name, object value = null)
		{
			foreach (Behaviour b in Snapshot())
				if (!b.mDestroyed && b is MonoBehaviour && b.gameObject.activeInHierarchy) SendMessageTo(b, name, value);
		}

		#endregion

		#region Activation

		internal static void OnComponentAdded(Component c)
		{
			GameObject go = c.gameObject;
			if (go.mIsAsset || go.mAwakePending || !go.activeInHierarchy) return;
			Activate(c);
		}

		private static void Activate(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || b.mDestroyed) return;
			if (!b.mAwoken)
			{
				b.mAwoken = true;
				if (b is MonoBehaviour) Call(b, "Awake");
			}
			if (b.enabled && !b.mOnEnableCalled && !b.mDestroyed && b.gameObject.activeInHierarchy)
			{
				b.mOnEnableCalled = true;
				if (b is MonoBehaviour) Call(b, "OnEnable");
				else b.OnEngineEnable();
			}
		}

		private static void Deactivate(Behaviour b)
		{
			if (!b.mOnEnableCalled) return;
			b.mOnEnableCalled = false;
			if (b is MonoBehaviour) Call(b, "OnDisable");
			else b.OnEngineDisable();
		}

		private static void ActivateComponents(GameObject go)
		{
			foreach (Component c in go.mComponents.ToArray()) Activate(c);
		}

		internal static void OnHierarchyActiveChanged(GameObject go, bool before)
		{
			if (go.mIsAsset || go.mAwakePending) return;
			bool after = go.activeInHierarchy;
			if (before == after) return;
			if (after) ActivateTree(go);
			else DeactivateTree(go);
		}

		private static void ActivateTree(GameObject go)
		{
			if (!go.activeInHierarchy || go.mAwakePending) return;
			ActivateComponents(go);
			foreach (Transform child in go.transform.Children.ToArray()) ActivateTree(child.gameObject);
		}

		private static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.mComponents.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null) continue;
				Deactivate(b);
				if (b is MonoBehaviour) StopAllCoroutines((MonoBehaviour)b);
			}
			foreach (Transform child in go.transform.Children.ToArray()) DeactivateTree(child.gameObject);
		}

		internal static void OnBehaviourEnabledChanged(Behaviour b)
		{
			if (b.gameObject == null || b.gameObject.mIsAsset || b.gameObject.mAwakePending) return;
			if (b.enabled) { if (b.gameObject.activeInHierarchy) Activate(b); }
			else Deactivate(b);
		}

		#endregion

		#region Destroy

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			lock (Sync)
			{
				obj.mDestroyScheduled = true;
				sPendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.mDestroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyTree(go);
				go.transform.SetParentSilently(null);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				DestroyComponent(c);
				c.gameObject.mComponents.Remove(c);
				return;
			}
			obj.mDestroyed = true;
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.Children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.mComponents.ToArray()) DestroyComponent(c);
			go.mDestroyed = true;
			lock (Sync) sObjects.Remove(go);
		}

		private static void DestroyComponent(Component c)
		{
			if (c.mDestroyed) return;
			Behaviour b = c as Behaviour;
			if (b != null)
			{
				Deactivate(b);
				if (b.mAwoken && b is MonoBehaviour) Call(b, "OnDestroy");
				MonoBehaviour m = b as MonoBehaviour;
				if (m != null) { StopAllCoroutines(m); CancelInvoke(m, null); }
				lock (Sync) sBehaviours.Remove(b);
			}
			c.mDestroyed = true;
		}

		#endregion

		#region Instantiate

		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = null;
			Construct(() =>
			{
				clone = CloneTree(source, parent, map, pairs, source.name + "(Clone)");
				foreach (KeyValuePair<Component, Component> pair in pairs) Serialization.CopyFields(pair.Key, pair.Value, map);
			});
			return map[original];
		}

		private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map,
			List<KeyValuePair<Component, Component>> pairs, string name)
		{
			GameObject clone = new GameObject(name);
			clone.mActiveSelf = source.mActiveSelf;
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			if (parent != null) clone.transform.SetParent(parent, false);
			foreach (Component c in source.mComponents)
			{
				if (c.mDestroyed) continue;
				Component copy;
				if (c is Transform) copy = clone.transform;
				else
				{
					copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.mGameObject = clone;
					clone.mComponents.Add(copy);
					Register(copy);
				}
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in source.transform.Children.ToArray())
				if (!child.mDestroyed) CloneTree(child.gameObject, clone.transform, map, pairs, child.name);
			return clone;
		}

		#endregion

		#region Coroutines and Invoke

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { mOwner = owner, mRoutine = routine };
			lock (Sync) sCoroutines.Add(c);
			Advance(c);
			return c;
		}

		private static void Advance(Coroutine c)
		{
			try
			{
				if (!c.mRoutine.MoveNext())
				{
					c.mDone = true;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				c.mDone = true;
				return;
			}
			object current = c.mRoutine.Current;
			c.mCurrent = current;
			c.mWaitingChild = null;
			c.mYieldFrame = Time.frameCount;
			WaitForSeconds wait = current as WaitForSeconds;
			if (wait != null) c.mResumeTime = Time.time + wait.mSeconds;
			else if (current is Coroutine) c.mWaitingChild = (Coroutine)current;
			else if (current is IEnumerator)
			{
				Coroutine child = new Coroutine { mOwner = c.mOwner, mRoutine = (IEnumerator)current };
				lock (Sync) sCoroutines.Add(child);
				c.mWaitingChild = child;
				Advance(child);
			}
		}

		private enum Phase { Update, Fixed, EndOfFrame }

		private static void StepCoroutines(Phase phase)
		{
			Coroutine[] all;
			lock (Sync) all = sCoroutines.ToArray();
			foreach (Coroutine c in all)
			{
				if (c.mDone) continue;
				if (c.mOwner.mDestroyed) { c.mDone = true; continue; }
				object current = c.mCurrent;
				bool ready;
				if (current is WaitForEndOfFrame) ready = phase == Phase.EndOfFrame;
				else if (current is WaitForFixedUpdate) ready = phase == Phase.Fixed;
				else if (phase != Phase.Update) ready = false;
				else if (current is WaitForSeconds) ready = Time.time >= c.mResumeTime;
				else if (c.mWaitingChild != null) ready = c.mWaitingChild.mDone;
				else ready = c.mYieldFrame < Time.frameCount;
				if (ready) Advance(c);
			}
			lock (Sync) sCoroutines.RemoveAll(x => x.mDone);
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
		{
			lock (Sync)
				foreach (Coroutine c in sCoroutines)
					if (c.mOwner == owner && (c == routine || (enumerator != null && c.mRoutine == enumerator))) c.mDone = true;
		}

		internal static void StopCoroutine(MonoBehaviour owner, string methodName)
		{
			lock (Sync)
				foreach (Coroutine c in sCoroutines)
					if (ReferenceEquals(c.mOwner, owner) && c.mMethodName == methodName) c.mDone = true;
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			lock (Sync)
				foreach (Coroutine c in sCoroutines)
					if (ReferenceEquals(c.mOwner, owner)) c.mDone = true;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			lock (Sync) sInvokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			lock (Sync) sInvokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			lock (Sync) return sInvokes.Exists(e => ReferenceEquals(e.owner, owner) && e.method == method);
		}

		private static void RunInvokes()
		{
			List<InvokeEntry> due = new List<InvokeEntry>();
			lock (Sync)
			{
				foreach (InvokeEntry e in sInvokes) if (e.time <= Time.time) due.Add(e);
				foreach (InvokeEntry e in due) sInvokes.Remove(e);
			}
			foreach (InvokeEntry e in due)
				if (!e.owner.mDestroyed) CallMessage(e.owner, e.method, null, false);
		}

		#endregion

		#region Frames and scenes

		/// <summary>Runs the action on the main thread at the start of the next frame (how a plugin's
		/// answer reaches the game); callable from any thread.</summary>
		public static void RunOnMainThread(Action action)
		{
			lock (Sync) sMainThreadActions.Add(action);
		}

		private static void RunMainThreadActions()
		{
			List<Action> due;
			lock (Sync)
			{
				if (sMainThreadActions.Count == 0) return;
				due = sMainThreadActions;
				sMainThreadActions = new List<Action>();
			}
			foreach (Action a in due)
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		private static Behaviour[] Snapshot()
		{
			lock (Sync) return sBehaviours.ToArray();
		}

		internal static void RequestLoadScene(string name)
		{
			sPendingScene = name;
		}

		/// <summary>Loads a registered scene now: the objects of the old scene (but those kept with
		/// DontDestroyOnLoad) are destroyed, the new one is built, and OnLevelWasLoaded is sent.</summary>
		public static void LoadSceneNow(string name)
		{
			int index = SceneIndex(name);
			if (index < 0)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			GameObject[] objects;
			lock (Sync) objects = sObjects.ToArray();
			foreach (GameObject go in objects)
				if (!go.mDestroyed && go.transform.parent == null && !go.mDontDestroyOnLoad) DestroyNow(go);
			ActiveSceneName = name;
			Construct(sScenes[index].Value);
			SceneManagement.SceneManager.RaiseSceneLoaded(name, index);
			Broadcast("OnLevelWasLoaded", index);
		}

		/// <summary>Runs one frame: Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end of
		/// frame and the destroys that are due.</summary>
		public static void Frame()
		{
			float now = Time.realtimeSinceStartup;
			// As the engine does, a long pause counts as at most a third of a second.
			Time.deltaTime = Time.frameCount == 0 ? 0f : Math.Min(now - sLastFrame, 1f / 3f);
			sLastFrame = now;
			Time.time += Time.deltaTime;
			Time.frameCount++;

			if (sPendingScene != null)
			{
				// What was destroyed before the load asked for is gone by the end of that frame.
				RunDestroys();
				string scene = sPendingScene;
				sPendingScene = null;
				LoadSceneNow(scene);
			}

			RunMainThreadActions();

			foreach (Behaviour b in Snapshot())
			{
				if (b.mStarted || b.mDestroyed || !b.mAwoken || !b.isActiveAndEnabled) continue;
				b.mStarted = true;
				if (b is MonoBehaviour) Call(b, "Start");
			}

			int steps = 0;
			while (sFixedTime + Time.fixedDeltaTime <= Time.time && steps++ < 5)
			{
				sFixedTime += Time.fixedDeltaTime;
				RunMessage("FixedUpdate");
				StepCoroutines(Phase.Fixed);
			}
			if (sFixedTime + Time.fixedDeltaTime <= Time.time) sFixedTime = Time.time;

			RunMessage("Update");
			RunInvokes();
			StepCoroutines(Phase.Update);
			RunMessage("LateUpdate");
			// The immediate-mode GUI's pass: nothing is drawn.
			RunMessage("OnGUI");
			StepCoroutines(Phase.EndOfFrame);
			RunDestroys();
		}

		private static void RunMessage(string name)
		{
			foreach (Behaviour b in Snapshot())
				if (b.mStarted && !b.mDestroyed && b is MonoBehaviour && b.isActiveAndEnabled && FindMethod(b.GetType(), name, false) != null)
					Call(b, name);
		}

		private static void RunDestroys()
		{
			List<Object> due = new List<Object>();
			lock (Sync)
			{
				foreach (KeyValuePair<Object, float> p in sPendingDestroy) if (p.Value <= Time.time) due.Add(p.Key);
				sPendingDestroy.RemoveAll(p => p.Value <= Time.time);
			}
			foreach (Object o in due) DestroyNow(o);
		}

		/// <summary>Runs frames for the given real time.</summary>
		public static void RunFor(float seconds)
		{
			RunUntil(() => false, seconds);
		}

		/// <summary>Runs frames until the condition holds or the time is up; tells whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
		{
			float end = Time.realtimeSinceStartup + timeoutSeconds;
			while (true)
			{
				Frame();
				if (condition()) return true;
				if (Time.realtimeSinceStartup >= end) return false;
				System.Threading.Thread.Sleep((int)(FrameInterval * 1000));
			}
		}

		/// <summary>Destroys every object, as quitting the player does, after OnApplicationQuit.</summary>
		public static void Quit()
		{
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
			GameObject[] objects;
			lock (Sync) objects = sObjects.ToArray();
			foreach (GameObject go in objects) if (!go.mDestroyed && go.transform.parent == null) DestroyNow(go);
			lock (Sync) { sCoroutines.Clear(); sInvokes.Clear(); sPendingDestroy.Clear(); sMainThreadActions.Clear(); }
			sPendingScene = null;
			ActiveSceneName = null;
		}

		#endregion
	}
}
