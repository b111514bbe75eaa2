/*
 * Splits one JSON data file into numbered chunk files for the server, each kept near a byte limit,
 * plus a manifest listing the chunk ids. Execute parses the first location path, Slice distributes
 * each array section's elements across chunks, and the destination directory is emptied. Each
 * chunk is then written as destinationName_i.json with its _id set to that name. The manifest
 * records the chunk count and ids and goes to its own path.
 */
namespace Poker.Shared.Utilities
{
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;
    using System.Text;

    public class ServerDataSlicer : BaseDataTransformer
    {
        string manifestDestinationPath;
        string destinationName;
        /// <summary>
        /// Size threshold in UTF-8 bytes of a chunk's serialized text; the constructor always
        /// replaces the default of 100.
        /// </summary>
        int maxBytes = 100;

        public ServerDataSlicer(string[] locationPaths, string destinationPath, string destinationName, int maxBytes, string manifestDestinationPath) : base(locationPaths, destinationPath) {
            this.maxBytes = maxBytes;
            this.manifestDestinationPath = manifestDestinationPath;
            this.destinationName = destinationName;
        }

        public override void Execute()
        {
            if (!File.Exists(locationPaths[0]))
            {
                Debug.Log("File does not exist: " + locationPaths[0]);
                return;
            }

            string path = Path.GetDirectoryName(Directory.GetCurrentDirectory() + "/" + destinationPath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            StreamReader reader = new StreamReader(locationPaths[0]);
            JSONObject json = new JSONObject(reader.ReadToEnd());
            reader.Close();

            if (json == null || json.IsNull)
            {
                throw new UnityException(locationPaths[0] + " is malformed");
            }

            JSONObject manifestJson = new JSONObject();
            List<JSONObject> slicedOutput = new List<JSONObject>();
            Slice(json, slicedOutput);

            // Clearing first removes chunk files from earlier runs, which could otherwise
            // outnumber this run's chunks and no longer match the manifest.
            ClearDirectory(destinationPath);

            manifestJson.AddField("_id", "manifest");
            manifestJson.AddField("inputCount", slicedOutput.Count);
            manifestJson.AddField("inputIds", new JSONObject());

            for (int i = 0; i<slicedOutput.Count; i++) {
                string id = destinationName + "_" + i;
                manifestJson["inputIds"].Add(id);
                if (slicedOutput[i].HasField("_id"))
                {
                    slicedOutput[i].RemoveField("_id");
                }
                slicedOutput[i].AddField("_id", id);                
                // The name is appended directly onto destinationPath, so that path must end with a
                // separator.
                Write(slicedOutput[i], destinationPath + id + ".json");;
            }

            Write(manifestJson, manifestDestinationPath);
        }

        void Slice(JSONObject input, List<JSONObject> outputJson)
        {
            // Chunks continue across sections: the last chunk keeps receiving the next section's
            // elements until it reaches the limit.
            JSONObject trimmedOutputJson = new JSONObject();
            outputJson.Add(trimmedOutputJson);

            foreach (string key in input.keys)
            {
                // Spaces are stripped from section names, so "Player Units" becomes "PlayerUnits"
                // in every chunk.
                string cleanKey = key.Replace(" ", string.Empty);
                trimmedOutputJson.AddField(cleanKey, new JSONObject());
                // Non-array sections still leave an empty field under their name in the current
                // chunk.
                if (!input[key].IsArray)
                {
                    continue; //ignore any children that aren't arrays
                }

                List<JSONObject> children = input[key].list;
                for (int i = 0; i < children.Count; i++)
                {
                    // The size is measured before each element is added, so a chunk can exceed
                    // maxBytes by one element. With maxBytes at 100, a chunk at 95 bytes still
                    // takes the next element, and the element after that opens a new chunk that
                    // carries only the current section.
                    int bytes = Encoding.UTF8.GetByteCount(trimmedOutputJson.ToString());
                    if (bytes >= maxBytes)
                    {
                        trimmedOutputJson = new JSONObject();
                        outputJson.Add(trimmedOutputJson);
                        trimmedOutputJson.AddField(cleanKey, new JSONObject());
                    }
                    trimmedOutputJson[cleanKey].Add(children[i]);
                }

            }
        }
    }
}
