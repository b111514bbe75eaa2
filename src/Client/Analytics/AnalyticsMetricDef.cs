/*
 * Holds one metric definition read from JSON: an id from "metricid", a DataTypes value from
 * "datatype" and a raw "data" string, with String.Empty or DataTypes.Unknown given as fallbacks.
 */
using System;

using Core;

namespace Poker.Client.Analytics
{
    public class AnalyticsMetricDef
    {
        public enum DataTypes { Unknown }
        public readonly String Id;
        public readonly DataTypes DataType;
        public readonly String Data;

        public AnalyticsMetricDef(JSONObject json)
        {
            Id = JSONUtils.String(json, "metricid", String.Empty);
            DataType = JSONUtils.Enum<DataTypes>(json, "datatype", DataTypes.Unknown);
            Data = JSONUtils.String(json, "data", String.Empty);
        }
    }
}
