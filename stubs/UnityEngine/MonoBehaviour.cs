/*
 * Stand-in for the Unity engine: UnityEngine.MonoBehaviour, the base of the game's scripts.
 * Its messages (Awake, Start, Update ...) are called by Player through reflection; coroutines
 * and Invoke run on Player's frame clock.
 */
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[System.NonSerialized]
		internal bool awakeCalled;
		[System.NonSerialized]
		internal bool enableCalled;
		[System.NonSerialized]
		internal bool startCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Player.StartCoroutine(this, routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result;
			Messages.Deliver(this, methodName, value, out result);
			IEnumerator routine = result as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Player.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				return;
			}
			Player.StopCoroutines(this, routine, null, null);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null)
			{
				return;
			}
			Player.StopCoroutines(this, null, routine, null);
		}

		public void StopCoroutine(string methodName)
		{
			if (methodName == null)
			{
				return;
			}
			Player.StopCoroutines(this, null, null, methodName);
		}

		public void StopAllCoroutines()
		{
			Player.StopCoroutines(this, null, null, null);
		}

		public void Invoke(string methodName, float time)
		{
			// A method name that does not exist is skipped in silence when due in this stub, where
			// Unity logs that it couldn't be called.
			Player.Invoke(this, methodName, time, -1f);
		}

		/// <summary>
		/// A repeat rate of zero or less runs the method once here, where Unity throws.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Player.Invoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Player.CancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Player.CancelInvoke(this, methodName);
		}

		public bool IsInvoking()
		{
			return Player.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return Player.IsInvoking(this, methodName);
		}
	}
}
