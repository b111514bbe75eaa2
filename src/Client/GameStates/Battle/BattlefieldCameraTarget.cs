/*
 * Marks the point in a battlefield chunk that the camera aims at. BattlefieldChunkView finds it
 * among its children and, in its Start, drops it onto the ground with a downward raycast, lifting
 * it by GroundOffset. In the editor it draws a small red, green and blue axis cross with a dot at
 * its position.
 */
using UnityEngine;
using Core;

namespace Poker.Client.GameStates.Battle
{
	public class BattlefieldCameraTarget : MonoBehaviour
	{
		//*************************************************************************************************************
		// Inspector Fields
		//*************************************************************************************************************
		public float GroundOffset = 0.2f;					// Distance to offset from ground
		
		//*************************************************************************************************************
		// Methods
		//*************************************************************************************************************
		public void Start()
		{
		}

		//*************************************************************************************************************
		public void OnDrawGizmos()
		{
			// Half-length of each axis line; the dot's radius is LENGTH/16, which is 0.03125.
			const float LENGTH = 0.5f;

			Vector3 p = transform.position;
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine(p - Vector3.right * LENGTH, p + Vector3.right * LENGTH);
			Gizmos.color = Color.green;
			Gizmos.DrawLine(p - Vector3.up * LENGTH, p + Vector3.up * LENGTH);
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(p - Vector3.forward * LENGTH, p + Vector3.forward * LENGTH);
			Gizmos.DrawSphere(p, LENGTH/16.0f);
		}
	}
}
