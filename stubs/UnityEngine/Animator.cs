/*
 * Stand-in for the Unity engine: Animator and the legacy particle system. The animator keeps
 * its parameters and the state last played on each layer; a played clip counts as ended at
 * once (normalizedTime 1). StringToHash is the CRC-32 of the name.
 * Animation events: an animator's controller lists its states, each with the events its clip
 * sends and the state that follows it. A state entered by Play, or by SetTrigger naming its
 * trigger, sends its events to the animator's GameObject (as SendMessage) in the next frame's
 * animation step (after Update), then the following state is entered. An animator with no
 * controller set loads Resources "Animators/<its GameObject's name without the suffixes in
 * parentheses added to it, such as (Clone)>", or first "Animators/<its parent's name>/<that name>"
 * where objects of one name hold different clips (a screen's "Content"); a `.asset.json` there
 * reads, for example:
 *   {"$type": "UnityEngine.RuntimeAnimatorController", "states": [
 *     {"name": "Enter", "trigger": "Off_Enter", "events": [{"function": "DispatchEvent",
 *      "stringParameter": "entered"}], "next": "Idle"}, {"name": "Idle"}]}
 * A state's "length" (seconds, default 0) delays its events and its following state by that
 * much game time. Its "show" and "hide" list child paths whose objects its clip turns on or off
 * (as a clip's curves on their active flag), set as the state is entered. The first state listed is the default state: it is entered each time the animator becomes
 * active and enabled, as Unity's animator starts over on enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		[Serializable]
		public class AnimationEventData
		{
			public string function;
			public string stringParameter;
		}

		[Serializable]
		public class StateData
		{
			public string name;
			public string trigger;
			public AnimationEventData[] events;
			public string next;
			public float length;
			public string[] show;
			public string[] hide;
		}

		public StateData[] states;

		internal StateData Find(int hash)
		{
			if (states != null)
			{
				foreach (StateData s in states)
				{
					if (s != null && Animator.StringToHash(s.name) == hash)
					{
						return s;
					}
				}
			}
			return null;
		}

		internal StateData FindTrigger(int hash)
		{
			if (states != null)
			{
				foreach (StateData s in states)
				{
					if (s != null && !string.IsNullOrEmpty(s.trigger) && Animator.StringToHash(s.trigger) == hash)
					{
						return s;
					}
				}
			}
			return null;
		}
	}

	public struct AnimatorStateInfo
	{
		internal int stateHash;

		public float normalizedTime
		{
			get { return 1f; }
		}

		public float length
		{
			get { return 0f; }
		}

		public bool loop
		{
			get { return false; }
		}

		public bool IsName(string name)
		{
			return Animator.StringToHash(name) == stateHash || Animator.StringToHash("Base Layer." + name) == stateHash;
		}
	}

	public class Animator : Behaviour
	{
		[NonSerialized]
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		[NonSerialized]
		readonly Dictionary<int, int> states = new Dictionary<int, int>();

		[NonSerialized]
		readonly List<int> entered = new List<int>();
		[NonSerialized]
		bool controllerLooked;
		[NonSerialized]
		bool playing;
		[NonSerialized]
		readonly Dictionary<int, float> enteredAt = new Dictionary<int, float>();
		[NonSerialized]
		static readonly List<Animator> stepping = new List<Animator>();
		RuntimeAnimatorController controller;

		RuntimeAnimatorController Controller
		{
			get
			{
				if (controller == null && !controllerLooked)
				{
					controllerLooked = true;
					string name = gameObject.name;
					while (name.EndsWith(")", StringComparison.Ordinal) && name.LastIndexOf('(') > 0)
					{
						name = name.Substring(0, name.LastIndexOf('('));
					}
					if (transform.parent != null)
					{
						controller = Resources.Load("Animators/" + transform.parent.name + "/" + name, typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
					}
					if (controller == null || controller.states == null)
					{
						controller = Resources.Load("Animators/" + name, typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
					}
				}
				return controller;
			}
		}

		/// <summary>
		/// Called by Player as the animator's object turns active or inactive: entering the active
		/// side starts the default state.
		/// </summary>
		internal void SyncActive(bool active)
		{
			active = active && enabled;
			if (active && !playing)
			{
				RuntimeAnimatorController c = Controller;
				if (c != null && c.states != null && c.states.Length > 0 && c.states[0] != null)
				{
					Enter(StringToHash(c.states[0].name));
				}
			}
			playing = active;
		}

		void Enter(int stateHash)
		{
			states[0] = stateHash;
			RuntimeAnimatorController c = Controller;
			if (c != null && c.Find(stateHash) != null)
			{
				RuntimeAnimatorController.StateData state = c.Find(stateHash);
				SetActive(state.show, true);
				SetActive(state.hide, false);
				entered.Add(stateHash);
				enteredAt[stateHash] = Time.time;
				if (!stepping.Contains(this))
				{
					stepping.Add(this);
				}
			}
		}

		void SetActive(string[] paths, bool value)
		{
			if (paths == null)
			{
				return;
			}
			foreach (string path in paths)
			{
				Transform child = transform.Find(path);
				if (child != null)
				{
					child.gameObject.SetActive(value);
				}
			}
		}

		/// <summary>
		/// The animation step of a frame: each enabled animator sends the events of the states
		/// entered before it, then enters their following states (sent in the next step).
		/// </summary>
		internal static void Step()
		{
			foreach (Animator a in stepping.ToArray())
			{
				if (a == null)
				{
					stepping.Remove(a);
					continue;
				}
				if (!a.isActiveAndEnabled)
				{
					continue;
				}
				Animator animator = a;
				int[] due = a.entered.Where(h => Time.time - animator.enteredAt[h] >= animator.Controller.Find(h).length - 1e-4f).ToArray();
				a.entered.RemoveAll(h => due.Contains(h));
				if (a.entered.Count == 0)
				{
					stepping.Remove(a);
				}
				foreach (int hash in due)
				{
					RuntimeAnimatorController.StateData state = a.Controller.Find(hash);
					if (state.events != null)
					{
						foreach (RuntimeAnimatorController.AnimationEventData e in state.events)
						{
							if (a == null || e == null || string.IsNullOrEmpty(e.function))
							{
								continue;
							}
							a.gameObject.SendMessage(e.function, e.stringParameter, SendMessageOptions.DontRequireReceiver);
						}
					}
					if (a != null && !string.IsNullOrEmpty(state.next) && a.states[0] == hash)
					{
						a.Enter(StringToHash(state.next));
					}
				}
			}
		}

		internal static void Forget()
		{
			stepping.Clear();
		}
		public float speed { get; set; } = 1f;

		public int layerCount
		{
			get { return 1; }
		}

		static readonly uint[] crcTable = MakeTable();

		static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
			{
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void Play(string stateName)
		{
			Play(StringToHash(stateName), -1, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer)
		{
			Play(StringToHash(stateName), layer, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash)
		{
			Play(stateNameHash, -1, float.NegativeInfinity);
		}

		public void Play(int stateNameHash, int layer)
		{
			Play(stateNameHash, layer, float.NegativeInfinity);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (layer > 0)
			{
				states[layer] = stateNameHash;
				return;
			}
			Enter(stateNameHash);
		}

		public void CrossFade(string stateName, float transitionDuration)
		{
			Play(stateName);
		}

		public void CrossFade(string stateName, float transitionDuration, int layer)
		{
			Play(stateName, layer);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			int hash;
			states.TryGetValue(layerIndex, out hash);
			return new AnimatorStateInfo { stateHash = hash };
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		public void SetTrigger(int id)
		{
			parameters[id] = true;
			RuntimeAnimatorController c = Controller;
			RuntimeAnimatorController.StateData state = c == null ? null : c.FindTrigger(id);
			if (state != null)
			{
				parameters[id] = false;
				Enter(StringToHash(state.name));
			}
		}

		public void ResetTrigger(string name)
		{
			ResetTrigger(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			parameters[id] = false;
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			parameters[id] = value;
		}

		public bool GetBool(string name)
		{
			return GetBool(StringToHash(name));
		}

		public bool GetBool(int id)
		{
			return GetParameter<bool>(id);
		}

		public void SetInteger(string name, int value)
		{
			SetInteger(StringToHash(name), value);
		}

		public void SetInteger(int id, int value)
		{
			parameters[id] = value;
		}

		public int GetInteger(string name)
		{
			return GetInteger(StringToHash(name));
		}

		public int GetInteger(int id)
		{
			return GetParameter<int>(id);
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(StringToHash(name), value);
		}

		public void SetFloat(int id, float value)
		{
			parameters[id] = value;
		}

		public float GetFloat(string name)
		{
			return GetFloat(StringToHash(name));
		}

		public float GetFloat(int id)
		{
			return GetParameter<float>(id);
		}

		/// <summary>
		/// A parameter's value, or the type's default when it is unset or of another type.
		/// </summary>
		T GetParameter<T>(int id)
		{
			object v;
			return parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T);
		}

		public void Update(float deltaTime)
		{
		}

		public void StopPlayback()
		{
		}
	}

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public Color32 color { get; set; }
			public float size { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public float startSize { get; set; }
			public Color32 startColor { get; set; }
		}

		[NonSerialized]
		Particle[] particles = new Particle[0];
		bool playing;

		public bool loop { get; set; }
		public float duration { get; set; }
		public float startLifetime { get; set; } = 1f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float time { get; set; }

		public bool isPlaying
		{
			get { return playing && loop; }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			playing = true;
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			playing = false;
		}

		public void Pause()
		{
			playing = false;
		}

		public void Clear()
		{
			particles = new Particle[0];
		}

		public void Simulate(float t)
		{
			time += t;
		}

		public void Simulate(float t, bool withChildren)
		{
			time += t;
		}

		public void Simulate(float t, bool withChildren, bool restart)
		{
			time = restart ? t : time + t;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			this.particles = new Particle[Math.Max(0, Math.Min(size, particles == null ? 0 : particles.Length))];
			if (particles != null)
			{
				Array.Copy(particles, this.particles, this.particles.Length);
			}
		}
	}
}
