/*
 * Turns update-description XML into an AppUpdateInfo and back. Parse finds elements with
 * Descendants and takes the first match, so nesting depth does not matter. Convert writes Version,
 * an Installer with Uri, Size and MD5, then one WhatsNew element per culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace PeltaFen.Updater
{
    /// <summary>
    /// Parser/Convertor class for .xml file
    /// </summary>
    public class AppUpdateInfoParser
    {
        /// <summary>
        /// Convert .xml text into AppUpdateInfo
        /// </summary>
        /// <param name="text">string to convert</param>
        /// <returns>AppUpdateInfo result</returns>
        public virtual AppUpdateInfo Parse(string text)
        {
            // This check sits outside the try, so empty input raises ArgumentException rather than
            // FormatException.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("text");
            try
            {
                XDocument doc = XDocument.Parse(text);
                var xml_news   = doc.Descendants("WhatsNew").ToList();
                // A repeated Language value makes ToDictionary throw, and a missing attribute
                // fails on Value; both end up as FormatException.
                var news       = xml_news.ToDictionary(item => new CultureInfo(item.Attribute("Language").Value),
                                                       item => item.Descendants("new").Select(e => e.Value).ToList());

                // First throws when the element is absent; text such as "1.2.3" parses into
                // Version 1.2.3.
                var version    = new Version(doc.Descendants("Version").First().Value);
                var size       = System.Convert.ToInt64(doc.Descendants("Size").First().Value);
                var checksum   = doc.Descendants("MD5").First().Value;
                var uri        = doc.Descendants("Uri").First().Value;

                return new AppUpdateInfo() { Version = version, News = news, UpdateFile = new Uri(uri), Size = size, CheckSum = checksum };
            }
            catch(Exception e)
            {
                // Every parse failure is rethrown as FormatException, with the cause kept as the
                // inner exception.
                throw new FormatException("Invalid format!", e);
            }
        }


        /// <summary>
        /// Convert appUpdateInfo into .xml string
        /// </summary>
        /// <param name="info">appUpdateInfo</param>
        /// <returns>.xml result</returns>
        public virtual string Convert(AppUpdateInfo info)
        {
            XDeclaration declaration = new XDeclaration("1.0", System.Text.Encoding.UTF8.BodyName, "true");
            XElement ai = new XElement("ApplicationInfo",
                                new XElement("Version", info.Version),
                                new XElement("Installer",
                                        new XElement("Uri", info.UpdateFile.ToString()),
                                        new XElement("Size", info.Size.ToString()),
                                        new XElement("MD5", info.CheckSum)
                                    )
                                );

            XDocument doc = new XDocument(declaration, ai);

            // A culture with an empty list still gets an empty WhatsNew element, which Parse reads
            // back as an empty list.
            foreach (var news in info.News)
            {
                // The culture name written here, such as "en-US", is what Parse passes back to the
                // CultureInfo constructor.
                XElement whatsNew = new XElement("WhatsNew", new XAttribute("Language", news.Key.Name));
                news.Value.ForEach((string s) => whatsNew.Add(new XElement("new", s)));
                ai.Add(whatsNew);
            }
            return doc.ToString(SaveOptions.None);
        }
    }
}
