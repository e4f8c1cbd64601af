/*
 * Inserts spaces at camel-case boundaries in two regex passes; "babyProfileName" becomes "baby
 * Profile Name" and "HTMLParser" becomes "HTML Parser".
 */
using System;
using System.Text.RegularExpressions;

namespace PrivaRo.Infrastructure
{
    public static class StringExtensions
    {
        public static string SplitCamelCase(this string str)
        {
            return Regex.Replace(
                Regex.Replace(
                    str,
                    @"(\P{Ll})(\P{Ll}\p{Ll})",
                    "$1 $2"
                ),
                @"(\p{Ll})(\P{Ll})",
                "$1 $2"
            );
        }
    }
}
