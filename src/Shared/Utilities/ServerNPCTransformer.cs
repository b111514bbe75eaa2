/*
 * Converts the NPC sheet into one database import file per NPC. Execute checks the first source
 * path and makes sure the destination folder exists. CSV input is copied through unchanged. JSON
 * input is parsed and passed through the base class's CleanJson, and each entry of the "NPC" array
 * becomes a name, level and unitId block. That block is wrapped with an "_id" taken from the
 * entry's id and written to its own file.
 */
using System;
using System.IO;
using System.Linq;
using Core;

namespace Poker.Shared.Utilities
{
    public class ServerNPCTransformer : BaseDataTransformer
    {
        public const string LOG_CATEGORY = "Server NPC Transformer";

        public ServerNPCTransformer(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {

        }

        public override void Execute()
        {
            // Only locationPaths[0] is read. If that file is missing, a warning is logged and
            // nothing is written.
            if (!File.Exists(locationPaths[0]))
            {
                Logger.LogWarning(LOG_CATEGORY, "File does not exist: " + locationPaths[0]);
                return;
            }

            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            // This is a substring test, so any path containing ".csv" anywhere takes the copy
            // branch instead of being parsed.
            if (locationPaths[0].Contains(".csv"))
            {
                File.Copy(locationPaths[0], Path.Combine(destinationPath, Path.GetFileName(locationPaths[0])), true);
                return;
            }

            using (var srcFileStream = new StreamReader(locationPaths[0]))
            {
                var srcJson = new JSONObject(srcFileStream.ReadToEnd());

                if (srcJson == null || srcJson.IsNull)
                {
                    throw new UnityEngine.UnityException(locationPaths[0] + " is malformed");
                }

                CleanJson(srcJson);

                var finalJsonObj = new JSONObject();

                //Search for the NPC array inside our src json
                int counter = 0;
                foreach (var srcJsonBlock in srcJson["NPC"].list)
                {
                    var jsonBlock = new JSONObject();
                    // If name or level is absent, the JSONUtils defaults give an empty string and
                    // level 0. The source key "unitid" is renamed to "unitId" in the output.
                    jsonBlock.AddField("name", JSONUtils.String(srcJsonBlock, "name", string.Empty));
                    jsonBlock.AddField("level", JSONUtils.Integer(srcJsonBlock, "level", 0));
                    jsonBlock.AddField("unitId", JSONUtils.String(srcJsonBlock, "unitid", string.Empty));

                    // The id is read without a default. It becomes both the "_id" and the file
                    // suffix: an entry with id "7" writes npc_7.json containing
                    // {"_id":"7","npc":{...}}.
                    var id = srcJsonBlock["id"].str;

                    finalJsonObj.AddField(id, jsonBlock);

                    //Write out the json, under a convention the unity db plugin handles
                    var finishedJsonBlockContainer = new JSONObject();
                    finishedJsonBlockContainer.AddField("_id", id.ToString());
                    finishedJsonBlockContainer.AddField("npc", jsonBlock);

                    File.WriteAllText(destinationPath + "/npc_" + id.ToString() + ".json", finishedJsonBlockContainer.ToString());

                    counter++;
                }
            }
        }
    }
}
