/*
 * A JSON value tree: null, number, string, bool, object or array. Parsing a text builds the tree;
 * ToString prints it back as compact JSON. An object keeps its field names in keys and its values
 * in list, index for index, so field order is kept. A bare word that is not a number, true, false
 * or null reads as a string holding that word, a text that is not JSON as a whole reads as one
 * string, and a comma before a closing bracket is allowed. A JSONObject converts to bool as
 * "exists", so a missing field (null) reads as false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
	public enum Type
	{
		NULL,
		STRING,
		NUMBER,
		OBJECT,
		ARRAY,
		BOOL
	}

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public StringList keys;
	public string str;
	public double n;
	public bool b;

	public JSONObject()
	{
	}

	public JSONObject(Type type)
	{
		this.type = type;

		if (type == Type.OBJECT || type == Type.ARRAY)
		{
			list = new List<JSONObject>();
		}

		if (type == Type.OBJECT)
		{
			keys = new StringList();
		}
	}

	public JSONObject(bool value)
	{
		type = Type.BOOL;
		b = value;
	}

	public JSONObject(double value)
	{
		type = Type.NUMBER;
		n = value;
	}

	public JSONObject(JSONObject[] items) : this(Type.ARRAY)
	{
		list.AddRange(items);
	}

	public JSONObject(Dictionary<string, string> fields) : this(Type.OBJECT)
	{
		foreach (KeyValuePair<string, string> field in fields)
		{
			AddField(field.Key, field.Value);
		}
	}

	/// <summary>
	/// Parses text. maxDepth below zero means no depth limit; storeExcessLevels and strict are
	/// accepted for the callers' form. Text that does not parse leaves a null value.
	/// </summary>
	public JSONObject(string text, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		string trimmed = text.Trim();

		try
		{
			int pos = 0;
			JSONObject parsed = Parse(trimmed, ref pos);

			// A text that is not a JSON value as a whole, such as a sentence, is kept as a string.
			if (pos < trimmed.Length && "{[\"".IndexOf(trimmed[0]) < 0)
			{
				parsed = StringObject(trimmed);
			}

			CopyFrom(parsed);
		}
		catch (FormatException e)
		{
			Core.Logger.LogWarning("JSONObject: unable to parse (" + e.Message + "): " + (text.Length > 200 ? text.Substring(0, 200) : text));
			type = Type.NULL;
		}
	}

	public static JSONObject StringObject(string value)
	{
		JSONObject json = new JSONObject();
		json.type = Type.STRING;
		json.str = value;
		return json;
	}

	private void CopyFrom(JSONObject other)
	{
		type = other.type;
		list = other.list;
		keys = other.keys;
		str = other.str;
		n = other.n;
		b = other.b;
	}

	#region Parsing

	private static JSONObject Parse(string text, ref int pos)
	{
		SkipWhitespace(text, ref pos);

		if (pos >= text.Length)
		{
			throw new FormatException("unexpected end");
		}

		char c = text[pos];

		if (c == '{')
		{
			pos++;
			JSONObject obj = new JSONObject(Type.OBJECT);
			SkipWhitespace(text, ref pos);

			if (pos < text.Length && text[pos] == '}')
			{
				pos++;
				return obj;
			}

			while (true)
			{
				SkipWhitespace(text, ref pos);

				// A comma before the closing brace is allowed, as hand-written JSON often has one.
				if (pos < text.Length && text[pos] == '}')
				{
					pos++;
					return obj;
				}

				string key = ParseString(text, ref pos);
				SkipWhitespace(text, ref pos);
				Expect(text, ref pos, ':');
				JSONObject value = Parse(text, ref pos);
				obj.keys.Add(key);
				obj.list.Add(value);
				SkipWhitespace(text, ref pos);

				if (pos < text.Length && text[pos] == ',')
				{
					pos++;
					continue;
				}

				Expect(text, ref pos, '}');
				return obj;
			}
		}

		if (c == '[')
		{
			pos++;
			JSONObject arr = new JSONObject(Type.ARRAY);
			SkipWhitespace(text, ref pos);

			if (pos < text.Length && text[pos] == ']')
			{
				pos++;
				return arr;
			}

			while (true)
			{
				SkipWhitespace(text, ref pos);

				if (pos < text.Length && text[pos] == ']')
				{
					pos++;
					return arr;
				}

				arr.list.Add(Parse(text, ref pos));
				SkipWhitespace(text, ref pos);

				if (pos < text.Length && text[pos] == ',')
				{
					pos++;
					continue;
				}

				Expect(text, ref pos, ']');
				return arr;
			}
		}

		if (c == '"')
		{
			return StringObject(ParseString(text, ref pos));
		}

		// A number, true, false, null, or a bare word.
		int start = pos;

		while (pos < text.Length && ",:]}\r\n\t ".IndexOf(text[pos]) < 0)
		{
			pos++;
		}

		string word = text.Substring(start, pos - start);

		if (word.Length == 0)
		{
			throw new FormatException("unexpected '" + c + "' at " + start);
		}

		if (word == "true" || word == "false")
		{
			return new JSONObject(word == "true");
		}

		if (word == "null")
		{
			return new JSONObject();
		}

		double number;

		if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
		{
			return new JSONObject(number);
		}

		return StringObject(word);
	}

	private static string ParseString(string text, ref int pos)
	{
		Expect(text, ref pos, '"');
		StringBuilder sb = new StringBuilder();

		while (pos < text.Length)
		{
			char c = text[pos++];

			if (c == '"')
			{
				return sb.ToString();
			}

			if (c != '\\')
			{
				sb.Append(c);
				continue;
			}

			if (pos >= text.Length)
			{
				break;
			}

			char e = text[pos++];

			switch (e)
			{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u':
					if (pos + 4 > text.Length)
					{
						throw new FormatException("bad escape at " + pos);
					}
					sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber));
					pos += 4;
					break;
				default: sb.Append(e); break;
			}
		}

		throw new FormatException("unterminated string");
	}

	private static void SkipWhitespace(string text, ref int pos)
	{
		while (pos < text.Length && char.IsWhiteSpace(text[pos]))
		{
			pos++;
		}
	}

	private static void Expect(string text, ref int pos, char c)
	{
		if (pos >= text.Length || text[pos] != c)
		{
			throw new FormatException("expected '" + c + "' at " + pos);
		}

		pos++;
	}

	#endregion

	#region Fields and items

	/// <summary>
	/// Appends an item; a null value becomes an array on its first item.
	/// </summary>
	public void Add(JSONObject item)
	{
		if (type == Type.NULL)
		{
			type = Type.ARRAY;
			list = new List<JSONObject>();
		}

		list.Add(item ?? new JSONObject());
	}

	public void Add(string value)
	{
		Add(StringObject(value));
	}

	public void Add(int value)
	{
		Add(new JSONObject(value));
	}

	public void Add(float value)
	{
		Add(new JSONObject(value));
	}

	public void Add(bool value)
	{
		Add(new JSONObject(value));
	}

	/// <summary>
	/// Appends a field; a null value becomes an object on its first field.
	/// </summary>
	public void AddField(string name, JSONObject value)
	{
		if (type == Type.NULL)
		{
			type = Type.OBJECT;
			list = new List<JSONObject>();
			keys = new StringList();
		}

		keys.Add(name);
		list.Add(value ?? new JSONObject());
	}

	public void AddField(string name, string value)
	{
		AddField(name, value == null ? new JSONObject() : StringObject(value));
	}

	public void AddField(string name, int value)
	{
		AddField(name, new JSONObject(value));
	}

	public void AddField(string name, long value)
	{
		AddField(name, new JSONObject(value));
	}

	public void AddField(string name, float value)
	{
		AddField(name, new JSONObject(value));
	}

	public void AddField(string name, double value)
	{
		AddField(name, new JSONObject(value));
	}

	public void AddField(string name, bool value)
	{
		AddField(name, new JSONObject(value));
	}

	/// <summary>
	/// Replaces the value of a field, or adds the field when it is missing.
	/// </summary>
	public void SetField(string name, JSONObject value)
	{
		int index = keys == null ? -1 : keys.IndexOf(name);

		if (index < 0)
		{
			AddField(name, value);
			return;
		}

		list[index] = value ?? new JSONObject();
	}

	public void SetField(string name, string value)
	{
		SetField(name, StringObject(value));
	}

	public void SetField(string name, int value)
	{
		SetField(name, new JSONObject(value));
	}

	public void SetField(string name, float value)
	{
		SetField(name, new JSONObject(value));
	}

	public void SetField(string name, bool value)
	{
		SetField(name, new JSONObject(value));
	}

	public void RemoveField(string name)
	{
		int index = keys == null ? -1 : keys.IndexOf(name);

		if (index >= 0)
		{
			keys.RemoveAt(index);
			list.RemoveAt(index);
		}
	}

	public bool HasField(string name)
	{
		return type == Type.OBJECT && keys.Contains(name);
	}

	/// <summary>
	/// The value of a field, or null when this is not an object or has no such field.
	/// </summary>
	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT)
		{
			return null;
		}

		int index = keys.IndexOf(name);

		return index < 0 ? null : list[index];
	}

	/// <summary>
	/// The value at a '/'-separated path of field names, or null.
	/// </summary>
	public JSONObject Json(string path)
	{
		return Core.JSONUtils.Json(this, path);
	}

	public void Clear()
	{
		if (list != null)
		{
			list.Clear();
		}

		if (keys != null)
		{
			keys.Clear();
		}
	}

	public JSONObject this[string name]
	{
		get
		{
			return GetField(name);
		}
		set
		{
			SetField(name, value);
		}
	}

	public JSONObject this[int index]
	{
		get
		{
			return list != null && index >= 0 && index < list.Count ? list[index] : null;
		}
		set
		{
			list[index] = value;
		}
	}

	public int Count
	{
		get
		{
			return list == null ? 0 : list.Count;
		}
	}

	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsBool { get { return type == Type.BOOL; } }
	public bool IsObject { get { return type == Type.OBJECT; } }
	public bool IsArray { get { return type == Type.ARRAY; } }

	public float f { get { return (float)n; } }
	public long i { get { return (long)n; } }

	public static implicit operator bool(JSONObject json)
	{
		return (object)json != null;
	}

	#endregion

	#region Printing

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		Print(sb);
		return sb.ToString();
	}

	private void Print(StringBuilder sb)
	{
		switch (type)
		{
			case Type.NULL:
				sb.Append("null");
				break;
			case Type.BOOL:
				sb.Append(b ? "true" : "false");
				break;
			case Type.NUMBER:
				sb.Append(FormatNumber(n));
				break;
			case Type.STRING:
				PrintString(sb, str);
				break;
			case Type.ARRAY:
				sb.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
					{
						sb.Append(',');
					}
					list[i].Print(sb);
				}
				sb.Append(']');
				break;
			case Type.OBJECT:
				sb.Append('{');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
					{
						sb.Append(',');
					}
					PrintString(sb, keys[i]);
					sb.Append(':');
					list[i].Print(sb);
				}
				sb.Append('}');
				break;
		}
	}

	private static string FormatNumber(double value)
	{
		if (double.IsNaN(value) || double.IsInfinity(value))
		{
			return "0";
		}

		if (value == Math.Floor(value) && Math.Abs(value) < 1e15)
		{
			return ((long)value).ToString(CultureInfo.InvariantCulture);
		}

		return value.ToString("R", CultureInfo.InvariantCulture);
	}

	private static void PrintString(StringBuilder sb, string value)
	{
		sb.Append('"');

		foreach (char c in value ?? string.Empty)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
					{
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					}
					else
					{
						sb.Append(c);
					}
					break;
			}
		}

		sb.Append('"');
	}

	#endregion
}
