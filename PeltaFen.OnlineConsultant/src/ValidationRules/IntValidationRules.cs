/*
 * Accepts a value whose text parses as an Int32 no smaller than MinValue, which is 0 unless set.
 * Text that does not parse gets the format message, and a smaller number gets a message formatted
 * with MinValue.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.ValidationRules
{

    internal class IntValidationRules : ValidationRule
    {

        #region Fields

        private Int32 _MinValue;

        #endregion Fields


        #region Constructors

        public IntValidationRules()
			: base()
        {
            MinValue = 0;
        }

        #endregion


        #region Properties

        public Int32 MinValue
        {
            get { return _MinValue; }
            set { _MinValue = value; }
        }

        #endregion Properties


        #region Methods

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            Int32 number;

            // Value must be non-null because ToString is called on it directly; parsing uses
            // Int32.TryParse defaults, so "1.5" fails.
            if (!Int32.TryParse(value.ToString(), out number))
            {
                return new ValidationResult(false, Properties.Resources.Message_IncorrectValueFormat);
            }

            // The bound is inclusive: with MinValue 0, "0" passes and "-1" is rejected.
            if (number < MinValue)
            {
                String message = String.Format(Properties.Resources.Message_ValueMustBeGreaterThan, MinValue);
                return new ValidationResult(false, message);
            }

            return new ValidationResult(true, null);
        }

        #endregion

    }

}
