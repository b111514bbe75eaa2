/*
 * Reads one provider definition from JSON: a Providers id from "providerid", and an Active flag
 * that is true only when "status" equals "active" in any letter case.
 */
using System;

using Core;

namespace Poker.Client.Analytics
{
    public class AnalyticsProviderDef
    {
        public readonly Providers Id;
        public readonly bool Active;

        public AnalyticsProviderDef(JSONObject json)
        {
            Id = JSONUtils.Enum<Providers>(json, "providerid", Providers.Unknown);
            Active = JSONUtils.String(json, "status", String.Empty).ToLower() == "active";
        }
    }
}
