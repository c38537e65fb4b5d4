/*
 * Shows a time span as a whole number of minutes and reads such a number back, for editable
 * boxes bound to timeout settings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelsaVo.Shared.Converters
{
	[ValueConversion(typeof(TimeSpan), typeof(string))]
	public class TimeSpanToUnitsConverter : IValueConverter
	{
		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is TimeSpan)) return value;

			return ((long)((TimeSpan)value).TotalMinutes).ToString(culture);
		}

		/// <summary>
		/// Spaces are ignored, so "1 0" reads as ten minutes.
		/// </summary>
		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			long minutes;
			if (value == null || !long.TryParse(value.ToString().Replace(" ", string.Empty), NumberStyles.Integer, culture, out minutes))
			{
				return Binding.DoNothing;
			}

			return TimeSpan.FromMinutes(minutes);
		}
	}
}
