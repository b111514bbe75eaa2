/*
 * Describes one analytics event as read from JSON: its id, category, subcategory, tier, the
 * provider that should receive it, and per-environment provider tokens. The constructor fills
 * every field, falling back to empty strings or Unknown for missing keys, and parses the QA,
 * Staging and production token strings into TokenMap. Providers look up their token with
 * GetProviderToken, and GetProvider resolves ProviderId through AnalyticsManager.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Poker.Client.Analytics
{
    public class AnalyticsEventDef
    {
        public const String LOG_CATEGORY = "Analytics Event Def";
        public enum Categories { Unknown }
        public enum Tiers { Unknown }

        public readonly String Id;
        public readonly Categories Category;
        public readonly String SubCategory;
        public readonly Providers ProviderId;
        public readonly Tiers Tier;

		/// <summary>
		/// Keyed by environment, then provider; the constructor only ever adds QA, Staging and
		/// Prod.
		/// </summary>
		public Dictionary<Core.Environment.Environments, Dictionary<Providers, string>> TokenMap = new Dictionary<Core.Environment.Environments, Dictionary<Providers, string>>();

		public AnalyticsEventDef(JSONObject json)
		{
			Id = JSONUtils.String(json, "eventid", String.Empty);
			Category = JSONUtils.Enum(json, "category", Categories.Unknown);
			SubCategory = JSONUtils.String(json, "subcategory", String.Empty);
			Tier = JSONUtils.Enum(json, "tier", Tiers.Unknown);
			ProviderId = JSONUtils.Enum(json, "provider", Providers.Unknown);

            // Each environment is added exactly once here; a second AddTokens call for the same
            // environment would make TokenMap.Add throw.
            AddTokens(Core.Environment.Environments.QA, JSONUtils.String(json, "qatokens", String.Empty));
			AddTokens(Core.Environment.Environments.Staging, JSONUtils.String(json, "stagingtokens", String.Empty));
			AddTokens(Core.Environment.Environments.Prod, JSONUtils.String(json, "productiontokens", String.Empty));
        }

        private void AddTokens(Core.Environment.Environments environment, String eventTokens)
        {
            // Added to TokenMap before parsing, so an environment with an empty or fully invalid
            // token string still gets an empty entry.
            Dictionary<Providers, string> providerToken = new Dictionary<Providers, string>();

            TokenMap.Add(environment, providerToken);

            if (!String.IsNullOrEmpty(eventTokens))
            {
                // Tokens are comma-separated provider:token pairs; for example, "Adjust:tok1" maps
                // Adjust to tok1. A pair with no colon or more than one, an unknown provider, or
                // an empty token is logged and skipped. A provider listed twice makes
                // providerToken.Add throw.
                String[] tokens = eventTokens.Split(',');
                foreach (String providerOfTheMonth in tokens)
                {
                    String[] providerAndToken = providerOfTheMonth.Split(':');
                    if (providerAndToken.Length != 2)
                    {
                        Core.Logger.LogWarning(LOG_CATEGORY, "Unable to parse tokens " + providerOfTheMonth + " for event " + Id);
                        continue;
                    }

                    Providers providerId = EnumUtils.StringToEnum<Providers>(providerAndToken[0], Providers.Unknown);
                    if (providerId == Providers.Unknown)
                    {
                        Core.Logger.LogWarning(LOG_CATEGORY, "Unknown provider " + providerAndToken[0] + " for event " + Id);
                        continue;
                    }

                    if (String.IsNullOrEmpty(providerAndToken[1]))
                    {
                        Core.Logger.LogWarning(LOG_CATEGORY, "No event token specified for provider " + providerAndToken[0] + " for event " + Id);
                        continue;
                    }

                    providerToken.Add(providerId, providerAndToken[1]);
                    Core.Logger.Log(LOG_CATEGORY, "Adding token " + providerAndToken[1] + " to token map for provider " + providerId);
                }
            }
        }

        public AnalyticsProvider GetProvider()
        {
            return AnalyticsManager.FindProvider(ProviderId);
        }

        /// <summary>
        /// Returns String.Empty when the environment has no entry, but null when the environment
        /// exists and the provider does not, because TryGetValue sets token to its default. Callers
        /// should test the result with IsNullOrEmpty.
        /// </summary>
        public String GetProviderToken(Core.Environment.Environments environment, Providers provider)
        {
            if (TokenMap == null) return String.Empty;

            Dictionary<Providers, string> map = null;
            if (!TokenMap.TryGetValue(environment, out map)) return String.Empty;

            String token = String.Empty;
            map.TryGetValue(provider, out token);
            return token;
        }

        public bool UseAllProviders
        {
            get { return ProviderId == Providers.All; }
        }
    }
}
