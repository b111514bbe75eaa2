/*
 * Reads JSON text into plain .NET values: objects become Dictionary<string, object>, arrays
 * List<object>, numbers double, and strings and booleans themselves. Parse<T> gives the result as
 * T, or default(T) when the text is not a T.
 */
using System.Collections.Generic;

namespace gs.data
{
	public static class JSON
	{
		public static T Parse<T>(string text)
		{
			object value = ToValue(new JSONObject(text));
			return value is T ? (T)value : default(T);
		}

		private static object ToValue(JSONObject json)
		{
			switch (json.type)
			{
				case JSONObject.Type.OBJECT:
					Dictionary<string, object> table = new Dictionary<string, object>();
					for (int i = 0; i < json.keys.Count; i++)
					{
						table[json.keys[i]] = ToValue(json.list[i]);
					}
					return table;
				case JSONObject.Type.ARRAY:
					List<object> list = new List<object>();
					foreach (JSONObject item in json.list)
					{
						list.Add(ToValue(item));
					}
					return list;
				case JSONObject.Type.NUMBER:
					return json.n;
				case JSONObject.Type.STRING:
					return json.str;
				case JSONObject.Type.BOOL:
					return json.b;
				default:
					return null;
			}
		}
	}
}
