/*
 * Turns named sections of a gacha weight data file into one server file per section. Each file
 * holds the section name as _id, the entries with positive weight under units, and their summed
 * totalWeight. The source is cleaned of ignore keys first, and an optional entry schema is applied
 * before each weight is read. Files are numbered by section order as gachaWeightTable_0.json,
 * gachaWeightTable_1.json and so on.
 */
namespace Poker.Shared.Utilities
{
    using Core;
    using System.IO;
    using UnityEngine;

    public class ServerGachaWeightTableCollectionTransformer : BaseDataTransformer
    {
        public const string LOG_CATEGORY = "Server Gacha Weight Table Collection Transformer";

        string[] sections;
        JSONObject schema;
        string locationPath;

        /// <summary>
        /// locationPath is kept separately and is also passed to the base as the only location
        /// path; gachaEntrySchema may be null to skip the schema step.
        /// </summary>
        public ServerGachaWeightTableCollectionTransformer(string locationPath, string destinationPath, string[] sections, JSONObject gachaEntrySchema = null) : base(new string[] { locationPath }, destinationPath)
        {
            this.sections = sections;
            this.schema = gachaEntrySchema;
            this.locationPath = locationPath;
        }

        public override void Execute()
        {
            if (!File.Exists(locationPath))
            {
                Logger.LogWarning(LOG_CATEGORY, "File does not exist: " + locationPaths[0]);
                return;
            }

            // Here destinationPath names the output directory itself, not a file inside it.
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            //csv input is not handled
            if (locationPath.Contains(".csv"))
            {
                return;
            }

            using (StreamReader reader = new StreamReader(locationPath))
            {
                JSONObject json = new JSONObject(reader.ReadToEnd());

                if (json == null || json.IsNull)
                {
                    throw new UnityException(locationPaths[0] + " is malformed");
                }

                // Cleaning runs before the sections are read, so a section whose name contains an
                // ignore word is removed here and then reported missing below.
                CleanJson(json);

                int counter = 0;
                foreach (string section in sections)
                {
                    JSONObject gachaEntries = json[section];
                    if (gachaEntries == null)
                    {
                        throw new UnityException("Section " + section + " is missing from " + locationPath);
                    } 

                    JSONObject output = new JSONObject();
                    output.AddField("_id", section);
                    JSONObject outputArray = new JSONObject();
                    output.AddField("units", outputArray);
                    int totalWeight = 0;
                    foreach (JSONObject obj in gachaEntries.list)
                    {
                        if (schema != null)
                        {
                            ServerValidateBlocksCopyDataTransformer.ApplySchema(obj, schema);
                        }

                        // Entries with zero or negative weight are left out of both units and the
                        // total: weights 5, 0 and 3 give two units and a totalWeight of 8.
                        int weight = JSONUtils.Integer(obj, "weight");
                        if (weight > 0)
                        {
                            outputArray.Add(obj);
                            totalWeight += weight;                            
                        }
                    }
                    output.AddField("totalWeight", totalWeight);
                    // The counter follows the order of the sections array, not the section names,
                    // so reordering sections renames the output files.
                    File.WriteAllText(destinationPath + "/gachaWeightTable_" + counter + ".json", output.ToString());
                    counter++;
                }
            }
        }
    }
}
