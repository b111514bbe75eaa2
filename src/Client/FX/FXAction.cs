/*
 * Runs one pooled visual effect on an object with an Animator. Play hands Data to every
 * FXComponent below it and starts the requested animation state. Animation events in the clip then
 * call the AnimationEvent methods to play sounds, particles, nested effects and screen shakes, and
 * finally AnimationEvent_Complete notifies listeners. The Child property wraps a target object
 * under the effect so the two move together. Recycle puts that target back, removes added shake
 * components and drops every listener, so a reused instance never calls earlier subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Client.Audio;
using Poker.Client;
using Poker.Client.GameStates.Battle.View;
using Poker.Client.GameStates.Battle.View.Effects;
using Logger = Core.Logger;

namespace Poker.Client.FX
{
	[RequireComponent(typeof(Animator))]
	[ExecuteInEditMode]
	public class FXAction : PoolableObject
	{
		/// <summary>
		/// A public field rather than an event, so assigning to it replaces any earlier handler.
		/// AnimationEvent_PerformAssociatedAction invokes it, and Recycle clears it.
		/// </summary>
		public delegate void AssociatedActionHandler(FXAction action);
		public AssociatedActionHandler AssociatedActionCallback;
		
		public const string LOG_CATEGORY = "FX Action";
		
		public delegate void CompleteDelegate(FXAction action);
		/// <summary>
		/// Raised by AnimationEvent_Complete before Data is cleared, so handlers can still read it.
		/// </summary>
		public event CompleteDelegate Complete;

		public delegate void NewActionBegunHandler(FXAction current, FXAction newAction);
		/// <summary>
		/// Raised when an animation event spawns another effect, with this action and the new one
		/// as arguments.
		/// </summary>
		public event NewActionBegunHandler NewActionBegun;

		/// <summary>
		/// Camera shaken by the ScreenShake animation events; without it they only log a warning.
		/// </summary>
		public Camera TargetCamera;

		public string Category;

		/// <summary>
		/// Properties passed to FXComponents in Play; its "animation" entry names the state to
		/// play. Cleared on completion.
		/// </summary>
		private PropertyList data;

		public object ExtraData;
		
		private Transform parent;

		/// <summary>
		/// Target object wrapped by this effect, kept so Recycle can return it.
		/// </summary>
		private Transform child;

		/// <summary>
		/// When false, the audio animation events do nothing.
		/// </summary>
		public bool PlaySound = true;
		
		/// <summary>
		/// Looks up each renderer's shader again by its own name and assigns the result.
		/// sharedMaterial is used, so the change reaches every object that uses that material.
		/// </summary>
		public void Awake()
		{
			var renderers = GetComponentsInChildren<Renderer>();
			if (renderers != null)
			{
				foreach (Renderer renderer in renderers)
				{
					renderer.sharedMaterial.shader = Shader.Find(renderer.sharedMaterial.shader.name);
				}
			}
		}
		
		/// <summary>
		/// Prepares the components, then starts the animation; everything after that is driven by
		/// animation events in the clip.
		/// </summary>
		public void Play()
		{
			
			List<GameObject> ignoreGOs = null;
			// Components on the wrapped child are excluded, so this effect does not initialize the
			// target's own FXComponents.
			if (child != null)
			{
				ignoreGOs = new List<GameObject>() { child.gameObject };
			}
			
			foreach (var component in GameObjectUtils.GetComponents<FXComponent>(gameObject, ignoreGOs))
			{
				// Without Data, components keep whatever Data they had before.
				if (data != null)
				{
					component.Data = data;
				}
				component.Initialize();
			}
			
			Logger.Log(LOG_CATEGORY, LoggerPrefix + "Play (" + name + ")");
			
            var animator = GetComponent<Animator>();
			if (animator != null) {
				// When this error stops the method, the components are already initialized, but no
				// animation is started.
				if (animator.layerCount == 0) {
					Logger.LogError(LOG_CATEGORY, LoggerPrefix + "Visual action " + name + " has no layers within animator component");
					return;
				}
				
				if (!animator.enabled)
				{
					animator.enabled = true;
				}
				
				// Restarts the named state from its beginning only when layer 0 is not already in
				// that state, so a repeated Play with the same state does not rewind it.
				if(this.data != null && this.data["animation"] != null)
				{
					string animationFile = this.data["animation"] as string;
					if(!animator.GetCurrentAnimatorStateInfo(0).IsName(animationFile))
					{					
						animator.Play(animationFile, 0, 0f);
					}
				}
				
				Logger.Log(LOG_CATEGORY, LoggerPrefix + "Animation reset (" + name + ")");
			}
		}
		
		/// <summary>
		/// Expects "path:animation"; for example, "Body/Glow:Pulse" plays Pulse on the Body/Glow
		/// descendant. Empty pieces are removed, so ":Pulse" has one part and is rejected, and
		/// parts after the second are ignored.
		/// </summary>
		public void PlayDescendantAnimation(string descendantPathColonChildName)
		{
			var pathData = descendantPathColonChildName.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
			
			if (pathData.Length < 2)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Params for PlayDescendantAnimation() should be [descendant path]:[animation name]");
				return;
			}
			
			var descendantPath = pathData[0];
			var animationName = pathData[1];
			
			if (string.IsNullOrEmpty(descendantPath))
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Descendant path is null or empty.");
				return;
			}
			
			if (string.IsNullOrEmpty(animationName))
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Animation name is null or emtpy.");
				return;
			}
			
			var descendant = transform.Find(descendantPath);
			if (descendant == null)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Trying to play animation on descendant that does not exist: " + descendantPath);
				return;
			}
			
			var animator = descendant.GetComponent<Animator>();
			if (animator == null)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Trying to play animation on descendant that does not have animator.");
				return;
			}
			
			// An inactive descendant is activated first, because an animator on an inactive object
			// does not play.
			if (!animator.gameObject.activeSelf)
			{
				animator.gameObject.SetActive(true);
			}
			
			animator.enabled = true;
			animator.Play(animationName, 0, 0f);
		}

		/// <summary>
		/// Removes the shake component added by the screen shake events, since each shake adds a
		/// new one.
		/// </summary>
		public override bool Recycle()
		{
			var shakeEffect = GetComponent<Poker.Client.GameStates.Battle.View.Effects.ScreenShakeEffect>();
			if (shakeEffect != null)
			{
				Destroy(shakeEffect);
			}

			// The wrapped target goes back under this effect's parent and takes this effect's
			// transform, so it stays where the effect left it.
			if (child != null)
			{
				child.parent = transform.parent;
				GameObjectUtils.CopyTransform(child.gameObject, transform);
				child = null;
			}
			
			// This object is detached and all listeners are dropped before the pool takes it back.
			transform.parent = null;
			
			Complete = null;
			NewActionBegun = null;
			AssociatedActionCallback = null;
			
			return base.Recycle();
		}
		
		public override void Reset()
		{
			Logger.Log(LOG_CATEGORY, LoggerPrefix + "Reset (" + name + ")");
			base.Reset();
		}

		/// <summary>
		/// Activates the named child's particle system, simulates it and its children at time zero,
		/// then plays it. A missing child or component logs an error and changes nothing.
		/// </summary>
		public void PlayParticleSystem(string childParticleSystem)
		{
			Transform emitter = transform.FindChild(childParticleSystem);
			if (emitter == null)
			{
				Logger.LogError(LOG_CATEGORY, LoggerPrefix + "Unable to locate child particle system " + childParticleSystem);
				return;
			}

			ParticleSystem particleSystem = emitter.GetComponent<ParticleSystem>();
			if (particleSystem == null)
			{
				Logger.LogError(LOG_CATEGORY, LoggerPrefix + "Unable to locate particle system component on " + childParticleSystem);
				return;
			}
			
			particleSystem.gameObject.SetActive(true);
			particleSystem.Simulate(0, true);
			particleSystem.Play();
		}
		
		/// <summary>
		/// Stops the named child's system but leaves its GameObject active.
		/// </summary>
		public void StopParticleSystem(string childParticleSystem)
		{
			Transform emitter = transform.FindChild(childParticleSystem);
			if (emitter == null)
			{
				Logger.LogError(LOG_CATEGORY, LoggerPrefix + "Unable to locate child particle system " + childParticleSystem);
				return;
			}
			
			ParticleSystem particleSystem = emitter.GetComponent<ParticleSystem>();
			if (particleSystem == null)
			{
				Logger.LogError(LOG_CATEGORY, LoggerPrefix + "Unable to locate particle system component on " + childParticleSystem);
				return;
			}
			
			particleSystem.Stop();
		}
		
		/// <summary>
		/// Called from the clip's final event. It notifies listeners, drops Data so that a reused
		/// instance plays no "animation" entry until new Data is set, and stops any shake still
		/// running. The shake component itself is only removed in Recycle.
		/// </summary>
		public void AnimationEvent_Complete()
		{
			Logger.Log(LOG_CATEGORY, LoggerPrefix + "Completed attack response");
			
			if (Complete != null)
			{
				Logger.Log(LOG_CATEGORY, LoggerPrefix + "Calling complete callback for " + gameObject.name);
				Complete(this);
			}
			
			data = null;

			var shakeEffect = GetComponent<Poker.Client.GameStates.Battle.View.Effects.ScreenShakeEffect>();
			if (shakeEffect != null)
			{
				shakeEffect.Stop();
			}
            
		}

		/// <summary>
		/// Lets the animation timeline decide when the owner's associated action runs.
		/// </summary>
		public void AnimationEvent_PerformAssociatedAction()
		{
			Logger.Log(LOG_CATEGORY, LoggerPrefix + "Perform associated action event caught.");

			if (AssociatedActionCallback != null)
			{
				Logger.Log(LOG_CATEGORY, LoggerPrefix + "Perform associated action called.");
				AssociatedActionCallback(this);
			}
		}

		/// <summary>
		/// Spawns and plays another effect with no Data or camera set, then tells NewActionBegun
		/// listeners so they can configure or track it. An empty path does nothing.
		/// </summary>
		public void AnimationEvent_PlayFXAction(string fxActionPath)
		{
			if (!string.IsNullOrEmpty(fxActionPath))
			{
				GameObject fxActionInstance = ObjectManager.Instantiate(fxActionPath);
				if (fxActionInstance == null)
				{
					Logger.LogError(LOG_CATEGORY, LoggerPrefix + "FXAction : " + fxActionPath + " doesn't exist.");
					return;
				}

				FXAction fxAction = fxActionInstance.GetComponent<FXAction>();
				if (fxAction == null)
				{
					Logger.LogError(LOG_CATEGORY, LoggerPrefix + "FXAction : " + fxActionPath + " is missing FXAction component.");
					return;
				}

				fxAction.Play();

				if (this.NewActionBegun != null)
				{
					this.NewActionBegun(this, fxAction);
				}
			}
		}
		
		/// <summary>
		/// Both event names lead to the same audio call and the same PlaySound check.
		/// </summary>
		public void AnimationEvent_PlaySound(string soundId)
		{
			AnimationEvent_PlayAudio(soundId);
		}
		
		public void AnimationEvent_PlayAudio(string audioId)
		{
			if (!PlaySound) return;
			AudioManager.PlayAudio(audioId);
		}
		
		public void AnimationEvent_PlayRandomAudio(string audioGroupId)
		{
			if (!PlaySound) return;
			AudioManager.PlayRandomAudio(audioGroupId);
		}

		/// <summary>
		/// Finds a descendant by path and runs Execute on its FXComponent; any missing piece only
		/// logs a warning.
		/// </summary>
		public void AnimationEvent_ExecuteDescendantFXComponent(string descendantPath)
		{
			if (string.IsNullOrEmpty(descendantPath))
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Descendant path is null or emtpy.");
				return;
			}
			
			var descendant = transform.Find(descendantPath);
			if (descendant == null)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Trying to execute FXComponent on descendant that does not exist: " + descendantPath);
				return;
			}
			
			var fxComponent = descendant.GetComponent<FXComponent>();
			if (fxComponent == null)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "Trying to execute FXComponent on descendant that does not have FXComponent: " + descendantPath);
				return;
			}
			
			fxComponent.Execute();
		}
		
		/// <summary>
		/// Each shake event adds a new ScreenShakeEffect. The three sizes differ only in the two
		/// values passed to Begin: 0.2/0.2, 0.4/0.2 and 0.8/0.5.
		/// </summary>
		public void AnimationEvent_ScreenShake_Small()
		{
			if (TargetCamera == null)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "No target camera set");
				return;
			}
			
			Logger.Log(LOG_CATEGORY, LoggerPrefix + "Creating screen shake component for " + name);
			
			var shakeEffect = gameObject.AddComponent<Poker.Client.GameStates.Battle.View.Effects.ScreenShakeEffect>();
			shakeEffect.Begin(TargetCamera, 0.2f, 0.2f);
		}

		public void AnimationEvent_ScreenShake_Medium()
		{
			if (TargetCamera == null)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "No target camera set");
				return;
			}

			Logger.Log(LOG_CATEGORY, LoggerPrefix + "Creating screen shake component for " + name);

			var shakeEffect = gameObject.AddComponent<Poker.Client.GameStates.Battle.View.Effects.ScreenShakeEffect>();
			shakeEffect.Begin(TargetCamera, 0.4f, 0.2f);
		}

		public void AnimationEvent_ScreenShake_Big()
		{
			if (TargetCamera == null)
			{
				Logger.LogWarning(LOG_CATEGORY, LoggerPrefix + "No target camera set");
				return;
			}

			Logger.Log(LOG_CATEGORY, LoggerPrefix + "Creating screen shake component for " + name);
			
			var shakeEffect = gameObject.AddComponent<Poker.Client.GameStates.Battle.View.Effects.ScreenShakeEffect>();
			shakeEffect.Begin(TargetCamera, 0.8f, 0.5f);
		}

		/// <summary>
		/// Setting a different parent resets the local transform; setting the same parent again
		/// keeps it.
		/// </summary>
		public Transform Parent
		{
			get
			{
				return parent;
			}
			set
			{
				var reCopyTransform = value != parent;
				
				// Either way set the parent and transform parent.
				parent = value;
				transform.parent = parent;
				
				// But if the total parent has changed, we need to reset the transform data.
				if (reCopyTransform)
				{
					GameObjectUtils.ResetTransform(gameObject);
				}
			}
		}

		/// <summary>
		/// Assigning the same value does nothing. Assigning null forgets the target without moving
		/// it, so Recycle will not return it.
		/// </summary>
		public Transform Child
		{
			get
			{
				return child;
			}
			set
			{
				if (child == value) {
					return;
				}
				
				child = value;

				// Example: for target T under parent P, the effect joins P and takes T's
				// transform, then T moves under the effect, or under its TargetContainer when one
				// exists.
				if (child != null)
				{
					// Set this container's parent to be the same as the child's parent.
					// This is useful for particle systems, to ensure that they don't move.
					transform.parent = child.parent;

					// Copy the child's transform but then move the container below the child.
					GameObjectUtils.CopyTransform(this.gameObject, child);
					
					// If there is a target container then let's add and change the transform info there instead of directly under the container.
					// This is useful when we want to enable animations on a child of the FX container to control further visual logic and make
					// attack response timings more precise. A common use of this is to perform effects or draw attention to the target
					// of the response or to show some stats etc.
					var targetContainer = transform.Find("TargetContainer");
					// The container's own sprite renderer is turned off before the target is
					// placed under it.
					if (targetContainer != null)
					{
						var spriteRenderer = targetContainer.GetComponent<SpriteRenderer>();
						if (spriteRenderer != null)
						{
							spriteRenderer.enabled = false;
						}
						child.parent = targetContainer;
					}
					// Otherwise just set the parent directly.
					else
					{
						child.parent = transform;
					}
				}
			}
			
		}
		
		/// <summary>
		/// Must be set before Play for the components and the animation choice to see it;
		/// AnimationEvent_Complete sets it back to null.
		/// </summary>
		public PropertyList Data
		{
			get
			{
				return data;
			}
			set
			{
				
				data = value;
			}
		}

		/// <summary>
		/// For example, an object named Hit gives "[GameObject : Hit]", which is prepended to every
		/// log line of this class.
		/// </summary>
		public string LoggerPrefix
		{
			get
			{
				return "[GameObject : " + name + "]";
			}
		}
		
	}
}
