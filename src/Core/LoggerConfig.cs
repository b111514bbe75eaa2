/*
 * Holds the inspector-editable switches and per-category flags that Logger consults through the
 * static Can* methods. Awake publishes the component as Instance and flattens both category lists
 * into a static name-to-flag map. The Can* checks read Instance and that map, so while no instance
 * is set they all return false. Editor code keeps the lists in step with the categories used in
 * code through RebuildCategoryList and the Add, Remove and EnableAll helpers. None of these
 * refreshes the map, so UpdateCategoryMap must run again before their changes take effect.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core
{
    [System.Serializable]
    public class LogCategoryData {
        public string Category = string.Empty;
        public bool Log = true;
    }

    /// <summary>
    /// ExecuteInEditMode makes Awake run in the editor too, so the filters apply outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class LoggerConfig : MonoBehaviour
    {
        public static LoggerConfig Instance = null;
        public bool LoggingActive = true;
        public bool Log = true;
        public bool LogWarnings = true;
        public bool LogErrors = true;
        public bool LogExceptions = true;
        public bool RestrictLoggingCategories = false;

        [HideInInspector]
        public List<LogCategoryData> LoggingCategories = new List<LogCategoryData>();

        [HideInInspector]
        public List<LogCategoryData> ExtraCategories = new List<LogCategoryData>();

        private static Dictionary<string, bool> loggingCategoryMap = null;

        void Awake()
        {
            // Instance is left unassigned, so unless another component set it, every Can* check
            // fails.
            if (!LoggingActive) {
                return;
            }

            Instance = this;
            UpdateCategoryMap();
        }

        public void UpdateCategoryMap()
        {
            // Flags are copied as bools, so later edits to a LogCategoryData's Log field are not
            // seen until this runs again. The first entry for a name wins, and LoggingCategories
            // is read before ExtraCategories, so a name in both lists takes its LoggingCategories
            // flag.
            loggingCategoryMap = new Dictionary<string, bool>();
            if (LoggingCategories != null) {
                foreach (LogCategoryData data in LoggingCategories) {
                    if (!loggingCategoryMap.ContainsKey(data.Category)) {
                        loggingCategoryMap.Add(data.Category, data.Log);
                    }
                }
            }

            if (ExtraCategories != null) {
                foreach (LogCategoryData data in ExtraCategories) {
                    if (!loggingCategoryMap.ContainsKey(data.Category)) {
                        loggingCategoryMap.Add(data.Category, data.Log);
                    }
                }
            }
        }

        public void RebuildCategoryList(StringList categories)
        {
            // Existing entries are reused so their Log flags survive. Categories absent from the
            // new list are dropped, new ones start disabled, repeated names are reported and
            // skipped, and the result is sorted by name.
            Dictionary<string, LogCategoryData> existingCategories = new Dictionary<string, LogCategoryData>();

            foreach (LogCategoryData categoryData in LoggingCategories) {
                existingCategories.Add(categoryData.Category, categoryData);
            }

            LoggingCategories.Clear();

            Dictionary<string,bool> errorTracker = new Dictionary<string, bool>();
            foreach (string category in categories) {
                if (errorTracker.ContainsKey(category)) {
                    Debug.LogError("The Log category: " + category + " is used more than once in the codebase. Please Fix!");
                    continue;
                }
                errorTracker.Add(category, true);

                if (existingCategories.ContainsKey(category)) {
                    LoggingCategories.Add(existingCategories[category]);
                } else {
                    LogCategoryData data = new LogCategoryData();
                    data.Category = category;
                    data.Log = false;
                    LoggingCategories.Add(data);
                }
            }

            LoggingCategories.Sort(CategorySorter);

            Debug.Log("Log Config Categories updated.");
        }

        private static int CategorySorter(LogCategoryData a, LogCategoryData b)
        {
            return string.Compare(a.Category, b.Category);
        }

        public void EnableAllCategories(bool enabled)
        {
            foreach (LogCategoryData data in LoggingCategories) {
                data.Log = enabled;
            }

            foreach (LogCategoryData data in ExtraCategories) {
                data.Log = enabled;
            }
        }

        public static bool CanLog(string category)
        {
            if ((Instance == null) || !Instance.Log) {
                return false;
            }
            return CanLogCategory(category);
        }

        public static bool CanLogWarning(string category)
        {
            if ((Instance == null) || !Instance.LogWarnings) {
                return false;
            }
            return CanLogCategory(category);
        }

        public static bool CanLogErrors()
        {
            if ((Instance == null) || !Instance.LogErrors) {
                return false;
            }

            return true;
        }

        public static bool CanLogExceptions()
        {
            if ((Instance == null) || !Instance.LogExceptions) {
                return false;
            }

            return true;
        }

        public static bool CanLogCategory(string category)
        {
            if (Instance == null) {
                return false;
            }

            // With no restriction, or no map built yet, every category passes. With restriction
            // on, a name must be present and true, so a category missing from the map is blocked.
            if (!Instance.RestrictLoggingCategories || (loggingCategoryMap == null)) {
                return true;
            }

            return (loggingCategoryMap.ContainsKey(category) && loggingCategoryMap[category]);
        }

        public bool ContainsCategory(string category)
        {
            foreach (LogCategoryData data in LoggingCategories) {
                if (data.Category == category) {
                    return true;
                }
            }

            foreach (LogCategoryData data in ExtraCategories) {
                if (data.Category == category) {
                    return true;
                }
            }

            return false;
        }

        public void RemoveExtraCategory(string category)
        {
            // count ends at the first match's index, or at Count when nothing matches, in which
            // case nothing is removed; only the first of several duplicates goes.
            int count = 0;
            foreach (LogCategoryData data in ExtraCategories) {
                if (data.Category == category) {
                    break;
                }
                count++;
            }

            if (count < ExtraCategories.Count) {
                ExtraCategories.RemoveAt(count);
            }
        }

        public void AddExtraCategory(string category)
        {
            // There is no duplicate check, and extra categories start enabled, unlike those added
            // by RebuildCategoryList.
            LogCategoryData data = new LogCategoryData();
            data.Category = category;
            data.Log = true;
            ExtraCategories.Add(data);
        }
    }
}
