/*
 * Prepares the units export. PvP units linked from player units through pvpunitid receive six
 * display and level fields from their player unit and are appended to the Enemy Units section. The
 * PvP Units section is then removed, so a PvP unit that no player unit references does not reach
 * the output, and the result is cleaned and written. The input must contain PvP Units, Player
 * Units and Enemy Units arrays.
 */
namespace Poker.Shared.Utilities
{
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;
    using Core;

    public class PreprocessUnitsDataTransformer : CopyDataTransformer
    {
        const string LOG_CATEGORY = "Preprocess Units Data Transformer";

        public PreprocessUnitsDataTransformer(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {

        }
        
        //Copy these fields from the player unit to the pvp unit
        static string[] playerToPvpUnitCopyFields = { "displaynamestringid", "primaryunitactiontype", "unitassetkey", "lvl-start", "lvl-max", "affinitygroup" };

        public override void Execute()
        {
            StreamReader reader = new StreamReader(locationPaths[0]);
            JSONObject json = new JSONObject(reader.ReadToEnd());

            if (json == null)
            {
                throw new UnityException(locationPaths[0] + " is malformed");
            }

            //First fill out a map of all pvp units
            Dictionary<string, JSONObject> idToPvpUnitMap = new Dictionary<string, JSONObject>();
            foreach (JSONObject unitJson in json["PvP Units"].list)
            {
                string unitUniqueId = JSONUtils.String(unitJson, "unituniqueid");
                if (unitUniqueId == null)
                {
                    Debug.LogWarning("PvP Unit is missing its Id.");
                }
                else
                {
                    // Dictionary.Add throws ArgumentException when two PvP units share a
                    // unituniqueid.
                    idToPvpUnitMap.Add(unitUniqueId, unitJson);
                }
            }

            //Next fill out the pvp portion of a player unit
            foreach (JSONObject unitJson in json["Player Units"].list)
            {
                string unitUniqueId = JSONUtils.String(unitJson, "unituniqueid");
                if (unitUniqueId == null)
                {
                    Debug.LogWarning("Player Unit is missing its Id.");
                }
                else
                {
                    string pvpUnitId = JSONUtils.String(unitJson, "pvpunitid");
                    // Player units with no PvP link are skipped, and an id that matches no PvP
                    // unit is skipped silently.
                    if (string.IsNullOrEmpty(pvpUnitId))
                    {
                        continue;
                    }

                     JSONObject pvpJson;
                    if (idToPvpUnitMap.TryGetValue(pvpUnitId, out pvpJson))
                    {
                        foreach (string copyField in playerToPvpUnitCopyFields)
                        {
                            // The fields are copied before cleaning, so the copies are cleaned
                            // with the rest of the document.
                            pvpJson.AddField(copyField, unitJson[copyField]);
                        }

                        // The Contains check stops a PvP unit shared by several player units from
                        // being appended twice; its fields are still added again for each such
                        // player unit.
                        if (!json["Enemy Units"].list.Contains(pvpJson))
                            json["Enemy Units"].list.Add(pvpJson);
                    }
                }
            }


            json.RemoveField("PvP Units");

            CleanAndWriteToDestination(json);            
        }
          
    }
}
