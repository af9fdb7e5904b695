/*
 * Adds string helpers for path parts, case-insensitive literal replacement, a minimal HTML entity
 * decode, generic type conversion and splitting identifiers at capital letters.
 */
using System;
using System.Text.RegularExpressions;
using BackupAndRestoration.Helpers;

namespace BackupAndRestoration.Extensions
{
    public static class StringExtension
    {
        private static DateTime unixEpoch = new DateTime(1970, 1, 1);

        public static string GetDirectoryName(this string s)
        {
            return PathHelper.GetDirectoryName(s);
        }

        public static string GetFileName(this string s)
        {
            return System.IO.Path.GetFileName(s);
        }

        public static string GetFileExtension(this string s, bool removePeriod = false)
        {
            var ret = System.IO.Path.GetExtension(s);
            // Path.GetExtension returns text starting at the last period, so only the leading '.'
            // is removed.
            if (removePeriod) ret = ret.Replace(".", String.Empty);
            return ret;
        }

        public static string ReplaceCaseInsensitive(this string s, string search, string replacement)
        {
            // The search text is regex-escaped and each '$' in the replacement is doubled, so both
            // are matched and inserted literally. For example, replacing "a.b" with "$1" inserts
            // the text "$1".
            return Regex.Replace(s, Regex.Escape(search), replacement.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }


        public static string ReplaceFirstEntry(this string s, char separator, string replacement)
        {
            var index = s.IndexOf(separator, 0);
            // A separator that is missing or at index 0 leaves s unchanged. Otherwise everything
            // before the first separator is replaced: "C:\x" with ':' and "D" becomes "D:\x".
            if (index <= 0) return s;
            return replacement + s.Substring(index);
        }

        public static string HtmlDecode(this string s)
        {
            // Only "&amp;" is decoded; every other entity stays as it is.
            return s.Replace("&amp;", "&");
        }

        public static T GetValue<T>(this string value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public static string[] SplitByCapitalLetters(this String s)
        {
            // Splits before each uppercase letter except at the start, so "BackupReason" gives
            // "Backup" and "Reason". A run of capitals such as "ID" splits into single letters.
            return Regex.Split(s, @"(?<!^)(?=[A-Z])");
        }

    }
}
