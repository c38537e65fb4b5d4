/*
 * Decides whether the reply panel shows, from three bound values in this order: a bool, the
 * contact and that contact's presence. It yields null, not a visibility, when the target isn't
 * Visibility or any value has the wrong type. It cannot convert back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.Converters
{
  internal class ReplyPanelVisibilityMultiConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (targetType != typeof(Visibility))
      {
        return null;
      }

      // The binding must supply at least three values, since they are read by fixed index.
      if (!(values[0] is bool) || !(values[1] is ContactData) || !(values[2] is ContactPresenceType))
      {
        return null;
      }

      var opAnyFree = false;

      var contact = (ContactData)values[1];
      var presence = (ContactPresenceType)values[2];

      // For an operator contact, the panel shows only while that operator is Available or Away.
      if (ContactsManager.IsOperator(contact))
      {
        opAnyFree = ((presence == ContactPresenceType.Available) || (presence == ContactPresenceType.Away));
      }
      else
      {
        // For other contacts, the panel shows only when the first bound value is false.
        opAnyFree = !(bool)values[0];
      }

      return opAnyFree ? Visibility.Visible : Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
