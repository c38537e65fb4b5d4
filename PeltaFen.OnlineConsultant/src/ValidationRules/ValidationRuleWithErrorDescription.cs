/*
 * Abstract base that adds settable ErrorDescription text to ValidationRule.
 */
using System;
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.ValidationRules
{

    internal abstract class ValidationRuleWithErrorDescription : ValidationRule
    {

        public String ErrorDescription { get; set; }

    }

}
