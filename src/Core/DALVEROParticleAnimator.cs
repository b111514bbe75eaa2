/*
 * Plays the particle systems under this object by the name of the child that holds them.
 */
using UnityEngine;

namespace Core
{
	public class DALVEROParticleAnimator : MonoBehaviour
	{
		public void PlayParticeSystem(string childName)
		{
			Transform child = transform.Find(childName);

			if (child == null)
			{
				Logger.LogWarning("DALVEROParticleAnimator - no particle system " + childName + " under " + name);
				return;
			}

			child.gameObject.SetActive(true);

			foreach (ParticleSystem particleSystem in child.GetComponentsInChildren<ParticleSystem>())
			{
				particleSystem.Play();
			}
		}
	}
}
