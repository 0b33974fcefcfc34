// Stand-in for the maker's Openlab.Utils library, which can't be had here: the text helpers that
// the site classes call to cut values out of pages.
using System;
using System.Text.RegularExpressions;

namespace Openlab.Utils
{
    public static class CrawlHelper
    {
        /// <summary>
        /// The text between the first start and the next end after it; false, and result left as
        /// it was, when either is missing.
        /// </summary>
        public static bool TrySubString(string text, string start, string end, ref string result)
        {
            return TrySubString(text, start, end, false, ref result);
        }

        /// <summary>
        /// As TrySubString, but up to the last end after start.
        /// </summary>
        public static bool TrySubString2(string text, string start, string end, ref string result)
        {
            return TrySubString(text, start, end, true, ref result);
        }

        private static bool TrySubString(string text, string start, string end, bool lastEnd, ref string result)
        {
            if (text == null)
            {
                return false;
            }
            int begin = text.IndexOf(start, StringComparison.Ordinal);
            if (begin < 0)
            {
                return false;
            }
            begin += start.Length;
            int stop = lastEnd ? text.LastIndexOf(end, StringComparison.Ordinal) : text.IndexOf(end, begin, StringComparison.Ordinal);
            if (stop < begin)
            {
                return false;
            }
            result = text.Substring(begin, stop - begin);
            return true;
        }

        /// <summary>
        /// The first length characters of text.
        /// </summary>
        public static string SubString(string text, int length)
        {
            if (text == null || text.Length <= length)
            {
                return text;
            }
            return text.Substring(0, length);
        }

        public static bool ContainsString(string text, string value)
        {
            return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool EqualsString(string text, string value)
        {
            return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A number from 0 to 10 in Chinese numerals (3 gives 三); others as digits.
        /// </summary>
        public static string CovertIntToToUpper(int number)
        {
            const string numerals = "零一二三四五六七八九十";
            return number >= 0 && number < numerals.Length ? numerals[number].ToString() : number.ToString();
        }

        /// <summary>
        /// Turns \uXXXX escapes into their characters.
        /// </summary>
        public static string ConvertUnionToGB2312(string text)
        {
            return Regex.Replace(text, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }
    }
}
