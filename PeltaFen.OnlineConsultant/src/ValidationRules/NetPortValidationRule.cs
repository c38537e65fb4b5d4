/*
 * Accepts a value whose text is an integer within IPEndPoint.MinPort to MaxPort, 0 to 65535
 * inclusive. Non-numeric text and out-of-range numbers get different messages, and both messages
 * are formatted with the two bounds.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Controls;

using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.ValidationRules
{

    internal class NetPortValidationRule : ValidationRule
    {

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            Int32 val;

            if (!Int32.TryParse(value.ToString(), out val))
            {
                String message = String.Format(Properties.Resources.Message_IncorrectValueOfNetworkPort, IPEndPoint.MinPort, IPEndPoint.MaxPort);
                return new ValidationResult(false, message);
            }
            else if (IPEndPoint.MinPort <= val && val <= IPEndPoint.MaxPort)
                return new ValidationResult(true, null);

            else
            {
                String message = String.Format(Properties.Resources.Message_NetworkPortMustBelongToRange, IPEndPoint.MinPort, IPEndPoint.MaxPort);
                return new ValidationResult(false, message);
            }
        }

    }

}
