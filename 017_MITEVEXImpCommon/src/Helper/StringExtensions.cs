/*
 * String helpers that treat a string in one of two ways: as a row of single-character flags read
 * and written by index, or as a list of fields split on a separator character.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MITEVEX.Imp.Common.Helper
{
    public static class StringExtensions
    {
        /// <summary>
        /// Swaps the character at index for c by removing and then inserting; index must lie inside
        /// the string.
        /// </summary>
        public static string ReplaceAt(this string source, int index, char c)
        {
            var sb = new StringBuilder(source);
            sb.Remove(index, 1);
            sb.Insert(index, c);
            return sb.ToString();
        }

        /// <summary>
        /// The one character at index is replaced by the whole of s, so the length can change:
        /// "abc".ReplaceAt(1, "XY") gives "aXYc".
        /// </summary>
        public static string ReplaceAt(this string source, int index, string s)
        {
            var sb = new StringBuilder(source);
            sb.Remove(index, 1);
            sb.Insert(index, s);
            return sb.ToString();
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return str == null || str == string.Empty || str == "";
        }

        /// <summary>
        /// Only the character '1' counts as true; any other character reads as false.
        /// </summary>
        public static bool GetBool(this string str, int index)
        {
            return str.ToCharArray()[index] == '1';
        }

        public static string GetString(this string str, int index)
        {
            return str.ToCharArray()[index].ToString();
        }

        public static string SetBool(this string str, int index, bool value)
        {
            return str.ReplaceAt(index, value ? '1' : '0');
        }

        public static string SetString(this string str, int index, string value)
        {
            return str.ReplaceAt(index, value);
        }

        /// <summary>
        /// The fold puts a separator before each item and then drops the first character: ["a","b"]
        /// gives ",a,b", then "a,b". An empty array leaves an empty string, which Remove rejects.
        /// </summary>
        public static string MergeString(this string[] strs, char sper)
        {
            return strs.Aggregate("", (init, s) => init + sper + s).Remove(0, 1);
        }

        /// <summary>
        /// Splits on sper, swaps one field and rejoins: "a,b,c" with index 1 and "X" gives "a,X,c".
        /// </summary>
        public static string ReplaceString(this string oldStr, int index, string sub, char sper)
        {
            var oss = oldStr.Split(sper);
            oss[index] = sub;
            return MergeString(oss, sper);
        }

        public static string Repeat(this string str, int num)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < num; i++)
            {
                sb.Append(str);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parsing needs an exact format match under the invariant culture; null input or a
        /// mismatch returns null.
        /// </summary>
        public static DateTime? ToDate(this string str, string format)
        {
            var provider = CultureInfo.InvariantCulture;
            DateTime dt;
            if (str != null && DateTime.TryParseExact(str, format, provider, DateTimeStyles.None, out dt))
            {
                return dt;
            }
            return null;
        }

        public static string GetString(this string str, char sper, int index)
        {
            return str.Split(sper)[index];
        }

        /// <summary>
        /// Drops the final character; an empty string throws.
        /// </summary>
        public static string DeleteLast(this string str)
        {
            var index = str.Length - 1;
            return str.Substring(0, index);
        }
    }
}
