/*
 * Runs StateMachine<T> states one after another in first-in, first-out order, ticking the current
 * state each frame with Time.deltaTime. QueueState starts a state at once when nothing is running
 * and nothing is waiting; otherwise it appends the state. When the current state reports
 * completion, the next queued state replaces it, or null replaces it when the queue is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Core
{
	public class QueueStateMachine<T> : StateMachine<T>
	{
		private Queue<State<T>> stateQueue = new Queue<State<T>>();
		
		public void QueueState(State<T> newState)
		{
			if (newState == null)
			{
				Logger.Log("StateMachine::QueueState - attempting to queue a null state.");
				return;
			}

			if (currentState == null && stateQueue.Count == 0)
			{
				ChangeState(newState);
				return;
			}

	        stateQueue.Enqueue(newState);
		}

	    public void SuspendState()
	    {
	        // The IsSuspended checks stop a second Suspend or Resume from reaching the state.
	        if (currentState != null && currentState.IsSuspended == false)
	        {
	            currentState.Suspend();
	        }
	    }

	    public void ResumeState()
        {
            if (currentState != null && currentState.IsSuspended == true)
            {
                currentState.Resume();
            }
        }

		override protected void PreserveState(State<T> state)
		{
			// Queue has no insert-at-front, so the queue is rebuilt with this state first: with B
			// and C waiting, preserving A gives A, B, C.
			List<State<T>> tempList = new List<State<T>>();
			tempList.AddRange(stateQueue);
			tempList.Insert(0, state);

			stateQueue = new Queue<State<T>>(tempList);
		}

		void Update()
		{
			if (currentState != null)
			{
				currentState.Update(Time.deltaTime);
			}
		}
		
		override protected void OnStateComplete(State<T> state)
		{			
			// Make sure the state calling us back is the one we were expecting.
			if (state != currentState)
			{
				Logger.Log("StateMachine::OnStateComplete - recieved callback from a state that is not the current state: " + state.StateName);
				return;
			}
			
			// Advancing only here means each accepted completion moves exactly one step through
			// the queue.
			PumpQueue();
		}
		
		private void PumpQueue()
		{
			State<T> newState = (stateQueue.Count == 0) ? null : stateQueue.Dequeue();
	
			ChangeState(newState);
		}

		public void ClearQueue()
		{
			stateQueue.Clear();
			
			// Change state to null so nothing is going on while waiting for the addition of states
			ChangeState(null);
		}

		public State<T> LastStateInQueue
		{
			get
			{
				// If the stateQueue is empty, return the currentState.  Otherwise, return the last state in stateQueue.
				// This is necessary because we cant just return currentState when calling this method within a state's
				// AddedToStateMachine method.  Otherwise, null is returned which can lead to some serious problems.
				return stateQueue.Count == 0 ? currentState : stateQueue.ToArray()[stateQueue.Count-1];
			}
		}
	}
}
