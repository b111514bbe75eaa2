/*
 * Sends gacha and prize-box requests to GameSparks as LogEvent events and mirrors each server
 * outcome into the local PlayerModel. Every method except GetGachaBox first calls
 * GameSparksManager.Verify and sends nothing when it reports false. Successful rolls spend
 * currency locally, record analytics attributes and add the received units to the inventory. The
 * caller then gets a JSON summary built here rather than the raw server reply. Results and errors
 * arrive only through the callbacks, after Send completes.
 */
using System;
using Core;
using Core.JSON;
using Poker.Client.GameSparks;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Poker.Client.API
{
	/// <summary>
	/// Failures reach the caller as one string, but the form varies by method: a fixed message,
	/// serialized server errors, or null.
	/// </summary>
	public class GameSparksGachaAPI : GachaAPI
	{
        public override void GetGachaBox(string gachaBoxId, Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            LogEventRequest getGachaBoxRequest = new LogEventRequest();
            getGachaBoxRequest.SetEventKey("getGachaBox");
            getGachaBoxRequest.SetEventAttribute("gachaBoxId", gachaBoxId);

            // Hands the request to the inherited LogEvent helper, whose script data is passed
            // straight on to successCallback.
            LogEvent(getGachaBoxRequest, scriptDataJson => {
                successCallback (scriptDataJson);
            } , failureCallback, true);
        }

        public override void RollGachaBox(string gachaBoxId, Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            // Verify must succeed before any request is built; on false the caller gets a fixed
            // message and no event is sent.
            GameSparksManager.Verify (delegate(bool ret) {
                if (ret == false) {
                    if (failureCallback != null) {
                        failureCallback("Gamesparks refresh failed");
                    }
                    return;
                }

                LogEventRequest rollGachaBoxRequest = new LogEventRequest ();
                rollGachaBoxRequest.SetEventKey ("gachaBoxRoll");
                rollGachaBoxRequest.SetEventAttribute ("gachaBoxId", gachaBoxId);
                rollGachaBoxRequest.Send ((LogEventResponse success) => {
                    // The whole response is parsed from its JSON text so that a missing scriptData
                    // can be detected before it is read.
                    JSONObject result = new JSONObject (success.JSONString);

                    if (result ["scriptData"] == null) {
                        if (failureCallback != null) {
                            failureCallback ("Gacha Box roll failed with no scriptData");
                        }
                        return;
                    }

                    JSONObject scriptData = result ["scriptData"];

                    // The roll outcome sits under scriptData.response and is interpreted by
                    // GachaBoxRollResponse.
                    JSONObject rollResponse = scriptData ["response"];

                    GachaBoxRollResponse gachaBoxRollResponse = new GachaBoxRollResponse (rollResponse);

                    if (gachaBoxRollResponse.WasRollSuccessful) {
                        // Read before SpendCurrency, so currencyBeforePurchase reports the
                        // hard-currency balance from before this roll, whatever
                        // CurrencyTypeConsumed is; e.g. a balance of 300 before a 50-cost roll is
                        // returned as "300".
                        string resultsJS = PlayerModel.Instance.HardCurrency.ToString();
                        // The deduction uses the currency type and amount from the server
                        // response, with an analytics context of "GachaBox_" plus the box id.
                        PlayerModel.Instance.SpendCurrency("GachaBox_" + gachaBoxId, gachaBoxRollResponse.CurrencyTypeConsumed, gachaBoxRollResponse.GachaBoxCost);

                        JSONObject toReturn = new JSONObject ();
                        string newUnitUniqueId;
                        bool isNewUnit = false;
                        // The collection history is checked before AddUnit, so isNewUnit reflects
                        // the state before this roll.
                        if (!PlayerModel.Instance.Inventory.UnitHistoryVO.UnitHasBeenCollected (gachaBoxRollResponse.AddedUnitId)) {
                            isNewUnit = true;
                        }

                        // The id AddUnit returns is reported as uniqueUnitId, kept separate from
                        // the catalog unitId in the result.
                        newUnitUniqueId = PlayerModel.Instance.AddUnit (gachaBoxRollResponse.AddedUnitId, gachaBoxRollResponse.AddedUnitLevel);

                        toReturn.AddField ("unitId", gachaBoxRollResponse.AddedUnitId);
                        toReturn.AddField ("uniqueUnitId", newUnitUniqueId);
                        toReturn.AddField ("isNewUnit", isNewUnit);
                        toReturn.AddField ("currencyBeforePurchase", resultsJS);

                        if (successCallback != null) {
                            successCallback (toReturn);
                        }
                    } else {
                        if (failureCallback != null) {
                            // A roll the server rejects still arrives on the success path of Send;
                            // only its return code tells it apart.
                            failureCallback ("Gacha Box roll failed with error code " + gachaBoxRollResponse.ReturnCode);
                        }
                    }
                }, (LogEventResponse failure) => 
                {
                    if (failureCallback != null) {
                        // Transport or server errors are serialized with Storage so the caller
                        // gets them as one string.
                        failureCallback(Storage.SerializeToString(failure.Errors));
                    }
                });
            });
        }

        public override void ResetGachaBox(string gachaBoxId, Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            GameSparksManager.Verify (delegate(bool ret) {
                if (ret == false) {
                    if (failureCallback != null) {
                        failureCallback("Gamesparks refresh failed");
                    }
                    return;
                }

                LogEventRequest rollGachaBoxRequest = new LogEventRequest();
                rollGachaBoxRequest.SetEventKey("gachaBoxReset");
                rollGachaBoxRequest.SetEventAttribute("gachaBoxId", gachaBoxId);
                rollGachaBoxRequest.Send((LogEventResponse success) => {
                    if(successCallback != null) {
                        // The server sends response as a JSON string inside scriptData, so it is
                        // parsed again into a JSONObject; a reset changes no local state.
                        successCallback(new JSONObject(success.ScriptData.GetString("response")));
                    }
                }, (LogEventResponse failure) => 
                {
                    if(failureCallback != null) {
                        // Unlike the roll methods, errors here are turned to text with ToString
                        // rather than Storage serialization.
                        failureCallback(failure.Errors.ToString());
                    }
                });
            });
        }

		/// <summary>
		/// Performs a premium, PvP or social draw of rollCount units and reconciles local currency
		/// against the server's post-roll balances.
		/// </summary>
		public override void Roll(GachaDef.GachaTypes gachaType, string gachaId, int rollCount, Action<JSONObject> successCallback, Action<string> failureCallback)
		{
            GameSparksManager.Verify (delegate(bool ret) {
                if (ret == false) {
                    if (failureCallback != null) {
                        failureCallback ("Gamesparks refresh failed");
                    }
                    return;
                }
                LogEventRequest gachaRollRequest = new LogEventRequest();
                gachaRollRequest.SetEventKey("GachaRoll");
                string gachaTypeString = gachaType.ToString();
                JSONObject tempgachaJSON = new JSONObject();
                tempgachaJSON.AddField("gachaType", gachaTypeString);
                tempgachaJSON.AddField("gachaId", gachaId);
                tempgachaJSON.AddField("rollCount", rollCount);

                // The three parameters travel as one JSON string attribute, e.g.
                // {"gachaType":"Premium","gachaId":"x","rollCount":10}.
                gachaRollRequest.SetEventAttribute("gachaRollRequestData", tempgachaJSON.ToString());
                gachaRollRequest.Send((LogEventResponse success) => {

                    JSONObject result = new JSONObject(success.JSONString);

                    if (result ["scriptData"] == null) {
                        if (failureCallback != null) {
                            // A missing scriptData and missing payload fields are both reported as
                            // a null message, so callers cannot rely on a non-null error string.
                            failureCallback (null);
                        }
                    } else {
                        JSONObject scriptData = result ["scriptData"];

                        if (scriptData["error"] != null) {
                            if (failureCallback != null) {
                                failureCallback (scriptData["error"].str);
                            }
                        } else {
                            // The recruit achievement is marked as soon as no error is present,
                            // before the currency and unit fields are checked, so it is recorded
                            // even if the payload check then fails.
                            AchievementManager.MarkRecruitAchievementComplete (gachaType);

                            if (scriptData ["playerCurrency"] != null
                                    && scriptData ["unitIds"] != null && scriptData ["unitLevels"] != null) {

                                JSONObject resultsJSON = scriptData["playerCurrency"];

                                PlayerModel.PlayerCurrency pc = new PlayerModel.PlayerCurrency();
                                // pc receives the server's balances after the roll; comparing them
                                // with the local balances gives the amount actually charged.
                                JSONSerializer.Deserialize(resultsJSON, pc);


                                // Gacha types not listed below change no currency and track no
                                // attribute, but their units are still added.
                                switch(gachaType)
                                {
                                    case GachaDef.GachaTypes.Premium:
                                        // The delta is the local minus the server balance: e.g.
                                        // 500 locally and 200 on the server means 300 is spent
                                        // locally, bringing the two into line.
                                        int premiumCurrencyDelta = PlayerModel.Instance.HardCurrency - pc.PremiumCurrency;
                                        // Exactly 10 rolls selects the ten-pull context; any other
                                        // count, such as 1 or 5, is logged as a single pull.
                                        if(rollCount == 10) {
                                            PlayerModel.Instance.SpendCurrency(PlayerModel.AnalyticsPurchaseContexts.PremiumGachaTen.ToString(), PlayerModel.CurrencyTypes.Premium,  premiumCurrencyDelta);
                                            PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PremiumGachaTen);
                                        } else {
                                            PlayerModel.Instance.SpendCurrency(PlayerModel.AnalyticsPurchaseContexts.PremiumGachaSingle.ToString(), PlayerModel.CurrencyTypes.Premium,  premiumCurrencyDelta);

                                            // don't track ftue as a gacha
                                            if(gachaId != "ftue_default")
                                                PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PremiumGachaSingle);
                                        }



                                        break;
                                    case GachaDef.GachaTypes.PvP:
                                        // Same reconciliation for PvP currency; unlike premium,
                                        // every single PvP pull is tracked.
                                        int competitiveCurrencyDelta = PlayerModel.Instance.PvPCurrency - pc.PvPCurrency;
                                        if(rollCount == 10) {
                                            PlayerModel.Instance.SpendCurrency(PlayerModel.AnalyticsPurchaseContexts.PvPGachaTen.ToString(), PlayerModel.CurrencyTypes.PvP,  competitiveCurrencyDelta);

                                            PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PvPGachaTen);

                                        } else {
                                            PlayerModel.Instance.SpendCurrency(PlayerModel.AnalyticsPurchaseContexts.PvPGachaSingle.ToString(), PlayerModel.CurrencyTypes.PvP,  competitiveCurrencyDelta);

                                            PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PvPGachaSingle);
                                        }

                                        break;
                                    case GachaDef.GachaTypes.Social:

                                        int friendlyCurrencyDelta = PlayerModel.Instance.SocialCurrency - pc.SocialCurrency;
                                        if(rollCount == 10) {
                                            PlayerModel.Instance.SpendCurrency(PlayerModel.AnalyticsPurchaseContexts.SocialGachaTen.ToString(), PlayerModel.CurrencyTypes.Social,  friendlyCurrencyDelta);
                                            PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.SocialGachaTen);

                                        } else {
                                            PlayerModel.Instance.SpendCurrency(PlayerModel.AnalyticsPurchaseContexts.SocialGachaSingle.ToString(), PlayerModel.CurrencyTypes.Social,  friendlyCurrencyDelta);
                                            PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.SocialGachaSingle);

                                        }
                                        break;
                                }

                                // The result holds unitIds, the ids returned by AddUnit, and
                                // newPlayerUnitIds, the catalog ids not collected before; both
                                // lists are filled in place after being attached.
                                JSONObject toReturn = new JSONObject();

                                JSONObject units = new JSONObject();
                                JSONObject newUnits = new JSONObject();
                                toReturn.AddField("unitIds", units);
                                toReturn.AddField("newPlayerUnitIds", newUnits);

                                var unitIds = scriptData["unitIds"].list;
                                var unitLevels = scriptData["unitLevels"].list;

                                // unitIds and unitLevels are read as parallel lists indexed by the
                                // same i, one level per unit, and each level number is truncated
                                // to int.
                                for(int i = 0; i < unitIds.Count; i++) {
                                    string unitId = unitIds[i].str;
                                    int unitLevel = (int)unitLevels[i].n;

                                    // Checked before each AddUnit, so a unit counts as new only if
                                    // it was uncollected at that point in the loop.
                                    if (!PlayerModel.Instance.Inventory.UnitHistoryVO.UnitHasBeenCollected (unitId)) {
                                        newUnits.Add(unitId);
                                    }

                                    units.Add(PlayerModel.Instance.AddUnit(unitId, unitLevel));
                                }

                                if (successCallback != null) {
                                    successCallback (toReturn);
                                }
                            } else {
                                if (failureCallback != null) {
                                    failureCallback (null);
                                }
                            }
                        }
                    }
                }, (LogEventResponse failure) => 
                {
                    if (failureCallback != null) {
                        failureCallback (Storage.SerializeToString(failure.Errors));
                    }
                });
            });
		}
	}
}
