using System;

namespace WaterToss
{
	/// <summary>
	/// Format provider for Korean texts: an argument written as {0:을/를} is followed by the first
	/// particle when its last syllable ends in a consonant and by the second otherwise.
	/// </summary>
	public class KoreanFormatter : IFormatProvider, ICustomFormatter
	{
		public static readonly KoreanFormatter MyFormatter = new KoreanFormatter();

		public object GetFormat(Type formatType)
		{
			return formatType == typeof(ICustomFormatter) ? this : null;
		}

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			string text = arg is IFormattable ? ((IFormattable)arg).ToString(null, null) : Convert.ToString(arg);
			if (string.IsNullOrEmpty(format) || format.IndexOf('/') < 0)
				return arg is IFormattable ? ((IFormattable)arg).ToString(format, null) : text;

			string[] particles = format.Split('/');
			// Hangul syllables start at U+AC00 in blocks of 28; index 0 in the block has no final consonant.
			char last = text.Length > 0 ? text[text.Length - 1] : ' ';
			bool hasFinal = last >= '\uAC00' && last <= '\uD7A3' && (last - '\uAC00') % 28 != 0;
			return text + (hasFinal ? particles[0] : particles[1]);
		}
	}
}
