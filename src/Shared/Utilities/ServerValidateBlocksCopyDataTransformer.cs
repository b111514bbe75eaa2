/*
 * Extends CopyDataTransformer so that only named top-level blocks of a JSON export are passed on,
 * optionally normalised by a schema. Execute loads the source, copies each required block into the
 * inherited inputJSON and then calls the base Execute. The overrides of ApplySchema and InjectJSON
 * hook into the base class's processing, and InjectJSON stamps "_id" "0". Other transformers also
 * use the static ApplySchema to trim an object to a schema's fields and convert string values to
 * the schema's number or bool types.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Core;
namespace Poker.Shared.Utilities
{
    public class ServerValidateBlocksCopyDataTransformer : CopyDataTransformer
    {
        public const string LOG_CATEGORY = "ServerValidateBlocksCopyDataTransformer";
        /// <summary>
        /// Top-level block names that must all be present. Anything else in the source is ignored.
        /// </summary>
        private string[] jsonBlockNames;
        private JSONObject schema;

        public ServerValidateBlocksCopyDataTransformer(string[] locationPaths, string destinationPath, string[] jsonBlockNames, JSONObject schema = null) : base(locationPaths, destinationPath)
        {
            this.schema = schema;
            this.jsonBlockNames = jsonBlockNames;
        }

        /// <summary>
        /// A key the schema lacks is removed. A key whose type differs from the schema's is
        /// converted. Fields of matching object or array type are checked recursively, and array
        /// elements are checked against the first element of the schema array.
        /// </summary>
        public static void ApplySchema(JSONObject src, JSONObject schemaSrc)
        {
            // Keys are snapshotted first so that RemoveField and AddField during the loop do not
            // change the collection being enumerated.
            StringList fieldsToRemove = new StringList();
            fieldsToRemove.AddRange(src.keys);

            foreach (var key in fieldsToRemove)
            {
                var schemaField = schemaSrc.GetField(key);
                if (schemaField == null)
                {
                    //Remove it out of the src json, because our schema defines it as not needed.
                    src.RemoveField(key);
                    continue;
                }

                var field = src.GetField(key);

                if (field.type != schemaField.type)
                {
                    switch (schemaField.type)
                    {
                        case JSONObject.Type.NUMBER:
                            src.RemoveField(key);
                            var numStr = field.str;
                            double tmpNumber = 0;
                            // TryParse leaves 0 on failure. For example, "12.5" becomes 12.5f and
                            // "abc" becomes 0.
                            double.TryParse(numStr, out tmpNumber);
                            src.AddField(key, (float)tmpNumber);
                            break;
                        case JSONObject.Type.STRING:
                            //Just convert it back to a stringified version, effectively making our new value a type of served by quotes, and the value as the field
                            var stringToCreateNewStrTypeFrom = field.ToString();
                            src.SetField(key, stringToCreateNewStrTypeFrom);
                            break;
                        case JSONObject.Type.BOOL:
                            src.RemoveField(key);
                            var boolStr = field.str;
                            bool boolValue = false;

                            // bool.TryParse accepts only "true" or "false" in any letter case,
                            // with surrounding whitespace allowed. Anything else, such as "1" or
                            // "yes", becomes false and is logged.
                            if (!bool.TryParse(boolStr, out boolValue))
                            {
                                //Just add false, we don't want to put a non-bool value into a field typed as a bool.
                                src.AddField(key, false);

                                Core.Logger.LogError(LOG_CATEGORY, "Could not parse " + field.ToString() + " into bool!");
                            }
                            else
                            {
                                src.AddField(key, boolValue);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (schemaField.type == JSONObject.Type.OBJECT)
                {
                    ApplySchema(field, schemaField);
                }
                else if (schemaField.type == JSONObject.Type.ARRAY)
                {
                    //Should be fine, json arrays (formatted like ours) needs a 1st element as reference to repeated elements
                    if (schemaField.list.Count == 0)
                    {
                        continue;
                    }

                    //Grab the first element which is a dummy template of the data, needed only to show our schema, not actually apply it
                    var dummyArrayTemplateJSON = schemaField.list[0];

                    // Every element is checked against the template. For example, the schema array
                    // [{"id":0}] turns each element's string id into a number and drops its other
                    // fields.
                    foreach (var arrElement in field.list)
                    {
                        ApplySchema(arrElement, dummyArrayTemplateJSON);
                    }
                }
            }
        }

        //Override this parent method to validate our json one we process it into a CSV and JSON
        protected override void ApplySchema(JSONObject srcJson)
        {
            // Without a schema, the blocks pass through unchanged.
            if (schema == null)
            {
                return;
            }

            ApplySchema(srcJson, schema);
        }

        public override void Execute()
        {
            //Create our Src Stream from a defined hard coded path
            using (var srcFileStream = new StreamReader(locationPaths[0]))
            {
                //Create a Json from our Src Stream
                var srcJson = new JSONObject(srcFileStream.ReadToEnd());

                if (srcJson == null)
                {
                    throw new UnityException(locationPaths[0] + " is malformed");
                }

                // Rebuilt on every run so that only the listed blocks reach base.Execute.
                inputJSON = new JSONObject();

                //Only pull specified json blocks, and error if they are missing so people can put a red flag up
                foreach (var jsonBlock in jsonBlockNames)
                {
                    // A missing block throws instead of producing partial output.
                    if (srcJson.GetField(jsonBlock) == null)
                    {
                        throw new UnityException(locationPaths[0] + " is missing the json block named: " + jsonBlock);
                    }

                    inputJSON.AddField(jsonBlock, srcJson[jsonBlock]);
                }
            }

            //Call our parent which will handle balancing the json, and outputting it properly
            base.Execute();
        }

        public override void InjectJSON(JSONObject srcJson)
        {
            // Every import produced through this class uses the same fixed "_id" "0".
            srcJson.AddField("_id", "0");
            base.InjectJSON(srcJson);
        }

    }
}
