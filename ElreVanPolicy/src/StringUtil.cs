/*
 * Static helpers for adding and stripping double quotes and for string-list work: removing
 * duplicates, removing given entries, splitting comma-separated text and inserting text into every
 * item. Each list helper returns a new list and leaves its input list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ElreVan.Policy
{
    public class StringUtil
    {
        /// <summary>
        /// Only the start is checked, so a string that begins with a quote but has no closing quote
        /// is returned unchanged.
        /// </summary>
        public static string AddDoubleQuotes(string input)
        {
            if (!input.StartsWith(@""""))
            {
                input = "\"" + input + "\"";
            }
            return input;
        }

        /// <summary>
        /// Strips at most one quote from each end, each end checked on its own. For example,
        /// ""abc"" becomes "abc", and a lone quote becomes an empty string.
        /// </summary>
        public static string RemoveDoubleQuotes(string input)
        {
            if (input.StartsWith(@""""))
            {
                input = input.Remove(0, 1);
            }

            if (input.EndsWith(@""""))
            {
                input = input.Remove(input.Length - 1, 1);
            }
            return input;
        }

        //Removes any duplicate entries in the list
        public static List<string> RemoveDuplicates(List<string> inputList)
        {
            // Comparison is case-sensitive, and each value keeps the position of its first
            // occurrence. For example, [b, a, b, A] gives [b, a, A].
            Dictionary<string, int> dict = new Dictionary<string, int>();
            List<string> result = new List<string>();
            foreach (string item in inputList)
            {
                if (!dict.ContainsKey(item))
                {
                    dict.Add(item, 0);
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Each input item becomes a dictionary key, so a duplicate in inputList makes
        /// Dictionary.Add throw ArgumentException. Removing an entry that is absent is ignored. The
        /// result follows dictionary key order, which Dictionary does not guarantee to match input
        /// order.
        /// </summary>
        public static List<string> RemoveEntriesFromList(List<string> inputList, List<string> entriesToRemove)
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            List<string> result = new List<string>();
            foreach (string item in inputList)
            {
                dict.Add(item, 0);
            }

            foreach (string item in entriesToRemove)
            {
                dict.Remove(item);
            }

            foreach (string item in dict.Keys)
            {
                result.Add(item);
            }

            return result;
        }

        public static List<string> GetCommaSeperatedValues(string input)
        {
            List<string> values = new List<string>();

            // Empty fields are dropped and spaces are kept, so "a, ,b," yields ["a", " ", "b"].
            MatchCollection matchCollection = new Regex("[^,]+").Matches(input);
            foreach (System.Text.RegularExpressions.Match match in matchCollection)
            {
                values.Add(match.Value);
            }

            return values;
        }

        /// <summary>
        /// The same startIndex applies to every item, so String.Insert throws for any item shorter
        /// than startIndex.
        /// </summary>
        public static List<string> Insert(List<string> input, int startIndex, string value)
        {
            List<string> output = new List<string>();
            foreach (string item in input)
            {
                output.Add(item.Insert(startIndex, value));
            }

            return output;
        }
    }
}
