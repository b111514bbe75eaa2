/*
 * Merges the per-bundle sections of one asset definition JSON file into a single document with one
 * Bundles array and one Assets array. Execute reads only the first location path, gathers the
 * matching section keys, and appends their array elements in key order. It writes the result to
 * the destination path without ignore-key cleaning.
 */
namespace Poker.Shared.Utilities
{
    using Core;
    using UnityEngine;
    using System.IO;

    //this script creates a single combined ALL asset definition file from the per-bundle sections of the asset definition file
    //this is necessary if we want to load any asset, because the asset being loaded might be in a different bundle
    public class AssetDefinitionCombiner : BaseDataTransformer
    {
        public AssetDefinitionCombiner(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {
        }

        public override void Execute()
        {
            using (StreamReader reader = new StreamReader(locationPaths[0]))
            {
                JSONObject json = new JSONObject(reader.ReadToEnd());

                JSONObject output = new JSONObject();
                JSONObject bundles = new JSONObject();
                output.AddField("Bundles", bundles);
                JSONObject assets = new JSONObject();
                output.AddField("Assets", assets);

                StringList bundleKeys = new StringList();
                // Section names match case-insensitively when they equal "bundles" or contain
                // "bundles_": "Bundles_UI" is taken, "BundlesUI" is not. Matching keys are
                // collected first and read afterwards.
                foreach (string key in json.keys)
                {
                    if(key.ToLower() == "bundles" || key.ToLower().Contains("bundles_"))
                    {
                        bundleKeys.Add(key);
                    }
                }

                foreach (string key in bundleKeys)
                {
                    // Every matched section must be an array; its elements are appended unchanged.
                    foreach (JSONObject bundleAsset in json.GetField(key).list)
                    {
                        bundles.Add(bundleAsset);
                    }
                }

                StringList assetKeys = new StringList();
                foreach (string key in json.keys)
                {
                    if (key.ToLower() == "assets" || key.ToLower().Contains("assets_"))
                    {
                        assetKeys.Add(key);
                    }
                }

                foreach (string key in assetKeys)
                {
                    foreach (JSONObject bundleAsset in json.GetField(key).list)
                    {
                        // Assets whose path reads "none" in any letter case are dropped; every
                        // asset entry needs a string path field for this test.
                        if (bundleAsset.GetField("path").str.ToLower() == "none")
                        {
                            continue;
                        }
                        assets.Add(bundleAsset);
                    }
                }

                using (StreamWriter writer = new StreamWriter(destinationPath))
                {
                    writer.Write(output.ToString());
                }
            }
        }
    }
}
