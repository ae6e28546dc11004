using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System;

namespace AlviZo.StringExtensions
{
  public static class StringExtensions
  {
    /// <summary>
    /// Each control character maps to a backslash followed by a letter. For example, a newline
    /// becomes the two characters \ and n. A backslash itself is doubled, first.
    /// </summary>
    private static Dictionary<string, string> replacementMap = new Dictionary<string, string>
        {
            {"\\", "\\\\"},
            {"\n", "\\n"},
            {"\r", "\\r"},
            {"\t", "\\t"},
        };

    public static string Escape(this string str)
    {
      foreach (var replacement in replacementMap)
      {
        str = str.Replace(replacement.Key, replacement.Value);
      }

      return str;
    }

    public static string Unescape(this string str)
    {
      // One pass, so an escaped backslash is never read again as the start of a sequence.
      return Regex.Replace(str, @"\\[\\nrt]", match => replacementMap.First(replacement => replacement.Value == match.Value).Key);
    }

    /// <summary>
    /// Keeps digits, '-' and '.'. A minus survives only as the first kept character, and unless
    /// isInt is set only the first dot survives. "a-1.2-3.4" gives "-1.234", or "-1234" with isInt.
    /// Input with none of these characters gives "".
    /// </summary>
    public static string GetNumericals(this string str, bool isInt = false)
    {
      string numericals = str.GetCharsIn("-0123456789.");
      if (numericals.Length == 0)
      {
        return "";
      }
      // A minus that is not first is dropped, so "5-3" gives "53".
      numericals = numericals.Substring(0, 1) + numericals.Substring(1).Replace("-", "");
      if (numericals.IndexOf('.') < 0)
      {
        return numericals;
      }

      if (isInt)
      {
        numericals = numericals.Replace(".", "");
      }
      else
      {
        numericals = numericals.Substring(0, numericals.IndexOf('.') + 1) + numericals.Substring(numericals.IndexOf('.') + 1).Replace(".", "");
      }

      return numericals;
    }

    /// <summary>
    /// Keeps the characters in their original order, duplicates included.
    /// </summary>
    public static string GetCharsIn(this string str, string KeepChars)
    {
      StringBuilder sb = new StringBuilder();
      char[] keep = KeepChars.ToCharArray();
      foreach (char c in str)
      {
        if (Array.IndexOf(keep, c) >= 0)
        {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }

    public static string ToValidFilename(this string str)
    {
      string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
      // The invalid characters are escaped to build one character class. Every match is removed
      // rather than replaced.
      Regex r = new Regex(string.Format("[{0}]", Regex.Escape(invalid)));
      return r.Replace(str, "");
    }
  }
}
