/*
 * Loads word lists from Unity Resources text assets once, in the first Awake. Each list becomes
 * two regexes keyed by resource name: an exact whole-word one and a fuzzy substring one. Awake
 * also builds single regexes for domains, capitalized words and punctuation runs, and copies the
 * inspector fields into static settings. The static Contains, GetAll and ReplaceAll read only
 * those statics, so other scripts change behavior by setting them. Each public method first tests
 * the chosen word regexes, then passes its partial result through the domain, capitalization and
 * punctuation helpers in that order.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using UnityEngine;
using System.Linq;

namespace Crosstales.BadWord
{
    /// <summary>BadWordFilter removes bad words from strings.</summary>
    public class BadWordFilter : MonoBehaviour
    {
        #region Variables

        /// <summary>Path to the bad word resources, e.g. 'BadWordFilter/' for an resource folder 'Resources/BadWordFilter'.</summary>
		public string BadWordResourcesPrefix = "BadWordFilter/";

        /// <summary>Bad word resources relative to a 'Resources' folder in an 'Assets' folder.</summary>
        public string[] BadWordResourcesLTR;

        /// <summary>Right-to-left bad word resources relative to a 'Resources' folder in an 'Assets' folder.</summary>
        public string[] BadWordResourcesRTL;

        /// <summary>RegEx options for the Regex class (default: 'RegexOptions.IgnoreCase').</summary>
        public RegexOptions RegexOption1 = RegexOptions.IgnoreCase;

        /// <summary>RegEx options for the Regex class (default: 'RegexOptions.CultureInvariant').</summary>
        public RegexOptions RegexOption2 = RegexOptions.CultureInvariant;

		/// <summary>RegEx options for the Regex class.</summary>
		public RegexOptions RegexOption3;

		/// <summary>RegEx options for the Regex class.</summary>
		public RegexOptions RegexOption4;

		/// <summary>RegEx options for the Regex class.</summary>
		public RegexOptions RegexOption5;

		/// <summary>RegEx options for the Regex class.</summary>
		public RegexOptions RegexOption6;

		/// <summary>RegEx options for the Regex class.</summary>
		public RegexOptions RegexOption7;

		/// <summary>Detects fuzzy intermediary/prefix/suffix word characters (default: false).</summary>
		public bool Fuzzy;

		/// <summary>Bad word check mode (default: true).</summary>
		public bool BadWordCheck = true;

		/// <summary>Domain word check mode (default: false).</summary>
		public bool DomainCheck;

		/// <summary>Domain word resources relative to a 'Resources' folder in an 'Assets' folder.</summary>
		public string DomainResource = "domains";

		/// <summary>Replace characters for 'ReplaceAll'.</summary>
		public string ReplaceChars = "*";

		/// <summary>>Capital letter check mode (default: false).</summary>
		public bool CapitalizationCheck;

		/// <summary>Repeating characters for capitalized words.</summary>
		public int CapitalizationCharsNumber = 4;

		/// <summary>Repeating exclamation and question marks.</summary>
		public bool PunctuationCheck;

		/// <summary>Repeating characters for exclamation and question marks.</summary>
		public int PunctuationCharsNumber = 4;

        #endregion


        #region Properties
		/// <summary>Gets or sets the replace characters for 'ReplaceAll'.</summary>
		public static string ReplaceCharacters;

		/// <summary>Gets or sets the bad word check mode.</summary>
		public static bool BadWordCheckMode;

        /// <summary>Gets or sets the detection mode for the RegEx.</summary>
        public static bool FuzzyMode;

        /// <summary>Gets or sets the domain word check mode.</summary>
        public static bool DomainCheckMode;

		/// <summary>Gets or sets the capital letter check mode.</summary>
		public static bool CapitalizationCheckMode;

		/// <summary>Gets or sets the repeating characters for capitalized words.</summary>
		public static int CapitalizationCharacterNumber;

		/// <summary>Gets or sets exclamation and question marks.</summary>
		public static bool PunctuationCheckMode;

		/// <summary>Gets or sets the repeating characters for exclamation and question marks.</summary>
		public static int PunctuationCharacterNumber;

        #endregion


        #region Private variables

        /// <summary>
        /// Set once the first Awake finishes loading. It stops later instances from loading again,
        /// where Dictionary.Add would throw on the resource keys already present, and it gates
        /// every public method.
        /// </summary>
        private static bool initalized = false;

        /// <summary>
        /// Shared by every call to createReplaceString to pick characters when ReplaceCharacters
        /// holds more than one.
        /// </summary>
        private static System.Random rd = new System.Random();

        /// <summary>
        /// Maps resource name to compiled regex. Both maps get the same keys in the same Awake
        /// pass, and the FuzzyMode value at call time picks which map the public methods search.
        /// </summary>
        private static Dictionary<string, Regex> exactBadwordsRegex = new Dictionary<string, Regex>();
        private static Dictionary<string, Regex> fuzzyBadwordsRegex = new Dictionary<string, Regex>();

        /// <summary>
        /// Built from DomainResource and left null when that name is empty. DomainCheckMode must
        /// stay off in that case, or the domain helpers throw a NullReferenceException.
        /// </summary>
        private static Regex domainRegex;
		private static Regex lineEndingsRegex;

		/// <summary>
		/// Their repeat counts are fixed in Awake from the inspector fields. Later changes to
		/// CapitalizationCharacterNumber or PunctuationCharacterNumber do not rebuild them.
		/// </summary>
		private static Regex capitalRegex;
		private static Regex punctuationRegex;

		/// <summary>
		/// No letter, digit or underscore may come right before the word, so it cannot be the tail
		/// of a longer word.
		/// </summary>
		private const string exactRegexStart = "(?<![\\w\\d])";
		/// <summary>
		/// Allows one trailing 's' and forbids a word character after it. A list line 'darn'
		/// matches 'darn' and 'darns' but not 'darned', and together with the start, 'undarn' is
		/// rejected too.
		/// </summary>
		private const string exactRegexEnd = "s?(?![\\w\\d])";

		private const string fuzzyRegexStart = "";
		private const string fuzzyRegexEnd = "";

		/// <summary>
		/// Matches an optional http, https, ftp or ftps scheme, then any run of word characters,
		/// '-', '.' or '@' ending in a dot. A line of the domain resource must follow that dot,
		/// then domainRegexEnd allows an optional path built from the listed characters.
		/// </summary>
		private const string domainRegexStart = "\\b{0,1}((ht|f)tp(s?)\\:\\/\\/)?[\\w\\-\\.\\@]*[\\.]";
		private const string domainRegexEnd = "(:(0-9)*)?(\\/|\\b)([a-zA-Z0-9\\-\\.\\?\\!\\,\\=\\'\\/\\&\\%#_]*)?\\b";

        #endregion


        #region MonoBehaviour methods

        // Use this for initialization
        void Awake()
		{
            // Only the first instance to wake does any work. Later instances keep the statics and
            // regexes already built, even if their own inspector values differ.
            if (!initalized)
            {
			    // The statics start from this instance's inspector values and from then on are the
			    // only settings the public methods read. Changing inspector fields after this
			    // point has no effect.
			    ReplaceCharacters = ReplaceChars; //Initial value
			    BadWordCheckMode = BadWordCheck; //Initial value
			    FuzzyMode = Fuzzy; //Initial value
			    DomainCheckMode = DomainCheck; //Initial value
			    CapitalizationCheckMode = CapitalizationCheck; //Initial value
			    CapitalizationCharacterNumber = CapitalizationCharsNumber; //Initial value
			    PunctuationCheckMode = PunctuationCheck; //Initial value
			    PunctuationCharacterNumber = PunctuationCharsNumber; //Initial value

			    // Created before any resource is loaded because readTextLines splits with it.
			    // CRLF, CR and LF each end a line.
			    lineEndingsRegex = new Regex(@"\r\n|\r|\n");

			    // Finds a word holding at least CapitalizationCharsNumber consecutive capitals
			    // from A-Z or the listed accented range, and takes the whole word around them.
			    // With 4, 'heLLOO' matches whole but 'ABC' does not. There is no IgnoreCase, so
			    // lower-case letters never count.
			    capitalRegex = new Regex(@"\b\w*[A-ZÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚÛÜÝ]{" + CapitalizationCharsNumber + ",}\\w*\\b", RegexOptions.CultureInvariant);
			    // Matches a run of at least PunctuationCharsNumber characters from '?', '!', '.'
			    // and '-' in any mix. With 4, '?!?!' and '....' match but '...' does not.
			    punctuationRegex = new Regex(@"[?!.-]{" + PunctuationCharsNumber + ",}", RegexOptions.CultureInvariant);

                int count = 0;

                // A resource name used twice, here or across the LTR and RTL lists, makes
                // Dictionary.Add throw on the second use. Awake then stops and the filter stays
                // uninitialized.
                if (BadWordResourcesLTR != null && BadWordResourcesLTR.Length > 0)
                {
                    foreach (string resource in BadWordResourcesLTR)
                    {
                        List<string> lines = readTextLines(resource);

                        // The lines are joined unescaped, so each line is a regex fragment rather
                        // than literal text. The seven option fields are OR-ed: with the defaults
                        // that is IgnoreCase plus CultureInvariant, and the other fields add
                        // nothing while they stay at None.
                        exactBadwordsRegex.Add(resource, new Regex(exactRegexStart + "(" + string.Join("|", lines.ToArray()) + ")" + exactRegexEnd, RegexOption1 | RegexOption2 | RegexOption3 | RegexOption4 | RegexOption5 | RegexOption6 | RegexOption7));
                        // The fuzzy form has no boundaries, so 'darn' also matches inside
                        // 'undarned'.
                        fuzzyBadwordsRegex.Add(resource, new Regex("(" + string.Join("|", lines.ToArray()) + ")", RegexOption1 | RegexOption2 | RegexOption3 | RegexOption4 | RegexOption5 | RegexOption6 | RegexOption7));

                        // Counts lines, so blank or comment-only lines kept by readTextLines are
                        // counted too.
                        count += lines.Count;
                    }
                } else
                {
                    Core.Logger.LogWarning("No 'Bad Word Resources LTR' added!" + Environment.NewLine + "If you want to use this functionality, please add your desired 'Bad Word Resources LTR' in the editor.");
                }

                if (BadWordResourcesRTL != null && BadWordResourcesRTL.Length > 0)
                {
                    foreach (string resource in BadWordResourcesRTL)
                    {
                        List<string> lines = readTextLines(resource);

                        // Same pair as the LTR loop plus RightToLeft, which makes the engine scan
                        // the input from its end.
                        exactBadwordsRegex.Add(resource, new Regex(exactRegexStart + "(" + string.Join("|", lines.ToArray()) + ")" + exactRegexEnd, RegexOptions.RightToLeft | RegexOption1 | RegexOption2 | RegexOption3 | RegexOption4 | RegexOption5 | RegexOption6 | RegexOption7));
                        fuzzyBadwordsRegex.Add(resource, new Regex("(" + string.Join("|", lines.ToArray()) + ")", RegexOptions.RightToLeft | RegexOption1 | RegexOption2 | RegexOption3 | RegexOption4 | RegexOption5 | RegexOption6 | RegexOption7));

                        count += lines.Count;
                    }
                } else
                {
                    Core.Logger.LogWarning("No 'Bad Word Resources RTL' added!" + Environment.NewLine + "If you want to use this functionality, please add your desired 'Bad Word Resources RTL' in the editor.");
                }

			    // The resource figure is the exact map's size, which holds LTR and RTL entries
			    // together.
			    Core.Logger.Log(exactBadwordsRegex.Count + " resources and " + count + " bad words loaded.");
            
                int domainCount = 0;

			    if (!string.IsNullOrEmpty(DomainResource))
                {
				    List<string> lines = readTextLines (DomainResource);                    

				    // Uses only IgnoreCase, none of the inspector option fields.
				    domainRegex = new Regex (domainRegexStart + "(" + string.Join ("|", lines.ToArray ()) + ")" + domainRegexEnd, RegexOptions.IgnoreCase);

				    domainCount = lines.Count;
			    } else {
				    Core.Logger.LogWarning ("No 'Domain Resource' added!" + Environment.NewLine + "If you want to use this functionality, please add your desired 'Domain Resource' in the editor.");
			    }

			    Core.Logger.Log(domainCount + " domains loaded.");

                // Set only after every regex is built. An exception earlier in Awake therefore
                // leaves the public methods returning their defaults.
                initalized = true;
            }
        }

        #endregion


        #region Public static methods

        /// <summary>Checks the input string for bad words with the RegEx in every resource.</summary>
        /// <param name="testString">String for checking.</param>
        /// <returns>Returns true if the input string contains bad words.</returns>
        public static bool Contains(string testString, params string[] resources)
        {
            // Stays false on both early exits below, which is what the final return then gives.
            bool containsBadWords = false;

            if (!initalized)
            {
                Core.Logger.LogWarning("'BadWordFilter' not initalized!" + Environment.NewLine + "Did you add the prefab to your scene?" + Environment.NewLine + "=> 'Contains()' will return 'false'.");
            }
            else if (string.IsNullOrEmpty(testString))
            {
                Core.Logger.LogWarning("Parameter 'testString' is null or empty!" + Environment.NewLine + "=> 'Contains()' will return 'false'.");
            }
            else
            {

                // With the bad word check off, the word regexes are skipped, but the domain,
                // capitalization and punctuation checks still run.
                if (BadWordCheckMode)
                {
                    // No names were given, so every loaded resource is searched in dictionary
                    // order.
                    if (resources == null || resources.Length == 0)
                    {
                        if (FuzzyMode)
                        {
                            foreach (Regex rgx in fuzzyBadwordsRegex.Values)
                            {
                                // One hit in any resource decides the answer, so the loop stops
                                // there.
                                if (rgx.Match(testString).Success)
                                {
                                    containsBadWords = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (Regex rgx in exactBadwordsRegex.Values)
                            {
                                if (rgx.Match(testString).Success)
                                {
                                    containsBadWords = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Names must equal the inspector resource names exactly, since those are
                        // the dictionary keys.
                        foreach (string resourceName in resources)
                        {
                            if (FuzzyMode)
                            {
                                Regex rgxFuzzy;
                                if (fuzzyBadwordsRegex.TryGetValue(resourceName, out rgxFuzzy))
                                {
                                    Match bwFuzzy = rgxFuzzy.Match(testString);
                                    if (bwFuzzy.Success)
                                    {
                                        containsBadWords = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // An unknown name is logged and skipped, and the remaining
                                    // names are still searched.
                                    Core.Logger.LogWarning("Resource not found: '" + resourceName + "'" + Environment.NewLine + "Did you call the method with the correct resource name?");
                                }
                            }
                            else
                            {
                                Regex rgx;
                                if (exactBadwordsRegex.TryGetValue(resourceName, out rgx))
                                {
                                    Match bw = rgx.Match(testString);
                                    if (bw.Success)
                                    {
                                        containsBadWords = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    Core.Logger.LogWarning("Resource not found: '" + resourceName + "'" + Environment.NewLine + "Did you call the method with the correct resource name?");
                                }
                            }
                        }
                    }
                }

                // Each helper returns true at once if the value it gets is already true; otherwise
                // it runs its own regex when its mode is on. With only CapitalizationCheckMode on
                // and a count of 4, 'HELLO there' gives false, false, then true, and the
                // punctuation step keeps it true.
                return ContainsPunctuation(testString, ContainsCapitalization(testString, ContainsDomain(testString, containsBadWords)));
            }

            return containsBadWords;
        }

        /// <summary>Returns a List of all bad words in the input string with the RegEx in every resource.</summary>
        /// <param name="testString">String for checking.</param>
        /// <returns>Returns a List of all bad words in the input string.</returns>
        public static List<string> GetAll(string testString, params string[] resources)
		{
            if (!initalized)
            {
                Core.Logger.LogWarning("'BadWordFilter' not initalized!" + Environment.NewLine + "Did you add the prefab to your scene?" + Environment.NewLine + "=> 'GetAll()' will return an empty list.");
            }
            else if (string.IsNullOrEmpty(testString))
            {
                Core.Logger.LogWarning("Parameter 'testString' is null or empty!" + Environment.NewLine + "=> 'GetAll()' will return an empty list.");
            }
            else
            {

                // Filled in resource order, then the helpers append domains, capitalized words and
                // punctuation runs to this same list.
                List<string> allBadWords = new List<string>();

                if (BadWordCheckMode)
                {
                    if (resources == null || resources.Length == 0)
                    {
                        if (FuzzyMode)
                        {
                            foreach (Regex rgx in fuzzyBadwordsRegex.Values)
                            {
                                MatchCollection bws = rgx.Matches(testString);

                                foreach (Match bw in bws)
                                {
                                    // A Match's Captures holds only the match itself, so each
                                    // match adds its text once.
                                    foreach (Capture cap in bw.Captures)
                                    {
                                        // The check is case-sensitive, so 'Darn' and 'darn' are
                                        // both listed, while a repeated 'darn' is kept once.
                                        if (!allBadWords.Contains(cap.Value))
                                        {
                                            allBadWords.Add(cap.Value);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (Regex rgx in exactBadwordsRegex.Values)
                            {
                                MatchCollection bws = rgx.Matches(testString);

                                foreach (Match bw in bws)
                                {
                                    foreach (Capture cap in bw.Captures)
                                    {
                                        if (!allBadWords.Contains(cap.Value))
                                        {
                                            allBadWords.Add(cap.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (string resourceName in resources)
                        {
                            if (FuzzyMode)
                            {
                                Regex rgx;
                                if (fuzzyBadwordsRegex.TryGetValue(resourceName, out rgx))
                                {
                                    MatchCollection bws = rgx.Matches(testString);

                                    foreach (Match bw in bws)
                                    {
                                        foreach (Capture cap in bw.Captures)
                                        {
                                            if (!allBadWords.Contains(cap.Value))
                                            {
                                                allBadWords.Add(cap.Value);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Core.Logger.LogError("Resource not found: '" + resourceName + "'");
                                    Core.Logger.LogWarning("Did you call the method with the correct resource name?");
                                }
                            }
                            else
                            {
                                Regex rgx;
                                if (exactBadwordsRegex.TryGetValue(resourceName, out rgx))
                                {
                                    MatchCollection bws = rgx.Matches(testString);

                                    foreach (Match bw in bws)
                                    {
                                        foreach (Capture cap in bw.Captures)
                                        {
                                            if (!allBadWords.Contains(cap.Value))
                                            {
                                                allBadWords.Add(cap.Value);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Core.Logger.LogWarning("Resource not found: '" + resourceName + "'" + Environment.NewLine + "Did you call the method with the correct resource name?");
                                }
                            }
                        }
                    }
                }

                // The helpers change and return the same list, each skipping entries already
                // present. The result is bad words first, then domains, capitalized words and
                // punctuation runs.
                return GetAllPunctuation(testString, GetAllCapitalization(testString, GetAllDomains(testString, allBadWords)));
            }

            // A fresh list is returned on both early exits, so callers never get null.
            return new List<String>();
		}

		/// <summary>Replaces all bad words in the input with a String of 'ReplaceCharacters'.</summary>
        /// <param name="testString">String for checking.</param>
        /// <returns>Input with '*' instead of bad words.</returns>
		public static String ReplaceAll(string testString, params string[] resources)
		{
			// Starts as the input, so an uninitialized filter returns the original string, null
			// included.
			string cleanedString = testString;

            if (!initalized)
            {
                Core.Logger.LogWarning("'BadWordFilter' not initalized!" + Environment.NewLine + "Did you add the prefab to your scene?" + Environment.NewLine + "=> 'ReplaceAll()' will return the original string.");
            }
            else if (string.IsNullOrEmpty(testString))
            {
                Core.Logger.LogWarning("Parameter 'testString' is null or empty!" + Environment.NewLine + "=> 'ReplaceAll()' will return an empty string.");
                // Null input comes back as an empty string, not null.
                cleanedString = string.Empty;
            }
            else
            {

                if (BadWordCheckMode)
                {
                    if (resources == null || resources.Length == 0)
                    {
                        if (FuzzyMode)
                        {
                            foreach (Regex rgx in fuzzyBadwordsRegex.Values)
                            {
                                // Matches are always searched in the unchanged testString while
                                // masks go into cleanedString. Masking one word therefore never
                                // hides a match from a later resource.
                                MatchCollection bws = rgx.Matches(testString);

                                foreach (Match bw in bws)
                                {
                                    foreach (Capture cap in bw.Captures)
                                    {
                                        // The mask has the same length as the matched text, e.g.
                                        // 'darn' with ReplaceCharacters '*' becomes '****'.
                                        // String.Replace applies it to every occurrence of that
                                        // exact text.
                                        cleanedString = cleanedString.Replace(cap.Value, createReplaceString(cap.Value.Length));
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (Regex rgx in exactBadwordsRegex.Values)
                            {
                                MatchCollection bws = rgx.Matches(testString);

                                foreach (Match bw in bws)
                                {
                                    foreach (Capture cap in bw.Captures)
                                    {
                                        cleanedString = Regex.Replace(cleanedString, exactRegexStart + Regex.Escape(cap.Value) + "(?![\\w\\d])", m => createReplaceString(m.Value.Length));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (string resourceName in resources)
                        {
                            if (FuzzyMode)
                            {
                                Regex rgx;
                                if (fuzzyBadwordsRegex.TryGetValue(resourceName, out rgx))
                                {
                                    MatchCollection bws = rgx.Matches(testString);

                                    foreach (Match bw in bws)
                                    {
                                        foreach (Capture cap in bw.Captures)
                                        {
                                            cleanedString = cleanedString.Replace(cap.Value, createReplaceString(cap.Value.Length));
                                        }
                                    }
                                }
                                else
                                {
                                    Core.Logger.LogWarning("Resource not found: '" + resourceName + "'" + Environment.NewLine + "Did you call the method with the correct resource name?");
                                }
                            }
                            else
                            {
                                Regex rgx;
                                if (exactBadwordsRegex.TryGetValue(resourceName, out rgx))
                                {
                                    MatchCollection bws = rgx.Matches(testString);

                                    foreach (Match bw in bws)
                                    {
                                        foreach (Capture cap in bw.Captures)
                                        {
                                            cleanedString = Regex.Replace(cleanedString, exactRegexStart + Regex.Escape(cap.Value) + "(?![\\w\\d])", m => createReplaceString(m.Value.Length));
                                        }
                                    }
                                }
                                else
                                {
                                    Core.Logger.LogWarning("Resource not found: '" + resourceName + "'" + Environment.NewLine + "Did you call the method with the correct resource name?");
                                }
                            }
                        }
                    }
                }

                // Domains are masked first, then capitalized words are lowered and punctuation
                // runs shortened. Each step finds its matches in the original testString but
                // applies them to the text so far, so with counts of 4, 'HELLO!!!!!' becomes
                // 'hello!!!'.
                return ReplaceAllPunctuation(testString, ReplaceAllCapitalization(testString, ReplaceAllDomains(testString, cleanedString)));
            }

            return cleanedString;
		}
		#endregion


		#region Private static functions

		private static bool ContainsDomain(string testString, bool currentValue)
		{
			// The domain regex runs only when the mode is on and nothing was found yet, so a true
			// from the word check skips it.
			if (DomainCheckMode && !currentValue && domainRegex.Match (testString).Success) {
				return true;
			}

			return currentValue;
		}

		private static List<string> GetAllDomains(string testString, List<string> currentList)
		{
			if (DomainCheckMode) {
				// Matched domain texts are appended unless already present, and the list passed in
				// is changed in place.
				MatchCollection domains = domainRegex.Matches (testString);
										
				foreach (Match domain in domains) {					
					foreach (Capture cap in domain.Captures) {

						if (!currentList.Contains (cap.Value)) {

							currentList.Add (cap.Value);
						}
					}
				}
			}

			return currentList;
		}

		private static string ReplaceAllDomains(string testString, string currentText)
		{
			string result = currentText;

			if (DomainCheckMode) {
				// As in ReplaceAll, matches come from testString and same-length masks go into
				// currentText.
				MatchCollection domains = domainRegex.Matches (testString);

				foreach (Match domain in domains) {
					foreach (Capture cap in domain.Captures) {
						
						result = result.Replace (cap.Value, createReplaceString (cap.Value.Length));						
					}
				}
			}

			return result;
		}

		private static bool ContainsCapitalization(string testString, bool currentValue)
		{
			// Same short-circuit as ContainsDomain, using the capitalization regex.
			if (CapitalizationCheckMode && !currentValue && capitalRegex.Match (testString).Success) {
				return true;
			}

			return currentValue;
		}

		private static List<string> GetAllCapitalization(string testString, List<string> currentList)
		{
			if (CapitalizationCheckMode) {
				MatchCollection capitals = capitalRegex.Matches (testString);

				foreach (Match capital in capitals) {					
					foreach (Capture cap in capital.Captures) {
						
						if (!currentList.Contains (cap.Value)) {
							
							currentList.Add (cap.Value);
						}
					}
				}
			}

			return currentList;
		}

		private static string ReplaceAllCapitalization(string testString, string currentText)
		{
			string result = currentText;

			if (CapitalizationCheckMode) {
				MatchCollection capitals = capitalRegex.Matches (testString);

				foreach (Match capital in capitals) {
					foreach (Capture cap in capital.Captures) {

						// Capitalized words are lowered instead of masked, e.g. 'STOP' becomes
						// 'stop'. ToLowerInvariant keeps the result independent of the device
						// culture.
						result = result.Replace (cap.Value, cap.Value.ToLowerInvariant ());
					}
				}
			}

			return result;
		}

		private static bool ContainsPunctuation(string testString, bool currentValue)
		{
			// Last link of the chain, so its return is the final answer of Contains.
			if (PunctuationCheckMode && !currentValue && punctuationRegex.Match (testString).Success) {
				return true;
			}

			return currentValue;
		}

		private static List<string> GetAllPunctuation(string testString, List<string> currentList)
		{
			if (PunctuationCheckMode) {
				// Each run is added whole, e.g. '!!!!!' as one entry.
				MatchCollection puncts = punctuationRegex.Matches (testString);

				foreach (Match punct in puncts) {					
					foreach (Capture cap in punct.Captures) {
						
						if (!currentList.Contains (cap.Value)) {
							
							currentList.Add (cap.Value);
						}
					}
				}
			}

			return currentList;
		}

		private static string ReplaceAllPunctuation(string testString, string currentText)
		{
			string result = currentText;

			if (PunctuationCheckMode) {
				MatchCollection puncts = punctuationRegex.Matches (testString);

				foreach (Match punct in puncts) {
					foreach (Capture cap in punct.Captures) {

						// Each run is cut to one less than PunctuationCharacterNumber, e.g. with
						// 4, '?!?!?!' becomes '?!?'; a run shorter than that, matched by a regex
						// built with a lower count, is kept whole. The static must stay at 1 or
						// above, or Substring throws ArgumentOutOfRangeException.
						result = result.Replace (cap.Value, cap.Value.Substring(0,System.Math.Min(PunctuationCharacterNumber - 1, cap.Value.Length)));
					}
				}
			}

			return result;
		}

        #endregion


        #region Private methods

        /// <summary>Reads text resource lines. Everything after a '#' is treated as comment.</summary>
        /// <param name="resourceName">Filename of the resource (without extension).</param>
        /// <returns>Textlines from the resource as List.</returns>
        private List<string> readTextLines(string resourceName)
		{
            // An instance method because it uses this instance's BadWordResourcesPrefix, so it is
            // called only from Awake. An empty name or missing asset yields an empty list, not
            // null.
            List<string> result = new List<string>();

            if (string.IsNullOrEmpty(resourceName))
            {
                Core.Logger.LogWarning("Parameter 'resourceName' is null or empty!" + Environment.NewLine + "=> 'readTextLines()' will return an empty string for the given resource.");
            }
            else
            {
				// Resources.Load takes a path without extension below a Resources folder, e.g.
				// prefix 'BadWordFilter/' and name 'en' load 'Resources/BadWordFilter/en'. An
				// asset that is not a TextAsset gives null.
				UnityEngine.TextAsset file = Resources.Load(BadWordResourcesPrefix + resourceName) as UnityEngine.TextAsset;

				if (file != null) {
					// Depends on lineEndingsRegex having been created earlier in Awake.
					string[] lines = lineEndingsRegex.Split (file.text);                                        

					foreach (string line in lines) {
						// Keeps only the text before the first '#'. Nothing is trimmed, and blank
						// results are still added.
						string cleanedLine = line.Split (new char[] { '#' })[0];

						result.Add (cleanedLine);
					}
				} else {
					Core.Logger.LogWarning ("Could not load resource: '" + BadWordResourcesPrefix + resourceName + "'" + Environment.NewLine + "Did you set the correct 'Bad Word Resources Prefix' and 'Bad Word Resources' in the editor?" + Environment.NewLine + "=> 'readTextLines()' will return an empty string for the given resource.");
				}
            }

            return result;
        }

        private static string createReplaceString(int stringLength)
        {
            // With several replace characters, each position gets one picked at random, e.g. '#@'
            // and length 4 might give '@##@'.
            if (ReplaceCharacters.Length > 1)
            {
                char[] chars = new char[stringLength];

                for (int i = 0; i < stringLength; i++)
                {
                    chars[i] = ReplaceCharacters[rd.Next(0, ReplaceCharacters.Length)];
                }

                return new string(chars);
            }
            else if (ReplaceCharacters.Length == 1)
            {
                // A single character is simply repeated, e.g. '*' and 5 give '*****'.
                return new string(ReplaceCharacters[0], stringLength);
            }
            else
            {
                // An empty ReplaceCharacters yields an empty mask, so replacing deletes the
                // matched text.
                return string.Empty;
            }
        }

        #endregion
    }
}
