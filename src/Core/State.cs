/*
 * Base for the states a StateMachine<T> runs. A state acts on its TargetObject and reads the
 * Hashtable it was made with as stateData; AssertStateData and ValidateStateDataEntry check that
 * an entry is there with the expected type. The machine calls OnEnter when the state becomes
 * current, Update each frame and OnExit when it is replaced. Complete hands control back to the
 * machine, which decides what runs next. A suspended state is kept by its machine instead of
 * exiting, and Resume picks it up again where it left off.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Core
{
	public class State<T>
	{
		/// <summary>
		/// Names a state data entry and the type its value must have.
		/// </summary>
		public class StateDataValidator
		{
			public readonly string Key;
			public readonly Type ValueType;

			public StateDataValidator(string key, Type valueType)
			{
				Key = key;
				ValueType = valueType;
			}
		}

		protected T targetObject;
		protected Hashtable stateData;
		protected string stateName;

		/// <summary>
		/// The machine running this state; set on entry.
		/// </summary>
		protected StateMachine<T> stateMachine;

		private bool isSuspended = false;
		private bool isComplete = false;

		public State(T targetObject, Hashtable stateData)
		{
			this.targetObject = targetObject;
			this.stateData = stateData;
			this.stateName = GetType().Name;
		}

		/// <summary>
		/// Called by the machine just before OnEnter, so that a state whose OnEnter does not call
		/// this base one can still Complete.
		/// </summary>
		internal void Attach(StateMachine<T> machine)
		{
			stateMachine = machine;
			isComplete = false;
		}

		public virtual void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<T> stateMachine)
		{
			this.stateMachine = stateMachine;
			isComplete = false;
		}

		public virtual void OnExit()
		{
		}

		public virtual void Update(float elapsed)
		{
		}

		/// <summary>
		/// Marks the state as suspended: when the machine changes state it keeps this one to come
		/// back to, and the state's work waits for Resume.
		/// </summary>
		public virtual void Suspend()
		{
			isSuspended = true;
		}

		public virtual void Resume()
		{
			isSuspended = false;
		}

		/// <summary>
		/// Reports to the machine that this state has finished; a state that is not the current
		/// one, or already complete, reports nothing more.
		/// </summary>
		public virtual void Complete()
		{
			if (isComplete)
			{
				return;
			}

			isComplete = true;

			if (stateMachine != null)
			{
				stateMachine.StateCompleted(this);
			}
		}

		/// <summary>
		/// Logs an error for each validator whose key is missing from the state data or whose
		/// value is not of the expected type.
		/// </summary>
		protected void AssertStateData(List<StateDataValidator> validators)
		{
			foreach (StateDataValidator validator in validators)
			{
				if (!ValidateStateDataEntry(validator))
				{
					Logger.LogError(stateName + ": state data entry '" + validator.Key + "' is missing or is not a " + validator.ValueType.Name);
				}
			}
		}

		/// <summary>
		/// True when the state data holds a non-null value of the validator's type under its key.
		/// </summary>
		protected bool ValidateStateDataEntry(StateDataValidator validator)
		{
			if (stateData == null || !stateData.ContainsKey(validator.Key))
			{
				return false;
			}

			object value = stateData[validator.Key];

			return value != null && validator.ValueType.IsInstanceOfType(value);
		}

		public T TargetObject
		{
			get
			{
				return targetObject;
			}
		}

		public Hashtable StateData
		{
			get
			{
				return stateData;
			}
		}

		public string StateName
		{
			get
			{
				return stateName;
			}
		}

		public bool IsSuspended
		{
			get
			{
				return isSuspended;
			}
		}
	}
}
