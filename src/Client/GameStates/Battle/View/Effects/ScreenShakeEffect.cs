/*
 * Shakes a camera by offsetting it from an anchor position every frame. Each offset points in a
 * random direction within the camera's screen plane, and its size fades linearly to zero over the
 * duration. The anchor is static and shared: only the first of overlapping shakes, counted by
 * refCount, records the camera position. Every Stop returns the camera to that anchor and destroys
 * its own component.
 */
using UnityEngine;
using Core;

namespace Poker.Client.GameStates.Battle.View.Effects
{
	public class ScreenShakeEffect : MonoBehaviour 
	{
		/// <summary>
		/// Shared by all instances: Begin increments it once for each instance and the instance's
		/// destruction decrements it, and the anchor is captured only while it is 0.
		/// </summary>
		static int refCount = 0;
		
		public float Duration = 0.25f;  // how long the effect should last in seconds
		public float Size = 0.5f;  // how much offset the camera should be shifted
		public Camera TargetCamera;
		
		float effectStart;   // time when our BeginShake was called
		
		bool counted;   // whether this instance has added itself to refCount
		
		private static Vector3 cameraAnchor;
		
		/// <summary>
		/// Re-enables the component and restarts the timer, so calling Begin again restarts the
		/// fade from full strength.
		/// </summary>
		public void Begin(Camera targetCamera, float size, float duration) 
		{
			TargetCamera = targetCamera;
			
			if (TargetCamera == null) 
			{
				Logger.LogError("ScreenShakeEffect Begin: TargetCamera is null");
				return;
			}
			
			Size = size;
			Duration = duration;
			
			enabled = true;
			
			if (!counted)
			{
				if (refCount == 0)
				{
					cameraAnchor = TargetCamera.transform.position;
				}
				
				refCount++;
				counted = true;
			}
			
			// calc / store when our effect should finish
			effectStart = Time.time;
		}
		
		public void Stop() 
		{
			if (TargetCamera == null) 
			{
				Logger.LogError("ScreenShakeEffect Stop: TargetCamera is null");
				return;
			}
			
			// reset camera to its original position
			TargetCamera.transform.position = cameraAnchor;
			
			enabled = false;
			
			Destroy(this);
		}
		
		void OnDestroy()
		{
			if (counted)
			{
				counted = false;
				refCount--;
			}
		}
		
		public void Update() 
		{
			if (TargetCamera == null) 
			{
				Logger.LogError("ScreenShakeEffect Update: TargetCamera is null");
				return;
			}
			
			// calc % complete for our effect
			float progress = (Time.time - effectStart) / Duration;
			
			// if our progress is complete
			if (progress >= 1.0f) {
				Stop();
				return;
			}
			
			// calc offset -> range = 0 to 1/2 Size
			float range = Random.Range(0, Size / 2);
			
			// calc random direction on screen
			Vector3 randomDirection = TargetCamera.transform.right * Random.Range(-1.0f, 1.0f) + TargetCamera.transform.up * Random.Range(-1.0f, 1.0f);
			randomDirection.Normalize();
			
			// calc offset vector -> randomDir * range * invProgress (invProgress as effect progresses, reduce effect )
			Vector3 offset = randomDirection * range * (1 - progress);
			
			// set position of camera
			TargetCamera.transform.position = cameraAnchor + offset;
		}
	}
}
