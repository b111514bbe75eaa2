/*
 * Turns each named block of key and value rows in a settings file into its own server document.
 * The _id is the block name lower-cased with spaces removed, and the rows are flattened into a
 * data object mapping key to value. Execute replaces the copy transformer's flow entirely, reads
 * only the first location path, and cleans each document before writing it to destinationPath as
 * idName.json.
 */
namespace Poker.Shared.Utilities
{
    using Core;
    using System.IO;
    using UnityEngine;

    //used for copying individual objects in a json array to their own files
    public class ServerGameSettingsDataTransformer : CopyDataTransformer
    {
        public const string LOG_CATEGORY = "ServerCopyIndividualBlocksDataTransformer";

        string[] jsonBlockNames;

        public ServerGameSettingsDataTransformer(string[] locationPaths, string destinationPath, string[] jsonBlockNames) : base(locationPaths, destinationPath)
        {
            this.jsonBlockNames = jsonBlockNames;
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
            
            StreamReader reader = new StreamReader(locationPaths[0]);
            JSONObject json = new JSONObject(reader.ReadToEnd());

            if (json == null)
            {
                throw new UnityException(locationPaths[0] + " is malformed");
            }
            reader.Close();

            foreach (string jsonBlockName in jsonBlockNames)
            {
                JSONObject jsonBlock = json.GetField(jsonBlockName);
                if (jsonBlock == null)
                {
                    // A missing block stops the run with an exception, and any blocks processed
                    // before it are already written.
                    throw new UnityException(locationPaths[0] + " is missing the json block named: " + jsonBlockName);
                }

                //Should already be lower case, but double check it
                string idName = jsonBlockName.ToLower().Replace(" ", string.Empty);  
                
                // For example, a block named "Game Settings" gets the _id and file name
                // gamesettings.
                JSONObject output = new JSONObject();
                output.AddField("_id", idName);
                JSONObject outputNoKV = new JSONObject();
                     
                foreach (JSONObject child in jsonBlock.list)
                {
                    // Rows missing either field are skipped, and the value is read as a string.
                    if (!child.HasField("key") || !child.HasField("value"))
                    {
                        continue;
                    }

                    outputNoKV.AddField(child["key"].str, child["value"].str);
                }
                output.AddField("data", outputNoKV);

                // Cleaning follows flattening, so a setting whose key contains an ignore word such
                // as void is dropped from data.
                output = CleanJson(output);
                File.WriteAllText(destinationPath + "/" + idName + ".json", output.ToString());
            }
        }
    }
}
