/*
 * Builds PvP fortress definitions from the "Fortresses" and "Waves" arrays of a cleaned JSON
 * export and writes one import file per fortress. The first pass creates a definition per fortress
 * id, each with an empty "waves" array, and stores it in a dictionary by id. The second pass looks
 * up each wave's fortressid in that dictionary and appends a wave with placeholder enemy slots.
 * The passes must run in this order, because a wave can only attach to a fortress already
 * collected. Each finished definition is wrapped with its mission id as "_id".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;

namespace Poker.Shared.Utilities
{
    public class ServerPvPFortressTransformer : BaseDataTransformer
    {
        public const string LOG_CATEGORY = "Server PvP Fortress Transformer";

        public ServerPvPFortressTransformer(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {

        }

        public override void Execute()
        {
            if (!File.Exists(locationPaths[0]))
            {
                Logger.LogWarning(LOG_CATEGORY, "File does not exist: " + locationPaths[0]);
                return;
            }

            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            //Create our Src Stream from a defined hard coded path
            using (var srcFileStream = new StreamReader(locationPaths[0]))
            {
                //Create a Json from our Src Stream
                var srcJson = new JSONObject(srcFileStream.ReadToEnd());

                if (srcJson == null || srcJson.IsNull)
                {
                    throw new UnityEngine.UnityException(locationPaths[0] + " is malformed");
                }

                //Clean it
                CleanJson(srcJson);

                // Maps a mission id to its output object. The same objects are mutated later when
                // waves are appended, so after the wave pass this dictionary holds the finished
                // definitions.
                Dictionary<string, JSONObject> fortressDefs = new Dictionary<string, JSONObject>();

                //Search for the 'Fortresses' array inside our src json
                var srcFortressDefs = srcJson["Fortresses"];

                foreach (var srcFortressDef in srcFortressDefs.list)
                {
                    var fortressMissionID = JSONUtils.String(srcFortressDef, "id", string.Empty);

                    var fortressJson = new JSONObject();

                    // A duplicate id throws instead of overwriting. Because a missing id defaults
                    // to an empty string, two rows without ids also collide here.
                    if (fortressDefs.ContainsKey(fortressMissionID))
                    {
                        throw new Exception("Already found a fortress definition with id: " + fortressMissionID + " in the collection!");
                    }

                    // The object is stored before its fields are filled. Since the stored value is
                    // a reference, the AddField calls below still reach it.
                    fortressDefs.Add(fortressMissionID, fortressJson);

                    fortressJson.AddField("missionid", fortressMissionID);
                    fortressJson.AddField("missionnameid", JSONUtils.String(srcFortressDef, "nameid", string.Empty));
                    // Unlike the other fields, environmentid and skybox are read directly from the
                    // source rather than through JSONUtils with a default.
                    fortressJson.AddField("environmentid", srcFortressDef["environmentid"].str);

                    fortressJson.AddField("skybox", srcFortressDef["skybox"].str);

                    fortressJson.AddField("waves", new JSONObject());
                }

                var srcFortressWaves = srcJson["Waves"];

                foreach (var srcFortressWave in srcFortressWaves.list)
                {
                    var fortressWaveID = JSONUtils.String(srcFortressWave, "id", string.Empty);
                    var fortressWaveDefID = JSONUtils.String(srcFortressWave, "fortressid", string.Empty);
                    var fortressEnvironmentChunkID = JSONUtils.String(srcFortressWave, "environmentchunkid", string.Empty);
                    // slotcount defaults to 1, so a wave that gives no slot count still gets one
                    // enemy slot.
                    var fortressWaveSlotCount = JSONUtils.Integer(srcFortressWave, "slotcount", 1);
                    var fortressWaveType = JSONUtils.String(srcFortressWave, "wavetypeid", string.Empty);

                    JSONObject fortressToAssignWaveTo;

                    // A wave that names an unknown fortress aborts the whole transform.
                    if (!fortressDefs.TryGetValue(fortressWaveDefID, out fortressToAssignWaveTo))
                    {
                        throw new Exception("Could not find Fortress Definition with id: " + fortressWaveDefID + " assigned to wave with id: " + fortressWaveID + "!");
                    }

                    //Get our Waves array within our PvE fortress Json structure.
                    var fortressWaves = fortressToAssignWaveTo.GetField("waves");

                    //Create a new wave object
                    var thisFortressWave = new JSONObject();

                    //Add it to the fortress waves list.
                    fortressWaves.Add(thisFortressWave);

                    thisFortressWave.AddField("environmentchunkid", fortressEnvironmentChunkID);
                    thisFortressWave.AddField("wavetypeid", fortressWaveType);

                    var waveNormalEnemies = new JSONObject();

                    thisFortressWave.AddField("enemyunits", waveNormalEnemies);

                    // Every slot is filled with fixed placeholder values, not source data. For
                    // example, slotcount 3 yields three identical enemyunits entries with empty
                    // ids and level 1.
                    for (int i = 0; i < fortressWaveSlotCount; i++)
                    {
                        var unitInWave = new JSONObject();
                        waveNormalEnemies.Add(unitInWave);

                        unitInWave.AddField("unitid", string.Empty);
                        unitInWave.AddField("unitlevel", 1);
                        unitInWave.AddField("dropunitid", string.Empty);
                        unitInWave.AddField("dropunitlevel", 1);
                        unitInWave.AddField("inventoryid", string.Empty);
                    }
                }

                // Files are numbered by a running counter, not by mission id, so the names
                // pvpFortressDef_0.json, pvpFortressDef_1.json and so on only record position. The
                // mission id is kept inside each file as "_id".
                int counter = 0;
                foreach (var fortressDef in fortressDefs.Values)
                {
                    var finishedJsonBlockContainer = new JSONObject();
                    finishedJsonBlockContainer.AddField("_id", JSONUtils.String(fortressDef, "missionid", string.Empty));

                    finishedJsonBlockContainer.AddField("pvpFortressDef", fortressDef);

                    File.WriteAllText(destinationPath + "/pvpFortressDef_" + counter.ToString() + ".json", finishedJsonBlockContainer.ToString());

                    counter++;
                }
            }
        }
    }
}
