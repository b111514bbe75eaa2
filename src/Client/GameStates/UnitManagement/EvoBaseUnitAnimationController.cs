/*
 * Plays the evolution platform's Animator states by name and relays animation events back to
 * callers. Init must run before any Play call. PerformEvolve stores two callbacks, and the
 * OnSwapUnits and OnEvoComplete animation events fire each of them at most once.
 */
using System;
using UnityEngine;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EvoBaseUnitAnimationController : MonoBehaviour
	{
		/// <summary>
		/// Member names must match the Animator state names, because PlayAnimation plays them
		/// through ToString.
		/// </summary>
		private enum AnimationStates
		{
			ShowPlatform,
			Idle,
			HidePlatform,
			IdleOff,
			EvolveIntoNewUnit
		}

		private Animator animator;

		private Action swapUnitsCallback;
		private Action completeCallback;

		public void Init()
		{            
			animator = GetComponent<Animator>();
		}

		private void PlayAnimation(AnimationStates animationState)
		{
			// Restarts the state from its beginning on layer 0.
			animator.Play(animationState.ToString(), 0, 0f);
		}

		public void Reset()
		{
			PlayAnimation(AnimationStates.IdleOff);
		}

		public void PerformEvolve(Action swapUnitsCallback, Action completeCallback)
		{
			this.swapUnitsCallback = swapUnitsCallback;
			this.completeCallback = completeCallback;

			PlayAnimation(AnimationStates.EvolveIntoNewUnit);
		}

		public void ShowPlatform()
		{
			PlayAnimation(AnimationStates.ShowPlatform);
		}
		
		public void HidePlatform()
		{
			PlayAnimation(AnimationStates.HidePlatform);
		}

		/// <summary>
		/// Called by animation.
		/// </summary>
		public void OnSwapUnits()
		{
			if (swapUnitsCallback != null)
			{
				// The field is cleared before the call, so a repeated event does nothing, and a
				// callback that starts a new evolve keeps its new callback.
				var callback = swapUnitsCallback;
				swapUnitsCallback = null;

				callback();
			}
		}

		/// <summary>
		/// Called by animation.
		/// </summary>
		public void OnEvoComplete()
		{
			if (completeCallback != null)
			{
				var callback = completeCallback;
				completeCallback = null;

				callback();
			}
		}

		/// <summary>
		/// The platform animations chain through events: once shown, the platform loops Idle; once
		/// hidden, it goes to IdleOff.
		/// </summary>
		public void OnPlatformShown()
		{
			PlayAnimation(AnimationStates.Idle);
		}

		public void OnPlatformHidden()
		{
			PlayAnimation(AnimationStates.IdleOff);
		}
	}
}
