/*
 * Moves a loot crate down onto a given world point with an iTween MoveTo, and Stop cancels any
 * tween running on it.
 */
using UnityEngine;
using System.Collections;

using Poker.Shared.DataModel;

using Core;

namespace Poker.Client.GameStates.Battle {
	public class WorldCrateLoot : MonoBehaviour {
		public void DropToGround(Vector3 worldPosition) {
			if (this.transform == null) {
				return;
			}

			Bounds objectBounds = GameObjectUtils.GetObjectBounds (this.gameObject);
			// The target is raised by half the crate's height so the crate rests on the point
			// instead of sinking into it.
			worldPosition.y += objectBounds.extents.y;

			var args = new Hashtable();
			// iTween's speed option makes the tween's duration grow with the distance to travel,
			// instead of using a fixed time.
			args.Add("speed", GameSettings.GetFloat("Battlefield", "tween_crate_to_ground_speed", 3.0f));
			args.Add("position", worldPosition);
			args.Add("easetype", iTween.EaseType.easeInSine);

			iTween.MoveTo (this.gameObject, args);
		}

		public void Stop() {
			if (this.gameObject == null) {
				return;
			}

			iTween.Stop (this.gameObject);
		}
	}

} // end of namespace
