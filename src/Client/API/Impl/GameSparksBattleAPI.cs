/*
 * Reports battle outcomes to the backend and credits what the backend returns to the local player.
 * A finished battle is sent as the "endBattleV2" event carrying a JSON snapshot of the client's
 * result, and an auto-played battle is sent as "playAutoBattle" with only the mission id and bonus
 * multipliers. In both cases the server reply is turned into a BattleResult, copied into a
 * BattleResultVO, and then applied to the shared PlayerModel singleton, the autoplay tracker and
 * the energy state. The order matters: the VO is overwritten with server data before any currency,
 * XP or inventory is credited.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.API.Impl
{
    public class GameSparksBattleAPI : BattleAPI
    {
        public GameSparksBattleAPI()
        {
        }
        
        public override void StartBattle(string battlefieldId, Action<JSONObject> successCallback, Action<string> failureCallback)
        {
        }

        /// <summary>
        /// Builds one JSON object holding the mission ids, flags, earnings, captured units and
        /// optional chip mastery data. It sends that object as the single "battleResults" string
        /// attribute and, on success, updates allies, currencies, XP, inventory limit, chip
        /// mastery, level attributes, autoplay percentages and energy before calling
        /// successCallback with the parsed result.
        /// </summary>
        public override void EndBattle(BattleResultVO battleResultVO, string allyId, Action<BattleResult> successCallback, Action<string> failureCallback)
        {
            LogEventRequest endBattleRequest = new LogEventRequest();
            endBattleRequest.SetEventKey("endBattleV2");
            JSONObject battleResultJson = new JSONObject();
            battleResultJson.AddField("missionId", battleResultVO.MissionDef.Id);
            battleResultJson.AddField("missionSetId", battleResultVO.MissionDef.MissionSetId);
            // Whether the whole mission set is now complete is worked out locally from
            // PlayerModel, not by the server. Booleans and numbers are sent as their ToString
            // text, for example "True" or "250".
            battleResultJson.AddField("missionSetComplete", PlayerModel.Instance.AllMissionsComplete(battleResultVO.MissionDef.MissionSetDef).ToString());
            // A null ally id is sent as an empty string, so the field is always present.
            battleResultJson.AddField("allyId", (allyId == null) ? "" : allyId);
            battleResultJson.AddField("wonBattle", battleResultVO.WonBattle.ToString());
            battleResultJson.AddField("xpEarned", battleResultVO.XpEarned.ToString());
            battleResultJson.AddField("softCurrencyEarned", battleResultVO.CoinsEarned.ToString());
            // Each dropped unit becomes an object with its player unit id and level, and the array
            // is empty when nothing dropped.
            JSONObject[] jsonDroppedUnits = new JSONObject[battleResultVO.DroppedUnitVOs.Count];
            for(int i = 0; i < battleResultVO.DroppedUnitVOs.Count; i++)
            {
                jsonDroppedUnits[i] = new JSONObject();
                jsonDroppedUnits[i].AddField("unitId", battleResultVO.DroppedUnitVOs[i].PlayerUnitId);
                jsonDroppedUnits[i].AddField("unitLevel", battleResultVO.DroppedUnitVOs[i].Level.ToString());
            }
            battleResultJson.AddField("unitsCaptured", new JSONObject(jsonDroppedUnits));
            // The chip mastery block is added only when the VO carries a reward, so the server
            // sees no "chipMasteryRewardData" field otherwise.
            if(battleResultVO.ChipMasteryReward != null)
            {
                JSONObject chipMasteryRewardData = new JSONObject();
                chipMasteryRewardData.AddField("chipDelta", battleResultVO.ChipMasteryReward.ChipDelta.ToString());
                chipMasteryRewardData.AddField("requiredChips", battleResultVO.ChipMasteryReward.RequiredChips.ToString());
                chipMasteryRewardData.AddField("rewardType", battleResultVO.ChipMasteryReward.RewardType.ToString());
                chipMasteryRewardData.AddField("rewardQuantity", battleResultVO.ChipMasteryReward.RewardQuantity.ToString());
                chipMasteryRewardData.AddField("unitRewardId", battleResultVO.ChipMasteryReward.UnitRewardId);
                chipMasteryRewardData.AddField("unitRewardLevel", battleResultVO.ChipMasteryReward.UnitRewardLevel.ToString());
                battleResultJson.AddField("chipMasteryRewardData", chipMasteryRewardData);
            }
            endBattleRequest.SetEventAttribute("battleResults", battleResultJson.ToString());
            LogEvent(endBattleRequest, (battleServerResultsJson) => {
                // A missing reply throws here instead of reaching failureCallback, so the caller
                // gets no callback in that case.
                if(battleServerResultsJson == null)
                {
                    throw new ArgumentNullException("battleServerResultsJson");
                }
                // The server clock is synced from this reply before anything time-based is read
                // from it.
                ServerTimestampManager.Update(battleServerResultsJson);
                BattleResult battleResult = new BattleResult(battleServerResultsJson["result"]);
                // The ally is looked up by the id the server reports. If no local ally matches,
                // the availability and last-used updates are skipped.
                AlliedCommander alliedCommander = AlliedCommanderManager.FindAlliedCommander(battleResult.AlliedCommanderId);
                // Update the allies availability
                if(alliedCommander != null)
                {
                    JSONObject jsonAlliedCommander = battleServerResultsJson["ally"];
                    if(jsonAlliedCommander != null)
                    {
                        // The ally's next available time is taken from the reply's "ally" object
                        // only when that object is present. The last-used timestamp is updated
                        // either way.
                        DateTime availableTimestamp = Core.JSONUtils.Timestamp(jsonAlliedCommander, "ts_available");
                        alliedCommander.Availability = availableTimestamp;
                    }
                    alliedCommander.LastUsedTimestamp = battleResult.AllyUsageTimestamp;
                }
                // Update the VO from everything the server returned
                battleResultVO.OverrideValidData(battleResult);
                // Update user inventory with earned assets.
                PlayerModel.Instance.XP += battleResultVO.XpEarned;
                // These credits read from the VO after OverrideValidData, so server values, not
                // the client's own estimates, are added to the player.
                PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.Premium, battleResultVO.PremiumCurrencyEarned);
                PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.Soft, battleResultVO.CoinsEarned);
                PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.Social, battleResultVO.SocialCurrencyEarned);
                PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.PvP, battleResultVO.PvPCurrencyEarned);
                //If the user received an inventory increase, apply it.
                if(battleResultVO.InventoryCapacityIncreaseEarned > 0)
                {
                    // The limit is raised only for a positive increase. Zero or a negative value
                    // leaves it unchanged.
                    PlayerModel.Instance.InventoryLimit += battleResultVO.InventoryCapacityIncreaseEarned;
                }
                // Chip mastery progress is stored per mission id, and only when the VO accepts the
                // server's chip reward data as valid.
                if(battleResultVO.IsChipMasteryChipDataValid(battleResult.ChipMasteryReward))
                {
                    PlayerModel.Instance.UpdateChipMasteryData(battleResultVO.MissionDef.Id, battleResult.ChipMasteryReward.ChipDelta, battleResult.ChipMasteryReward.RequiredChips);
                }
                PlayerModel.Instance.OverrideLevelBasedAttributes(battleServerResultsJson["result"]);
                // The autoplay win percentage is read once before the tracker is updated and once
                // after, which gives the old and new values for display. For example, a rate of
                // 0.456 becomes RoundToInt(45.6) = 46.
                battleResultVO.PreviousAutoplayWinPercentage = UnityEngine.Mathf.RoundToInt(100 * battleResultVO.MissionDef.GetAutoplayWinPercentage(PlayerAutoplayTracker.GetWinPercentageDelta(battleResultVO.MissionDef.Id)));
                if(battleServerResultsJson["result"].HasField("battleWinPercentageData"))
                {
                    PlayerAutoplayTracker.UpdateEntry(battleServerResultsJson["result"]["battleWinPercentageData"]);
                }
                battleResultVO.NewAutoplayWinPercentage = UnityEngine.Mathf.RoundToInt(100 * battleResultVO.MissionDef.GetAutoplayWinPercentage(PlayerAutoplayTracker.GetWinPercentageDelta(battleResultVO.MissionDef.Id)));
                if(battleServerResultsJson["result"].HasField("energyData"))
                {
                    // Energy is overwritten from the server only when the reply includes
                    // "energyData".
                    PlayerModel.Instance.UpdateEnergyFromServer(battleServerResultsJson["result"]["energyData"]);
                }
                if(successCallback != null)
                {
                    successCallback(battleResult);
                }
            }, (stringResult) => {
                if(failureCallback != null)
                {
                    failureCallback(stringResult);
                }
            }, true);
        }

        /// <summary>
        /// Asks the server to resolve a battle without playing it. A new BattleResultVO is built
        /// from the reply, and only soft and social currency, along with XP, are credited to the
        /// player before the VO is returned.
        /// </summary>
        public override void PlayAutobattle(BattleInfo battleInfo, Action<BattleResultVO> successCallback, Action<string> failureCallback)
        {
            LogEventRequest playAutobattleRequest = new LogEventRequest();
            playAutobattleRequest.SetEventKey("playAutoBattle");
            playAutobattleRequest.SetEventAttribute("missionId", battleInfo.MissionId);
            // The multipliers are sent as text, so a value of 1.5 goes as "1.5".
            playAutobattleRequest.SetEventAttribute("xpMultiplier", battleInfo.XPYieldBonusMultiplier.ToString());
            playAutobattleRequest.SetEventAttribute("coinMultiplier", battleInfo.CoinBonusMultiplier.ToString());
            LogEvent(playAutobattleRequest, (battleServerResultsJson) => {
                if(battleServerResultsJson == null)
                {
                    throw new ArgumentNullException("battleServerResultsJson");
                }
                ServerTimestampManager.Update(battleServerResultsJson);
                BattleResult battleResult = new BattleResult(battleServerResultsJson["result"]);
                BattleResultVO battleResultVO = new BattleResultVO();
                battleResultVO.BattleInfo = battleInfo;
                battleResultVO.Autoplayed = true;
                MissionDef missionDef = MissionManager.FindMissionDef(battleInfo.MissionId);
                // The VO is initialised from the local mission definition for the requested
                // mission id before the server data is laid over it.
                battleResultVO.Init(missionDef.MissionSetDef, missionDef);
                // Update the VO from everything the server returned
                battleResultVO.OverrideValidData(battleResult);
                // The win flag is copied from the server result explicitly, after the override.
                battleResultVO.WonBattle = battleResult.WonBattle;
                // Update user inventory with earned assets.
                PlayerModel.Instance.XP += battleResultVO.XpEarned;
                PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.Soft, battleResultVO.CoinsEarned);
                PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.Social, battleResultVO.SocialCurrencyEarned);
                JSONObject jsonResult = battleServerResultsJson["result"];
                PlayerModel.Instance.OverrideLevelBasedAttributes(jsonResult);
                // As in EndBattle, the percentage is read before and after the tracker update so
                // the caller can show the change.
                battleResultVO.PreviousAutoplayWinPercentage = UnityEngine.Mathf.RoundToInt(100 * battleResultVO.MissionDef.GetAutoplayWinPercentage(PlayerAutoplayTracker.GetWinPercentageDelta(battleResultVO.MissionDef.Id)));
                if(jsonResult.HasField("battleWinPercentageData"))
                {
                    PlayerAutoplayTracker.UpdateEntry(jsonResult["battleWinPercentageData"]);
                }
                battleResultVO.NewAutoplayWinPercentage = UnityEngine.Mathf.RoundToInt(100 * battleResultVO.MissionDef.GetAutoplayWinPercentage(PlayerAutoplayTracker.GetWinPercentageDelta(battleResultVO.MissionDef.Id)));
                if(jsonResult.HasField("energyData"))
                {
                    PlayerModel.Instance.UpdateEnergyFromServer(jsonResult["energyData"]);
                }
                if(successCallback != null)
                {
                    successCallback(battleResultVO);
                }
            }, (stringResult) => {
                // The failure text is parsed as JSON. When it carries an "errorCode", that code
                // replaces the raw text, and an empty string is used if the code cannot be read.
                JSONObject jsonError = new JSONObject(stringResult);
                if(jsonError["errorCode"] != null)
                {
                    stringResult = Core.JSONUtils.String(jsonError, "errorCode", string.Empty);
                }
                // Error codes "900" and "803" are both reported to the caller as
                // "insufficient-energy". Every other code or text is passed on unchanged.
                if(stringResult == "900" || stringResult == "803")
                {
                    stringResult = "insufficient-energy";
                }
                if(failureCallback != null)
                {
                    failureCallback(stringResult);
                }
            }, false);
        }
    }
}
