/*
 * Moves a UI element with iTween.MoveTo while a parallel iTween.ValueTo resizes its sizeDelta from
 * the current size to the requested width and height. Both tweens share the delay, ease and time
 * or speed, so the resize keeps pace with the movement. The move follows a custom path, a randomly
 * bent path or a straight line, and the stored callback runs once when the move ends.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Core {
	[RequireComponent(typeof(RectTransform))]
	public class RectTransformTweener : MonoBehaviour {
		public delegate void TweenCompleteDelegate(RectTransformTweener tweener);

		private TweenCompleteDelegate tweenCompleteCallback;
		private Vector2 startingDimensions;
		private Vector2 targetDimensions;
		private RectTransform rectTransform;
		private float maxTweenValue = 1f;

		private void Awake() {
			rectTransform = transform as RectTransform;
		}

		public void TweenTo(Vector3 position, bool useRandomPath, int numPathSegments, float pathAngle, float time, bool useTimeAsSpeed, float delay, iTween.EaseType easeType, int width, int height, TweenCompleteDelegate tweenCompleteCallback, Vector3[] customPath = null) {
			iTween.Stop(gameObject);

			this.tweenCompleteCallback = tweenCompleteCallback;
			startingDimensions = rectTransform.sizeDelta;
			targetDimensions = new Vector2(width, height);

			string tweenCompleteLabel;

			if(useTimeAsSpeed) {
				tweenCompleteLabel = "speed";
				// In speed mode the value spans the straight-line distance, so it advances at the
				// move's speed; a target 200 units away gives 0 to 200.
				maxTweenValue = (position - transform.position).magnitude;
			} else {
				tweenCompleteLabel = "time";
				maxTweenValue = 1f;
			}

			Hashtable ht = new Hashtable();
			ht.Add("from", 0f);
			ht.Add("to", maxTweenValue);
			ht.Add("delay", delay);
			ht.Add(tweenCompleteLabel, time);
			ht.Add("onupdate", "OnUpdateTween");
			ht.Add("easetype", easeType);
			iTween.ValueTo(gameObject, ht);

			ht = new Hashtable();

			//use custom path?
			if(customPath != null && customPath.Length > 0) {
				ht.Add("path", customPath);
			} else if(useRandomPath && numPathSegments >= 2) {//use simple random path setup.
				Vector3 startPosition = transform.position;

				Vector3[] path = new Vector3[numPathSegments + 1];

				Vector3 v = position - startPosition;
				float mag = v.magnitude;
				v.Normalize();
				// Each segment is an equal step along the straight line, for example 300 units in
				// 3 segments gives steps of 100, each then turned randomly within plus or minus
				// pathAngle about the z axis.
				v *= (mag / numPathSegments);

				path[0] = startPosition;

				for(int i = 1; i < numPathSegments; i++) {
					Quaternion q = Quaternion.AngleAxis(UnityEngine.Random.Range(-pathAngle, pathAngle), Vector3.forward);
					Vector3 v2 = q * v;

					path[i] = path[i - 1] + v2;
				}

				// The last point is pinned to the target, so random turns never change where the
				// move ends.
				path[numPathSegments] = position;

				ht.Add("path", path);
			}

			ht.Add(tweenCompleteLabel, time);
			ht.Add("delay", delay);
			ht.Add("position", position);
			ht.Add("oncomplete", "OnTweenComplete");
			ht.Add("easetype", easeType);
			iTween.MoveTo(gameObject, ht);
		}

		private void OnUpdateTween(float value) {
			// A zero distance would make the division below divide by zero, so the range falls
			// back to 1.
			if(maxTweenValue <= 0f) {
				maxTweenValue = 1f;
			}

			rectTransform.sizeDelta = Vector3.Lerp((Vector3)startingDimensions, (Vector3)targetDimensions, Mathf.Clamp01(value / maxTweenValue));
		}

		private void OnTweenComplete() {
			if(tweenCompleteCallback != null) {
				TweenCompleteDelegate temp = tweenCompleteCallback;
				tweenCompleteCallback = null;

				temp(this);
			}
		}

		public RectTransform RectTransform {
			get {
				return rectTransform;
			}
		}
	}
}
