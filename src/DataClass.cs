using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using CyroNor;

/// <summary>
/// Base of the plain data classes filled from server replies. Public instance fields are filled by
/// member name; members absent from the data leave their field as it is.
/// </summary>
public class DataClass
{
	public static T Parse<T>(ExpandoObject data) where T : new()
	{
		T result = new T();
		Fill(result, data);
		return result;
	}

	/// <summary>
	/// A value that cannot be turned into the field's type leaves that field as it is.
	/// </summary>
	protected static void Fill(object target, ExpandoObject data)
	{
		if (target == null || data == null)
		{
			return;
		}
		Type type = target.GetType();
		foreach (string name in data.GetDynamicMemberNames())
		{
			// "params" is a C# keyword, so its member is named param.
			FieldInfo field = type.GetField(name == "params" ? "param" : name, BindingFlags.Public | BindingFlags.Instance);
			if (field == null || field.IsInitOnly)
			{
				continue;
			}
			object value;
			if (TryConvert(data[name], field.FieldType, out value))
			{
				field.SetValue(target, value);
			}
		}
	}

	private static bool TryConvert(object raw, Type type, out object value)
	{
		value = null;
		Type underlying = Nullable.GetUnderlyingType(type);
		if (raw == null)
		{
			// A null cannot go into a plain value field.
			return !type.IsValueType || underlying != null;
		}
		if (underlying != null)
		{
			type = underlying;
		}

		try
		{
			if (type.IsInstanceOfType(raw))
			{
				value = raw;
				return true;
			}

			if (type == typeof(string))
			{
				ExpandoObject obj = raw as ExpandoObject;
				value = (obj != null) ? obj.ToJSONString() : Convert.ToString(raw, CultureInfo.InvariantCulture);
				return true;
			}

			if (type.IsEnum)
			{
				string name = raw as string;
				if (name != null)
				{
					long number;
					value = long.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
						? Enum.ToObject(type, number)
						: Enum.Parse(type, name, true);
				}
				else
				{
					value = Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
				}
				return true;
			}

			if (type == typeof(bool))
			{
				string text = raw as string;
				if (text != null)
				{
					double number;
					value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number != 0 : bool.Parse(text);
				}
				else
				{
					value = Convert.ToBoolean(raw, CultureInfo.InvariantCulture);
				}
				return true;
			}

			if (type.IsPrimitive || type == typeof(decimal))
			{
				string text = raw as string;
				if (text != null && type != typeof(char))
				{
					// Numeric text such as "12.5" goes through double, so it also fills an int.
					raw = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				value = Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
				return true;
			}

			IList list = raw as IList;
			if (list != null)
			{
				if (type.IsArray)
				{
					Type elementType = type.GetElementType();
					ArrayList items = ConvertItems(list, elementType);
					value = items.ToArray(elementType);
					return true;
				}
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type elementType = type.GetGenericArguments()[0];
					IList result = (IList)Activator.CreateInstance(type);
					foreach (object item in ConvertItems(list, elementType))
					{
						result.Add(item);
					}
					value = result;
					return true;
				}
				return false;
			}

			ExpandoObject data = raw as ExpandoObject;
			if (data != null && type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
			{
				value = Activator.CreateInstance(type);
				Fill(value, data);
				return true;
			}
		}
		catch (Exception)
		{
		}
		return false;
	}

	private static ArrayList ConvertItems(IList list, Type elementType)
	{
		ArrayList items = new ArrayList(list.Count);
		foreach (object item in list)
		{
			object converted;
			if (TryConvert(item, elementType, out converted))
			{
				items.Add(converted);
			}
		}
		return items;
	}
}
