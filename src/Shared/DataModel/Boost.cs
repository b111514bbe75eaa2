/*
 * Base class for boosts. Each instance takes a sequential UniqueId from a static counter shared by
 * all boosts. Subclasses define Activate and Deactivate, and Complete hands the boost to
 * BoostManager for deactivation. BoostDefAttribute attaches a boost definition id to a type.
 */
using System;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public abstract class Boost
	{
		private static int nextId = 0;
		
		public readonly BoostDef BoostDef;
		public readonly int UniqueId;

		public Boost(BoostDef boostDef)
		{
			this.BoostDef = boostDef;
			this.UniqueId = nextId++;
		}

		public abstract void Activate();

		public abstract void Deactivate();
		
		protected void Complete(bool shouldEnableBoosts)
		{			
			BoostManager.DeactivateBoost(this, shouldEnableBoosts);
		}
		
		public override string ToString()
		{
			return BoostDef.NameStringId + " (id:" + UniqueId + ")";
		}
	}

	public class BoostDefAttribute : Attribute
	{
		public readonly string BoostDefId;

		public BoostDefAttribute(string boostDefId)
		{
			this.BoostDefId = boostDefId;
		}
	}
}
