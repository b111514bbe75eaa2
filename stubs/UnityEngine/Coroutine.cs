/*
 * Stand-in for the Unity engine: coroutines and what they yield. Coroutine keeps the running
 * stack of nested IEnumerators and what the top one waits for; Player steps it. A yielded
 * CustomYieldInstruction (WaitUntil, WWW ...) is waited on until its keepWaiting is false,
 * asked from the next frame on, not run in the same step as a nested IEnumerator.
 * YieldInstruction, WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame,
 * WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction, AsyncOperation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		object waitingFor;
		int yieldFrame;
		float until;
		bool realtime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Finish()
		{
			done = true;
			stack.Clear();
		}

		internal void Wait(object instruction)
		{
			waitingFor = instruction;
			yieldFrame = Time.frameCount;
			WaitForSeconds seconds = instruction as WaitForSeconds;
			if (seconds != null)
			{
				until = Time.time + seconds.seconds;
				realtime = false;
			}
		}

		internal bool IsReady(bool endOfFrame)
		{
			if (waitingFor is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame || Time.frameCount <= yieldFrame)
			{
				return false;
			}
			if (waitingFor is WaitForSeconds)
			{
				return (realtime ? Time.unscaledTime : Time.time) >= until - 1e-5f;
			}
			Coroutine other = waitingFor as Coroutine;
			if (other != null)
			{
				return other.done;
			}
			AsyncOperation operation = waitingFor as AsyncOperation;
			if (operation != null)
			{
				return operation.isDone;
			}
			CustomYieldInstruction custom = waitingFor as CustomYieldInstruction;
			if (custom != null)
			{
				return !custom.keepWaiting;
			}
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;

		public WaitForSecondsRealtime(float time)
		{
			until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < until - 1e-5f; }
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return predicate(); }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done = true;

		public bool isDone
		{
			get { return done; }
		}

		/// <summary>
		/// Gives only 0 or 1 in this stub, unlike Unity, which reports fractional progress while an
		/// operation loads.
		/// </summary>
		public float progress
		{
			get { return done ? 1f : 0f; }
		}

		public int priority { get; set; }

		/// <summary>
		/// Adding a handler in this stub calls it at once, even when done is false, and keeps
		/// nothing, while removing does nothing; Unity keeps the handler and calls it when the
		/// operation completes, calling it at once only if the operation is already done.
		/// </summary>
		public event Action<AsyncOperation> completed
		{
			add { value(this); }
			remove { }
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;

		public Object asset
		{
			get { return loaded; }
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle bundle;

		public AssetBundle assetBundle
		{
			get { return bundle; }
		}
	}
}
