/*
 * Splits the named arrays of a JSON export into one database import file per element. Execute
 * checks the source and creates the destination folder. CSV input is copied unchanged. JSON input
 * is parsed and cleaned, and then every element of each requested section is copied. Each copy is
 * optionally trimmed and retyped by ServerValidateBlocksCopyDataTransformer.ApplySchema, stamped
 * with an "_id" and written out. The constructor wraps its single path into the base class's
 * locationPaths, so locationPath and locationPaths[0] name the same file.
 */
using System;
using System.IO;
using System.Linq;
using Core;

namespace Poker.Shared.Utilities
{
    public class ServerSplitDataTransformer : BaseDataTransformer
    {
        public const string LOG_CATEGORY = "Server Split Data Transformer";

        /// <summary>
        /// This is the same path as locationPaths[0]. Execute reads from this field, and its
        /// messages mix the two names.
        /// </summary>
        public string locationPath;
        /// <summary>
        /// Top-level array names to split. Each must exist in the source or the run throws.
        /// </summary>
        public string[] sections;
        /// <summary>
        /// When this is non-null, every element goes through ApplySchema, which drops fields the
        /// schema lacks and converts mismatched types.
        /// </summary>
        public JSONObject schema;
        /// <summary>
        /// Names the element field copied into "_id". When it is null, the element's index within
        /// its section is used instead.
        /// </summary>
        public string dbKeyField;

        /// <summary>
        /// Takes in some json given a path, and the sections we want to read from
        /// Example:
        ///     We want to generate boss data by exporting our Bosses tab on the spreadsheet to a Json (BossData.json)
        /// which would give us a Formatted Json with section BossData as the value, and 'Bosses' beneath it as the array
        /// containing our bosses. Additionally we want to use the uniqueid as the '_id' in the db schema. So we would pass,
        /// in the values to the new object:
        ///     new ServerSplitDataTransformer("Assets/RawData/BossData.json", BuildPath + "bossData/", new string[] { "Bosses" }, null, "id");
        /// </summary>
        /// <param name="locationPath">Maps to location path, there should only be 1 src location with this class.</param>
        /// <param name="destinationPath">Path to folder where we want our Data outputted, expects the caller to include the trailing slash.</param>
        /// <param name="sections">Sections that we hope to insert. Example given above of "Bosses" below BossData</param>
        /// <param name="schema">Schema for our data. If left null, will not apply. This will help to normalize random numbers on the fly, and for text entry of strings.</param>
        /// <param name="dbKeyField">Json field we wish to use as the database _id. If left null, will use the index of the array.</param>
        public ServerSplitDataTransformer(string locationPath, string destinationPath, string[] sections, JSONObject schema = null, string dbKeyField = null)
            : base(new string[] { locationPath }, destinationPath)
        {
            this.locationPath = locationPath;
            this.sections = sections;
            this.schema = schema;
            this.dbKeyField = dbKeyField;
        }

        public override void Execute()
        {
            if (!File.Exists(locationPath))
            {
                Logger.LogWarning(LOG_CATEGORY, "File does not exist: " + locationPaths[0]);
                return;
            }

            //Ensure that our destination path exists
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            //Json is just being converted to actual json so can just be copied over
            if (locationPath.Contains(".csv"))
            {
                File.Copy(locationPath, Path.Combine(destinationPath, Path.GetFileName(locationPath)), true);
                return;
            }

            //Create our Src Stream from a defined hard coded path
            using (var srcFileStream = new StreamReader(locationPath))
            {
                //Create a Json from our Src Stream
                var srcJson = new JSONObject(srcFileStream.ReadToEnd());

                //Check that the json is valid
                if (srcJson == null || srcJson.IsNull)
                {
                    throw new UnityEngine.UnityException(locationPaths[0] + " is malformed");
                }

                //Clean it
                CleanJson(srcJson);

                foreach (var srcLocationSection in sections)
                {
                    //Search for the section mod value inside our src json
                    var section = srcJson[srcLocationSection];

                    // A requested section that is absent aborts the run instead of being skipped.
                    if (section == null)
                    {
                        throw new UnityEngine.UnityException("Section " + srcLocationSection + " is missing from " + locationPath);
                    }

                    // The counter restarts for every section. It supplies both the fallback "_id"
                    // and the file suffix, so section "Bosses" writes bosses_0.json, bosses_1.json
                    // and so on.
                    int counter = 0;
                    // Each element is rebuilt from its string form. The schema changes and the
                    // added "_id" therefore land on a separate copy, leaving srcJson as read.
                    foreach (var sectionJsonBlock in section.list)
                    {
                        //Copy block
                        var copyOfSectionJson = new JSONObject(sectionJsonBlock.ToString());

                        //Apply our schema to this file if provided.
                        if (schema != null)
                        {
                            // The schema is applied before the key lookup below. If the schema
                            // does not keep the dbKeyField field, that lookup will not find it.
                            ServerValidateBlocksCopyDataTransformer.ApplySchema(copyOfSectionJson, schema);
                        }

                        //Check to see if we want to use our own ID for the _id db convention
                        if (dbKeyField != null)
                        {
                            //Try and find our key field
                            var keyField = copyOfSectionJson.GetField(dbKeyField);

                            // A missing key field is logged as an error but does not stop the run.
                            // The element falls back to its index, so the third element gets "_id"
                            // 2.
                            if (keyField != null)
                            {
                                //Add it to our json with the _id convention
                                copyOfSectionJson.AddField("_id", keyField);
                            }
                            else
                            {
                                //Fallback to array index
                                copyOfSectionJson.AddField("_id", counter);
                                Logger.LogError(LOG_CATEGORY, "The field: " + dbKeyField + " could not be found in the src json! Defaulting \"_id\" to index!");
                            }
                        }
                        else
                        {
                            copyOfSectionJson.AddField("_id", counter);
                        }

                        //Write out the section to its own json file, under a convention the unity db plugin handles
                        File.WriteAllText(destinationPath + "/" + srcLocationSection.ToLower() + "_" + counter.ToString() + ".json", copyOfSectionJson.ToString());

                        // The counter advances for every element, whether or not its "_id" came
                        // from dbKeyField. File suffixes therefore always follow array order: 0,
                        // 1, 2.
                        counter++;
                    }
                }
            }
        }
    }
}
