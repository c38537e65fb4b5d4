/*
 * Program-wide helpers: the assembly's product, company, title, version and location, message
 * boxes, the encoding of the saved password, opening links, the clipboard and the system proxy.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace PeltaFen.OnlineConsultant
{
    static class Tools
    {
        private static readonly Assembly _assembly = typeof(Tools).Assembly;

        private static FileVersionInfo _versionInfo;

        /// <summary>
        /// The version resource of the program's file, which the build fills from the assembly's
        /// product, company and title.
        /// </summary>
        private static FileVersionInfo VersionInfo
        {
            get { return _versionInfo ?? (_versionInfo = FileVersionInfo.GetVersionInfo(_assembly.Location)); }
        }

        public static string AssemblyProduct
        {
            get { return VersionInfo.ProductName; }
        }

        public static string AssemblyCompany
        {
            get { return VersionInfo.CompanyName; }
        }

        public static string AssemblyTitle
        {
            get { return VersionInfo.FileDescription; }
        }

        public static string AssemblyVersion
        {
            get { return _assembly.GetName().Version.ToString(); }
        }

        public static string ExecAssemblyLocation
        {
            get { return _assembly.Location; }
        }

        public static MessageBoxResult ShowMessage(string message, string caption = null,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MessageBox.Show(message, caption ?? AssemblyProduct, button, image, defaultResult);
        }

        /// <summary>
        /// Encodes the password to be saved in the settings, for the current user only; null stays
        /// null.
        /// </summary>
        public static string Encode(string text)
        {
            if (text == null) return null;
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses <see cref="Encode"/>; null stays null.
        /// </summary>
        public static string Decode(string text)
        {
            if (text == null) return null;
            var data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Opens the link in the default browser or mail program.
        /// </summary>
        public static void OpenLink(string link)
        {
            Process.Start(link);
        }

        public static void CopyToClipboard(string text)
        {
            Clipboard.SetText(text ?? string.Empty);
        }

        /// <summary>
        /// Gets the system proxy for the address; false when the address is reached directly.
        /// </summary>
        public static bool TryGetProxy(Uri address, out IWebProxy proxy)
        {
            proxy = WebRequest.GetSystemWebProxy();
            if (address == null || proxy.IsBypassed(address))
            {
                proxy = null;
                return false;
            }
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return true;
        }
    }
}
