/*
 * Stand-in for the Unity engine: the player loop. This is the one public entry the host and the
 * tests use (Unity itself has no such class):
 *
 *   Player.Init(string resourcesRoot, string runFolder)
 *       Resets the engine (scene, clock, coroutines, invokes, loaded assets, PlayerPrefs cache)
 *       and points Resources at resourcesRoot (src/Resources) and Application's folders and
 *       PlayerPrefs at runFolder (made if missing).
 *   Player.Tick()             runs one frame (see below); the clock advances one step.
 *   Player.Run(float seconds) runs frames until that much unscaled time has passed or Quitting.
 *   Player.RunUntil(Func<bool> done, float maxSeconds)  frames until done() or the time is up;
 *                             returns done().
 *   Player.Quitting           set by Application.Quit; the host ends its loop on it.
 *   Player.Pause(bool paused) sends OnApplicationPause / OnApplicationFocus to every script.
 *   Player.Click(GameObject) a tap: pointer down, up and click to the object's enabled
 *                             handlers (Button.onClick, Toggle ...); without such handlers, a
 *                             finger down and up on a collider's object (two frames); false if
 *                             neither or inactive.
 *   Player.Drag(GameObject from, GameObject to)  a finger put down on from's screen point, rested a
 *                             moment, moved over frames to to's screen point, rested there and
 *                             lifted: Input's touch goes through each phase (see Input), and the
 *                             event system's pointer down, begin drag, drag, pointer up, drop (on
 *                             to or the nearest handler above it) and end drag go to the handlers
 *                             as Unity sends them; false if either object is inactive.
 *   Player.Hold(GameObject)   a finger put down on the object's screen point, resting a second,
 *                             then lifted (with pointer down, up and click for UI handlers).
 *   Player.Key(KeyCode)       a key pressed and released: Input.GetKeyDown answers it in one frame.
 *   Player.ScreenPoint(GameObject)  where the object shows on the screen: a UI object's rect
 *                             centre through its root canvas's camera; another object's collider
 *                             centre (or position) through the first camera whose culling mask
 *                             holds its layer, as NGUITools.FindCameraForLayer finds it.
 *   Player.Roots              the scene's root GameObjects (in creation order).
 *   Player.ActiveObjects()    every active GameObject of the scene, depth first.
 *   Player.PathOf(GameObject) "Root/Child/Grandchild".
 *   Player.ResourcesRoot, Player.RunFolder  the two folders Init was given.
 *
 * Objects made from placeholder prefabs (see Placeholders) add a component when
 * GetComponent<T>() or GetComponentInChildren<T>() finds none: to look without adding, use
 * GetComponents<T>() (plural), which never adds.
 *
 * A frame: Start for scripts that have not started, FixedUpdate once for each fixedDeltaTime
 * step the clock has passed, Update, coroutines waiting on a frame, time, another coroutine,
 * an AsyncOperation or a CustomYieldInstruction, Invoke calls that are due, the animators' events (see Animator),
 * LateUpdate, coroutines waiting for the end of the frame, then the Destroy calls that are
 * due; after a frame in which Application.Quit was called, OnApplicationQuit goes to every
 * script.
 * Messages (Awake, OnEnable, Start ...) are found by reflection whatever their access, and an
 * exception thrown by one is logged and the frame goes on, as in Unity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class Player
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static bool quitSent;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
		}

		public static string ResourcesRoot { get; private set; } = Path.Combine(Directory.GetCurrentDirectory(), "Resources");

		public static string RunFolder { get; private set; } = Path.Combine(Path.GetTempPath(), "unity-standin-run");

		public static bool Quitting { get; internal set; }

		public static void Init(string resourcesRoot, string runFolder)
		{
			foreach (GameObject root in roots.ToArray())
			{
				foreach (GameObject go in Walk(root, false))
				{
					foreach (Component c in go.components)
					{
						c.destroyed = true;
					}
					go.destroyed = true;
				}
			}
			roots.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroys.Clear();
			quitSent = false;
			Quitting = false;
			ResourcesRoot = Path.GetFullPath(resourcesRoot);
			RunFolder = Path.GetFullPath(runFolder);
			Directory.CreateDirectory(RunFolder);
			Time.Reset();
			Application.targetFrameRate = -1;
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			PlayerPrefs.Forget();
			Resources.Forget();
			Animator.Forget();
			EventSystem.current = null;
			Input.Forget();
		}

		public static IList<GameObject> Roots
		{
			get { return roots.AsReadOnly(); }
		}

		public static IEnumerable<GameObject> ActiveObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject root in roots.ToArray())
			{
				Collect(root, true, list);
			}
			return list;
		}

		static List<GameObject> Walk(GameObject go, bool activeOnly)
		{
			List<GameObject> list = new List<GameObject>();
			Collect(go, activeOnly, list);
			return list;
		}

		static void Collect(GameObject go, bool activeOnly, List<GameObject> into)
		{
			if (go.destroyed || (activeOnly && !go.activeSelf))
			{
				return;
			}
			into.Add(go);
			foreach (Transform child in go.transform.children)
			{
				Collect(child.gameObject, activeOnly, into);
			}
		}

		public static string PathOf(GameObject go)
		{
			string path = go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent)
			{
				path = t.name + "/" + path;
			}
			return path;
		}

		public static void Run(float seconds)
		{
			float end = Time.unscaledTime + seconds;
			while (Time.unscaledTime < end - 1e-4f && !Quitting)
			{
				Tick();
			}
		}

		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			float end = Time.unscaledTime + maxSeconds;
			while (!done() && Time.unscaledTime < end && !Quitting)
			{
				Tick();
			}
			return done();
		}

		public static void Tick()
		{
			Time.Advance();
			List<MonoBehaviour> behaviours = EnabledBehaviours();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.startCalled && b.isActiveAndEnabled)
				{
					b.startCalled = true;
					IEnumerator routine = Messages.Call(b, "Start") as IEnumerator;
					if (routine != null)
					{
						StartCoroutine(b, routine);
					}
				}
			}
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f && Time.fixedDeltaTime > 0f)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				foreach (MonoBehaviour b in behaviours)
				{
					if (b.startCalled && b.isActiveAndEnabled)
					{
						Messages.Send(b, "FixedUpdate", null);
					}
				}
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.startCalled && b.isActiveAndEnabled)
				{
					Messages.Send(b, "Update", null);
				}
			}
			StepCoroutines(false);
			RunInvokes();
			Animator.Step();
			foreach (MonoBehaviour b in EnabledBehaviours())
			{
				if (b.startCalled && b.isActiveAndEnabled)
				{
					Messages.Send(b, "LateUpdate", null);
				}
			}
			StepCoroutines(true);
			RunDestroys();
			Input.EndFrame();
			if (Quitting && !quitSent)
			{
				quitSent = true;
				foreach (MonoBehaviour b in AllBehaviours())
				{
					Messages.Send(b, "OnApplicationQuit", null);
				}
			}
		}

		/// <summary>
		/// A tap on target as the event system delivers it: pointer down, pointer up and click to
		/// the target's enabled handlers (a Button's onClick, a Toggle ...). An object with none
		/// but a collider (a battle card) is touched instead: the finger goes down on its screen
		/// point for a frame and lifts the next. False when the object is inactive or has neither.
		/// </summary>
		public static bool Click(GameObject target)
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			PointerEventData data = new PointerEventData(EventSystem.current)
			{
				button = PointerEventData.InputButton.Left,
				pointerPress = target,
				rawPointerPress = target,
				clickCount = 1,
				clickTime = Time.unscaledTime,
				eligibleForClick = true
			};
			bool handled = ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
			handled |= ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
			handled |= ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
			if (!handled && (target.GetComponents<Collider>().Length > 0 || target.GetComponents<Collider2D>().Length > 0))
			{
				Vector2 point = ScreenPoint(target);
				Lift(Press(target, point), target, point);
				return true;
			}
			return handled;
		}

		const int DRAG_FRAMES = 10;
		const float DRAG_REST_SECONDS = 0.25f;
		const float HOLD_SECONDS = 1f;
		const float DRAG_THRESHOLD = 10f;

		/// <summary>
		/// A drag from one object to another over frames (see the header). Unity's event system
		/// begins a drag once the pointer is DRAG_THRESHOLD pixels from where it went down, sends
		/// the press's pointer up when another object takes the drag, and on release sends
		/// pointer up, click (when the release is over the pressed object), drop and end drag.
		/// </summary>
		public static bool Drag(GameObject from, GameObject to)
		{
			if (from == null || to == null || !from.activeInHierarchy || !to.activeInHierarchy)
			{
				return false;
			}
			Vector2 start = ScreenPoint(from);
			Vector2 end = ScreenPoint(to);
			PointerEventData data = Press(from, start);
			Rest(data, start, DRAG_REST_SECONDS);
			for (int i = 1; i <= DRAG_FRAMES; i++)
			{
				MoveTo(data, Vector2.Lerp(start, end, (float)i / DRAG_FRAMES));
			}
			Rest(data, end, DRAG_REST_SECONDS);
			Lift(data, to, end);
			return true;
		}

		/// <summary>
		/// A press held a second on the object, then lifted where it went down.
		/// </summary>
		public static bool Hold(GameObject target)
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			Vector2 point = ScreenPoint(target);
			PointerEventData data = Press(target, point);
			Rest(data, point, HOLD_SECONDS);
			Lift(data, target, point);
			return true;
		}

		/// <summary>
		/// A key down for one frame (the frame run here), as a device's back key sends Escape.
		/// </summary>
		public static void Key(KeyCode key)
		{
			Input.PressKey(key);
			Tick();
		}

		static PointerEventData Press(GameObject target, Vector2 point)
		{
			PointerEventData data = new PointerEventData(EventSystem.current)
			{
				button = PointerEventData.InputButton.Left,
				position = point,
				pressEventCamera = CanvasCamera(target),
				clickTime = Time.unscaledTime,
				clickCount = 1,
				eligibleForClick = true
			};
			data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			data.rawPointerPress = target;
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
			data.pressPosition = point;
			if (data.pointerDrag != null)
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDragHandler);
			}
			Input.Press(point);
			Tick();
			return data;
		}

		/// <summary>
		/// The finger stays down at point for that long.
		/// </summary>
		static void Rest(PointerEventData data, Vector2 point, float seconds)
		{
			float end = Time.unscaledTime + seconds;
			while (Time.unscaledTime < end && !Quitting)
			{
				MoveTo(data, point);
			}
		}

		static void MoveTo(PointerEventData data, Vector2 point)
		{
			data.delta = point - data.position;
			data.position = point;
			Input.Move(point);
			if (data.pointerDrag != null && !data.dragging && (point - data.pressPosition).sqrMagnitude >= DRAG_THRESHOLD * DRAG_THRESHOLD)
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
			}
			if (data.dragging && data.delta != Vector2.zero)
			{
				if (data.pointerPress != data.pointerDrag)
				{
					ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
					data.eligibleForClick = false;
					data.pointerPress = null;
					data.rawPointerPress = null;
				}
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
			}
			Tick();
		}

		static void Lift(PointerEventData data, GameObject over, Vector2 point)
		{
			data.delta = point - data.position;
			data.position = point;
			Input.Release(point);
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			if (data.eligibleForClick && data.pointerPress != null && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
			}
			if (data.pointerDrag != null && data.dragging)
			{
				ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			}
			data.dragging = false;
			data.pointerDrag = null;
			data.pointerPress = null;
			Tick();
		}

		/// <summary>
		/// The screen point of the object (see the header).
		/// </summary>
		public static Vector2 ScreenPoint(GameObject go)
		{
			RectTransform rect = go.transform as RectTransform;
			if (rect != null && Canvas(go) != null)
			{
				Vector3[] corners = new Vector3[4];
				rect.GetWorldCorners(corners);
				return RectTransformUtility.WorldToScreenPoint(CanvasCamera(go), (corners[0] + corners[2]) / 2f);
			}
			Vector3 point = go.transform.position;
			Collider[] colliders = go.GetComponents<Collider>();
			Collider2D[] colliders2D = go.GetComponents<Collider2D>();
			if (colliders.Length > 0)
			{
				point = colliders[0].bounds.center;
			}
			else if (colliders2D.Length > 0)
			{
				point = colliders2D[0].bounds.center;
			}
			foreach (Object o in SceneObjectsOfType(typeof(Camera)))
			{
				if ((((Camera)o).cullingMask & (1 << go.layer)) != 0)
				{
					return ((Camera)o).WorldToScreenPoint(point);
				}
			}
			return point;
		}

		/// <summary>
		/// The root canvas of a UI object (the topmost Canvas at or above it, whose camera the
		/// canvases nested in it draw through), or null.
		/// </summary>
		static Canvas Canvas(GameObject go)
		{
			Canvas root = null;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				Canvas[] canvases = t.gameObject.GetComponents<Canvas>();
				if (canvases.Length > 0)
				{
					root = canvases[0];
				}
			}
			return root;
		}

		/// <summary>
		/// The camera a UI object's canvas draws through (null for an overlay canvas or no canvas).
		/// </summary>
		static Camera CanvasCamera(GameObject go)
		{
			Canvas canvas = Canvas(go);
			return canvas == null ? null : canvas.worldCamera;
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in AllBehaviours())
			{
				Messages.Send(b, "OnApplicationPause", paused);
				Messages.Send(b, "OnApplicationFocus", !paused);
			}
		}

		static List<MonoBehaviour> EnabledBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in ActiveObjects())
			{
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.enabled)
					{
						list.Add(b);
					}
				}
			}
			return list;
		}

		static List<MonoBehaviour> AllBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject root in roots.ToArray())
			{
				foreach (GameObject go in Walk(root, false))
				{
					foreach (Component c in go.components.ToArray())
					{
						if (c is MonoBehaviour)
						{
							list.Add((MonoBehaviour)c);
						}
					}
				}
			}
			return list;
		}

		internal static IEnumerable<Object> SceneObjectsOfType(Type type)
		{
			foreach (GameObject go in ActiveObjects())
			{
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (Component c in go.components.ToArray())
				{
					if (type.IsInstanceOfType(c) && !c.destroyed)
					{
						yield return c;
					}
				}
			}
		}

		internal static GameObject FindInScene(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject go in ActiveObjects())
				{
					if (go.name == parts[parts.Length - 1] && PathOf(go).EndsWith(name.TrimStart('/'), StringComparison.Ordinal)
						&& (!name.StartsWith("/") || PathOf(go) == name.Substring(1)))
					{
						return go;
					}
				}
				return null;
			}
			foreach (GameObject go in ActiveObjects())
			{
				if (go.name == name)
				{
					return go;
				}
			}
			return null;
		}

		internal static void AddRoot(GameObject go)
		{
			if (!roots.Contains(go))
			{
				roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			roots.Remove(go);
		}

		internal static int RootIndex(GameObject go)
		{
			return roots.IndexOf(go);
		}

		internal static void ReplaceRoot(GameObject go, int index)
		{
			roots.Remove(go);
			roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
		}

		// Components

		internal static bool NeedsRectTransform(Type type)
		{
			if (typeof(UIBehaviour).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type) || typeof(CanvasGroup).IsAssignableFrom(type))
			{
				return true;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (r.m_Type0 == typeof(RectTransform) || r.m_Type1 == typeof(RectTransform) || r.m_Type2 == typeof(RectTransform))
				{
					return true;
				}
			}
			return false;
		}

		internal static bool CanAdd(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
				&& !typeof(Transform).IsAssignableFrom(type) && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
		}

		internal static Component AddComponent(GameObject go, Type type, bool lifecycle)
		{
			if (go == null || type == null)
			{
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform))
				{
					return EnsureRectTransform(go);
				}
				return go.transform;
			}
			if (!CanAdd(type))
			{
				Debug.LogError("AddComponent can't add " + type + " to " + go.name);
				return null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (required != null && go.GetComponents(required).Length == 0 && (CanAdd(required) || required == typeof(RectTransform)))
					{
						AddComponent(go, required, lifecycle);
					}
				}
			}
			if (NeedsRectTransform(type))
			{
				EnsureRectTransform(go);
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.owner = go;
			go.components.Add(component);
			Serialization.InitFields(component);
			if (go.isPlaceholder)
			{
				Placeholders.FillReferences(component);
			}
			if (lifecycle && component is Animator)
			{
				((Animator)component).SyncActive(go.activeInHierarchy);
			}
			if (lifecycle && component is MonoBehaviour)
			{
				if (Placeholders.Filling)
				{
					Placeholders.Defer((MonoBehaviour)component);
				}
				else
				{
					Sync((MonoBehaviour)component, go.activeInHierarchy);
				}
			}
			return component;
		}

		internal static RectTransform EnsureRectTransform(GameObject go)
		{
			RectTransform existing = go.transform as RectTransform;
			if (existing != null)
			{
				return existing;
			}
			Transform old = go.transform;
			RectTransform rect = new RectTransform();
			rect.CopyLocal(old);
			Transform parent = old.parent;
			if (parent != null)
			{
				int index = parent.children.IndexOf(old);
				parent.children.RemoveAt(index);
				rect.AttachInitial(parent, index);
			}
			foreach (Transform child in old.children.ToArray())
			{
				old.children.Remove(child);
				child.AttachInitial(rect, -1);
			}
			go.SetTransform(rect);
			old.destroyed = true;
			return rect;
		}

		// Lifecycle

		internal static void RefreshActive(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b.destroyed)
				{
					Sync(b, go.activeInHierarchy);
				}
				Animator animator = c as Animator;
				if (animator != null)
				{
					animator.SyncActive(go.activeInHierarchy);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				RefreshActive(child.gameObject);
			}
		}

		internal static void RefreshBehaviour(Behaviour behaviour)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b != null && !b.destroyed && b.gameObject != null)
			{
				Sync(b, b.gameObject.activeInHierarchy);
			}
			Animator animator = behaviour as Animator;
			if (animator != null && animator.gameObject != null)
			{
				animator.SyncActive(animator.gameObject.activeInHierarchy);
			}
		}

		static void Sync(MonoBehaviour b, bool active)
		{
			if (active && !b.awakeCalled)
			{
				b.awakeCalled = true;
				Messages.Send(b, "Awake", null);
				active = b.gameObject != null && b.gameObject.activeInHierarchy;
			}
			if (active && b.enabled && !b.enableCalled && !b.destroyed)
			{
				b.enableCalled = true;
				Messages.Send(b, "OnEnable", null);
			}
			if ((!active || !b.enabled) && b.enableCalled)
			{
				b.enableCalled = false;
				Messages.Send(b, "OnDisable", null);
			}
			if (!active && coroutines.Count > 0)
			{
				StopCoroutines(b, null, null, null);
			}
		}

		/// <summary>
		/// OnTransformChildrenChanged to the scripts on parent, whose children were added,
		/// removed or reordered.
		/// </summary>
		internal static void ChildrenChanged(Transform parent)
		{
			if (parent == null || parent.gameObject.destroyed)
			{
				return;
			}
			foreach (Component c in parent.gameObject.components.ToArray())
			{
				if (c is MonoBehaviour && ((MonoBehaviour)c).awakeCalled)
				{
					Messages.Send(c, "OnTransformChildrenChanged", null);
				}
			}
		}

		internal static void ParentChanged(Transform t)
		{
			foreach (GameObject go in Walk(t.gameObject, false))
			{
				foreach (Component c in go.components.ToArray())
				{
					if (c is MonoBehaviour && ((MonoBehaviour)c).awakeCalled)
					{
						Messages.Send(c, "OnTransformParentChanged", null);
					}
				}
			}
			RefreshActive(t.gameObject);
		}

		// Destroy

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			if (go != null && go.isAsset)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name);
				return;
			}
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			List<KeyValuePair<Object, float>> due = pendingDestroys.FindAll(p => p.Value <= Time.time + 1e-5f);
			pendingDestroys.RemoveAll(p => p.Value <= Time.time + 1e-5f);
			foreach (KeyValuePair<Object, float> p in due)
			{
				if (!p.Key.destroyed)
				{
					DestroyNow(p.Key);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component component = obj as Component;
			if (component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				DestroyComponent(component);
				if (component.owner != null)
				{
					component.owner.components.Remove(component);
				}
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component component)
		{
			MonoBehaviour b = component as MonoBehaviour;
			if (b != null)
			{
				if (b.enableCalled)
				{
					b.enableCalled = false;
					Messages.Send(b, "OnDisable", null);
				}
				if (b.awakeCalled)
				{
					Messages.Send(b, "OnDestroy", null);
				}
				StopCoroutines(b, null, null, null);
				CancelInvoke(b, null);
			}
			component.destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>(Walk(go, false));
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.enableCalled)
					{
						b.enableCalled = false;
						Messages.Send(b, "OnDisable", null);
					}
				}
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components.ToArray())
				{
					DestroyComponent(c);
				}
			}
			Transform parent = go.transform.parent;
			if (parent != null)
			{
				parent.children.Remove(go.transform);
				ChildrenChanged(parent);
			}
			roots.Remove(go);
			foreach (GameObject g in all)
			{
				g.destroyed = true;
			}
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			return StartCoroutine(owner, routine, null);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (owner == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner == null ? "null" : owner.name) + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine, methodName);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine, string methodName)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!ReferenceEquals(co.owner, owner))
				{
					continue;
				}
				if ((routine == null && coroutine == null && methodName == null)
					|| (routine != null && ReferenceEquals(co.routine, routine))
					|| (coroutine != null && ReferenceEquals(co, coroutine))
					|| (methodName != null && co.methodName == methodName))
				{
					co.Finish();
					coroutines.Remove(co);
				}
			}
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
				{
					coroutines.Remove(co);
					continue;
				}
				if (co.IsReady(endOfFrame))
				{
					Step(co);
				}
				if (co.done)
				{
					coroutines.Remove(co);
				}
			}
		}

		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				if (co.owner == null || !co.owner.gameObject.activeInHierarchy)
				{
					co.Finish();
					return;
				}
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.Finish();
					return;
				}
				if (co.done)
				{
					return;
				}
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
					{
						co.Finish();
					}
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null && !(current is CustomYieldInstruction))
				{
					co.stack.Push(nested);
					continue;
				}
				co.Wait(current);
				return;
			}
		}

		// Invoke

		internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + delay, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return invokes.Exists(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in invokes.ToArray())
			{
				if (!invokes.Contains(entry) || entry.due > Time.time + 1e-5f)
				{
					continue;
				}
				if (entry.owner.destroyed)
				{
					invokes.Remove(entry);
					continue;
				}
				if (entry.repeat > 0f)
				{
					entry.due += entry.repeat;
				}
				else
				{
					invokes.Remove(entry);
				}
				Messages.Send(entry.owner, entry.method, null);
			}
		}
	}
}
