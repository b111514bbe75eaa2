/*
 * Builds player, enemy and PvP unit outputs from one JSON unit export. Execute first loads XP
 * curves from a fixed UnitXPCurves.json into xpCurves. It then parses the export, applies the
 * optional schema, cleans it and adds "xp-max" to every player unit from that unit's curve and
 * maximum level. Player and enemy arrays are each wrapped into "_id"/"unit" insert containers and
 * written to their own folders. PvP units are matched to player units through pvpunitid, given a
 * fixed set of player fields and written to a third folder. All three files use the same name,
 * processedOutputFilename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Core;

namespace Poker.Shared.Utilities
{
    public class ServerUnitTransformer : BaseDataTransformer
    {
        public const string LOG_CATEGORY = "Server Unit Transformer";

        /// <summary>
        /// Optional. When set, it is applied to the whole source document before cleaning.
        /// </summary>
        private JSONObject schema;
        private string pvpUnitsDestinationPath; //PvP needs its own output since we need to physically create PvP units from player units
        private string enemyUnitsDestinationPath; //Enemy units need to go into their own place as well
        private string processedOutputFilename; //The name to output computed json files to
        //Unit Calculation
        //========================

        private Dictionary<string, Dictionary<int, int>> xpCurves = new Dictionary<string, Dictionary<int, int>>();

        /// <summary>
        /// The base class's destinationPath holds the player units folder. Each folder is joined to
        /// processedOutputFilename by plain concatenation, so every folder path needs its trailing
        /// separator.
        /// </summary>
        public ServerUnitTransformer(string[] locationPaths, string playerUnitsDestinationPath, string pvpUnitsDestinationPath, string enemyUnitsDestinationPath, string processedOutputFilename, JSONObject schema = null) : base(locationPaths, playerUnitsDestinationPath)
        {
            this.schema = schema;
            this.pvpUnitsDestinationPath = pvpUnitsDestinationPath;
            this.enemyUnitsDestinationPath = enemyUnitsDestinationPath;
            this.processedOutputFilename = processedOutputFilename;
        }

        //Since the csv here gets copied to, and modified, then copied to the client, we have to just hardcode this until we get our sheets aligned.
        private static string[] playerToPvpUnitCopyFields = {
    		"displaynamestringid",
    		"primaryunitactiontype",
    		"unitassetkey",
    		"lvl-start",
    		"lvl-max",
    		"affinitygroup",
    		"cost"
    	};

        public override void Execute()
        {
            //Ensure that our src file exists
            if (File.Exists(locationPaths[0]) == false)
            {
                Core.Logger.LogWarning(LOG_CATEGORY, "File does not exist: " + locationPaths[0]);

                return;
            }

            // Must run before the xp-max pass below, which reads xpCurves.
            ProcessPlayerUnitXPCurves();

            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            if (!Directory.Exists(enemyUnitsDestinationPath))
            {
                Directory.CreateDirectory(enemyUnitsDestinationPath);
            }

            if (!Directory.Exists(pvpUnitsDestinationPath))
            {
                Directory.CreateDirectory(pvpUnitsDestinationPath);
            }

            using (var srcFileStream = new StreamReader(locationPaths[0]))
            {
                //Create a Json from our Src Stream
                var srcJson = new JSONObject(srcFileStream.ReadToEnd());

                if (srcJson == null || srcJson.IsNull)
                {
                    throw new UnityException(locationPaths[0] + " is malformed");
                }

                //Apply our schema to this file if provided.
                if (schema != null)
                {
                    // The schema is applied to the top-level document. It must therefore list the
                    // arrays, such as "Player Units", "Enemy Units" and "PvP Units", or those
                    // arrays are removed before they are read.
                    ServerValidateBlocksCopyDataTransformer.ApplySchema(srcJson, schema);
                }

                //Clean it
                CleanJson(srcJson);

                //add xpmax to the json based on the selected curve and lvl max
                foreach (var unit in srcJson["Player Units"].list)
                {
                    var xpCurveName = JSONUtils.String(unit, "xp-curve", string.Empty);
                    var unitMaxLvl = JSONUtils.Integer(unit, "lvl-max", 0);

                    // The curve is found by prefixing "curve" to the unit's xp-curve value, then
                    // indexed by lvl-max, which starts at 1. For example, xp-curve "A" with
                    // lvl-max 30 reads the 30th smallest value of column curveA. An unknown curve,
                    // a level beyond the curve's length, or the default level 0 throws
                    // KeyNotFoundException.
                    var maxXp = xpCurves["curve" + xpCurveName][unitMaxLvl];

                    // Stored as a string on the source objects themselves, so the Player Units
                    // output built below includes it.
                    unit.AddField("xp-max", maxXp.ToString());
                }

                //Another pass to set PvP units
                //=============================

                //Go ahead and build our playerUnits and enemyUnits container
                var processedPlayerProd = ProcessUnitList("Player Units", srcJson["Player Units"]);
                File.WriteAllText(destinationPath + processedOutputFilename, processedPlayerProd.ToString());

                // Enemy units get no xp-max, because only the player array went through the pass
                // above.
                var processedEnemyJson = ProcessUnitList("Enemy Units", srcJson["Enemy Units"]);
                File.WriteAllText(enemyUnitsDestinationPath + processedOutputFilename, processedEnemyJson.ToString());

                var pvpUnitOutputJson = new JSONObject();
                pvpUnitOutputJson.AddField("PvP Units", new JSONObject());

                Dictionary<string, JSONObject> pvpUnitDictionary = new Dictionary<string, JSONObject>();

                //Setup a map between pvpUnit Ids and the actual json unit def
                foreach (var srcPvpJson in srcJson["PvP Units"].list)
                {
                    var uniqueId = JSONUtils.String(srcPvpJson, "unituniqueid", null);

                    if (uniqueId == null)
                    {
                        Debug.LogWarning("PvP Unit is missing its Id.");
                        continue;
                    }

                    // Keys are unituniqueid values. A second PvP unit with the same id makes
                    // Dictionary.Add throw.
                    pvpUnitDictionary.Add(uniqueId, srcPvpJson);
                }

                // Makes sure each PvP unit is emitted once, even when several player units share a
                // pvpunitid. The first such player unit in array order supplies the copied fields.
                Dictionary<string, bool> IdProcessedList = new Dictionary<string, bool>();
                //Setup a map between pvpUnit ids and our player unit defs
                foreach (var srcPlayerJson in srcJson["Player Units"].list)
                {
                    var pvpUnitId = JSONUtils.String(srcPlayerJson, "pvpunitid", null);

                    if (string.IsNullOrEmpty(pvpUnitId))
                    {
                        Debug.LogWarning("missing pvpunitid for " + JSONUtils.String(srcPlayerJson, "unituniqueid", null));
                        continue;
                    }
    				
    				//Skip if we've already processed this unit
    				if(IdProcessedList.ContainsKey( pvpUnitId ) == true){
    					continue;
    				}
    				
    				IdProcessedList.Add( pvpUnitId, true);
    				
                    JSONObject pvpUnitDef;

                    if (pvpUnitDictionary.TryGetValue(pvpUnitId, out pvpUnitDef))
                    {
                        //Override the fields above with our own5 specific.
                        foreach (var field in playerToPvpUnitCopyFields)
                        {
                            // Writes the listed player fields onto the PvP definition object,
                            // which is the same object held in the source "PvP Units" array.
                            pvpUnitDef.AddField(field, srcPlayerJson[field]);
                        }

                        //container obj for db
                        var pvpUnitContainerObj = new JSONObject();
                        // "_id" is the PvP unit's own unituniqueid, not the player unit's.
                        pvpUnitContainerObj.AddField("_id", pvpUnitDef["unituniqueid"]);
                        pvpUnitContainerObj.AddField("unit", pvpUnitDef);

                        pvpUnitOutputJson["PvP Units"].Add(pvpUnitContainerObj);
                    }
                    else
                    {
                        //open rank not all player has a pvp unit
                        continue;
                    }
                }

                // Only PvP units referenced by some player unit's pvpunitid reach this file.
                // Entries in "PvP Units" that no player unit points to are left out.
                File.WriteAllText(pvpUnitsDestinationPath + processedOutputFilename, pvpUnitOutputJson.ToString());
            }
        }

        /// <summary>
        /// Reads a fixed path relative to the working directory rather than any locationPaths
        /// entry. Each row of "Curves" supplies one value per column whose key contains "curve".
        /// Each column's values are sorted ascending and numbered from 1, so
        /// xpCurves[column][level] gives the XP for that level.
        /// </summary>
        private void ProcessPlayerUnitXPCurves()
        {
            //Load our src into memory
            using (var srcFileStream = new StreamReader("Assets/RawData/UnitXPCurves.json"))
            {
                //Retrieve all of the valid curves, since we don't specify them in advance.
                Dictionary<string, IntegerList> curveToValueMap = new Dictionary<string, IntegerList>();

                //Create a Json from our Src Stream
                var srcJson = new JSONObject(srcFileStream.ReadToEnd());

                //Get our Curves
                foreach (var curve in srcJson["Curves"].list)
                {
                    //Iterate over the keys
                    foreach (var key in curve.keys)
                    {
                        //If the key has the case-sensitive string 'curve' in it
                        if (key.Contains("curve"))
                        {
                            //If it's the first time we see a Curve, add a new element to our dictionary
                            if (curveToValueMap.ContainsKey(key) == false)
                            {
                                curveToValueMap.Add(key, new IntegerList());
                            }

                            //Add the value of the Curve XP into our list
                            curveToValueMap[key].Add(int.Parse(curve[key].str));
                        }
                    }
                }

                //Build a combobox index lookup for curveUnitType
                foreach (var key in curveToValueMap.Keys)
                {
                    // Values are sorted before numbering, so row order in the sheet does not
                    // matter.
                    curveToValueMap[key].Sort();
                    xpCurves.Add(key, new Dictionary<int, int>());

                    for (var i = 0; i < curveToValueMap[key].Count; i++)
                    {
                        // Numbering starts at 1. A column with values 0, 100, 250 maps level 1 to
                        // 0, level 2 to 100 and level 3 to 250.
                        xpCurves[key].Add(i + 1, curveToValueMap[key][i]);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each unit of srcJson as {"_id": unituniqueid, "unit": unit} and collects them in
        /// one array named by key. The returned object has that single field, which is the shape
        /// written to each output file.
        /// </summary>
        private JSONObject ProcessUnitList(string key, JSONObject srcJson)
        {
            var outputJson = new JSONObject();
            outputJson.AddField(key, new JSONObject());

            //Iterate over our units and repackage it as a database compatible insert container
            foreach (var unitJson in srcJson.list)
            {
                var jsonBlock = new JSONObject();
                jsonBlock.AddField("_id", unitJson["unituniqueid"]);
                jsonBlock.AddField("unit", unitJson);

                outputJson[key].Add(jsonBlock);
            }

            return outputJson;
        }
    }
}
