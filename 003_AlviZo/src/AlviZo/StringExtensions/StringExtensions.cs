/*
 * Extension methods on string that escape and unescape backslash, newline, carriage return and
 * tab, pull numeric text out of a string, keep only listed characters, and strip the characters
 * the platform forbids in file names or paths. Escape and Unescape read the same replacement map
 * in opposite directions, and GetNumericals filters through GetCharsIn before tidying signs and
 * dots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AlviZo.StringExtensions
{
    //===== String Escape / Unescape =====

    public static class StringExtensions
    {
        /// <summary>
        /// Keys are raw characters and values their escaped form; Unescape finds the key by its
        /// value, so each value must stay unique.
        /// </summary>
        private static Dictionary<string, string> replacementMap = new Dictionary<string, string>()
        {
            {"\\","\\\\"},
            {"\n","\\n"},
            {"\r","\\r"},
            {"\t","\\t"},
        };

        public static string Escape(this string str)
        {
            foreach (var item in replacementMap)
            {
                // The backslash comes first, so the backslashes added for the control characters
                // are not doubled.
                str = str.Replace(item.Key, item.Value);
            }
            return str;
        }

        public static string Unescape(this string str)
        {
            // One pass, so an escaped backslash is never read again as the start of a sequence.
            return Regex.Replace(str, @"\\[\\nrt]", match => replacementMap.First(item => item.Value == match.Value).Key);
        }

		public static string GetNumericals(this string str, bool isInt = false)
		{
			string s = GetCharsIn(str, "-0123456789.");	//0123-4--.5 = 01234.5

			// 0123-4--.5				= 01234.5
			// 000.000232-1024			= 000.0002321024		Give it to Decimal.Parse() for value 0.0002321024

			if (s.Length == 0) return "";

			// A minus sign survives only in first place, so "-12-3" becomes "-123".
			s = s.Substring(0,1) + s.Substring(1).Replace("-","");
			if (s.IndexOf('.') < 0) return s;

			// The first dot is kept for decimals, so "1.2.3" becomes "1.23", or "123" when isInt
			// is set.
			if (isInt)
				s = s.Replace(".","");
			else
				s = s.Substring(0, s.IndexOf('.') + 1) + s.Substring(s.IndexOf('.') + 1).Replace(".","");

			return s;
		}

		public static string GetCharsIn(this string str, string KeepChars)
		{
			StringBuilder sb = new StringBuilder();
			char[] cc = KeepChars.ToCharArray();

			foreach(char c in str)
			{
				if (Array.IndexOf(cc, c) >= 0)
					sb.Append(c);
			}

			return sb.ToString();
		}


		public static string ToValidFilename(this string str)
		{
			string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
			// The characters are regex-escaped so they act as literals inside the character class.
			var regex = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
			return regex.Replace(str, "");
		}

		public static string ToValidPath(this string str)
		{
			var regex = new Regex(string.Format("[{0}]", 
				Regex.Escape(new string(Path.GetInvalidPathChars()))));
			return regex.Replace(str, "");
		}
    }
}
