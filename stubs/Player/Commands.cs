// The start (stand-in of the Unity player): the typed commands a player drives the game with.
//   screen                  every visible window: its labels, buttons, shown parts and actions
//   click Type.Method [arg] what a button wired to that method does: call it on the active Type
//   set Type.field value    type into an input or label, flip a toggle, move a slider, pick a list value,
//                           drag an object to that x
//   tap                     touch the screen
//   pause, resume           the app goes to the background and comes back
//   wait SECONDS            run frames for that long
//   quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlayerHost
{
	public class Commands
	{
		private static readonly Assembly Game = typeof(GameEvent).Assembly;
		private static readonly HashSet<string> Messages = new HashSet<string> {
			"Awake", "Start", "Update", "LateUpdate", "FixedUpdate", "OnEnable", "OnDisable", "OnDestroy",
			"OnGameEvent", "OnApplicationPause", "OnApplicationQuit", "OnLevelWasLoaded" };

		private readonly TextWriter mOut;

		public Commands(TextWriter output)
		{
			mOut = output;
		}

		/// <summary>Runs one command line; false means quit.</summary>
		public bool Run(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			mOut.WriteLine("> " + line.Trim());
			try
			{
				switch (words[0])
				{
					case "screen": mOut.Write(Screen()); break;
					case "click": Click(words[1], words.Length > 2 ? words[2] : null); break;
					case "set": Set(words[1], words.Length > 2 ? words[2] : string.Empty); break;
					case "wait": EngineHost.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
					case "tap": Tap(); break;
					case "pause": EngineHost.Broadcast("OnApplicationPause", true); break;
					case "resume": EngineHost.Broadcast("OnApplicationPause", false); break;
					case "quit": return false;
					default: mOut.WriteLine("unknown command; use screen, click Type.Method [arg], set Type.field value, tap, pause, resume, wait SECONDS, quit"); break;
				}
			}
			catch (Exception e)
			{
				mOut.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message));
			}
			return true;
		}

		private static bool IsScript(Component c)
		{
			return c is MonoBehaviour && c.GetType().Assembly == Game && !(c is Anchor) && !(c is LocaleLabel);
		}

		/// <summary>The scripts that only hold other windows or run the app are not windows.</summary>
		private static bool IsWindow(GameObject go)
		{
			return go.GetComponents<MonoBehaviour>().Any(c => IsScript(c) && !(c is Root) && !(c is ListGUI))
				&& go.GetComponentsInChildren<UIPanel>(true).Length > 0;
		}

		private static float Alpha(Transform t)
		{
			float alpha = 1f;
			for (; t != null; t = t.parent)
				foreach (UIRect rect in t.GetComponents<UIRect>()) alpha *= rect.alpha;
			return alpha;
		}

		/// <summary>Shown: active, enabled, not faded out, and not moved off the screen.</summary>
		private static bool Visible(Component c)
		{
			Behaviour b = c as Behaviour;
			Vector3 p = c.transform.position;
			return c.gameObject.activeInHierarchy && (b == null || b.enabled) && Alpha(c.transform) > 0.001f
				&& Mathf.Abs(p.x) < UnityEngine.Screen.width && Mathf.Abs(p.y) < UnityEngine.Screen.height;
		}

		/// <summary>Windows: the outermost objects with a game script and a panel, in scene order.</summary>
		public static List<GameObject> Windows()
		{
			List<GameObject> windows = new List<GameObject>();
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				if (t.parent != null || !t.gameObject.activeInHierarchy) continue;
				Collect(t, windows);
			}
			return windows;
		}

		private static void Collect(Transform t, List<GameObject> windows)
		{
			if (!t.gameObject.activeInHierarchy) return;
			if (IsWindow(t.gameObject))
			{
				if (t.GetComponentsInChildren<UIPanel>(true).Any(Visible)) windows.Add(t.gameObject);
				return;
			}
			foreach (Transform child in t) Collect(child, windows);
		}

		public static string Screen()
		{
			StringWriter o = new StringWriter();
			foreach (GameObject window in Windows())
			{
				Component[] scripts = window.GetComponents<MonoBehaviour>().Where(IsScript).ToArray();
				StringWriter w = new StringWriter();
				foreach (UILabel label in window.GetComponentsInChildren<UILabel>())
					if (Visible(label) && !string.IsNullOrEmpty(label.text)) w.WriteLine("  " + label.name + ": " + label.text.Replace("\n", " / "));
				List<string> buttons = window.GetComponentsInChildren<UIButton>().Where(Visible).Select(b => b.name).ToList();
				if (buttons.Count > 0) w.WriteLine("  buttons: " + string.Join(", ", buttons));
				List<string> on = window.GetComponentsInChildren<UIToggle>().Where(t => Visible(t) && t.value).Select(t => t.name).ToList();
				if (on.Count > 0) w.WriteLine("  on: " + string.Join(", ", on));
				foreach (UITexture texture in window.GetComponentsInChildren<UITexture>())
					if (Visible(texture) && texture.mainTexture != null && !string.IsNullOrEmpty(texture.mainTexture.name)) w.WriteLine("  " + texture.name + ": " + texture.mainTexture.name);
				foreach (UISprite sprite in window.GetComponentsInChildren<UISprite>())
					if (Visible(sprite) && !string.IsNullOrEmpty(sprite.spriteName)) w.WriteLine("  " + sprite.name + ": " + sprite.spriteName);
				foreach (UIBasicSprite bar in window.GetComponentsInChildren<UIBasicSprite>())
					if (Visible(bar) && bar.fillAmount < 1f) w.WriteLine("  " + bar.name + ": " + bar.fillAmount.ToString("P0", CultureInfo.InvariantCulture) + " filled");
				foreach (UIProgressBar bar in window.GetComponentsInChildren<UIProgressBar>())
					if (Visible(bar)) w.WriteLine("  " + bar.name + ": " + bar.value.ToString("P0", CultureInfo.InvariantCulture));
				// A part of a row of the window is named after the row.
				List<string> shown = new List<string>();
				foreach (Component script in window.GetComponentsInChildren<MonoBehaviour>().Where(IsScript))
					foreach (FieldInfo f in Serialization.SerializedFields(script.GetType()))
					{
						GameObject part = f.GetValue(script) as GameObject;
						if (f.FieldType == typeof(GameObject) && part != null && part.transform.IsChildOf(script.transform) && part.activeInHierarchy && Alpha(part.transform) > 0.001f)
							shown.Add(script.gameObject == window ? f.Name : script.name + "." + f.Name);
					}
				if (shown.Count > 0) w.WriteLine("  shown: " + string.Join(", ", shown));
				List<string> actions = new List<string>();
				foreach (Component script in scripts)
					foreach (MethodInfo m in script.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
						if (m.ReturnType == typeof(void) && !m.IsSpecialName && !Messages.Contains(m.Name) && m.GetParameters().Length <= 1)
							actions.Add(script.GetType().Name + "." + m.Name + (m.GetParameters().Length == 1 ? " <" + m.GetParameters()[0].ParameterType.Name + ">" : ""));
				if (w.ToString().Length == 0) continue;
				o.WriteLine("[" + string.Join(" + ", scripts.Select(s => s.GetType().Name)) + "]");
				o.Write(w.ToString());
				if (actions.Count > 0) o.WriteLine("  actions: " + string.Join(", ", actions.Distinct()));
			}
			return o.ToString();
		}

		/// <summary>The active instance of the game's (or NGUI's) type with the name; Type#N is the Nth in scene order.</summary>
		private static Component Find(string typeName)
		{
			int n = 1;
			int hash = typeName.IndexOf('#');
			if (hash >= 0)
			{
				n = int.Parse(typeName.Substring(hash + 1));
				typeName = typeName.Substring(0, hash);
			}
			// The screen names a script by its short name, which scripts of two namespaces may share.
			Type[] types = Game.GetTypes().Concat(typeof(UIWidget).Assembly.GetTypes())
				.Where(t => (t.Name == typeName || t.FullName == typeName) && typeof(Component).IsAssignableFrom(t)).ToArray();
			if (types.Length == 0) throw new ArgumentException("no script " + typeName);
			Component found = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
				.SelectMany(InSceneOrder).SelectMany(t => t.GetComponents<Component>().Where(c => types.Any(type => type.IsInstanceOfType(c)))).Skip(n - 1).FirstOrDefault();
			if (found == null) throw new ArgumentException("no active " + typeName + (hash >= 0 ? " #" + n : ""));
			return found;
		}

		/// <summary>The active objects of the hierarchy, parents before children, as the screen lists them.</summary>
		private static IEnumerable<Transform> InSceneOrder(Transform t)
		{
			if (!t.gameObject.activeInHierarchy) return Enumerable.Empty<Transform>();
			return new[] { t }.Concat(t.Cast<Transform>().SelectMany(InSceneOrder));
		}

		private static object Convert(string text, Type type)
		{
			if (type.IsEnum) return Enum.Parse(type, text, true);
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		public static void Click(string target, string arg)
		{
			int dot = target.LastIndexOf('.');
			Component script = Find(target.Substring(0, dot));
			string name = target.Substring(dot + 1);
			MethodInfo method = script.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (arg == null ? 0 : 1))
				?? script.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == name && m.GetParameters().All(p => p.IsOptional));
			if (method == null) throw new ArgumentException("no action " + target);
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = parameters.Select((p, i) => i == 0 && arg != null ? Convert(arg, p.ParameterType) : p.DefaultValue).ToArray();
			method.Invoke(script, values);
		}

		/// <summary>A touch of the screen's middle: pressed for a frame, let go.</summary>
		private static void Tap()
		{
			Vector3 middle = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);
			EngineHost.Pointer(middle, true);
			EngineHost.Frame();
			EngineHost.Frame();
			EngineHost.Pointer(middle, false);
			EngineHost.Frame();
		}

		/// <summary>Drags the object with the pointer, through the UI camera, to the local x: pressed on it, moved, let go.</summary>
		private static void Drag(Transform handle, float x)
		{
			Camera camera = UICamera.currentCamera;
			Vector3 from = camera.WorldToScreenPoint(handle.position);
			Vector3 to = camera.WorldToScreenPoint(handle.parent.TransformPoint(new Vector3(x, handle.localPosition.y, handle.localPosition.z)));
			EngineHost.Pointer(from, true);
			EngineHost.Frame();
			EngineHost.Frame();
			EngineHost.Pointer(to, true);
			EngineHost.Frame();
			EngineHost.Pointer(to, false);
			EngineHost.Frame();
		}

		/// <summary>Sets a widget a field holds (input, label, toggle, slider, popup list), moves an object it
		/// holds (dragging it to that x), or sets a plain field.</summary>
		public static void Set(string target, string value)
		{
			int dot = target.LastIndexOf('.');
			Component script = Find(target.Substring(0, dot));
			FieldInfo field = script.GetType().GetField(target.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (field == null) throw new ArgumentException("no field " + target);
			object widget = field.GetValue(script);
			if (widget is UIInput) ((UIInput)widget).value = value;
			else if (widget is UIToggle) ((UIToggle)widget).value = bool.Parse(value);
			else if (widget is UIProgressBar) ((UIProgressBar)widget).value = float.Parse(value, CultureInfo.InvariantCulture);
			else if (widget is UIPopupList) ((UIPopupList)widget).value = value;
			else if (widget is UILabel) ((UILabel)widget).text = value;
			else if (widget is Component) Drag(((Component)widget).transform, float.Parse(value, CultureInfo.InvariantCulture));
			else field.SetValue(script, Convert(value, field.FieldType));
		}
	}
}
