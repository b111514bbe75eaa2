/*
 * Writes an object's SerializeJSON fields and properties (its base classes' included, base first)
 * as a JSON object, and reads them back into an existing object. Nested objects, lists, arrays
 * and string-keyed dictionaries are handled in depth; enums are written by name and read from a
 * name or a number; numbers and booleans are also read from strings. Members marked
 * DoNotSerialize, and members without SerializeJSON, are left alone. Reading never replaces the
 * target: a nested object that already exists is filled in place, and any object that is
 * IJSONDeserializable gets OnPostDeserialize once its own fields are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Core.JSON
{
	public static class JSONSerializer
	{
		private const string LOG_CATEGORY = "JSON Serializer";

		/// <summary>
		/// DeclaredOnly makes each type in the chain give only its own members. GetMembers walks
		/// the base types itself, so without it inherited public members would be listed once per
		/// level.
		/// </summary>
		private const BindingFlags MEMBER_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// A field or a property that GetMembers found. Exactly one of Field and Property is set,
		/// and MemberType and GetValue rely on that.
		/// </summary>
		private class SerializedMember
		{
			public string Name;
			public FieldInfo Field;
			public PropertyInfo Property;

			public Type MemberType
			{
				get
				{
					return Field != null ? Field.FieldType : Property.PropertyType;
				}
			}

			public object GetValue(object target)
			{
				return Field != null ? Field.GetValue(target) : Property.GetValue(target, null);
			}

			/// <summary>
			/// A read-only property is skipped here. An object it already holds is still filled,
			/// because FromJSON fills the existing instance in place.
			/// </summary>
			public void SetValue(object target, object value)
			{
				if (Field != null)
				{
					Field.SetValue(target, value);
				}
				else if (Property.CanWrite)
				{
					Property.SetValue(target, value, null);
				}
			}
		}

		/// <summary>
		/// Keyed by runtime type, so a derived type gets its own list that also holds its base
		/// members. Each list is built once and reused by both reading and writing.
		/// </summary>
		private static Dictionary<Type, List<SerializedMember>> memberCache = new Dictionary<Type, List<SerializedMember>>();

		public static string Serialize(object obj)
		{
			return ToJSON(obj).ToString();
		}

		/// <summary>
		/// Fills target from json; a null or non-object json leaves it as it was.
		/// </summary>
		public static void Deserialize(JSONObject json, object target)
		{
			if (target == null)
			{
				Logger.LogError(LOG_CATEGORY, "Deserialize called with no target object");
				return;
			}

			if (json == null || !json.IsObject)
			{
				Logger.LogWarning(LOG_CATEGORY, "No JSON object to deserialize into " + target.GetType().Name);
				return;
			}

			foreach (SerializedMember member in GetMembers(target.GetType()))
			{
				// A key that is absent leaves the member untouched. A JSON null still goes on to
				// FromJSON.
				JSONObject value = json.GetField(member.Name);

				if (value == null)
				{
					continue;
				}

				// The current value is passed in so that a nested object is filled rather than
				// replaced, and a value type can keep its value when the JSON is null or
				// unreadable.
				member.SetValue(target, FromJSON(value, member.MemberType, member.GetValue(target)));
			}

			// This runs after all of this object's members are set. Nested objects have already
			// had their own call through FromJSON.
			IJSONDeserializable deserializable = target as IJSONDeserializable;

			if (deserializable != null)
			{
				deserializable.OnPostDeserialize();
			}
		}

		private static List<SerializedMember> GetMembers(Type type)
		{
			List<SerializedMember> members;

			if (memberCache.TryGetValue(type, out members))
			{
				return members;
			}

			List<Type> chain = new List<Type>();

			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				// Inserting at the front puts base types first: for C : B : A the chain is [A, B,
				// C].
				chain.Insert(0, t);
			}

			members = new List<SerializedMember>();

			foreach (Type t in chain)
			{
				foreach (FieldInfo field in t.GetFields(MEMBER_FLAGS))
				{
					SerializeJSON attribute = GetAttribute(field);

					if (attribute != null)
					{
						members.Add(new SerializedMember() { Name = attribute.Name ?? field.Name, Field = field });
					}
				}

				foreach (PropertyInfo property in t.GetProperties(MEMBER_FLAGS))
				{
					SerializeJSON attribute = GetAttribute(property);

					// Indexers and write-only properties are skipped, since they cannot be read
					// without arguments.
					if (attribute != null && property.CanRead && property.GetIndexParameters().Length == 0)
					{
						members.Add(new SerializedMember() { Name = attribute.Name ?? property.Name, Property = property });
					}
				}
			}

			memberCache[type] = members;
			return members;
		}

		private static SerializeJSON GetAttribute(MemberInfo member)
		{
			// DoNotSerialize wins even when SerializeJSON is also present, inherited attributes
			// included.
			if (member.IsDefined(typeof(DoNotSerializeAttribute), true))
			{
				return null;
			}

			return Attribute.GetCustomAttribute(member, typeof(SerializeJSON), true) as SerializeJSON;
		}

		#region Writing

		private static JSONObject ToJSON(object value)
		{
			if (value == null)
			{
				return new JSONObject();
			}

			Type type = value.GetType();

			// The order of checks matters. String comes before IEnumerable, bool before
			// IsPrimitive, and IDictionary before IEnumerable; otherwise each would be written the
			// wrong way.
			if (value is string)
			{
				return JSONObject.StringObject((string)value);
			}

			if (value is bool)
			{
				return new JSONObject((bool)value);
			}

			if (type.IsEnum)
			{
				return JSONObject.StringObject(value.ToString());
			}

			if (type.IsPrimitive || value is decimal)
			{
				return new JSONObject(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}

			if (value is IDictionary)
			{
				JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);

				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					// Keys are written as invariant-culture text, so an int key 3 becomes the
					// field "3".
					obj.AddField(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), ToJSON(entry.Value));
				}

				return obj;
			}

			if (value is IEnumerable)
			{
				JSONObject arr = new JSONObject(JSONObject.Type.ARRAY);

				foreach (object item in (IEnumerable)value)
				{
					arr.Add(ToJSON(item));
				}

				return arr;
			}

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

			foreach (SerializedMember member in GetMembers(type))
			{
				json.AddField(member.Name, ToJSON(member.GetValue(value)));
			}

			return json;
		}

		#endregion

		#region Reading

		private static object FromJSON(JSONObject json, Type type, object existing)
		{
			if (json.IsNull)
			{
				// A null keeps a value type's current value (an int field stays 5), while a
				// reference member is set to null.
				return type.IsValueType ? existing : null;
			}

			if (type == typeof(string))
			{
				if (json.IsString)
				{
					return json.str;
				}

				// A bool is written as "True" or "False". A number, object or array gives its JSON
				// text.
				return json.IsBool ? json.b.ToString() : json.ToString();
			}

			if (type == typeof(bool))
			{
				if (json.IsBool)
				{
					return json.b;
				}

				if (json.IsNumber)
				{
					return json.n != 0;
				}

				bool result;

				// bool.TryParse accepts "true" in any letter case. Apart from that, only "1"
				// counts as true.
				return bool.TryParse(json.str, out result) ? result : json.str == "1";
			}

			if (type.IsEnum)
			{
				if (json.IsNumber)
				{
					// The number is used as is, so 7 gives the enum value 7 even when no name has
					// it.
					return Enum.ToObject(type, (long)json.n);
				}

				try
				{
					return Enum.Parse(type, json.str.Trim(), true);
				}
				catch (Exception)
				{
					Logger.LogWarning(LOG_CATEGORY, "'" + json.str + "' is not a " + type.Name);
					return existing;
				}
			}

			if (type.IsPrimitive || type == typeof(decimal))
			{
				double number = 0;

				if (json.IsNumber)
				{
					number = json.n;
				}
				else if (json.IsBool)
				{
					number = json.b ? 1 : 0;
				}
				else if (!json.IsString || !double.TryParse(json.str, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				{
					return existing;
				}

				// Every number goes through double. For an int, Convert rounds half to even: "2.5"
				// gives 2 and "3.5" gives 4.
				return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
			}

			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				// JSON that is not an array gives an empty array, which replaces the old one.
				int count = json.IsArray ? json.list.Count : 0;
				Array array = Array.CreateInstance(elementType, count);

				for (int i = 0; i < count; i++)
				{
					array.SetValue(FromJSON(json.list[i], elementType, null), i);
				}

				return array;
			}

			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				// Unlike a nested object, a dictionary is always rebuilt, so entries missing from
				// the JSON are dropped.
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type, true);
				Type[] arguments = GetGenericArguments(type, typeof(IDictionary<,>));
				// A non-generic dictionary falls back to string keys and object values.
				Type keyType = arguments != null ? arguments[0] : typeof(string);
				Type valueType = arguments != null ? arguments[1] : typeof(object);

				if (json.IsObject)
				{
					for (int i = 0; i < json.keys.Count; i++)
					{
						// Keys pass through FromJSON as strings, so "3" becomes 3 for an int key
						// and a name becomes an enum value.
						object key = FromJSON(JSONObject.StringObject(json.keys[i]), keyType, null);
						dictionary[key] = FromJSON(json.list[i], valueType, null);
					}
				}

				return dictionary;
			}

			if (typeof(IList).IsAssignableFrom(type))
			{
				IList list = (IList)Activator.CreateInstance(type, true);
				Type[] arguments = GetGenericArguments(type, typeof(IList<>));
				Type elementType = arguments != null ? arguments[0] : typeof(object);

				if (json.IsArray)
				{
					foreach (JSONObject item in json.list)
					{
						list.Add(FromJSON(item, elementType, null));
					}
				}

				return list;
			}

			if (type == typeof(object))
			{
				// Scalars come back as string, double or bool. An array or object stays the
				// JSONObject itself.
				return json.IsString ? (object)json.str : json.IsNumber ? (object)json.n : json.IsBool ? (object)json.b : json;
			}

			// Passing true allows a non-public parameterless constructor. Deserialize then fills
			// the object and calls its OnPostDeserialize.
			object target = existing ?? Activator.CreateInstance(type, true);
			Deserialize(json, target);
			return target;
		}

		private static Type[] GetGenericArguments(Type type, Type genericInterface)
		{
			// The first matching interface found gives the arguments. A type that implements none
			// gives null, and the callers then fall back to defaults.
			foreach (Type implemented in type.GetInterfaces())
			{
				if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == genericInterface)
				{
					return implemented.GetGenericArguments();
				}
			}

			return null;
		}

		#endregion
	}
}
