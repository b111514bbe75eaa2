/*
 * A scene component that lends static code a MonoBehaviour to run coroutines on. The scene holds
 * one; if static code asks before the scene has made it, one is made and kept across scene loads.
 */
using UnityEngine;

namespace Core
{
	public class MonoBehaviourProxy : MonoBehaviour
	{
		private static MonoBehaviourProxy instance;

		void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		public static MonoBehaviourProxy Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("MonoBehaviourProxy");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<MonoBehaviourProxy>();
				}

				return instance;
			}
		}
	}
}
