// Stand-in of the Unity engine: what the engine's serializer does to script fields. A new component
// gets empty strings, lists, arrays and instances of [Serializable] classes in its serialized fields,
// and Instantiate copies serialized fields, pointing references inside the cloned hierarchy at the
// clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Serialization
	{
		private static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The fields the engine serializes: public ones and [SerializeField] private ones, not static, readonly or [NonSerialized].</summary>
		public static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] result;
			lock (sFields)
			{
				if (sFields.TryGetValue(type, out result)) return result;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
						if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
					}
				}
				result = list.ToArray();
				sFields[type] = result;
			}
			return result;
		}

		private static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null
				&& !typeof(IEnumerable).IsAssignableFrom(t);
		}

		private static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		internal static void InitDefaults(object target) { InitDefaults(target, 0); }

		private static void InitDefaults(object target, int depth)
		{
			// Nesting stops after eight levels, where Unity's serializer allows ten, and fields
			// below that limit stay null.
			if (depth > 7) return;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(target, string.Empty);
				else if (t.IsArray && t.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (IsList(t)) f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t))
				{
					object value = Activator.CreateInstance(t);
					InitDefaults(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || depth > 7) return value;
			Object o = value as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : value;
			}
			Type t = value.GetType();
			if (t.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (IsList(t))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (IsSerializableClass(t))
			{
				object copy = Activator.CreateInstance(t);
				foreach (FieldInfo f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			// Any other reference, such as a Dictionary or a class without [Serializable], is
			// shared with the clone; Unity does not serialize such a field and leaves the clone's
			// own value in place.
			return value;
		}
	}
}
