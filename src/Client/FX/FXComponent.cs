/*
 * Base of the components an FXAction prefab carries on its parts. FXAction.Play hands each one the
 * action's Data and calls Initialize; an animation event of the action's clip can then call
 * Execute on a given part. Subclasses read what they need from Data.
 */
using UnityEngine;
using Core;

namespace Poker.Client.FX
{
	public class FXComponent : MonoBehaviour
	{
		public PropertyList Data;

		public virtual void Initialize()
		{
		}

		public virtual void Execute()
		{
		}
	}
}
