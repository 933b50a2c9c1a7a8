// The start (stand-in of the Unity player): fills what a scene or prefab file would have filled in.
// Each null serialized field of a script that holds a widget, component or GameObject gets a blank
// child object carrying that component, named after the field; a panel gets the alpha and scale
// tweens its window plays; fields holding an item prototype that the code clones get a prefab.
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlayerHost
{
	public static class Filler
	{
		private static readonly Regex Prototype = new Regex("^(item\\w*|pref\\w*|prefab\\w*|\\w*Prototype)$");

		/// <summary>A window object: the scripts on one object, with a "panel" child first.</summary>
		public static GameObject Window(string name, params Type[] scripts)
		{
			GameObject go = new GameObject(name);
			Child(go.transform, "panel", typeof(UIPanel));
			foreach (Type type in scripts) go.AddComponent(type);
			foreach (Type type in scripts) Fill(go.GetComponent(type));
			return go;
		}

		public static void Fill(Component script)
		{
			Fill(script, 0);
		}

		private static void Fill(Component script, int depth)
		{
			if (depth > 4) return;
			// Widgets go inside the window's panel, so hiding the panel hides them.
			Transform parent = script.transform.Find("panel");
			if (parent == null || parent.GetComponent<UIPanel>() == null) parent = script.transform;
			foreach (FieldInfo field in Serialization.SerializedFields(script.GetType()))
			{
				if (field.DeclaringType.Assembly == typeof(GameObject).Assembly) continue;
				Type type = field.FieldType;
				object value = field.GetValue(script);
				if (value is Object ? (Object)value != null : value != null) continue;
				if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) continue;
				if (type.IsAbstract || type == typeof(Component) || type == typeof(MonoBehaviour)) continue;
				// A script's own type (a pooled row's previous and next) links siblings the code sets.
				if (type == script.GetType()) continue;

				if (Prototype.IsMatch(field.Name) && type != typeof(Transform))
				{
					GameObject prefab = EngineHost.BuildAsset(() => {
						GameObject item = new GameObject(field.Name);
						Component c = type == typeof(GameObject) ? null : Decorate(item.AddComponent(type));
						if (c != null && IsScript(type)) Fill(c, depth + 1);
						return item;
					});
					field.SetValue(script, type == typeof(GameObject) ? (object)prefab : prefab.GetComponent(type));
					continue;
				}

				Transform child = field.Name == "panel" ? Child(script.transform, "panel", null) : Child(parent, field.Name, null);
				if (type == typeof(GameObject)) { field.SetValue(script, child.gameObject); continue; }
				if (type == typeof(Transform)) { field.SetValue(script, child); continue; }
				Component component = child.GetComponent(type) ?? Decorate(child.gameObject.AddComponent(type));
				field.SetValue(script, component);
				if (IsScript(type)) Fill(component, depth + 1);
			}
		}

		private static bool IsScript(Type type)
		{
			return type.Assembly != typeof(GameObject).Assembly;
		}

		/// <summary>The child with the name, made when missing, with the component when given.</summary>
		public static Transform Child(Transform parent, string name, Type component)
		{
			Transform child = parent.Find(name);
			if (child == null)
			{
				child = new GameObject(name).transform;
				child.SetParent(parent, false);
			}
			if (component != null && child.GetComponent(component) == null) Decorate(child.gameObject.AddComponent(component));
			return child;
		}

		/// <summary>A window's panel fades in from nothing, grows from 80% or slides in place; the tweens wait to be played.</summary>
		private static Component Decorate(Component component)
		{
			if (component is UIPanel)
			{
				GameObject go = component.gameObject;
				TweenAlpha alpha = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
				alpha.from = 0f;
				alpha.to = 1f;
				alpha.duration = 0.3f;
				alpha.enabled = false;
				TweenScale scale = go.GetComponent<TweenScale>() ?? go.AddComponent<TweenScale>();
				scale.from = new Vector3(0.8f, 0.8f, 1f);
				scale.to = Vector3.one;
				scale.duration = 0.3f;
				scale.enabled = false;
				TweenPosition position = go.GetComponent<TweenPosition>() ?? go.AddComponent<TweenPosition>();
				position.from = new Vector3(0f, -2f * Screen.height, 0f);
				position.to = Vector3.zero;
				position.duration = 0.3f;
				position.enabled = false;
			}
			return component;
		}
	}
}
