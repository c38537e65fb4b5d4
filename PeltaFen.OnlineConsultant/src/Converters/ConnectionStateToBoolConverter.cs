/*
 * Turns a connection state into a bool for WPF bindings, and back again. The result is true when
 * the state matches the state named by the converter parameter. Values of the wrong type, and
 * conversions to other target types, pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.Converters
{
  [ValueConversion(typeof(ConnectionStateType), typeof(Boolean))]
  internal class ConnectionStateToBoolConverter : IValueConverter
  {
    private object Equal(ConnectionStateType state, object parameter)
    {
      // Without a parameter there is nothing to compare with, so Convert yields false for every
      // state.
      if (parameter == null)
      {
        return false;
      }
      // For example, with parameter text naming Connected, the result is true only while the state
      // equals what GetConnectionState returns for that text.
      return state == StringConverter.GetConnectionState(parameter.ToString());
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (targetType != typeof(Boolean))
      {
        return value;
      }

      if (!(value is ConnectionStateType))
      {
        return value;
      }

      return Equal((ConnectionStateType)value, parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (targetType != typeof(ConnectionStateType))
      {
        return value;
      }

      if (!(value is bool))
      {
        return value;
      }

      // True converts back to the parameter's state, or to Connected when no parameter is given;
      // false always becomes Disconnected.
      if (parameter != null)
      {
        return ((bool)value ? StringConverter.GetConnectionState(parameter.ToString()) : ConnectionStateType.Disconnected);
      }
      else
      {
        return ((bool)value ? ConnectionStateType.Connected : ConnectionStateType.Disconnected);
      }

    }

    #endregion
  }
}
