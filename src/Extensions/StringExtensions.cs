/*
 * String helpers built on Regex; RemoveHTMLTags returns null for null or empty input, while
 * Capitalize returns an empty string.
 */
using System.Text.RegularExpressions;

namespace ScuolaMobile.Extensions;

public static class StringExtensions
{
    public static string Capitalize(this string input)
    {
        if (string.IsNullOrEmpty(input))
            return string.Empty;
        if (input.Length == 1)
            return input.ToUpper();
        return input.Substring(0, 1).ToUpper() + input.Substring(1);
    }

    public static string RemoveWhiteSpaces(this string input, string replace = "")
    {
        return Regex.Replace(input, @"\s", replace);
    }

    public static string RemoveHTMLTags(this string input)
    {
        if (string.IsNullOrEmpty(input))
            return null;
        // A tag needs a non-space character right after '<', so "a < b" survives; "<p>Hi</p>  x"
        // becomes "Hi  x", then "Hi x".
        return Regex.Replace(input, @"<[^\s>]{1,}.*?>", string.Empty)
            .RemoveDoubleWhiteSpace();
    }

    public static string RemoveDoubleWhiteSpace(this string input)
    {
        return Regex.Replace(input, @"\s{2,}", " ");
    }
}
