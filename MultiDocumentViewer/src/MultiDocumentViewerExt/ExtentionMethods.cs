/*
 * String and dictionary helpers for a key=value&key=value text format. SplitOnAmpersant cuts text
 * into pairs at ampersands and line breaks outside quotes, SplitOnEqual splits each pair, and
 * ToValueDictionary builds a dictionary with lowercased keys. GetAs then reads a key, lowercasing
 * it to match, and converts the stored value through ReturnType. ToValueString goes the other way,
 * escaping '&' and '=' in values with Sanatize, which ReplaceCharCodes undoes. The remaining
 * helpers cut text between delimiters, test for substrings ignoring case and strip surrounding
 * quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MultiDocumentViewerExt
{
    public static class ExtentionMethods
    {
        /// <summary>
        /// Finds the first case-insensitive occurrence of each marker from the start of input and
        /// returns the text between them; if either is missing or End first occurs before Start
        /// ends, the whole input is returned. Example: "a[b]c" with "[" and "]" gives start 1, end
        /// 3 and Substring(2, 1) = "b".
        /// </summary>
        public static string Between(this string input, string Start, string End)
        {
            int start = input.ToLower().IndexOf(Start.ToLower());
            int end = input.ToLower().IndexOf(End.ToLower());

            if (start >= 0 && end >= start + Start.Length)
            {
                var result = input.Substring(start + Start.Length,
                    end - start - Start.Length);
                return result;
            }

            else
            {
                return input;
            }
        }
        /// <summary>
        /// Cuts the first section between startDelimiter and endDelimiter out of input: the section
        /// goes to part2out and the text around it is returned joined. Example: "abc[x]def" with
        /// "[" and "]" gives startIndex 3, endIndex 5, part2out "x" and the return value "abcdef".
        /// </summary>
        public static string Splits(this string input, string startDelimiter, string endDelimiter, out string part2out)
        {
            // Empty input or start delimiter, or no case-insensitive match of it, returns input
            // unchanged with an empty part2out.
            if (
                  !(!string.IsNullOrEmpty(input) && !string.IsNullOrEmpty(startDelimiter)) ||
                  !Contains(input, startDelimiter, StringComparison.OrdinalIgnoreCase)
                )
            {
                part2out = string.Empty;
                return input;
            }
            var startIndex = input.IndexOf(startDelimiter, StringComparison.OrdinalIgnoreCase);
            // Without an end delimiter after the start, everything after the start delimiter goes
            // to part2out and only the text before it is returned.
            if (string.IsNullOrEmpty(endDelimiter) ||
                    !Contains(input.Substring(startIndex + startDelimiter.Length), endDelimiter, StringComparison.OrdinalIgnoreCase))
            {
                part2out = input.Substring(startIndex + startDelimiter.Length);
                return input.Substring(0, startIndex);
            }
            // Searching from just past the start delimiter keeps an end delimiter that also occurs
            // earlier in the text from being picked.
            var endIndex = input.IndexOf(endDelimiter, startIndex + startDelimiter.Length, StringComparison.OrdinalIgnoreCase);
            part2out = input.Substring(startIndex + startDelimiter.Length, endIndex - startIndex - startDelimiter.Length);
            return input.Substring(0, startIndex) + input.Substring(endIndex + endDelimiter.Length);
        }

        public static bool Contains(this string source, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
        {
            // A null source makes the lifted comparison null >= 0, which is false, so a null
            // string contains nothing.
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        public static Dictionary<string, string> ToValueDictionary(this string input, bool allowDuplicates = false, bool caseInsensitive = true)
        {
            // Text without any '=' gives an empty dictionary that ignores case even when
            // caseInsensitive is false.
            if (input?.Contains("=") == true)
            {
                return ToValueDictionary(SplitOnAmpersant(input), allowDuplicates, caseInsensitive);
            }
            else
                return new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Each entry is split on unquoted '='; the key is the first part lowercased and the value
        /// the last part, so "a=b=c" maps a to "c" and a bare "a" maps a to "a".
        /// </summary>
        public static Dictionary<string, string> ToValueDictionary(this IEnumerable<string> input, bool allowDuplicates = false, bool caseInsensitive = true)
        {
            Dictionary<string, string> dict;
            if (input != null)
            {
                // Without allowDuplicates a repeated key makes ToDictionary throw, and the catch
                // returns an empty dictionary, dropping every pair; this dictionary compares
                // case-sensitively, which still matches because keys are already lowercased.
                if (!allowDuplicates)
                    try
                    {
                        dict = input.Select(s => s.SplitOnEqual())
                                                .ToDictionary(kv => kv.First().ToLower(), kv => kv.LastOrDefault());

                    }
                    catch (Exception)
                    {
                        dict = new Dictionary<string, string>();
                    }
                else
                {
                    // With allowDuplicates the last occurrence of a key wins.
                    dict = caseInsensitive ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>();
                    foreach (string[] kv in input.Select(s => s.SplitOnEqual()))
                    {
                        if (!dict.ContainsKey(kv.First().ToLower()))
                        {
                            dict.Add(kv.First().ToLower(), kv.LastOrDefault());
                        }
                        else
                            dict[kv.First().ToLower()] = kv.LastOrDefault();
                    }
                }
            }
            else
                dict = new Dictionary<string, string>();
            return dict;
        }

        public static string[] SplitOnColon(this string input)
        {
            // Splits on ':' only where an even number of double quotes and of single quotes
            // follows to the end of the text, so colons inside quoted runs are kept; each part is
            // trimmed of spaces and unquoted.
            return Regex.Split(input, @":(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)(?=(?:[^']*'[^']*')*[^']*$)").Select(t => t.Trim(' ').UnQuote()).ToArray();
        }

        public static string[] SplitOnEqual(this string input)
        {
            // Same quote-aware split on '=', so b='x=y' gives ["b", "x=y"].
            return Regex.Split(input, @"=(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)(?=(?:[^']*'[^']*')*[^']*$)").Select(t => t.Trim(' ').UnQuote()).ToArray();
        }

        public static string[] SplitOnSemicolonCRLF(this string fileContent)
        {
            // Multiline ^ anchors each match to a line start, so each line yields one entry
            // holding its text up to the first ';' outside double quotes, and the rest of that
            // line is skipped. Example: "a;b\r\nc" gives ["a", "c"].
            Regex fileRegex = new Regex(@"^([^"";\r\n]*(?:(?:""[^""]*"")*[^"";\r\n]*))", RegexOptions.Multiline);
            MatchCollection fileMatch = fileRegex.Matches(fileContent);
            var result = new string[fileMatch.Count];
            for (int i = 0; i < fileMatch.Count; ++i)
            {
                Match match = fileMatch[i];
                result[i] = match.Value.Trim(';', ' ');
            }
            return result;
        }

        public static string[] SplitOnAmpersant(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Platform line breaks become "&&" so each line is a separate pair; the empty
                // piece between the two ampersands is then removed by the whitespace filter.
                input = input.Replace(Environment.NewLine, "&&");
                // Splits on '&' outside quotes and not directly after '['. Example: "a=1&b='x&y'"
                // gives ["a=1", "b='x&y'"], and SplitOnEqual later unquotes the value to "x&y".
                return Regex.Split(input, @"(?<!\[)&(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)(?=(?:[^']*'[^']*')*[^']*$)")
                  .Select(t => t.Trim(' ').UnQuote()).Where(t => !string.IsNullOrWhiteSpace(t)).ToArray();
            }
            return new string[] { };
        }

        public static string UnQuote(this string input)
        {
            // Stripping starts only when the text begins with a quote, and Trim then removes every
            // copy of that quote at both ends, so "''x''" becomes "x" while "x'" is kept.
            if (string.IsNullOrEmpty(input))
                return string.Empty;
            else if (input.StartsWith("'", StringComparison.InvariantCultureIgnoreCase))
                return input.Trim('\'');
            else if (input.StartsWith("\"", StringComparison.InvariantCultureIgnoreCase))
                return input.Trim('\"');
            return input;
        }

        public static T GetAs<T>(this Dictionary<int, string> source, int key,
           T defaultValue = default)
        {
            if (source != null && source.ContainsKey(key))
                return ReturnType(source[key], defaultValue);
            else
                return defaultValue;
        }

        public static T GetAs<T>(this Dictionary<string, string> source, string key,
            T defaultValue = default)
        {
            // Keys are lowercased to match ToValueDictionary, which stores lowercased keys.
            key = key.ToLower();
            if (source != null && source.ContainsKey(key))
                return ReturnType(source[key], defaultValue);
            else
                return defaultValue;
        }

        public static int GetAs<T>(this Dictionary<int, int> source, int key,
          int defaultValue = default)
        {
            if (source != null && source.ContainsKey(key))
                return ReturnType(source[key], defaultValue);
            else
                return defaultValue;
        }

        public static T GetAs<T>(this Dictionary<string, object> source, string keycsv,
            T defaultValue = default)
        {
            if (source == null)
                return defaultValue;

            // keycsv lists fallback keys tried in order, and the first whose value is non-null,
            // not DBNull and not empty as text is converted; keys are lowercased but not trimmed,
            // so "id, name" looks up " name" second.
            string[] keys = keycsv.ToLower().Split(',');
            foreach (var key in keys)
            {
                if (source.ContainsKey(key) &&
                    !string.IsNullOrEmpty(Convert.ToString(source[key])) &&
                    source[key] != System.DBNull.Value)
                {
                    return ReturnType<T>(source[key], defaultValue);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts a stored value by target type; null and DBNull give defaultValue.
        /// </summary>
        private static T ReturnType<T>(object sourceValue, T defaultValue)
        {
            if (sourceValue == System.DBNull.Value || sourceValue == null)
                return defaultValue;
            else if (typeof(T) == typeof(int))
            {
                // Only text that int.TryParse accepts is converted: "12" gives 12, while "12.5" or
                // "" give defaultValue.
                if (string.IsNullOrEmpty(sourceValue.ToString()) || !IsInt(sourceValue.ToString()))
                    return defaultValue;
                return (T)(object)Convert.ToInt32(sourceValue);
            }
            else if (typeof(T) == typeof(float))
            {
                if (!string.IsNullOrEmpty(sourceValue.ToString()) && float.TryParse(sourceValue.ToString(), out float test))
                    return (T)(object)test;
                return defaultValue;
            }
            else if (typeof(T) == typeof(bool))
            {
                // Boolean conversion ignores defaultValue: "True" parses directly, an int is true
                // only when it is 1, and other text is true only for the listed words after
                // lowercasing, so "no" or "" give false.
                if (!bool.TryParse(sourceValue.ToString(), out bool result))
                {
                    if (sourceValue is int intval)
                        result = intval == 1;
                    else
                        switch (((string)sourceValue).ToLower())
                        {
                            case "ja":
                            case "yes":
                            case "1":
                            case "true":
                                result = true;
                                break;
                            default:
                                result = false;
                                break;
                        }
                }
                return (T)(object)result;
            }
            else if (typeof(T) == typeof(DateTime) && sourceValue?.GetType() == typeof(string))
            {
                // Only string values are parsed as dates, with DateTime.Parse and the current
                // culture; an empty string gives defaultValue.
                if (string.IsNullOrEmpty((string)sourceValue))
                    return defaultValue;
                return (T)(object)DateTime.Parse(sourceValue.ToString());
            }
            else if (typeof(T) == typeof(string) && sourceValue?.GetType() != typeof(string))
            {
                // Non-string values become text through ToString; every other case is a plain
                // cast, which needs the stored value to already be a T.
                return (T)(object)sourceValue.ToString();
            }
            else
                return (T)sourceValue;
        }

        public static T GetAs<T>(this Dictionary<object, object> source, object key,
            T defaultValue = default)
        {
            if (source.ContainsKey(key))
                return ReturnType(source[key], defaultValue);
            else
                return defaultValue;
        }

        public static bool IsInt(this string input)
        {
            return int.TryParse(input, out _);
        }

        /// <summary>
        /// Joins pairs as key=value separated by '&amp;', escaping '&amp;' and '=' in values only,
        /// then drops the leading '&amp;'. Example: {a: "x&amp;y", b: "1"} gives
        /// "a=x#38;y&amp;b=1", and an empty dictionary gives "".
        /// </summary>
        public static string ToValueString(this Dictionary<string, string> dict)
        {
            string valuestring = "";
            foreach (var kvp in dict)
            {
                valuestring += "&" + kvp.Key + "=" + kvp.Value.Sanatize("&=");
            }
            return valuestring.Length > 0 ? valuestring.Substring(1) : valuestring;
        }

        /// <summary>
        /// Replaces each "#n;" with the character whose code is n, undoing Sanatize. Example:
        /// "#38;" becomes "&amp;".
        /// </summary>
        public static string ReplaceCharCodes(this string input)
        {
            // The lazy digit group still runs up to the ';', so "#61;" captures 61.
            string pattern = @"#(\d+?);";

            MatchCollection matches = Regex.Matches(input, pattern);

            foreach (Match m in matches)
            {
                int value = int.Parse(m.Groups[1].Value);
                // Replace swaps every copy of this code at once, so a later match of the same code
                // finds nothing left to change.
                input = input.Replace(m.Value, ((char)value).ToString());
            }
            return input;
        }

        /// <summary>
        /// Replaces each character listed in chars with '#', its decimal code and ';'. Example:
        /// "a=b" becomes "a#61;b".
        /// </summary>
        public static string Sanatize(this string input, string chars = "&=")
        {
            for (int i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                input = input.Replace(c.ToString(), $"#{(int)c};");
            }
            return input;
        }
    }
}
