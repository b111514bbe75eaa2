/*
 * The game's strings in every language, loaded from a CSV table: the first row is "KEY" followed
 * by one language code per column ("en", "fr", ...), and each further row is a key followed by
 * its text in those languages. Fields may be quoted ("..." with "" for a quote) to hold commas and
 * line breaks, and a written \n becomes a line break. Get looks a key up in the current language,
 * falling back to the first language when the text is empty and to the key itself when the key is
 * unknown, then fills the {0}, {1} ... placeholders with the given parameters followed by any
 * format arguments (a TimeSpan takes its format from the placeholder, as in {0:hh\:mm\:ss}); a
 * placeholder given nothing is left empty, so a label such as "ATK {0}" read without a value is
 * the prefix "ATK " the unit views put before a value of their own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Core
{
	public static class Localization
	{
		private const string LOG_CATEGORY = "Localization";

		private static Dictionary<string, string[]> entries = new Dictionary<string, string[]>();
		private static List<string> languages = new List<string>();
		private static string currentLanguage;
		private static int languageIndex = 0;

		public static bool Initialized
		{
			get;
			private set;
		}

		public static string[] knownLanguages
		{
			get
			{
				return languages.ToArray();
			}
		}

		/// <summary>
		/// The current language's code; one the table does not hold leaves the first language in
		/// use until a table that holds it is loaded.
		/// </summary>
		public static string language
		{
			get
			{
				return currentLanguage;
			}
			set
			{
				currentLanguage = value;
				SelectLanguage();
			}
		}

		/// <summary>
		/// Loads the table in a TextAsset. With merge the rows are added to (or replace) those
		/// already loaded; otherwise the table replaces the loaded one.
		/// </summary>
		public static void LoadCSV(UnityEngine.Object asset, bool merge)
		{
			TextAsset textAsset = asset as TextAsset;

			if (textAsset == null)
			{
				Logger.LogError(LOG_CATEGORY, "No localization table to load");
				return;
			}

			List<List<string>> rows = ParseCSV(textAsset.text);

			if (rows.Count == 0 || rows[0].Count < 2)
			{
				Logger.LogError(LOG_CATEGORY, "The localization table has no language columns");
				return;
			}

			if (!merge)
			{
				entries.Clear();
				languages.Clear();
			}

			List<string> header = rows[0];
			int[] columnToLanguage = new int[header.Count];

			for (int column = 1; column < header.Count; column++)
			{
				string code = header[column].Trim();
				int index = languages.FindIndex(l => string.Equals(l, code, StringComparison.OrdinalIgnoreCase));

				if (index < 0)
				{
					languages.Add(code);
					index = languages.Count - 1;
				}

				columnToLanguage[column] = index;
			}

			for (int i = 1; i < rows.Count; i++)
			{
				List<string> row = rows[i];
				string key = row[0].Trim();

				if (key.Length == 0)
				{
					continue;
				}

				string[] texts;

				if (!entries.TryGetValue(key, out texts) || texts.Length < languages.Count)
				{
					string[] grown = new string[languages.Count];

					if (texts != null)
					{
						Array.Copy(texts, grown, texts.Length);
					}

					texts = grown;
					entries[key] = texts;
				}

				for (int column = 1; column < row.Count && column < header.Count; column++)
				{
					texts[columnToLanguage[column]] = row[column].Replace("\\n", "\n");
				}
			}

			SelectLanguage();
			Initialized = true;
		}

		public static string Get(string key, StringList parameters = null, params object[] formatArgs)
		{
			if (key == null)
			{
				return string.Empty;
			}

			string[] texts;
			string text = null;

			if (entries.TryGetValue(key, out texts))
			{
				text = languageIndex < texts.Length ? texts[languageIndex] : null;

				if (string.IsNullOrEmpty(text) && texts.Length > 0)
				{
					text = texts[0];
				}
			}

			if (text == null)
			{
				Logger.LogWarning(LOG_CATEGORY, "No text for key " + key);
				return key;
			}

			List<object> args = new List<object>();

			if (parameters != null)
			{
				args.AddRange(parameters.ConvertAll(p => (object)p));
			}

			if (formatArgs != null)
			{
				args.AddRange(formatArgs);
			}

			foreach (Match placeholder in Regex.Matches(text, @"\{(\d+)[^}]*\}"))
			{
				while (args.Count <= int.Parse(placeholder.Groups[1].Value))
				{
					args.Add(string.Empty);
				}
			}

			if (args.Count == 0)
			{
				return text;
			}

			try
			{
				return string.Format(text, args.ToArray());
			}
			catch (FormatException)
			{
				Logger.LogWarning(LOG_CATEGORY, "The text for " + key + " does not take " + args.Count + " arguments");
				return text;
			}
		}

		/// <summary>
		/// A short form of how long ago something was, in its largest whole unit: days, hours or
		/// minutes ("short_time_days", "short_time_hours", "short_time_minutes", each taking the
		/// number as {0}), or "short_time_now" under a minute.
		/// </summary>
		public static string GetShortTimeElapsed(TimeSpan span)
		{
			if (span.TotalDays >= 1)
			{
				return Get("short_time_days", new StringList() { ((int)span.TotalDays).ToString() });
			}

			if (span.TotalHours >= 1)
			{
				return Get("short_time_hours", new StringList() { ((int)span.TotalHours).ToString() });
			}

			if (span.TotalMinutes >= 1)
			{
				return Get("short_time_minutes", new StringList() { ((int)span.TotalMinutes).ToString() });
			}

			return Get("short_time_now");
		}

		private static void SelectLanguage()
		{
			int index = currentLanguage == null ? -1 : languages.FindIndex(l => string.Equals(l, currentLanguage, StringComparison.OrdinalIgnoreCase));
			languageIndex = index < 0 ? 0 : index;
		}

		private static List<List<string>> ParseCSV(string text)
		{
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];

				if (quoted)
				{
					if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else if (c == '"')
					{
						quoted = false;
					}
					else
					{
						field.Append(c);
					}
				}
				else if (c == '"')
				{
					quoted = true;
				}
				else if (c == ',')
				{
					row.Add(field.ToString());
					field.Length = 0;
				}
				else if (c == '\n' || c == '\r')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}

					row.Add(field.ToString());
					field.Length = 0;

					if (row.Count > 1 || row[0].Length > 0)
					{
						rows.Add(row);
					}

					row = new List<string>();
				}
				else
				{
					field.Append(c);
				}
			}

			row.Add(field.ToString());

			if (row.Count > 1 || row[0].Length > 0)
			{
				rows.Add(row);
			}

			return rows;
		}
	}
}
