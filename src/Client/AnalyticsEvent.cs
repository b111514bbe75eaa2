/*
 * An analytics event: its definition plus string attributes and numeric metrics that providers
 * read when recording it. The Add methods keep the first value given for a name, Aggregate
 * flattens both collections into one string map, and ToString builds a log line.
 */
using System;
using System.Collections.Generic;

namespace Poker.Client
{
    namespace Analytics
    {
        public class AnalyticsEvent
        {
            public readonly AnalyticsEventDef Def;
            public readonly String IdPostfix;

            public StringStringMap Attributes = new StringStringMap();
            public Dictionary<String, double> Metrics = new Dictionary<String, double>();

            public AnalyticsEvent(AnalyticsEventDef def, String idPostfix = "")
            {
                Def = def;
                IdPostfix = idPostfix;
            }

            /// <summary>
            /// First write wins: AddAttribute("mode", "a") followed by AddAttribute("mode", "b")
            /// keeps "a" and silently drops "b".
            /// </summary>
            public void AddAttribute(String attribute, String value)
            {
                if (Attributes.ContainsKey(attribute))
                    return;

                Attributes.Add(attribute, value);
            }

            public void AddMetric(String metric, double value)
            {
                if (Metrics.ContainsKey(metric))
                    return;

                Metrics.Add(metric, value);
            }

            /// <summary>
            /// Attributes are copied first, then each metric is turned into text with
            /// double.ToString, which follows the current culture. Attributes and Metrics are
            /// separate maps, so a name present in both is added to this one map twice, attribute
            /// first.
            /// </summary>
            public StringStringMap Aggregate()
            {
                StringStringMap eventSet = new StringStringMap();

                foreach (String key in Attributes.Keys)
                {
                    eventSet.Add(key, Attributes[key]);
                }

                foreach (String key in Metrics.Keys)
                {
                    eventSet.Add(key, Metrics[key].ToString());
                }

                return eventSet;
            }

            /// <summary>
            /// Empty sections are left out, so an event with no attributes or metrics prints only
            /// the "[Analytics Event]" prefix; the Def Id is never included.
            /// </summary>
            public override String ToString()
            {
                String str = "[Analytics Event]";

                if (Attributes.Count > 0)
                {
                    str = str + " Attributes: ";
                    foreach (KeyValuePair<String, String> pair in Attributes)
                    {
                        str = str + "(" + pair.Key + ":" + pair.Value + ") ";
                    }
                }

                if (Metrics.Count > 0)
                {
                    str = str + " Metrics: ";
                    foreach (KeyValuePair<String, double> pair in Metrics)
                    {
                        str = str + "(" + pair.Key + ":" + pair.Value + ") ";
                    }
                }

                return str;
            }
        }
    }
}
