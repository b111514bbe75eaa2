/*
 * Checks for the unit defaults export and copies CSV input straight to destinationPath. JSON input
 * is parsed, rejected if malformed, and passed through the base class's CleanJson.
 */
using System;
using System.IO;
using System.Linq;
using Core;

namespace Poker.Shared.Utilities
{
    public class ServerUnitDefaultsTransformer : BaseDataTransformer
    {
        public const string LOG_CATEGORY = "Server Unit Defaults Transformer";

        public ServerUnitDefaultsTransformer(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {

        }

        public override void Execute()
        {
            //Ensure that our src file exists
            if (File.Exists(locationPaths[0]) == false)
            {
                Logger.LogWarning(LOG_CATEGORY, "File does not exist: " + locationPaths[0]);
                return;
            }

            // The destination folder is not created here, so it must already exist for File.Copy.
            // The substring test also matches ".csv" anywhere in the path.
            if (locationPaths[0].Contains(".csv"))
            {
                File.Copy(locationPaths[0], destinationPath, true);
                return;
            }

            //Create our Src Stream from a defined hard coded path
            using (var srcFileStream = new StreamReader(locationPaths[0]))
            {
                //Create a Json from our Src Stream
                var srcJson = new JSONObject(srcFileStream.ReadToEnd());

                // Both a null result and a parsed JSON null count as malformed and throw.
                if (srcJson == null || srcJson.IsNull)
                {
                    throw new UnityEngine.UnityException(locationPaths[0] + " is malformed");
                }

                //Clean it
                CleanJson(srcJson);
            }
        }
    }
}
