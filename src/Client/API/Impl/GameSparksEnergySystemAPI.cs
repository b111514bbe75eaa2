/*
 * Spends and refills PvE or PvP energy through the backend. Each operation checks a local
 * precondition, confirms the GameSparks session through GameSparksManager.Verify, and sends its
 * event with the energy type as a lowercase enum name. On success it syncs the server clock and
 * stores the server's energy value and timestamp in the matching PlayerModel fields. Those stored
 * values are the server's word on energy, so the local model follows the reply rather than
 * subtracting or adding amounts itself.
 */
using System;
using Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Poker.Client.API;
using Poker.Client.GameSparks;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.API.Impl
{
    public class GameSparksEnergySystemAPI : EnergySystemAPI
    {
        public GameSparksEnergySystemAPI() : base() {}
        
        /// <summary>
        /// Sends "spendEnergy" with the type and amount. On success the returned energy snapshot
        /// replaces the last server value for that type. Every failure is reported as
        /// "insufficient-energy".
        /// </summary>
        public override void SpendEnergy(PlayerModel.EnergyTypes energyType, int energyAmt, Action<JSONObject> success, Action<string> failure)
        {
            // The precheck reads the pool of the energy type being spent.
            if((energyType == PlayerModel.EnergyTypes.PvE ? PlayerModel.Instance.IntEnergy : PlayerModel.Instance.IntPvPEnergy) < energyAmt)
            {
                if(failure != null)
                {
                    failure("insufficient-energy");
                    return;
                }
            }

            GameSparksManager.Verify((bool ret) => {

                //if we could not verify then let the caller know.
                if(!ret)
                {
                    if(failure != null)
                    {
                        // A failed verification is reported with the same "insufficient-energy"
                        // text as a real shortage.
                        failure("insufficient-energy");
                    }
                    return;
                }
                LogEventRequest energyRequest = new LogEventRequest();
                energyRequest.SetEventKey("spendEnergy");
                // The type name is lowercased, so PVE is sent as "pve".
                energyRequest.SetEventAttribute("energyType", energyType.ToString().ToLower());
                energyRequest.SetEventAttribute("energySpendAmount", energyAmt);
                energyRequest.Send(
                    (responseSuccess) => {
                        // The reply's script data is wrapped in a JSONObject, and the fields used
                        // below come from its "response" entry.
                        JSONObject response = new JSONObject(responseSuccess.ScriptData.JSON);
                        ServerTimestampManager.Update(responseSuccess);
                        // Every type other than PVE is stored in the PvP fields.
                        if(energyType == PlayerModel.EnergyTypes.PvE)
                        {
                            // A missing value falls back to 0, and a missing timestamp falls back
                            // to an empty string.
                            PlayerModel.Instance.LastServerEnergyValue = Core.JSONUtils.Float(response["response"]
                                                                            , "energy", 0);
                            PlayerModel.Instance.LastServerEnergyTimestamp = Core.JSONUtils.String(response["response"]
                                                                            , "energyTimestamp", string.Empty);
                        }
                        else
                        {
                            PlayerModel.Instance.LastServerPvPEnergyValue = Core.JSONUtils.Float(response["response"]
                                                                            , "energy", 0);
                            PlayerModel.Instance.LastServerPvPEnergyTimestamp = Core.JSONUtils.String(response["response"]
                                                                            , "energyTimestamp", string.Empty);
                        }
                        if(success != null)
                        {
                            success(response);
                        }
                    },
                    (responseFailure) => {
                        if(failure != null)
                        {
                            failure("insufficient-energy");
                        }
                    }
                ); 
            });
        }

        /// <summary>
        /// Pays premium currency for a full energy refill of the given type. The cost is checked
        /// before the request and deducted only after the server confirms the refill. On success
        /// the player's refill counter and achievement are updated and the server's energy snapshot
        /// is stored.
        /// </summary>
        public override void ReplenishEnergy(PlayerModel.EnergyTypes energyType, Action<JSONObject> success, Action<string> failure)
        {
            int replenishEnergyCost;
            // PvE and PvP refills read their cost from different settings, and each defaults to 10
            // when its setting is missing.
            if(energyType == PlayerModel.EnergyTypes.PvE)
            {
                replenishEnergyCost = GameSettings.GetInt("ProductBuy", "replenish_energy_cost", 10);
            }
            else
            {
                replenishEnergyCost = GameSettings.GetInt("PvPSettings", "refill_cost", 10);
            }
            // When the balance is below the cost, the call stops with "insufficient-funds" before
            // any network request.
            if(PlayerModel.Instance.HardCurrency < replenishEnergyCost)
            {
                if(failure != null)
                {
                    failure("insufficient-funds");
                    return;
                }
            }

            // A failed verification and a server failure both report the same localised
            // "energy_not_replenished" text.
            GameSparksManager.Verify((bool ret) => {

                //if we could not verify then let the caller know.
                if(!ret)
                {
                    if(failure != null)
                    {
                        failure(Localization.Get("energy_not_replenished"));
                    }
                    return;
                }

                LogEventRequest replenishEnergyRequest = new LogEventRequest();
                replenishEnergyRequest.SetEventKey("refillEnergy");
                replenishEnergyRequest.SetEventAttribute("energyType", energyType.ToString().ToLower());
                replenishEnergyRequest.Send(
                    (responseSuccess) => {
                        JSONObject response = new JSONObject(responseSuccess.ScriptData.JSON);
                        ServerTimestampManager.Update(responseSuccess);
                        if(energyType == PlayerModel.EnergyTypes.PvE)
                        {
                            // Currency is spent only here, after the server accepts the refill, so
                            // a failed request leaves the balance untouched.
                            PlayerModel.Instance.SpendCurrency("EnergyRefill", PlayerModel.CurrencyTypes.Premium, replenishEnergyCost, 1);
                            PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.EnergyRefills);
                            Poker.Shared.Managers.AchievementManager.MarkAchievementComplete("refill_energy_pve");
                            PlayerModel.Instance.LastServerEnergyValue = Core.JSONUtils.Float(response["response"]
                                                                            , "energy", 0);
                            PlayerModel.Instance.LastServerEnergyTimestamp = Core.JSONUtils.String(response["response"]
                                                                            , "energyTimestamp", string.Empty);
                        }
                        else
                        {
                            // The PvP branch does the same steps as PvE, but with its own spend
                            // label, counter, achievement and energy fields.
                            PlayerModel.Instance.SpendCurrency("PvPEnergyRefill", PlayerModel.CurrencyTypes.Premium, replenishEnergyCost, 1);
                            PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PvPEnergyRefills);
                            Poker.Shared.Managers.AchievementManager.MarkAchievementComplete("refill_energy_pvp");
                            PlayerModel.Instance.LastServerPvPEnergyValue = Core.JSONUtils.Float(response["response"]
                                                                            , "energy", 0);
                            PlayerModel.Instance.LastServerPvPEnergyTimestamp = Core.JSONUtils.String(response["response"]
                                                                            , "energyTimestamp", string.Empty);
                        }
                        // The caller receives the same parsed response whose energy values were
                        // just stored.
                        if(success != null)
                        {
                            success(response);
                        }
                    },
                    (responseFailure) => {
                        if(failure != null)
                        {
                            failure(Localization.Get("energy_not_replenished"));
                        }
                    }
                ); 
            });
        }
      }
}
