/*
 * Stand-in for iTween. MoveTo, ScaleTo, RotateTo, RotateBy, FadeTo and ValueTo copy their Hash
 * arguments at once (keys in any case) and run as an iTween component added to the target, which
 * advances by Time.deltaTime on every frame of the engine's clock: after "delay" it eases from the
 * current value to the end value over "time" seconds (or distance / "speed"), sets the end value,
 * and sends "onupdate" and "oncomplete" by method name to the components of "onupdatetarget" /
 * "oncompletetarget" (the tweened object when not given), with the tweened value or
 * "oncompleteparams". A new tween of the same kind (ValueTo excepted) replaces a running one on the
 * same object; Stop removes every tween of an object without completing it.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeInOutQuad,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInQuint,
		easeInExpo,
		easeOutExpo,
		easeOutBack,
		linear
	}

	private enum Kinds
	{
		Move,
		Scale,
		Rotate,
		RotateBy,
		Fade,
		Value
	}

	private Kinds kind;
	private Hashtable args;
	private EaseType ease;
	private float delayLeft;
	private float duration;
	private float elapsed;
	private bool begun;
	private bool stopped;

	private Vector3 fromVector;
	private Vector3 toVector;
	private Vector3[] path;
	private float fromAlpha;
	private float toAlpha;
	private object fromValue;
	private object toValue;

	//--- Public API ---

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashtable = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			hashtable[args[i]] = args[i + 1];
		}
		return hashtable;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kinds.Move, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, Kinds.Scale, args);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, Kinds.Rotate, args);
	}

	public static void RotateBy(GameObject target, Hashtable args)
	{
		Launch(target, Kinds.RotateBy, args);
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		Launch(target, Kinds.Fade, args);
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, Kinds.Value, args);
	}

	public static void Stop(GameObject target)
	{
		if (target == null)
		{
			return;
		}
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.Halt();
		}
	}

	//--- Running ---

	private static void Launch(GameObject target, Kinds kind, Hashtable args)
	{
		// The callers reuse and clear their tables right after the call, so the arguments are
		// copied now, with lower-case keys.
		Hashtable copy = new Hashtable();
		foreach (DictionaryEntry entry in args)
		{
			copy[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		}

		if (kind != Kinds.Value)
		{
			foreach (iTween running in target.GetComponents<iTween>())
			{
				if (running.kind == kind)
				{
					running.Halt();
				}
			}
		}

		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = copy;
		tween.ease = copy.ContainsKey("easetype") ? ToEase(copy["easetype"]) : EaseType.easeOutExpo;
		tween.delayLeft = GetFloat(copy, "delay", 0f);
	}

	private void Halt()
	{
		stopped = true;
		Destroy(this);
	}

	private void Update()
	{
		if (stopped || args == null)
		{
			return;
		}
		if (!begun)
		{
			delayLeft -= Time.deltaTime;
			if (delayLeft > 0f)
			{
				return;
			}
			Begin();
			begun = true;
		}

		elapsed += Time.deltaTime;
		float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
		object value = Apply(Ease(ease, t));

		SendTo("onupdate", "onupdatetarget", kind == Kinds.Value ? value : args["onupdateparams"], kind == Kinds.Value || args.ContainsKey("onupdateparams"));

		if (t >= 1f)
		{
			// Marked finished before the message, so a tween the completion starts on this object
			// is not taken for a running one.
			Halt();
			SendTo("oncomplete", "oncompletetarget", args["oncompleteparams"], args.ContainsKey("oncompleteparams"));
		}
	}

	/// <summary>
	/// Reads the start values when the tween starts (after its delay) and the time it takes.
	/// </summary>
	private void Begin()
	{
		Transform t = transform;
		float distance = 0f;
		switch (kind)
		{
			case Kinds.Move:
				fromVector = t.position;
				toVector = TargetVector(fromVector, "position", false);
				if (args["path"] is Vector3[])
				{
					Vector3[] points = (Vector3[])args["path"];
					path = new Vector3[points.Length + 1];
					path[0] = fromVector;
					Array.Copy(points, 0, path, 1, points.Length);
					toVector = path[path.Length - 1];
					for (int i = 1; i < path.Length; i++)
					{
						distance += (path[i] - path[i - 1]).magnitude;
					}
				}
				else
				{
					distance = (toVector - fromVector).magnitude;
				}
				break;
			case Kinds.Scale:
				fromVector = t.localScale;
				toVector = TargetVector(fromVector, "scale", true);
				distance = (toVector - fromVector).magnitude;
				break;
			case Kinds.Rotate:
				fromVector = t.eulerAngles;
				Vector3 end = TargetVector(fromVector, "rotation", false);
				// Each angle turns the short way round.
				toVector = new Vector3(fromVector.x + Mathf.DeltaAngle(fromVector.x, end.x),
					fromVector.y + Mathf.DeltaAngle(fromVector.y, end.y),
					fromVector.z + Mathf.DeltaAngle(fromVector.z, end.z));
				distance = (toVector - fromVector).magnitude;
				break;
			case Kinds.RotateBy:
				// Amounts are whole turns: z = -1 turns once clockwise about z.
				fromVector = t.localEulerAngles;
				toVector = fromVector + TargetVector(Vector3.zero, "amount", false) * 360f;
				distance = (toVector - fromVector).magnitude;
				break;
			case Kinds.Fade:
				fromAlpha = CurrentAlpha();
				toAlpha = GetFloat(args, "alpha", GetFloat(args, "amount", 0f));
				distance = Mathf.Abs(toAlpha - fromAlpha);
				break;
			case Kinds.Value:
				fromValue = args["from"];
				toValue = args["to"];
				distance = ValueDistance(fromValue, toValue);
				break;
		}

		if (args.ContainsKey("speed"))
		{
			float speed = GetFloat(args, "speed", 0f);
			duration = speed > 0f ? distance / speed : 0f;
		}
		else
		{
			duration = GetFloat(args, "time", 1f);
		}
	}

	/// <summary>
	/// The end vector from the named key (a Vector3, a Vector2 or a Transform) or from the
	/// separate x, y and z keys over the start.
	/// </summary>
	private Vector3 TargetVector(Vector3 start, string key, bool localScale)
	{
		object value = args[key];
		if (value is Vector3)
		{
			return (Vector3)value;
		}
		if (value is Vector2)
		{
			Vector2 v = (Vector2)value;
			return new Vector3(v.x, v.y, start.z);
		}
		if (value is Transform)
		{
			Transform other = (Transform)value;
			return key == "position" ? other.position : (localScale ? other.localScale : other.eulerAngles);
		}
		return new Vector3(GetFloat(args, "x", start.x), GetFloat(args, "y", start.y), GetFloat(args, "z", start.z));
	}

	/// <summary>
	/// Sets the value for the eased fraction e and returns it (the value tweens' current value).
	/// </summary>
	private object Apply(float e)
	{
		Transform t = transform;
		switch (kind)
		{
			case Kinds.Move:
				t.position = path != null ? PointOnPath(e) : LerpVector(fromVector, toVector, e);
				break;
			case Kinds.Scale:
				t.localScale = LerpVector(fromVector, toVector, e);
				break;
			case Kinds.Rotate:
				t.eulerAngles = LerpVector(fromVector, toVector, e);
				break;
			case Kinds.RotateBy:
				t.localEulerAngles = LerpVector(fromVector, toVector, e);
				break;
			case Kinds.Fade:
				SetAlpha(fromAlpha + (toAlpha - fromAlpha) * e);
				break;
			case Kinds.Value:
				return LerpValue(fromValue, toValue, e);
		}
		return null;
	}

	private static Vector3 LerpVector(Vector3 a, Vector3 b, float e)
	{
		return new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
	}

	/// <summary>
	/// The point at fraction e of the path's length, along its straight segments.
	/// </summary>
	private Vector3 PointOnPath(float e)
	{
		float total = 0f;
		for (int i = 1; i < path.Length; i++)
		{
			total += (path[i] - path[i - 1]).magnitude;
		}
		if (e >= 1f || total <= 0f)
		{
			return path[path.Length - 1];
		}
		float along = total * e;
		for (int i = 1; i < path.Length; i++)
		{
			float segment = (path[i] - path[i - 1]).magnitude;
			if (along <= segment && segment > 0f)
			{
				return LerpVector(path[i - 1], path[i], along / segment);
			}
			along -= segment;
		}
		return path[path.Length - 1];
	}

	//--- Values (ValueTo) ---

	private static object LerpValue(object from, object to, float e)
	{
		if (from is Vector3 || to is Vector3)
		{
			return LerpVector(ToVector3(from), ToVector3(to), e);
		}
		if (from is Vector2 || to is Vector2)
		{
			Vector3 v = LerpVector(ToVector3(from), ToVector3(to), e);
			return new Vector2(v.x, v.y);
		}
		if (from is Color && to is Color)
		{
			Color a = (Color)from;
			Color b = (Color)to;
			return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
		}
		float f = Convert.ToSingle(from);
		float value = f + (Convert.ToSingle(to) - f) * e;
		if (from is int && to is int)
		{
			return (int)Math.Round(value);
		}
		return value;
	}

	private static float ValueDistance(object from, object to)
	{
		if (from is Vector3 || to is Vector3 || from is Vector2 || to is Vector2)
		{
			return (ToVector3(to) - ToVector3(from)).magnitude;
		}
		if (from is Color && to is Color)
		{
			Color a = (Color)from;
			Color b = (Color)to;
			return Mathf.Sqrt((b.r - a.r) * (b.r - a.r) + (b.g - a.g) * (b.g - a.g) + (b.b - a.b) * (b.b - a.b) + (b.a - a.a) * (b.a - a.a));
		}
		return Mathf.Abs(Convert.ToSingle(to) - Convert.ToSingle(from));
	}

	private static Vector3 ToVector3(object value)
	{
		if (value is Vector2)
		{
			Vector2 v = (Vector2)value;
			return new Vector3(v.x, v.y, 0f);
		}
		return (Vector3)value;
	}

	//--- Alpha (FadeTo) ---

	private float CurrentAlpha()
	{
		SpriteRenderer sprite = GetComponentInChildren<SpriteRenderer>(true);
		if (sprite != null)
		{
			return sprite.color.a;
		}
		UnityEngine.UI.Graphic graphic = GetComponentInChildren<UnityEngine.UI.Graphic>(true);
		return graphic != null ? graphic.color.a : 1f;
	}

	private void SetAlpha(float alpha)
	{
		foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
		{
			Color c = sprite.color;
			c.a = alpha;
			sprite.color = c;
		}
		foreach (UnityEngine.UI.Graphic graphic in GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
		{
			Color c = graphic.color;
			c.a = alpha;
			graphic.color = c;
		}
	}

	//--- Messages ---

	/// <summary>
	/// Calls the method named under nameKey on every component of the target object that has it,
	/// the way SendMessage does, with the value converted to the method's parameter type.
	/// </summary>
	private void SendTo(string nameKey, string targetKey, object value, bool hasValue)
	{
		string methodName = args[nameKey] as string;
		if (string.IsNullOrEmpty(methodName))
		{
			return;
		}
		GameObject target = args[targetKey] as GameObject;
		if (target == null)
		{
			target = gameObject;
		}
		foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
		{
			MethodInfo method = FindMethod(behaviour.GetType(), methodName, hasValue);
			if (method == null)
			{
				continue;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] callArgs = parameters.Length == 0 ? null : new object[] { ConvertTo(value, parameters[0].ParameterType) };
			try
			{
				method.Invoke(behaviour, callArgs);
			}
			catch (TargetInvocationException e)
			{
				// As with SendMessage, a failing receiver is logged and the tween goes on.
				Debug.LogException(e.InnerException);
			}
		}
	}

	private static MethodInfo FindMethod(Type type, string name, bool hasValue)
	{
		MethodInfo fallback = null;
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != name)
				{
					continue;
				}
				int count = m.GetParameters().Length;
				if (count == (hasValue ? 1 : 0))
				{
					return m;
				}
				if (count == 0 && fallback == null)
				{
					fallback = m;
				}
			}
		}
		return fallback;
	}

	private static object ConvertTo(object value, Type type)
	{
		if (value == null || type.IsInstanceOfType(value))
		{
			return value;
		}
		if (type == typeof(Vector2) && value is Vector3)
		{
			Vector3 v = (Vector3)value;
			return new Vector2(v.x, v.y);
		}
		if (type == typeof(Vector3) && value is Vector2)
		{
			return ToVector3(value);
		}
		if (type == typeof(int) && value is float)
		{
			return (int)Math.Round((float)value);
		}
		return Convert.ChangeType(value, type);
	}

	//--- Arguments and easing ---

	private static float GetFloat(Hashtable args, string key, float fallback)
	{
		object value = args[key];
		return value == null ? fallback : Convert.ToSingle(value);
	}

	private static EaseType ToEase(object value)
	{
		if (value is EaseType)
		{
			return (EaseType)value;
		}
		return (EaseType)Enum.Parse(typeof(EaseType), value.ToString(), true);
	}

	private static float Ease(EaseType ease, float t)
	{
		switch (ease)
		{
			case EaseType.easeInQuad:
				return t * t;
			case EaseType.easeInOutQuad:
				return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
			case EaseType.easeInSine:
				return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case EaseType.easeOutSine:
				return Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeInOutSine:
				return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
			case EaseType.easeInQuint:
				return t * t * t * t * t;
			case EaseType.easeInExpo:
				return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
			case EaseType.easeOutExpo:
				return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeOutBack:
				float s = 1.70158f;
				float u = t - 1f;
				return 1f + (s + 1f) * u * u * u + s * u * u;
			default:
				return t;
		}
	}
}
