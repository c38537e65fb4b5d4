/*
 * Rejects null, empty or whitespace-only strings, returning ErrorDescription as the error text.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace PeltaFen.OnlineConsultant.ValidationRules
{

    internal class NotNullValidationRule : ValidationRule
    {

        #region Properties

        public string ErrorDescription { get; set; }


        #endregion Properties


        #region Methods

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The value is cast to String, so non-string input throws; "   " trims to empty and
            // fails.
            if (String.IsNullOrEmpty((String)value) || String.IsNullOrEmpty(((String)value).Trim()))
                return new ValidationResult(false, ErrorDescription);

            return new ValidationResult(true, null);
        }

        #endregion Methods

    }

}
