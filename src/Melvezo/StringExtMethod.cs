/*
 * String helpers for parsing with fallback defaults, exact bool-word checks, line counting, and
 * trimming or unquoting text.
 */
using UnityEngine;
using System;


namespace Melvezo
{
	public static class StringExtMethod
	{
		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}


		public static bool IsBoolString(this string s)
		{
			// Matches only these four exact spellings, unlike ToBool, whose bool.TryParse ignores
			// case and surrounding spaces.
			return s == "True" || s == "true" || s == "False" || s == "false";
		}

		public static bool IsBoolTrueString(this string s)
		{
			return s == "True" || s == "true";
		}

		public static bool IsBoolFalseString(this string s)
		{
			return s == "False" || s == "false";
		}

		public static int LineCount(this string s)
		{
			// Counts newline characters plus one, so an empty string has one line and a string
			// with one newline has two; a null string throws.
			int lineNumber = 1;

			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\n')
					lineNumber++;
			}

			return lineNumber;
		}

		public static bool ToBool(this string str, bool defaultValue)
		{
			bool result;
			if (bool.TryParse(str, out result))
				return result;

			return defaultValue;
		}

		public static int ToInt(this string str, int defaultValue = 0)
		{
			int result;
			// A null string or one that does not parse, including an overflowing number, returns
			// the default.
			if (int.TryParse(str, out result))
				return result;

			return defaultValue;
		}

		public static float ToFloat(this string str, float defaultValue = 0f)
		{
			float result;
			// Parsing uses the current culture, so whether a decimal comma or point is accepted
			// depends on the device's settings.
			if (float.TryParse(str, out result))
				return result;

			return defaultValue;
		}

        public static double ToDouble(this string str, double defaultValue)
        {
            double result;
            if (double.TryParse(str, out result))
                return result;

            return defaultValue;
        }

        public static string EllipsisReduce(this string str, int count)
        {
            if (str.Length <= count)
                return str;

            // For "abcdefgh" and 6 the result is "abc...", exactly count characters; a count below
            // 3 with a longer string gives a negative length and throws.
            return str.Substring(0, count - 3) + "...";
        }

        public static string UndecorateQuote(this string str)
        {
            int start = 0;
            int end = str.Length;

            // Indexes the first character, so an empty string throws.
            if (str[0] == '\"' || str[0] == '\'')
            {
                start = 1;
                --end;
            }

            if (str[str.Length - 1] == '\"' || str[str.Length - 1] == '\'')
                --end;

            // The second argument is a length: "'abc'" gives start 1 and length 3, so "abc"; the
            // two quote kinds need not match.
            return str.Substring(start, end);
        }

        // 특정 문자 길이만큼만 잘라서 표현
        public static string Truncate(this string input, int count)
        {
            if (input.Length <= count)
                return input;

            return input.Substring(0, count);
        }

        public static string RemovePrefix(this string str, string prefix)
        {
            // Only one leading copy of the prefix is removed.
            if (str.StartsWith(prefix))
                return str.Substring(prefix.Length);

            return str;
        }
	}
}
