/*
 * Abstract energy service for spending and replenishing energy by type. Both calls return the
 * updated energy-system JSON or a failure string. Unlike the other services, its GameSparks
 * instance is created on the first read of Instance, not at type initialization.
 */
using System;
using Poker.Client.API.Impl;
using Poker.Shared;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public abstract class EnergySystemAPI
    {
	    private static EnergySystemAPI instance;

	    /// <summary>
	    /// Attempt to spend each point of energy amount.
	    /// </summary>
	    /// <param name="energyType">Energy type to spend</param>
	    /// <param name="energyAmt">Number of points to spend</param>
	    /// <param name="success">Callback signature: success(JSONObject energySystem)</param>
	    /// <param name="failure">Callback signature: failure(string failure)</param>
	    public abstract void SpendEnergy(PlayerModel.EnergyTypes energyType, int energyAmt, Action<JSONObject> success, Action<string> failure);

        /// <summary>
        /// Attempt to replenish each point of energy.
        /// </summary>
        /// <param name="energyType">Energy type to replenish</param>
        /// <param name="success">Callback signature: success(JSONObject energySystem)</param>
        /// <param name="failure">Callback signature: failure(string failure)</param>
	    public abstract void ReplenishEnergy(PlayerModel.EnergyTypes energyType, Action<JSONObject> success, Action<string> failure);

	    public static EnergySystemAPI Instance
	    {
		    get
		    {
			    // The null check builds the instance on the first read and returns that same
			    // object on every later read.
			    if (instance == null)
			    {
				    instance = new GameSparksEnergySystemAPI();
			    }
			    return instance;
		    }
	    }
    }
}
