/*
 * Wraps the shared time-span-to-units converter and swaps its output words through ReplaceWords.
 * Before ConvertBack, a replacement word is mapped back to its original word.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace PeltaFen.OnlineConsultant.Converters
{
	class TimeSpanToUnitsConverter : PelsaVo.Shared.Converters.TimeSpanToUnitsConverter
	{
		Dictionary<string, string> replaceWords;

		public TimeSpanToUnitsConverter()
		{
			ReplaceWords = new Dictionary<string, string>();
		}

		public Dictionary<string, string> ReplaceWords
		{
			get { return replaceWords; }
			set { replaceWords = value; }
		}

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string word = base.Convert(value, targetType, parameter, culture).ToString();

			// Words not in the map go out as the base converter produced them.
			if (ReplaceWords.ContainsKey(word))
			{
				word = ReplaceWords[word];
			}

			return word;
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string s_value = value.ToString();

			if (ReplaceWords.ContainsValue(s_value))
			{
				// If several keys share the same replacement value, the first key in dictionary
				// enumeration order is used.
				var words = ReplaceWords.Where(item => item.Value == s_value);
				s_value = words.First().Key;
			}

			return base.ConvertBack(s_value, targetType, parameter, culture).ToString();
		}
	}
}
