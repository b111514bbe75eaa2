/*
 * Keeps a history of StateMachine<T> states on a stack so that a pushed state can hand control
 * back. PushState saves the current state and switches; PopState, or the current state's
 * completion, restores the saved one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Core
{
	public class StackStateMachine<T> : StateMachine<T>
	{
		private Stack<State<T>> stateStack = new Stack<State<T>>();
		
		public void PushState(State<T> state)
		{
			if (state == null)
			{
				Logger.Log("StateMachine::PushState - attempting to push a null state.");
				return;
			}
			
			if (currentState != null)
			{
				stateStack.Push(currentState);
			}
			
			ChangeState(state);
		}
		
		public void ChangeState(State<T>newState, bool clearStack)
		{
			// Clearing first means a later pop can't return to any state from before this change.
			if (clearStack)
				Clear();
			
			ChangeState(newState);
		}

		public void PopState()
		{
			// With nothing saved, the current state stays in place; this includes a bottom state
			// that reports completion.
			if (stateStack.Count == 0)
			{
				Debug.LogError("State machine has no states to pop!");
				return;
			}
			
			State<T> newState = stateStack.Pop();
			ChangeState(newState);
		}
	
		public State<T> PeekState()
		{
	        if (stateStack.Count == 0)
			{
	            return null;
			}

			return stateStack.Peek();
		}
		
		void Update()
		{
			if (currentState != null)
			{
				currentState.Update(Time.deltaTime);
			}
		}
		
		public void Clear()
		{
			stateStack.Clear();
		}
		
		override protected void OnStateComplete(State<T> state)
		{
			// Make sure the state calling us back is the one we were expecting.
			if (state != currentState)
			{
				Logger.Log("StateMachine::OnStateComplete - recieved callback from a state that is not the current state: " + state.StateName);
				return;
			}
			
			PopState();
		}
	}
}
