/*
 * The player's language. LanguageCode is the code the player (or, on first start, the device)
 * chose, such as "en-US", and is kept in PlayerPrefs; ActualLanguageCode is the code the game's
 * data is written in for it: the lower-cased language part ("en"). Init takes the device's
 * language when the player has not chosen one, and points Localization at it.
 */
using UnityEngine;

namespace Core
{
	public static class LanguageSupport
	{
		private const string PREF_KEY = "LanguageSupport.LanguageCode";

		public const string DefaultLanguageCode = "en";

		private static string languageCode;

		public static void Init(string deviceLanguageCode)
		{
			if (!PlayerPrefs.HasKey(PREF_KEY))
			{
				LanguageCode = string.IsNullOrEmpty(deviceLanguageCode) ? DefaultLanguageCode : deviceLanguageCode;
			}

			Localization.language = ActualLanguageCode;
		}

		public static string LanguageCode
		{
			get
			{
				if (languageCode == null)
				{
					languageCode = PlayerPrefs.HasKey(PREF_KEY) ? PlayerPrefs.GetString(PREF_KEY) : DefaultLanguageCode;
				}

				return languageCode;
			}
			set
			{
				languageCode = value;
				PlayerPrefs.SetString(PREF_KEY, value);
			}
		}

		public static string ActualLanguageCode
		{
			get
			{
				return GetActualLanguageCode(LanguageCode);
			}
		}

		public static string GetActualLanguageCode(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return DefaultLanguageCode;
			}

			int separator = code.IndexOfAny(new char[] { '-', '_' });
			return (separator > 0 ? code.Substring(0, separator) : code).ToLower();
		}
	}
}
