/*
 * Stand-in for the Unity engine: a prefab described in data. The prefabs themselves are not
 * here (see Placeholders); where the game's code relies on what a prefab holds beyond its
 * fields (the components on its root, the handlers its buttons call), a `<path>.prefab.json`
 * beside where the prefab would be says so, and Resources builds the placeholder prefab from
 * it. A node names its components and children; its events list the methods they call:
 *   {"components": ["Poker.Client.GameStates.Landing.LandingUI"],
 *    "children": [
 *      {"name": "missionsButton", "components": ["Button"], "onClick": ["OnMissionsClicked"]},
 *      {"name": "Panel/soundToggle", "components": ["Toggle"],
 *       "onValueChanged": ["MoreUI.OnSoundToggled"]},
 *      {"name": "Panel/Title", "components": ["Text"], "text": "Settings", "active": false}]}
 * A node's "fields" give serialized values of its components, by component type, read as
 * JsonUtility reads them: {"fields": {"FTUENarrativeDialog": {"Animations": [...]}}}; a field of
 * a GameObject or Component type (or an array or list of them) takes the objects at the child
 * paths given ("." the object itself): {"fields": {"PokerView": {"SelectionCardAnchors":
 * ["Anchors/0", "Anchors/1"]}}}, also inside a serializable object a field holds. Its "absent"
 * lists component types the prefab lacks, so
 * GetComponent answers null for them and the code adds its own: {"absent": ["PopupStateMachine"]}.
 * A node's "position" and "scale" ([x, y] or [x, y, z]) are its local position and scale, where
 * the code lays things out from where the prefab put them (a world unit shows as a pixel, see
 * Camera); its "size" and "pivot" ([x, y]) the sizeDelta and pivot of its RectTransform, where
 * layout groups and drop targets go by sizes; its "layer" names its layer (for touches raycast
 * by layer).
 * A child's name may be a path. A component is named by its full or short type name. An event
 * (onClick, onValueChanged, onEndEdit or any UnityEvent field or property of a component on
 * that object) gets a persistent listener per entry: "Method" calls the nearest component, on
 * the object or above it, that has such a method; "Type.Method" the nearest of that type;
 * "Type.Method(1)" or "Method(GemStore)" calls it with that one argument (an int where the text
 * is a number, else the string; where the method takes a GameObject or Component, the object at
 * that path as references are written: "OnClickTab(.)" passes the object itself), as a Unity
 * persistent call with its argument does. A reference
 * path beginning with "/" is taken from the prefab's root, and a property of an Object type
 * is set as a field is ({"fields": {"Toggle": {"group": "/Content/List"}}}). The
 * built prefab is still a placeholder: what it does not describe is made when asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class PrefabData
	{
		public const string Extension = ".prefab.json";

		public static GameObject Build(string name, string file)
		{
			GameObject root = Placeholders.MakePrefab(name);
			JObject json = JObject.Parse(File.ReadAllText(file));
			BuildNode(root, json);
			ResolveEvents(root, json);
			return root;
		}

		static void BuildNode(GameObject go, JObject node)
		{
			VisitChildren(go, node, BuildNode);
			JArray components = node["components"] as JArray;
			if (components != null)
			{
				foreach (JToken typeName in components)
				{
					Type type = Resources.FindType((string)typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogError("Prefab data: no component type " + typeName);
						continue;
					}
					if (go.GetComponents(type).Length == 0)
					{
						go.AddComponent(type);
					}
				}
			}
			JObject fields = node["fields"] as JObject;
			if (fields != null)
			{
				foreach (JProperty p in fields.Properties())
				{
					Type type = Resources.FindType(p.Name);
					Component c = type == null ? null : go.GetComponent(type);
					if (c == null || !(p.Value is JObject))
					{
						Debug.LogError("Prefab data: no component " + p.Name + " for fields on " + Player.PathOf(go));
						continue;
					}
					JsonFields.Fill(c, (JObject)p.Value);
					SetReferences(go, c, (JObject)p.Value);
				}
			}
			JArray absent = node["absent"] as JArray;
			if (absent != null)
			{
				go.absent = new List<Type>();
				foreach (JToken typeName in absent)
				{
					Type type = Resources.FindType((string)typeName);
					if (type != null)
					{
						go.absent.Add(type);
					}
				}
			}
			JToken text = node["text"];
			if (text != null)
			{
				foreach (Component c in go.components)
				{
					PropertyInfo p = c.GetType().GetProperty("text", typeof(string));
					if (p != null && p.CanWrite)
					{
						p.SetValue(c, (string)text);
					}
				}
			}
			JArray position = node["position"] as JArray;
			if (position != null && position.Count >= 2)
			{
				go.transform.localPosition = new Vector3((float)position[0], (float)position[1], position.Count > 2 ? (float)position[2] : 0f);
			}
			JArray pivot = node["pivot"] as JArray;
			if (pivot != null && pivot.Count >= 2)
			{
				Player.EnsureRectTransform(go).pivot = new Vector2((float)pivot[0], (float)pivot[1]);
			}
			JArray size = node["size"] as JArray;
			if (size != null && size.Count >= 2)
			{
				Player.EnsureRectTransform(go).sizeDelta = new Vector2((float)size[0], (float)size[1]);
			}
			JArray scale = node["scale"] as JArray;
			if (scale != null && scale.Count >= 2)
			{
				go.transform.localScale = new Vector3((float)scale[0], (float)scale[1], scale.Count > 2 ? (float)scale[2] : 1f);
			}
			JToken layer = node["layer"];
			if (layer != null)
			{
				go.layer = LayerMask.NameToLayer((string)layer);
			}
			JToken active = node["active"];
			if (active != null && active.Type == JTokenType.Boolean)
			{
				go.SetActive((bool)active);
			}
		}

		/// <summary>
		/// The fields of a GameObject or Component type (or arrays and lists of them), which
		/// JsonUtility leaves alone, take the objects at the given child paths ("." the object).
		/// </summary>
		static void SetReferences(GameObject go, object c, JObject values)
		{
			foreach (JProperty value in values.Properties())
			{
				// A property of an Object type (a toggle's group) is set through its setter.
				PropertyInfo p = c.GetType().GetProperty(value.Name);
				if (p != null && p.CanWrite && typeof(Object).IsAssignableFrom(p.PropertyType) && value.Value.Type == JTokenType.String)
				{
					p.SetValue(c, Reference(go, (string)value.Value, p.PropertyType));
				}
			}
			foreach (FieldInfo f in Serialization.Fields(c.GetType()))
			{
				JToken value;
				if (!Serialization.IsSerialized(f) || !values.TryGetValue(f.Name, out value))
				{
					continue;
				}
				Type type = f.FieldType;
				bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
				Type element = type.IsArray ? type.GetElementType() : list ? type.GetGenericArguments()[0] : type;
				if (!typeof(Object).IsAssignableFrom(element))
				{
					// A plain serializable object in the field takes its own references.
					if (value is JObject && f.GetValue(c) != null && !type.IsValueType)
					{
						SetReferences(go, f.GetValue(c), (JObject)value);
					}
					continue;
				}
				JArray paths = value as JArray ?? new JArray(value);
				Array found = Array.CreateInstance(element, paths.Count);
				for (int i = 0; i < paths.Count; i++)
				{
					found.SetValue(Reference(go, (string)paths[i], element), i);
				}
				if (type.IsArray)
				{
					f.SetValue(c, found);
				}
				else if (list)
				{
					// A list already in the field is refilled in place, as JsonFields does.
					System.Collections.IList items = (System.Collections.IList)f.GetValue(c) ?? (System.Collections.IList)Activator.CreateInstance(type);
					items.Clear();
					foreach (object item in found)
					{
						items.Add(item);
					}
					f.SetValue(c, items);
				}
				else
				{
					f.SetValue(c, found.Length > 0 ? found.GetValue(0) : null);
				}
			}
		}

		static object Reference(GameObject go, string path, Type type)
		{
			Transform t = string.IsNullOrEmpty(path) || path == "." ? go.transform : path.StartsWith("/", StringComparison.Ordinal) ? go.transform.root.Find(path) : go.transform.Find(path);
			if (t == null)
			{
				return null;
			}
			if (type == typeof(GameObject))
			{
				return t.gameObject;
			}
			if (type == typeof(RectTransform))
			{
				return Player.EnsureRectTransform(t.gameObject);
			}
			return typeof(Transform).IsAssignableFrom(type) ? t : (object)t.gameObject.GetComponent(type);
		}

		static void ResolveEvents(GameObject go, JObject node)
		{
			foreach (JProperty p in node.Properties())
			{
				JArray calls = p.Value as JArray;
				if (calls == null || p.Name == "children" || p.Name == "components" || p.Name == "absent" || p.Name == "position" || p.Name == "scale" || p.Name == "size" || p.Name == "pivot")
				{
					continue;
				}
				UnityEventBase unityEvent = FindEvent(go, p.Name);
				if (unityEvent == null)
				{
					Debug.LogError("Prefab data: no event " + p.Name + " on " + Player.PathOf(go));
					continue;
				}
				foreach (JToken call in calls)
				{
					string spec = (string)call;
					object argument = null;
					int open = spec.IndexOf('(');
					if (open > 0 && spec.EndsWith(")", StringComparison.Ordinal))
					{
						string text = spec.Substring(open + 1, spec.Length - open - 2);
						int number;
						argument = int.TryParse(text, out number) ? (object)number : text;
						spec = spec.Substring(0, open);
					}
					int dot = spec.LastIndexOf('.');
					string method = dot < 0 ? spec : spec.Substring(dot + 1);
					Component target = FindTarget(go, dot < 0 ? null : spec.Substring(0, dot), method, argument == null ? Arity(unityEvent) : 1);
					if (target == null)
					{
						Debug.LogError("Prefab data: no target for " + spec + " on " + Player.PathOf(go));
						continue;
					}
					// A method taking an Object gets the object at the argument's path, as a
					// persistent call carries an Object argument.
					MethodInfo taking = argument == null ? null : UnityEventBase.FindMethod(target.GetType(), method, 1);
					Type parameter = taking == null || taking.GetParameters().Length == 0 ? null : taking.GetParameters()[0].ParameterType;
					if (parameter != null && typeof(Object).IsAssignableFrom(parameter))
					{
						argument = Reference(go, argument.ToString(), parameter);
						if (argument == null)
						{
							Debug.LogError("Prefab data: no " + parameter.Name + " for " + (string)call + " on " + Player.PathOf(go));
							continue;
						}
					}
					unityEvent.AddPersistent(target, method, argument);
				}
			}
			VisitChildren(go, node, ResolveEvents);
		}

		/// <summary>
		/// Calls visit on each child the node lists that the object has under the same name.
		/// </summary>
		static void VisitChildren(GameObject go, JObject node, Action<GameObject, JObject> visit)
		{
			JArray children = node["children"] as JArray;
			if (children != null)
			{
				foreach (JObject child in children)
				{
					Transform t = go.transform.Find((string)child["name"] ?? "Child");
					if (t != null)
					{
						visit(t.gameObject, child);
					}
				}
			}
		}

		static UnityEventBase FindEvent(GameObject go, string name)
		{
			const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (Component c in go.components)
			{
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					FieldInfo f = t.GetField(name, Flags | BindingFlags.DeclaredOnly);
					if (f != null && typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
					{
						return f.GetValue(c) as UnityEventBase;
					}
					PropertyInfo p = t.GetProperty(name, Flags | BindingFlags.DeclaredOnly);
					if (p != null && p.CanRead && typeof(UnityEventBase).IsAssignableFrom(p.PropertyType))
					{
						return p.GetValue(c) as UnityEventBase;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The number of arguments the event passes (UnityEvent<T0, T1, T2> passes three).
		/// </summary>
		static int Arity(UnityEventBase unityEvent)
		{
			Type t = unityEvent.GetType();
			while (t != null && !t.IsGenericType)
			{
				t = t.BaseType;
			}
			return t == null ? 1 : t.GetGenericArguments().Length;
		}

		static Component FindTarget(GameObject go, string typeName, string method, int argumentCount)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				foreach (Component c in t.gameObject.components)
				{
					Type type = c.GetType();
					bool typeMatches = typeName == null || type.Name == typeName || type.FullName == typeName;
					if (typeMatches && UnityEventBase.FindMethod(type, method, argumentCount) != null)
					{
						return c;
					}
				}
			}
			return null;
		}
	}
}
