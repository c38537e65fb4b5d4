/*
 * Decides whether text typed into a WPF binding is a usable address by trying to build a Uri from
 * it and turning any exception into a failed ValidationResult. When Scheme is unset, the text is
 * checked as a relative address. When Scheme is set, the text becomes the path, and Scheme, Host,
 * Port, UserName and Password fill in the rest. The built Uri is discarded; only whether building
 * it throws matters.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.ValidationRules
{
    class UriValidationRule : ValidationRule
    {
        private string host;

        public string Host
        {
            get { return host; }
            set { host = value; }
        }
        private string uri_scheme;

        public string Scheme
        {
            get { return uri_scheme; }
            set { uri_scheme = value; }
        }
        private int port;

        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        private string user_name;

        public string UserName
        {
            get { return user_name; }
            set { user_name = value; }
        }
        private string password;

        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        /// <summary>
        /// With every setting null or zero, BuildUri takes the relative branch, so only the typed
        /// text is checked.
        /// </summary>
        public UriValidationRule()
        {
            Scheme = null;
            Host = null;
            Port = 0;
            UserName = null;
            Password = null;
        }
        /// <summary>
        /// Build Uri instance
        /// </summary>
        /// <param name="absolute_path">Uri absolute path</param>
        /// <returns>Uri instance</returns>
        private Uri BuildUri(string absolute_path)
        {
            if (string.IsNullOrEmpty(Scheme))
            {
                return new Uri(absolute_path, UriKind.Relative);
            }
            else
            {
                // The typed text supplies only the path, so host and port always come from this
                // rule's settings.
                UriBuilder builder = new UriBuilder() { 
                    Scheme = Scheme,
                    Host = Host,
                    Port = Port,
                    UserName = UserName,
                    Password = Password,
                    Path = absolute_path
                };
                return builder.Uri;
            }
        }

        /// <summary>
        /// Validate Uri value
        /// </summary>
        /// <param name="value">Uri absolute path</param>
        /// <param name="cultureInfo">Culture of the validated value</param>
        /// <returns>Validation result</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // A null value makes ToString throw NullReferenceException, caught below. An empty
                // string is turned into ArgumentException, so both cases get the empty-value
                // message.
                if (value.ToString() == String.Empty)
                    throw new ArgumentException();
                BuildUri(value.ToString());
            }
            catch (NullReferenceException)
            {
                return new ValidationResult(false, Properties.Resources.Message_ValueCannotBeEmpty);
            }
            catch (ArgumentException)
            {
                // Also catches any ArgumentException raised by BuildUri, including
                // ArgumentOutOfRangeException.
                return new ValidationResult(false, Properties.Resources.Message_ValueCannotBeEmpty);
            }
            catch (UriFormatException)
            {
                return new ValidationResult(false, Properties.Resources.Message_IncorrectValueFormat);
            }
            return new ValidationResult(true, null);
        }
    }
}
