/*
 * Abstract base for validation rules that adds settable Converter and ConverterParameter
 * properties, with Converter null after construction. Validate is not overridden here, so each
 * derived rule must supply it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace PeltaFen.OnlineConsultant.ValidationRules
{
    public abstract class AdaptiveValidationRule : ValidationRule
    {

        #region Fields

        private IValueConverter _ValueConverter;
        private object _ConverterParameter;

        #endregion Fields


        #region Constructors

        public AdaptiveValidationRule()
            : base()
        {
            Converter = null;
        }

        #endregion


        #region Properties

        public IValueConverter Converter
        {
            get { return _ValueConverter; }
            set { _ValueConverter = value; }
        }


        public object ConverterParameter
        {
            get { return _ConverterParameter; }
            set { _ConverterParameter = value; }
        }

        #endregion

    }

}
