/*
 * Base for the data transformers: it stores the source paths and the destination, and supplies the
 * shared steps that subclasses call from Execute. CleanAndWriteToDestination runs CleanJson, then
 * the InjectJSON hook, then the write, so anything a subclass injects is added after cleaning and
 * is never filtered by the ignore words. CleanJson recursively strips escape sequences from
 * strings and removes object fields or array elements marked by an ignore word.
 */
namespace Poker.Shared.Utilities
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    public abstract class BaseDataTransformer
    {
        protected string[] locationPaths;
        protected string destinationPath;

        public string[] LocationPaths
        {
            get
            {
                return locationPaths;
            }
        }

        public string DestinationPath
        {
            get
            {
                return destinationPath;
            }
        }

        public abstract void Execute();

        /// <summary>
        /// Substrings matched against lower-cased keys; any key containing one of them is dropped
        /// by CleanJson.
        /// </summary>
        protected StringList ignoreKeys = new StringList { "ignore", "void" };

        public BaseDataTransformer(string[] locationPaths, string destinationPath)
        {
            this.locationPaths = locationPaths;
            this.destinationPath = destinationPath;
        }

        //Clears the input of keys added to the ignore list, then writes it to the destination
        protected void CleanAndWriteToDestination(JSONObject output)
        {
            JSONObject cleanedInput = CleanJson(output);
            InjectJSON(cleanedInput);
            WriteToDestination(cleanedInput);
        }

        public virtual void InjectJSON(JSONObject srcJson) {
            //to be optionally overriden by sub-classes
        }

        protected void WriteToDestination(JSONObject output)
        {
            Write(output, destinationPath);
        }

        /// <summary>
        /// A StreamWriter given only a path creates or overwrites the file, so each write replaces
        /// earlier output instead of appending to it.
        /// </summary>
        protected void Write(JSONObject output, string destinationPath)
        {
            using (StreamWriter writer = new StreamWriter(destinationPath))
            {
                writer.Write(output.ToString());
            }
        }

        /// <summary>
        /// Deletes only the files directly inside path; subdirectories are left in place, and a
        /// missing directory is a no-op.
        /// </summary>
        protected void ClearDirectory(string path)
        {
            if(!Directory.Exists(path))
            {
                return;
            }

            DirectoryInfo di = new DirectoryInfo(path);

            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }
        }

        //Removes all keys from the input json that exist in the ignore list
        protected JSONObject CleanJson(JSONObject input)
        {
            // Works in place and returns the same instance; null passes straight through.
            if (input == null)
            {
                return null;
            }

            if (input.IsString)
            {
                // The verbatim pattern matches a backslash followed by t, n or r as two literal
                // characters, so a string holding a, backslash, n, b becomes ab.
                input.str = Regex.Replace(input.str, @"\\t|\\n|\\r", string.Empty);
            }
            else if (input.IsArray)
            {
                List<JSONObject> ignoreList = new List<JSONObject>();
                foreach (JSONObject obj in input.list)
                {
                    // An array element is dropped when its first child is a string containing an
                    // ignore word, such as a row whose first cell reads "ignore"; other elements
                    // are cleaned recursively.
                    if (obj[0] != null && obj[0].IsString && IsIgnoreKey(obj[0].str))
                    {
                        ignoreList.Add(obj);
                    }
                    else
                    {
                        CleanJson(obj);
                    }
                }

                // Removal waits until the loop ends, because changing a List while a foreach
                // enumerates it throws InvalidOperationException.
                foreach (JSONObject ignore in ignoreList)
                {
                    input.list.Remove(ignore);
                }
            }
            else
            {
                StringList keys = input.keys;
                if (keys != null)
                {
                    StringList ignoreList = new StringList();
                    foreach (string key in keys)
                    {
                        if (IsIgnoreKey(key))
                        {
                            ignoreList.Add(key);
                        }
                        else
                        {
                            CleanJson(input.GetField(key));
                        }
                    }

                    // Field removal is likewise deferred until the loop over the keys has
                    // finished.
                    foreach (string ignore in ignoreList)
                    {
                        input.RemoveField(ignore);
                    }
                }
            }

            return input;
        }

        protected bool IsIgnoreKey(string key)
        {
            // A null or empty key counts as ignored, so such fields and rows are always removed.
            if (string.IsNullOrEmpty(key))
            {
                return true;
            }

            foreach (string ignore in ignoreKeys)
            {
                // Substring, case-insensitive match: "Notes (Ignore)" is treated as an ignore key,
                // and so is "avoidDamage", which contains "void".
                if (key.ToLower().Contains(ignore))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
