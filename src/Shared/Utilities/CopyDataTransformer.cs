/*
 * Copies one source data file to the destination. A CSV file is copied byte for byte. JSON is
 * parsed, or taken from inputJSON when a subclass has set it, passed through the ApplySchema hook,
 * then cleaned and written by the base class. Only the first location path is used, and the
 * destination's parent directory is created first.
 */
namespace Poker.Shared.Utilities
{
    using Core;
    using System.IO;
    using UnityEngine;

    public class CopyDataTransformer : BaseDataTransformer
    {
        private const string LOG_CATEGORY = "Copy Data Transformer";

        protected JSONObject inputJSON;

        public CopyDataTransformer(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {

        }

        public override void Execute()
         { 
            if (!File.Exists(locationPaths[0]))
            {
                Logger.LogWarning(LOG_CATEGORY, "File does not exist: " + locationPaths[0]);
                return;
            }

            // The parent directory of destinationPath, taken relative to the current working
            // directory, is created when missing.
            string path = Path.GetDirectoryName(Directory.GetCurrentDirectory() + "/" + destinationPath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Any path containing .csv, not only one ending in it, is copied raw with overwrite
            // and skips both schema and cleaning.
            if (locationPaths[0].Contains(".csv"))
            {
                File.Copy(locationPaths[0], destinationPath, true);
                return;
            }

            JSONObject json = null;
            if (inputJSON != null)
            {
                json = inputJSON;                
            }
            else
            {
                StreamReader reader = new StreamReader(locationPaths[0]);
                json = new JSONObject(reader.ReadToEnd());
                reader.Close();
            }

            // A parse that yields a null JSON value stops the whole run with an exception instead
            // of writing empty output.
            if (json == null || json.IsNull)
            {
                throw new UnityException(locationPaths[0] + " is malformed");
            }

            ApplySchema(json);

            CleanAndWriteToDestination(json);
        }

        protected virtual void ApplySchema(JSONObject srcJson) {}
    }
}
