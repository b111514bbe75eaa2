/*
 * Drives one landing pod. Init spawns the pod model under the Dropship child and leaves it in the
 * IdleOff pose. Enter starts the landing animation and stores a callback. OnEnterComplete switches
 * the pod to Idle and runs that callback.
 */
using Core;
using Poker.Shared;
using Poker.Shared.DataModel;
using UnityEngine;
using System;

namespace Poker.Client.GameStates.Gacha
{
	public class GachaDropship : MonoBehaviour
	{
		private const string ANIMATION_IDLE = "Idle";
		private const string ANIMATION_IDLE_OFF = "IdleOff";
		private const string ANIMATION_ENTER = "Enter";

		private ShakeableCamera shakeableCamera;

		private Action enterCompleteCallback;

		private Animator animator;

		private ParticleSystem impactParticles;

		private GameObject dropShip;

		public void Init(GachaDef gachaDef)
		{
			animator = GetComponent<Animator>();
			impactParticles = GameObjectUtils.FindChildComponent<ParticleSystem>(transform, "Particles/FX_ImpactSmoke");

			// Falls back to the same default key that GachaState preloads, so the asset being
			// instantiated is already loaded.
			string dropshipKey = string.IsNullOrEmpty(gachaDef.DropshipAssetKey) ? "gacha_dropship_premium" : gachaDef.DropshipAssetKey;
			dropShip = AssetManager.Instantiate<GameObject>(dropshipKey);
			Radical.SetParent(dropShip, transform.FindChild("Dropship").gameObject);

			Reset();
		}

		public void Dispose()
		{
			dropShip.transform.SetParent(null);
			GameObject.Destroy(dropShip.gameObject);
			dropShip = null;
		}

		public void Reset()
		{
			animator.Play(ANIMATION_IDLE_OFF, 0, 0f);
			impactParticles.Stop();
		}

		public void Enter(Action enterCompleteCallback)
		{
			// Only the latest callback is kept; a null callback is allowed and is skipped on
			// completion.
			this.enterCompleteCallback = enterCompleteCallback;

			animator.Play(ANIMATION_ENTER, 0, 0f);
		}

		public void OnEnterComplete()
		{
			animator.Play(ANIMATION_IDLE, 0, 0f);

			if (enterCompleteCallback != null)
			{
				enterCompleteCallback();
			}
		}

		public void PlayDropEffects()
		{
			impactParticles.Play();
		}
	}
}
