// Stand-in of the Unity engine: scene loading and Resources. The scenes and prefabs themselves are
// built by the host (EngineHost.RegisterScene / RegisterPrefab); textures and sounds that no one
// registered are blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static void RaiseSceneLoaded(string name, int index)
		{
			if (sceneLoaded != null) sceneLoaded(new Scene { name = name, buildIndex = index }, LoadSceneMode.Single);
		}

		/// <summary>Loads at the start of the next frame, as the engine does.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			EngineHost.RequestLoadScene(sceneName);
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> sPlaceholders = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			GameObject prefab = EngineHost.LoadPrefab(path);
			if (prefab != null)
			{
				if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
				if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
			}
			if (typeof(Texture).IsAssignableFrom(type) || typeof(AudioClip).IsAssignableFrom(type))
			{
				lock (sPlaceholders)
				{
					Object placeholder;
					string key = type.FullName + ":" + path;
					if (!sPlaceholders.TryGetValue(key, out placeholder))
					{
						placeholder = type == typeof(AudioClip) ? (Object)new AudioClip() : new Texture2D(2, 2);
						placeholder.name = path;
						sPlaceholders[key] = placeholder;
					}
					return placeholder;
				}
			}
			Debug.LogWarning("Resources.Load: nothing at " + path);
			return null;
		}

		public static void UnloadUnusedAssets() { }
	}
}
