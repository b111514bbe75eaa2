/*
 * Moves an aiming crosshair to target positions and keeps its local z at zero. When not aiming, a
 * new target snaps the crosshair into place and plays the enter animation. While aiming, each new
 * target stops the running iTween move and glides there with an exponential ease-out. Hide plays
 * the exit animation only once, then clears the aiming flag.
 */
using UnityEngine;
using System.Collections;

namespace Poker.Client.GameStates.Battle {
	[RequireComponent(typeof(Animator))]
	public class Crosshair : MonoBehaviour {

		//members
		private bool aiming;
		private Animator animator;
		private Transform cachedTransform;
		
		//init
		void Awake() {
			animator = gameObject.GetComponent<Animator>();
			cachedTransform = transform;
		}
		
		//functions
		public void SetTargetPosition(Vector3 targetPosition) {
			// iTween calls ZeroZ by name on every update and at the end, so the local z stays 0
			// throughout the glide.
			if(aiming) {
				iTween.Stop(gameObject);
				Hashtable newargs = new Hashtable();
				
				newargs.Add("speed", 100);
				newargs.Add("position", targetPosition);
				newargs.Add("easetype", iTween.EaseType.easeOutExpo);
				newargs.Add("onupdate", "ZeroZ");
				newargs.Add("oncomplete", "ZeroZ");
				
				iTween.MoveTo(gameObject, newargs);
			} else {
				cachedTransform.position = targetPosition;
				ZeroZ();
				Show();
			}
		}
		
		private void ZeroZ() {
			Vector3 pos = cachedTransform.localPosition;
			pos.z = 0;
			cachedTransform.localPosition = pos;
		}

		public void Show() {
			aiming = true;
			animator.Play(Animator.StringToHash("CrosshairEnter"));
		}

		public void Hide() {
			if(!aiming) {
				return;
			}
			aiming = false;
			animator.Play(Animator.StringToHash("CrosshairExit"));
		}

		public bool Aiming {
			get {
				return aiming;
			}
		}
	}
}
