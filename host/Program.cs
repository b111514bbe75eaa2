/*
 * The start: does Unity's part for the game's one scene and no more. It points the engine
 * stand-in at src/Resources and at a run folder, creates the scene's root objects with the
 * project's own components (as the scene holds them), wires GameStateController.StateMachine (set
 * only by the scene in Unity), and runs frames. Touch input comes as typed lines on standard input:
 *   click NAME        the active button, toggle, pointer handler or touch tracker whose path ends
 *                     with NAME (or NAME and "Button": "click Missions" for MissionsButton)
 *   drag NAME TARGET  a finger put down on the draggable object NAME (one with a touch tracker or
 *                     a drag handler), moved onto TARGET (any active object) and lifted there
 *   hold NAME         a finger held a second on the draggable or clickable object NAME
 *   type NAME TEXT    sets the text of the input field whose path ends with NAME
 *   wait SECONDS      runs frames for that much game time
 *   network off|on    takes the device's network away or gives it back (Application.internetReachability)
 *   pause             the app goes to the background (OnApplicationPause(true)): no frames run,
 *                     and a wait lets that much real time pass, until
 *   resume            the app comes back to the foreground (OnApplicationPause(false))
 *   show              prints the active objects' paths with their texts; [click] marks what can be
 *                     clicked, [drag] what can be dragged; objects with the same path are
 *                     numbered: NAME#2 names the second of them (without a number, a command
 *                     takes the last of them on the screen)
 *   quit              ends
 * It ends at quit, at Application.Quit, or when standard input ends.
 * Options: --run DIR (persistent data, caches, PlayerPrefs; default ./run), --resources DIR
 * (default: src/Resources of this checkout).
 * It also does the native Android platform's part: it reports the platform to PlatformComponent,
 * with device tracking on and the tracker the install came with, the install referrer: the text
 * of the run folder's file "install-referrer" (without one, the component's "unknown").
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Core;
using Poker.Client.Analytics;
using Poker.Client.GameStates;
using Poker.Client.Platform;
using Poker.Client.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
	const float SETTLE_SECONDS = 0.5f;

	/// <summary>
	/// In the background (after pause, until resume): no frames run.
	/// </summary>
	static bool paused;

	public static int Main(string[] args)
	{
		string runFolder = Path.Combine(Directory.GetCurrentDirectory(), "run");
		string resources = null;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--run") runFolder = args[++i];
			else if (args[i] == "--resources") resources = args[++i];
		}
		Player.Init(resources ?? FindResources(), runFolder);
		BuildScene();

		BlockingCollection<string> input = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				input.Add(line);
			}
			input.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		while (!Player.Quitting)
		{
			string line;
			if (input.TryTake(out line))
			{
				if (!Execute(line.Trim()))
				{
					break;
				}
			}
			else if (input.IsCompleted)
			{
				break;
			}
			else
			{
				if (!paused)
				{
					Player.Tick();
				}
				Thread.Sleep(Math.Max(1, (int)(Time.unscaledDeltaTime * 1000)));
			}
		}
		return 0;
	}

	public static string FindResources()
	{
		foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "src", "Resources");
				if (Directory.Exists(candidate))
				{
					return candidate;
				}
			}
		}
		return Path.Combine(Directory.GetCurrentDirectory(), "src", "Resources");
	}

	/// <summary>
	/// The scene's root objects. Awake runs as each is made; Start on the first frame. The tests
	/// boot the game through this too.
	/// </summary>
	public static GameStateMachine BuildScene()
	{
		new GameObject("LoggerConfig", typeof(LoggerConfig));
		new GameObject("MonoBehaviourProxy", typeof(MonoBehaviourProxy));
		new GameObject("Download", typeof(Download));
		new GameObject("InternetReachabilityVerifier", typeof(InternetReachabilityVerifier));
		new GameObject("SwrveComponent", typeof(SwrveComponent));
		new GameObject("HelpShiftGO", typeof(HelpShiftGO));
		new GameObject("Analytics", typeof(Analytics));
		GameObject container = new GameObject("UI Container", typeof(UIContainer));
		new GameObject("UICamera", typeof(Camera)).transform.SetParent(container.transform);
		GameObject game = new GameObject("GameStateController", typeof(GameStateController));
		GameStateMachine machine = game.AddComponent<GameStateMachine>();
		game.GetComponent<GameStateController>().StateMachine = machine;
		// The native platform's part (see the top): the install referrer is the tracker.
		string referrer = Path.Combine(Player.RunFolder, "install-referrer");
		PlatformComponent platform = PlatformComponent.Instance;
		platform.UpdatePlatform("android", true, File.Exists(referrer) ? File.ReadAllText(referrer).Trim() : platform.LocalTracker);
		return machine;
	}

	/// <summary>
	/// One typed command; false at quit. The tests type through this too.
	/// </summary>
	public static bool Execute(string line)
	{
		string[] parts = line.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0)
		{
			return true;
		}
		if (paused && parts[0] != "wait" && parts[0] != "resume" && parts[0] != "quit")
		{
			Console.WriteLine("? the app is in the background: wait SECONDS, resume, quit");
			return true;
		}
		switch (parts[0])
		{
			case "quit":
				return false;
			case "wait":
				float seconds;
				if (parts.Length < 2 || !float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
				{
					seconds = 1f;
				}
				if (paused)
				{
					Thread.Sleep((int)(seconds * 1000));
				}
				else
				{
					Player.Run(seconds);
				}
				break;
			case "pause":
				if (!paused)
				{
					paused = true;
					Player.Pause(true);
				}
				break;
			case "resume":
				if (paused)
				{
					paused = false;
					Player.Pause(false);
					Player.Run(SETTLE_SECONDS);
				}
				break;
			case "show":
				Show();
				break;
			case "click":
				if (parts.Length > 1)
				{
					Click(line.Substring(line.IndexOf(' ') + 1).Trim());
				}
				break;
			case "drag":
				string[] names = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (names.Length == 3)
				{
					Drag(names[1], names[2]);
				}
				break;
			case "hold":
				if (parts.Length > 1)
				{
					Hold(line.Substring(line.IndexOf(' ') + 1).Trim());
				}
				break;
			case "type":
				if (parts.Length > 1)
				{
					Type(parts[1], parts.Length > 2 ? parts[2] : "");
				}
				break;
			case "key":
				KeyCode key;
				if (parts.Length > 1 && Enum.TryParse(parts[1], true, out key))
				{
					Player.Key(key);
					Player.Run(SETTLE_SECONDS);
				}
				break;
			case "network":
				Application.internetReachability = parts.Length > 1 && parts[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
				break;
			default:
				Console.WriteLine("? commands: click NAME, drag NAME TARGET, hold NAME, type NAME TEXT, key escape, wait SECONDS, network off|on, pause, resume, show, quit");
				break;
		}
		return true;
	}

	/// <summary>
	/// False under a disabled Canvas, which draws nothing and takes no taps.
	/// </summary>
	static bool Drawn(GameObject go)
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			foreach (Component c in t.gameObject.GetComponents<Component>())
			{
				if (c is Canvas && !((Canvas)c).enabled)
				{
					return false;
				}
			}
		}
		return true;
	}

	static bool Clickable(GameObject go)
	{
		if (!Drawn(go))
		{
			return false;
		}
		foreach (Component c in go.GetComponents<Component>())
		{
			Selectable selectable = c as Selectable;
			if (selectable != null && (!selectable.IsInteractable() || !selectable.enabled))
			{
				continue;
			}
			if (c is IPointerClickHandler || c is IPointerDownHandler || c is IPointerUpHandler || c is TouchTracker)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// An object a finger can pick up: a touch tracker's (battle cards) or a UI drag handler's.
	/// </summary>
	static bool Draggable(GameObject go)
	{
		if (!Drawn(go))
		{
			return false;
		}
		foreach (Component c in go.GetComponents<Component>())
		{
			Behaviour b = c as Behaviour;
			if ((c is TouchTracker || c is IBeginDragHandler || c is IDragHandler) && (b == null || b.enabled))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The last accepted active object whose path ends with name (or name and "Button"), the last
	/// of them on the screen where some are (a finger touches what the screen shows: the decks
	/// of the deck editor's row beside the one shown have the same paths); with "#N" at its end,
	/// the N-th of them.
	/// </summary>
	static GameObject Find(string name, Func<GameObject, bool> accept)
	{
		int index = 0;
		int hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index))
		{
			name = name.Substring(0, hash);
		}
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject go in Player.ActiveObjects())
		{
			string path = Player.PathOf(go);
			if ((path == name || path.EndsWith("/" + name) || path.EndsWith("/" + name + "Button")) && go.activeInHierarchy && accept(go))
			{
				found.Add(go);
			}
		}
		if (found.Count == 0 || index > found.Count)
		{
			Console.WriteLine("no active " + name + (index > 0 ? "#" + index : ""));
			return null;
		}
		if (index > 0)
		{
			return found[index - 1];
		}
		return found.FindLast(OnScreen) ?? found[found.Count - 1];
	}

	static bool OnScreen(GameObject go)
	{
		Vector2 point = Player.ScreenPoint(go);
		return point.x >= 0 && point.x <= Screen.width && point.y >= 0 && point.y <= Screen.height;
	}

	static void Click(string name)
	{
		GameObject go = Find(name, Clickable);
		if (go == null)
		{
			return;
		}
		Player.Click(go);
		Player.Run(SETTLE_SECONDS);
	}

	static void Drag(string name, string target)
	{
		GameObject from = Find(name, Draggable);
		GameObject to = from == null ? null : Find(target, g => true);
		if (to == null)
		{
			return;
		}
		Player.Drag(from, to);
		Player.Run(SETTLE_SECONDS);
	}

	static void Hold(string name)
	{
		GameObject go = Find(name, g => Draggable(g) || Clickable(g));
		if (go == null)
		{
			return;
		}
		Player.Hold(go);
		Player.Run(SETTLE_SECONDS);
	}

	static void Type(string name, string text)
	{
		GameObject go = Find(name, g => g.GetComponents<InputField>().Length > 0 || TextProperty(g) != null);
		if (go == null)
		{
			return;
		}
		InputField[] fields = go.GetComponents<InputField>();
		if (fields.Length > 0)
		{
			InputField field = fields[0];
			field.text = text;
			field.onEndEdit.Invoke(text);
		}
		else
		{
			Component c;
			TextProperty(go, out c).SetValue(c, text);
		}
		Player.Run(SETTLE_SECONDS);
	}

	static PropertyInfo TextProperty(GameObject go)
	{
		Component c;
		return TextProperty(go, out c);
	}

	/// <summary>
	/// The text of a component that shows one (UI Text, TextMeshPro, input fields): its public
	/// string property "text".
	/// </summary>
	static PropertyInfo TextProperty(GameObject go, out Component owner)
	{
		foreach (Component c in go.GetComponents<Component>())
		{
			PropertyInfo p = c == null ? null : c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
			if (p != null && p.PropertyType == typeof(string) && p.CanRead)
			{
				owner = c;
				return p;
			}
		}
		owner = null;
		return null;
	}

	static void Show()
	{
		Dictionary<string, int> seen = new Dictionary<string, int>();
		foreach (GameObject go in Player.ActiveObjects())
		{
			if (!go.activeInHierarchy || !Drawn(go))
			{
				continue;
			}
			Component owner;
			PropertyInfo p = TextProperty(go, out owner);
			string text = p == null ? null : p.GetValue(owner) as string;
			bool clickable = Clickable(go);
			bool draggable = Draggable(go);
			if (clickable || draggable || !string.IsNullOrEmpty(text))
			{
				string path = Player.PathOf(go);
				int count;
				seen.TryGetValue(path, out count);
				seen[path] = ++count;
				Console.WriteLine(path + (count > 1 ? "#" + count : "") + (clickable ? " [click]" : "") + (draggable ? " [drag]" : "") + (string.IsNullOrEmpty(text) ? "" : " \"" + text.Replace("\n", " ") + "\""));
			}
		}
	}
}
