/*
 * Gates Unity console output behind a global switch, the build type and the shared LoggerConfig
 * instance, so category-tagged messages can be filtered by name and stamped with the seconds
 * elapsed since anchor. Plain Log and LogWarning check only LoggingEnabled and Debug.isDebugBuild.
 * The category overloads, LogError with a category and LogException also need
 * LoggerConfig.Instance to exist and to allow them. LogError without a category always writes.
 */
using UnityEngine;

namespace Core
{
    public static class Logger
    {
        public static bool LoggingEnabled = true;
        public static System.DateTime anchor = System.DateTime.Now; // for logging the time since the game started
        
        public static void Log(string log)
        {
            if (LoggingEnabled && Debug.isDebugBuild)
            {
                Debug.Log(log);
            }
        }

        public static void Log(string category, string log)
        {
            if (LoggingEnabled && Debug.isDebugBuild && LoggerConfig.CanLog(category))
            {
                Debug.Log(FormatLog(category, log));
            }
        }

        public static void LogWarning(string log)
        {
            if (LoggingEnabled && Debug.isDebugBuild)
            {
                Debug.LogWarning(log);
            }
        }

        public static void LogWarning(string category, string log)
        {
            // Build type is not checked here, so category warnings also appear in non-debug builds
            // whenever LoggingEnabled and the config allow them.
            if (LoggingEnabled && LoggerConfig.CanLogWarning(category))
            {
                Debug.LogWarning(FormatLog(category, log));
            }
        }

        public static void LogError(string log)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            // Frame 0 is this method, so frame 1 is the caller whose method, class and line are
            // appended.
            if (st.FrameCount > 1)
            {
                log += " (Method : " + st.GetFrame(1).GetMethod().Name + 
                ", Class: " + st.GetFrame(1).GetMethod().DeclaringType.Name + 
                ", Line: " + st.GetFrame(1).GetFileLineNumber() + ")";
            }
                    
            Debug.LogError(log);
        }

        public static void LogError(string category, string log)
        {
            if (LoggerConfig.CanLogErrors())
            {
                string outcome = FormatLog(category, log);
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                if (st.FrameCount > 1)
                {
                    outcome += " (Method : " + st.GetFrame(1).GetMethod().Name + 
                    ", Class: " + st.GetFrame(1).GetMethod().DeclaringType.Name + 
                    ", Line: " + st.GetFrame(1).GetFileLineNumber() + ")";
                }

                Debug.LogError(outcome);
            }
        }

        public static void LogException(System.Exception exception)
        {
            if (LoggerConfig.CanLogExceptions())
            {
                Debug.LogException(exception);
            }
        }

        private static string FormatLog(string category, string log)
        {
            // Example: category "Net" logged 12.3456 s after anchor gives "[Net,12.346s] : msg";
            // N3 rounds to three decimals and adds group separators from the current culture.
            return "[" + category + "," + ((float)(System.DateTime.Now - anchor).TotalSeconds).ToString("N3") + "s] : " + log;
        }

        public static bool CheckNull(object checkObject, string category, string failureMessage)
        {
            if (checkObject == null) {
                return false;
            }
            return true;
        }
    }
}
