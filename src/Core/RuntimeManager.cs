/*
 * Holds the latest server-supplied runtime configuration, answers per-feature switch and value
 * lookups from its data section, and tracks the revision the configuration came from.
 */
namespace Core
{
    public static class RuntimeManager 
    {
        public const string FEATURE_STARTERPACKS = "starterPacks";
        public const string FEATURE_CHIP_KING_SALE = "chipKingSale";
        public const string FEATURE_FRIENDINVITES = "friendInvites";
        public const string FEATURE_ONETIMESALES = "oneTimeSales";
        public const string FEATURE_CHIPMASTERY = "chipMastery";
        public const string FEATURE_GACHABOXEVENTBUTTON = "gachaBoxEventButton";
        public const string FEATURE_SWRVETRACKING = "swrveTracking";


        private static JSONObject runtimeJson = null;

        private static int latestRev = -1;

        public static int LatestRev
        {
            get { return latestRev; }
        }
        
        /// <summary>
        /// An update missing either rev or data is ignored, leaving the previous configuration and
        /// revision in place. The parameter shadows the field, hence the class-qualified
        /// assignment.
        /// </summary>
        public static void UpdateRuntime(JSONObject runtimeJson)
        {
            if (runtimeJson["rev"] == null || runtimeJson["data"] == null) { return; }
            
            RuntimeManager.runtimeJson = JSONUtils.Json(runtimeJson, "data");
            latestRev = JSONUtils.Integer(runtimeJson, "rev", 0);
        }

        public static bool IsFeatureEnabled(string featureId)
        {
            // Before any accepted update, every feature counts as enabled. Afterwards, a feature
            // with no features/<id>/enabled entry counts as disabled; for example, featureId
            // starterPacks reads features/starterPacks/enabled.
            if (runtimeJson == null) { return true; }
            bool enabled = JSONUtils.Boolean(runtimeJson, "features/" + featureId + "/enabled", false);

            return enabled;
        }

        public static string GetStringValue(string featureId)
        {
            // Null means no configuration has arrived yet; an empty string means the configuration
            // has no value for the feature.
            if (runtimeJson == null) { return null; }
            return JSONUtils.String(runtimeJson, "features/" + featureId + "/value", string.Empty);
        }
    }
}
