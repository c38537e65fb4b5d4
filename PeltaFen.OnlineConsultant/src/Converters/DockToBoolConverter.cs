/*
 * Checks a radio button when the bound side equals the side named by the converter parameter, and
 * gives that side back when the button is checked.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace PeltaFen.OnlineConsultant.Converters
{
    [ValueConversion(typeof(Dock), typeof(bool))]
    internal class DockToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Enum.Parse(typeof(Dock), (string)parameter) : Binding.DoNothing;
        }
    }
}
