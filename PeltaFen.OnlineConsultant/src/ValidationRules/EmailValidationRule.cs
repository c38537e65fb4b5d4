/*
 * Checks that a value is a non-empty e-mail address. A null or empty value gets the "cannot be
 * empty" message, and text that fails the pattern gets the incorrect-format message.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.ValidationRules
{

    internal class EmailValidationRule : ValidationRule
    {

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            try
            {
                // A null value makes ToString throw NullReferenceException, which the handler
                // below turns into the empty-value result.
                String email = value.ToString();
                if (email == String.Empty)
                    throw new ArgumentException();

                if (!Regex.IsMatch(email, @"^[^@\s]+@([-a-z0-9]+\.)+[a-z]{2,}$", RegexOptions.IgnoreCase))
                    return new ValidationResult(false, Properties.Resources.Message_IncorrectValueFormat);
            }
            catch (NullReferenceException)
            {
                return new ValidationResult(false, Properties.Resources.Message_ValueCannotBeEmpty);
            }
            catch (ArgumentException)
            {
                return new ValidationResult(false, Properties.Resources.Message_ValueCannotBeEmpty);
            }

            return new ValidationResult(true, null);
        }

    }

}
