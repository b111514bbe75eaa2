/*
 * A component that runs one State<T> at a time for the object T it sits beside. ChangeState
 * retires the current state, exiting it, or handing it to PreserveState when it is suspended, and
 * then enters the new one with the name and data of the state before it; a suspended state that
 * comes back is resumed instead of entered again. When the current state completes, the machine
 * hears of it through OnStateComplete, which subclasses use to pick the next state.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Core
{
	public class StateMachine<T> : MonoBehaviour
	{
		protected State<T> currentState;

		/// <summary>
		/// Name and data of the state that was last retired, handed to the next state's OnEnter.
		/// </summary>
		protected string lastState;
		protected Hashtable lastStateData;

		private Type lastStateType;

		public virtual void ChangeState(State<T> newState)
		{
			CleanupCurrentState();

			currentState = newState;

			if (currentState == null)
			{
				return;
			}

			if (currentState.IsSuspended)
			{
				currentState.Resume();
			}
			else
			{
				currentState.Attach(this);
				currentState.OnEnter(lastState, lastStateData, this);
			}
		}

		/// <summary>
		/// Retires the current state, leaving no state current: it is exited, or preserved when it
		/// is suspended. Its name, data and type become the last state's.
		/// </summary>
		protected void CleanupCurrentState()
		{
			if (currentState == null)
			{
				return;
			}

			State<T> oldState = currentState;
			currentState = null;

			lastState = oldState.StateName;
			lastStateData = oldState.StateData;
			lastStateType = oldState.GetType();

			if (oldState.IsSuspended)
			{
				PreserveState(oldState);
			}
			else
			{
				oldState.OnExit();
			}
		}

		/// <summary>
		/// Called by a state when it completes.
		/// </summary>
		internal void StateCompleted(State<T> state)
		{
			OnStateComplete(state);
		}

		protected virtual void OnStateComplete(State<T> state)
		{
		}

		/// <summary>
		/// Keeps a suspended state that is being replaced so it can be resumed later; the base
		/// machine has nowhere to keep it.
		/// </summary>
		protected virtual void PreserveState(State<T> state)
		{
		}

		public State<T> CurrentState
		{
			get
			{
				return currentState;
			}
		}

		public Type LastStateType
		{
			get
			{
				return lastStateType;
			}
		}
	}
}
